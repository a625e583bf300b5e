// Stand-in for the Unity engine (not the engine itself): immediate-mode GUI that records what each
// frame draws and answers the host's clicks. Nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class RectOffset { public int left, right, top, bottom; }

    public class GUIStyleState
    {
        public Color textColor;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public GUIStyleState normal = new GUIStyleState();
        public RectOffset padding = new RectOffset();
        /// <summary>Grows with the text's length and the font size (0 is the default size, 13).</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            float size = fontSize != 0 ? fontSize : 13;
            return new Vector2(content.text.Length * size * 0.5f, size * 1.2f);
        }
    }

    public class Event
    {
        public Vector2 mousePosition;
        public static Event current = new Event();
    }

    public static class GUI
    {
        /// <summary>One thing drawn: a label, texture or button, or a slider with its value as text.</summary>
        public class Item
        {
            public string kind, text;
            public Rect rect;
            public Texture texture;
            public Color color;
        }
        internal static List<Item> drawn = new List<Item>();
        internal static Vector2? click;
        public static Color color = Color.white;

        internal static void Reset() { drawn.Clear(); click = null; color = Color.white; Event.current = new Event(); }
        private static void Add(string kind, Rect rect, string text, Texture texture)
        {
            drawn.Add(new Item { kind = kind, rect = rect, text = text, texture = texture, color = color });
        }
        internal static bool Clicked(Rect rect) { return click.HasValue && rect.Contains(click.Value); }

        public static void DrawTexture(Rect position, Texture image) { Add("texture", position, image == null ? null : image.name, image); }
        /// <summary>
        /// The style is ignored here, so font, size and alignment change nothing; Unity lays the
        /// text out with it.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) { Add("label", position, text, null); }
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            Add("button", position, text, null);
            return Clicked(position);
        }
        /// <summary>Takes the value at the clicked point.</summary>
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            if (Clicked(position)) value = leftValue + (rightValue - leftValue) * Mathf.Clamp01((click.Value.x - position.x) / position.width);
            Add("slider", position, value.ToString(System.Globalization.CultureInfo.InvariantCulture), null);
            return value;
        }
    }

    /// <summary>Stacks each control on a line of its own in the current area.</summary>
    public static class GUILayout
    {
        /// <summary>
        /// Every line is 20 units tall whatever its control or style, unlike Unity, which sizes
        /// each line from the control's style.
        /// </summary>
        private const float LineHeight = 20;
        private static Rect area;
        private static float next;

        public static void BeginArea(Rect screenRect) { area = screenRect; next = screenRect.y; }
        /// <summary>
        /// Does nothing here, so an area stays in use until the next BeginArea; Unity closes the
        /// area and returns to the enclosing layout.
        /// </summary>
        public static void EndArea() { }
        private static Rect Line()
        {
            Rect r = new Rect(area.x, next, area.width, LineHeight);
            next += LineHeight;
            return r;
        }
        public static int Toolbar(int selected, string[] texts)
        {
            Rect line = Line();
            for (int i = 0; i < texts.Length; i++)
                if (GUI.Button(new Rect(line.x + i * line.width / texts.Length, line.y, line.width / texts.Length, line.height), texts[i], null)) selected = i;
            return selected;
        }
        public static void Label(string text) { GUI.Label(Line(), text, null); }
        public static float HorizontalSlider(float value, float leftValue, float rightValue) { return GUI.HorizontalSlider(Line(), value, leftValue, rightValue); }
    }
}
