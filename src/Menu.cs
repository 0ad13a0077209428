using UnityEngine;

/// <summary>
/// Common GUI for all menus.
/// </summary>
internal static class Menu {
    /// <summary>
    /// Begins a box.
    /// 
    /// The number of available rows is count.
    /// </summary>
    public static void Begin(string caption, int count, int width = 150, int shift = 0) {
        int box_width =  width;
        int box_height = 65 + count * 25;
        int margin = 20;
        
        Rect rect = new Rect(Screen.width / 2 - box_width / 2 + shift, Screen.height / 2 - box_height / 2, box_width, box_height);
        GUI.Box(rect, caption);
        GUILayout.BeginArea(new Rect(rect.xMin + margin, rect.yMin + margin*2, box_width-margin*2, box_height-margin*3));
        GUILayout.BeginVertical();
    }

    public static void End() {
        GUILayout.EndVertical();
        GUILayout.EndArea();            
    }
}
