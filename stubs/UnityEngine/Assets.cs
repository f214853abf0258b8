// Stand-in for the Unity engine's assets: blank placeholders (Sprite, Texture2D, AudioClip) that carry only their names, and TextAsset.
using System;
using System.IO;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public enum TextureFormat { RGB24 }

    /// <summary>A picture: its size and raw bytes are kept; nothing is drawn.</summary>
    public class Texture2D : Texture
    {
        internal byte[] m_Data = Array.Empty<byte>();
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        public bool LoadImage(byte[] data) { if (data == null || data.Length == 0) return false; m_Data = data; return true; }
        public void ReadPixels(Rect source, int destX, int destY) { m_Data = new byte[(int)source.width * (int)source.height * 3]; }
        public void Apply() { }
        public byte[] EncodeToPNG() => m_Data;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
        internal static Sprite Placeholder(string name) => new Sprite { name = name };
    }

    public class AudioClip : Object
    {
        internal static AudioClip Placeholder(string name) => new AudioClip { name = name };
    }

    public class TextAsset : Object
    {
        private readonly string m_Text;
        public TextAsset(string text) { m_Text = text ?? ""; }
        public string text => m_Text;
        public override string ToString() => m_Text;
    }
}
