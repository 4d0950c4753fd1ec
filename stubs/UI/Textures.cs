// Stand-in for Unity's Sprite, Texture and RenderTexture (not Unity's code): blank assets that keep their settings.
namespace UnityEngine
{
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Sprite : Object { }

    public class Texture : Object
    {
        public int width, height;
        public TextureWrapMode wrapMode;
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public struct RenderTextureDescriptor
    {
        public int width, height, msaaSamples, volumeDepth, mipCount;
        public Experimental.Rendering.GraphicsFormat graphicsFormat, depthStencilFormat;
        public Rendering.TextureDimension dimension;
        public bool sRGB, useMipMap, autoGenerateMips, enableRandomWrite;
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// Only width and height are kept here; Unity's constructor also applies the descriptor's
        /// format, sampling and other settings.
        /// </summary>
        public RenderTexture(RenderTextureDescriptor desc) { width = desc.width; height = desc.height; }
        bool created;
        public bool Create() => created = true;
        public void Release() => created = false;
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None, R8G8B8A8_SRGB, D32_SFloat_S8_UInt }
}

namespace UnityEngine.Rendering
{
    public enum TextureDimension { None, Tex2D, Tex3D, Cube }
}
