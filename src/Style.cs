/*
 * The HUD's shared styles and colours. GameLogic.Awake calls Start before anything is drawn.
 */
using UnityEngine;

public static class Style {
    public static GUIStyle WINDOW_BACKGROUND;
    public static GUIStyle DEFAULT_ELEMENT;
    public static GUIStyle ILLEGAL_ELEMENT;
    public static GUIStyle CURRENT_ELEMENT;

    public static readonly Color COLOR_DEAD = new Color(0.25f, 0.25f, 0.25f);
    // the block the eraser points at
    public static readonly Color COLOR_HIGHLIGHT = new Color(1f, 1f, 0f);
    // alpha below 1 makes ColorScript use a transparent shader for the ghost of a block
    public static readonly Color COLOR_TRANSPARENT = new Color(1f, 1f, 1f, 0.5f);
    public static readonly Color COLOR_ILLEGAL = new Color(1f, 0f, 0f, 0.5f);

    public static void Start() {
        WINDOW_BACKGROUND = new GUIStyle("window background");
        DEFAULT_ELEMENT = new GUIStyle("element");
        ILLEGAL_ELEMENT = new GUIStyle("illegal element");
        CURRENT_ELEMENT = new GUIStyle("current element");
    }

    /// <summary>
    /// Red at 0, white at full health.
    /// </summary>
    public static Color getHealthColor(float fraction) {
        fraction = Mathf.Clamp(fraction, 0f, 1f);
        return new Color(1f, fraction, fraction);
    }
}
