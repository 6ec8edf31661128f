// Stand-in for the engine's UI graphics (UnityEngine.UI): Graphic, Text with its generator, Image and RawImage;
// nothing is drawn, the host's screen lists them. Also the Text enums FontStyle and TextAnchor (UnityEngine).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public class Text : Graphic
    {
        /// <summary>Fixed-width estimate of a glyph's advance, as a share of the font size.</summary>
        internal const float CharWidth = 0.5f;

        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public FontStyle fontStyle
        {
            get { return m_FontStyle; }
            set { m_FontStyle = value; }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }

        /// <summary>The layout of the current text in the current rect (computed when asked).</summary>
        public TextGenerator cachedTextGenerator
        {
            get
            {
                float width = rectTransform == null ? 0f : rectTransform.rect.width;
                int fit = m_FontSize <= 0 ? 0 : (int)Math.Floor(width / (m_FontSize * CharWidth) + 0.001);
                return new TextGenerator(Math.Max(0, Math.Min(m_Text.Length, fit)));
            }
        }
    }

    /// <summary>The result of laying out a Text: one line, every glyph CharWidth x fontSize wide.</summary>
    public class TextGenerator
    {
        internal TextGenerator(int visible)
        {
            characterCountVisible = visible;
        }

        public int characterCountVisible { get; private set; }
    }

    public class Image : Graphic
    {
    }

    public class RawImage : Graphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }
}
