// Stand-in for the Unity engine's textures, sprites, sound, physics body and immediate-mode GUI:
// plain records of what is set and played, with nothing drawn or heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public enum TextAnchor { UpperLeft, MiddleCenter }

    public class Texture2D : Object
    {
        Color[] pixels;
        public int width { get; private set; }
        public int height { get; private set; }
        public FilterMode filterMode;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { Resize(width, height); }

        internal void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }
        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        /// <summary>
        /// This does nothing here, while Unity uploads the pixels to the graphics card.
        /// </summary>
        public void Apply() { }
    }

    public static class ImageConversion
    {
        /// <summary>Takes a PNG's size from its header; no pixels are decoded.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            // Only PNG data is accepted here, so JPG data, which Unity also loads, returns false.
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < signature.Length; i++)
                if (data[i] != signature[i]) return false;
            tex.Resize(BigEndian(data, 16), BigEndian(data, 20));
            return true;
        }

        static int BigEndian(byte[] b, int o) { return b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // The pivot is dropped here, while Unity keeps it on the sprite.
            return new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class Material : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool enabled = true, flipX, flipY;
        public int sortingLayerID, sortingOrder;
        public Material sharedMaterial = new Material();
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
    }

    public class AudioClip : Object
    {
        float[] samples;
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return samples.Length / channels / (float)frequency; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, channels = channels, frequency = frequency, samples = new float[lengthSamples * channels] };
        }

        public void SetData(float[] data, int offsetSamples) { Array.Copy(data, 0, samples, offsetSamples * channels, data.Length); }
    }

    /// <summary>Says what it plays; volume, pitch and pan are kept as set.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, panStereo, spatialBlend, time;
        public bool loop, playOnAwake = true;
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = clip != null; Debug.Log("[Sound] plays " + clip?.name + (loop ? " (loop)" : "")); }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void UnPause() { isPlaying = clip != null; }

        public void PlayOneShot(AudioClip shot, float volumeScale)
        {
            Debug.Log(string.Format(System.Globalization.CultureInfo.InvariantCulture, "[Sound] plays {0} at volume {1:F2}", shot.name, volume * volumeScale));
        }
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { alignment = other.alignment; fontSize = other.fontSize; normal.textColor = other.normal.textColor; }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public enum EventType { Repaint, Layout }

    /// <summary>The GUI event that OnGUI is called for.</summary>
    public class Event
    {
        public static Event current = new Event();
        public EventType type;
    }

    /// <summary>Keeps the labels drawn in this frame's OnGUI.</summary>
    public static class GUI
    {
        public static readonly GUISkin skin = new GUISkin();
        public static readonly List<string> drawn = new List<string>();

        public static void Label(Rect position, string text, GUIStyle style) { drawn.Add(text); }
        public static void Label(Rect position, string text) { drawn.Add(text); }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool raycastTarget = true;
    }
}

namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}
