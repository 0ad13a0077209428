// Stand-in for the Unity engine: immediate-mode GUI. Nothing is drawn: each frame's controls are
// recorded in order, and a control answers to the click or value the host gives it for that frame.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine {
    public class GuiItem {
        public string kind, text, value, style;
        // Controls that take input are numbered in drawing order; others have -1.
        public int number = -1;

        public override string ToString() {
            string s = (number >= 0 ? "[" + number + "] " : "") + kind + " \"" + text + "\"";
            if (value != null) s += " = " + value;
            return style != null ? s + " (" + style + ")" : s;
        }
    }

    public class GUIStyle {
        public string name;
        public GUIStyle(string name) { this.name = name; }
    }

    public class GUILayoutOption { }

    public static class GUI {
        internal static List<GuiItem> record = new List<GuiItem>();
        static int controls;

        internal static void Begin() {
            record = new List<GuiItem>();
            controls = 0;
        }

        internal static GuiItem Add(string kind, string text, GUIStyle style, bool input) {
            var item = new GuiItem { kind = kind, text = text, style = style != null ? style.name : null, number = input ? controls++ : -1 };
            record.Add(item);
            return item;
        }

        internal static bool Clicked(string caption) {
            if (Engine.click == null || Engine.click != caption) return false;
            Engine.click = null;
            return true;
        }

        internal static string Typed(GuiItem item, string text) {
            string value;
            item.value = Engine.typed.TryGetValue(item.number, out value) ? value : text;
            return item.value;
        }

        internal static float Slid(GuiItem item, float value) {
            float typed;
            if (!float.TryParse(Typed(item, value.ToString(CultureInfo.InvariantCulture)), NumberStyles.Float, CultureInfo.InvariantCulture, out typed))
                typed = value;
            item.value = typed.ToString("0.0#", CultureInfo.InvariantCulture);
            return typed;
        }

        internal static bool Toggled(GuiItem item, bool value) {
            if (Clicked(item.text)) value = !value;
            item.value = value ? "on" : "off";
            return value;
        }

        internal static int Chosen(GuiItem item, int selected, string[] options) {
            for (int i = 0; i < options.Length; i++)
                if (Clicked(options[i])) selected = i;
            item.value = string.Join(" | ", options.Select((o, i) => i == selected ? "*" + o : o));
            return selected;
        }

        public static void Box(Rect position, string text) { Add("box", text, null, false); }
        public static void Label(Rect position, string text) { Add("label", text, null, false); }
        public static void Label(Rect position, string text, GUIStyle style) { Add("label", text, style, false); }
        /// <summary>
        /// Unity tells controls apart by control id, but here a click matches by caption alone, and
        /// Clicked clears it, so of several same-captioned buttons in a frame only the first drawn
        /// returns true.
        /// </summary>
        public static bool Button(Rect position, string text) { Add("button", text, null, true); return Clicked(text); }
        public static string TextField(Rect position, string text) { return Typed(Add("field", "", null, true), text); }
        public static bool Toggle(Rect position, bool value, string text) { return Toggled(Add("toggle", text, null, true), value); }
        /// <summary>
        /// Unlike Unity, position and xCount are ignored: the options are recorded on one line, and
        /// a click on any option's caption selects it.
        /// </summary>
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) { return Chosen(Add("grid", "", null, true), selected, texts); }
        public static int Toolbar(Rect position, int selected, string[] texts) { return Chosen(Add("toolbar", "", null, true), selected, texts); }
    }

    // Areas, groups, spaces and scroll views draw nothing and hand back their input.
    public static class GUILayout {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        public static void FlexibleSpace() { }
        /// <summary>
        /// Unity makes an option that fixes the control's width; here the width is dropped and the
        /// option carries nothing.
        /// </summary>
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }

        public static bool Button(string text, params GUILayoutOption[] options) { GUI.Add("button", text, null, true); return GUI.Clicked(text); }
        public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options) {
            string text = image != null ? image.name : "";
            GUI.Add("button", text, style, true);
            return GUI.Clicked(text);
        }
        public static void Label(string text, params GUILayoutOption[] options) { GUI.Add("label", text, null, false); }
        public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] options) { GUI.Add("label", image != null ? image.name : "", style, false); }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) {
            return GUI.Slid(GUI.Add("slider", leftValue + ".." + rightValue, null, true), value);
        }
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) { return GUI.Chosen(GUI.Add("grid", "", null, true), selected, texts); }
        /// <summary>
        /// The field is recorded with an empty caption, and its text comes from the host by control
        /// number rather than from the keyboard as in Unity.
        /// </summary>
        public static string TextField(string text, params GUILayoutOption[] options) { return GUI.Typed(GUI.Add("field", "", null, true), text); }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.Toggled(GUI.Add("toggle", text, null, true), value); }
        public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) { return GUI.Chosen(GUI.Add("toolbar", "", null, true), selected, texts); }
    }
}
