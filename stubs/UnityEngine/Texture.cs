// Stand-in for Unity's textures and sprites, the camera and RectTransform.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public enum ScaleMode
    {
        StretchToFill
    }

    public class Texture : Object
    {
        public int width { get; protected set; }

        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        readonly Color[] _pixels;
        bool _readable = true;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, false)
        {
        }

        /// <summary>
        /// Format and mip chain are ignored here; Unity builds the texture with them.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public TextureWrapMode wrapMode { get; set; }

        public FilterMode filterMode { get; set; }

        public void SetPixels(Color[] colors)
        {
            if (!_readable)
            {
                throw new InvalidOperationException("Texture is not readable.");
            }

            Array.Copy(colors, _pixels, _pixels.Length);
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            // Apply only clears readability here; Unity also uploads the pixels to the GPU.
            _readable &= !makeNoLongerReadable;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect textureRect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, textureRect = rect, name = texture.name };
        }
    }

    public class Camera : Behaviour
    {
    }

    public class RectTransform : Component
    {
        /// <summary>
        /// The element's area in screen coordinates (y up), as the event system hit-tests it.
        /// </summary>
        public Rect rect;
    }
}
