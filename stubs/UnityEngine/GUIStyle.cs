// Stand-in for Unity's GUI styles and skin. Sizes are estimated from the font size and the length
// of the text.
using System;
using System.Reflection;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal,
        Bold
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperRight,
        MiddleLeft,
        MiddleCenter
    }

    public enum TextClipping
    {
        Overflow,
        Clip
    }

    public class GUIStyle
    {
        const int DefaultFontSize = 13;

        public string name = string.Empty;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;
        public TextClipping clipping;
        public float fixedWidth;
        public float fixedHeight;
        public Vector2 contentOffset;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState hover = new GUIStyleState();
        public GUIStyleState active = new GUIStyleState();
        public GUIStyleState focused = new GUIStyleState();
        public RectOffset border = new RectOffset();
        public RectOffset margin = new RectOffset();
        public RectOffset padding = new RectOffset();
        public RectOffset overflow = new RectOffset();

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            // States and offsets are copied, not shared, so changing the copy leaves the source.
            foreach (FieldInfo field in typeof(GUIStyle).GetFields())
            {
                object value = field.GetValue(other);
                field.SetValue(
                    this,
                    value is GUIStyleState state ? state.Copy() : value is RectOffset offset ? offset.Copy() : value);
            }
        }

        public static GUIStyle none => new GUIStyle();

        public Vector2 CalcSize(GUIContent content)
        {
            int size = fontSize > 0 ? fontSize : DefaultFontSize;
            // Width is 0.55 of the font size per character and height 1.3 font sizes, each plus
            // padding, unlike Unity, which measures the glyphs of the style's font; ten characters
            // at the default 13 give 71.5 by 16.9 before padding.
            return new Vector2(
                (content.text.Length * size * 0.55f) + padding.horizontal,
                (size * 1.3f) + padding.vertical);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            Vector2 size = CalcSize(content);
            float lineWidth = Mathf.Max(1f, width - padding.horizontal);
            // Lines are counted by dividing the estimated width by the line width, not by breaking
            // at words as Unity does.
            int lines = wordWrap
                ? Math.Max(1, (int)Math.Ceiling((size.x - padding.horizontal) / lineWidth))
                : 1;
            return (lines * (size.y - padding.vertical)) + padding.vertical;
        }
    }

    public sealed class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;

        internal GUIStyleState Copy()
        {
            return (GUIStyleState)MemberwiseClone();
        }
    }

    public sealed class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int horizontal => left + right;

        public int vertical => top + bottom;

        internal RectOffset Copy()
        {
            return (RectOffset)MemberwiseClone();
        }
    }

    public sealed class GUISkin
    {
        public GUIStyle label = new GUIStyle();
        public GUIStyle button = new GUIStyle();
        public GUIStyle textField = new GUIStyle();
        public GUIStyle verticalScrollbar = new GUIStyle();
        public GUIStyle verticalScrollbarThumb = new GUIStyle();
        public GUIStyle horizontalSliderThumb = new GUIStyle();
    }

    public sealed class GUIContent
    {
        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; }
    }
}
