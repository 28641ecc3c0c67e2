/*
 * Loads embedded resources from the mod assembly's manifest by resource name and caches them.
 * Texture and Clip read the bytes through ReadBytes, decode them (LoadImage for images, the WAV
 * parser below for sound) and cache the result. A failure is cached too, as null, so the resource
 * is never read again. The sprite helpers wrap cached textures with different pixels-per-unit
 * rules. Init must run with a host object before Play or PlayDrag can make sound; until then both
 * return silently.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace ImplantsMod
{
    // Textures and sound clips embedded in the mod; sounds are named
    // <name>.wav. A resource that is missing or will not parse is skipped.
    public static class Assets
    {
        /// <summary>
        /// Keyed by resource name. A null value marks a load that failed.
        /// </summary>
        private static readonly Dictionary<string, Texture2D> textures =
            new Dictionary<string, Texture2D>();
        private static readonly Dictionary<string, AudioClip> clips =
            new Dictionary<string, AudioClip>();
        private static readonly Dictionary<string, Sprite> moodleSprites =
            new Dictionary<string, Sprite>();

        /// <summary>
        /// Shared by every one-shot effect played through Play.
        /// </summary>
        private static AudioSource source;
        /// <summary>
        /// Kept apart from source so that StopDrag cuts only the drag sound and never a one-shot
        /// effect.
        /// </summary>
        private static AudioSource dragSource;

        public static void Init(GameObject host)
        {
            source = host.AddComponent<AudioSource>();
            source.playOnAwake = false;
            // A spatialBlend of 0 makes both sources fully 2D, so their volume does not depend on
            // where the host sits.
            source.spatialBlend = 0f;
            dragSource = host.AddComponent<AudioSource>();
            dragSource.playOnAwake = false;
            dragSource.spatialBlend = 0f;
        }

        // Texture embedded in the mod. Null when the file is missing.
        public static Texture2D Texture(string file)
        {
            Texture2D cached;
            if (textures.TryGetValue(file, out cached))
            {
                return cached;
            }
            cached = null;
            try
            {
                byte[] bytes = ReadBytes(file);
                if (bytes != null)
                {
                    // The 2x2 size is only a placeholder; LoadImage resizes the texture to the
                    // decoded image.
                    cached = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    if (!ImageConversion.LoadImage(cached, bytes))
                    {
                        UnityEngine.Object.Destroy(cached);
                        cached = null;
                    }
                    else
                    {
                        // Point filtering keeps small pixel-art images sharp when they are scaled
                        // up.
                        cached.filterMode = FilterMode.Point;
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Texture " + file + ": " + ex.Message);
                cached = null;
            }
            // The entry is stored even when it is null, so a missing or broken file logs its
            // warning once and is not read again.
            textures[file] = cached;
            return cached;
        }

        public static Sprite MoodleSprite(string file)
        {
            Sprite cached;
            // Unity's null check also catches a sprite that has been destroyed, and such a sprite
            // is rebuilt from the cached texture.
            if (moodleSprites.TryGetValue(file, out cached) && cached != null)
            {
                return cached;
            }
            Texture2D tex = Texture(file);
            if (tex == null)
            {
                return null;
            }
            // Centre pivot at 100 pixels per unit. This sprite is cached, unlike the ones from
            // ItemSprite and EntitySprite, which are made new on each call.
            cached = Sprite.Create(
                tex,
                new Rect(0f, 0f, tex.width, tex.height),
                new Vector2(0.5f, 0.5f),
                100f);
            moodleSprites[file] = cached;
            return cached;
        }

        // Sprite for a ground/inventory item, sized to match the sprite the
        // item was configured with so it is neither enormous nor tiny.
        public static Sprite ItemSprite(string file, Sprite template)
        {
            Texture2D tex = Texture(file);
            if (tex == null)
            {
                return null;
            }
            // Without a usable template, 32 pixels make one unit.
            float pixelsPerUnit = 32f;
            if (template != null && template.rect.width > 0f)
            {
                // Makes the new sprite as wide in world units as the template. For example, a
                // 64-pixel texture and a template 16 pixels wide at 16 ppu give 64*16/16 = 64 ppu,
                // so both are one unit wide.
                pixelsPerUnit = tex.width * template.pixelsPerUnit
                    / template.rect.width;
            }
            return Sprite.Create(
                tex,
                new Rect(0f, 0f, tex.width, tex.height),
                new Vector2(0.5f, 0.5f),
                pixelsPerUnit);
        }

        public static void PlayDrag()
        {
            // Returns while a clip is still playing, so calling this every frame during a drag
            // does not restart the sound.
            if (dragSource == null || dragSource.isPlaying)
            {
                return;
            }
            AudioClip c = Clip("drag");
            if (c == null)
            {
                return;
            }
            float variation = Plugin.SoundVariation.Value;
            dragSource.clip = c;
            // Pitch is randomised around 1; a variation of 0.1 gives a pitch between 0.9 and 1.1.
            dragSource.pitch = 1f + UnityEngine.Random.Range(-variation, variation);
            // Unlike Play, the volume here is clamped to the 0..1 range.
            dragSource.volume = Mathf.Clamp01(Plugin.SoundVolume.Value);
            dragSource.Play();
        }

        public static void StopDrag()
        {
            if (dragSource != null && dragSource.isPlaying)
            {
                dragSource.Stop();
            }
        }

        public static bool Has(string name)
        {
            return Clip(name) != null;
        }

        public static void PlayFirst(string name, string fallback)
        {
            // Plays the fallback clip when name has no loadable sound.
            Play(Has(name) ? name : fallback);
        }

        public static void Play(string name)
        {
            if (source == null)
            {
                return;
            }
            AudioClip c = Clip(name);
            if (c == null)
            {
                return;
            }
            float variation = Plugin.SoundVariation.Value;
            source.pitch = 1f + UnityEngine.Random.Range(-variation, variation);
            // The loudness is varied as well as the pitch, each with its own random draw in the
            // same ±variation range.
            source.PlayOneShot(
                c,
                Plugin.SoundVolume.Value * (1f + UnityEngine.Random.Range(-variation, variation)));
        }

        // Texture as a sprite. ppu is how many pixels make one game unit, so
        // the image is shown at its own pixel size.
        public static Sprite EntitySprite(string file, float ppu)
        {
            Texture2D tex = Texture(file);
            if (tex == null)
            {
                return null;
            }
            return Sprite.Create(
                tex,
                new Rect(0f, 0f, tex.width, tex.height),
                new Vector2(0.5f, 0.5f),
                ppu);
        }

        public static AudioClip Clip(string name)
        {
            AudioClip cached;
            if (clips.TryGetValue(name, out cached))
            {
                return cached;
            }
            cached = null;
            try
            {
                // Sound resources are looked up by name plus ".wav", so Clip("drag") reads the
                // resource "drag.wav".
                byte[] bytes = ReadBytes(name + ".wav");
                if (bytes != null)
                {
                    cached = LoadWav(bytes, name);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Sound " + name + ": " + ex.Message);
                cached = null;
            }
            clips[name] = cached;
            return cached;
        }

        private static byte[] ReadBytes(string file)
        {
            using (Stream stream =
                typeof(Assets).Assembly.GetManifestResourceStream(file))
            {
                if (stream == null)
                {
                    // GetManifestResourceStream gives null when no resource has that name, and the
                    // caller then caches null.
                    return null;
                }
                byte[] bytes = new byte[stream.Length];
                int offset = 0;
                // Read may return fewer bytes than asked for, so the loop keeps reading. If the
                // stream ends early it stops, and the bytes it did not fill stay zero.
                while (offset < bytes.Length)
                {
                    int got = stream.Read(bytes, offset, bytes.Length - offset);
                    if (got <= 0)
                    {
                        break;
                    }
                    offset += got;
                }
                return bytes;
            }
        }

        private static AudioClip LoadWav(byte[] b, string name)
        {
            // 44 bytes is the size of the smallest standard WAV header. A file that is shorter, or
            // does not start with "RIFF", is rejected.
            if (b.Length < 44 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF")
            {
                return null;
            }
            int format = 0;
            int channels = 0;
            int rate = 0;
            int bits = 0;
            int dataStart = -1;
            int dataSize = 0;
            // Chunks start after the 12-byte RIFF header: the "RIFF" tag, the file size and the
            // form type.
            int pos = 12;
            while (pos + 8 <= b.Length)
            {
                string id = Encoding.ASCII.GetString(b, pos, 4);
                int size = BitConverter.ToInt32(b, pos + 4);
                int body = pos + 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToInt16(b, body);
                    // The extensible format keeps the real tag in the first two bytes of its
                    // subformat GUID, which follows 24 bytes into the chunk.
                    if (format == -2) format = BitConverter.ToInt16(b, body + 24);
                    channels = BitConverter.ToInt16(b, body + 2);
                    rate = BitConverter.ToInt32(b, body + 4);
                    // Offsets inside the fmt chunk: format tag at 0, channels at 2, sample rate at
                    // 4, bits per sample at 14.
                    bits = BitConverter.ToInt16(b, body + 14);
                }
                else if (id == "data")
                {
                    dataStart = body;
                    // The data size is clamped to the bytes actually present, so a truncated file
                    // decodes what it has.
                    dataSize = Math.Min(size, b.Length - body);
                    // Scanning stops at the data chunk, so a fmt chunk placed after it is never
                    // read and the clip is rejected for having no channels.
                    break;
                }
                // RIFF chunks are padded to an even length; a chunk of size 17 means the next one
                // starts 18 bytes after this chunk's body.
                pos = body + size + (size & 1);
            }
            if (dataStart < 0 || channels < 1 || rate <= 0 || bits < 8)
            {
                return null;
            }
            // 1 PCM, 3 float; an extensible header has already given its subformat's tag.
            if (format != 1 && format != 3)
            {
                return null;
            }
            int bytesPerSample = bits / 8;
            // For example, 1000 data bytes of 16-bit stereo give 1000/2/2 = 250 frames, stored as
            // 500 interleaved samples.
            int frames = dataSize / bytesPerSample / channels;
            if (frames <= 0)
            {
                return null;
            }
            float[] samples = new float[frames * channels];
            for (int i = 0; i < samples.Length; i++)
            {
                int o = dataStart + i * bytesPerSample;
                float v;
                if (bits == 8)
                {
                    // 8-bit WAV samples are unsigned and centred on 128.
                    v = (b[o] - 128) / 128f;
                }
                else if (bits == 16)
                {
                    v = BitConverter.ToInt16(b, o) / 32768f;
                }
                else if (bits == 24)
                {
                    int x = b[o] | (b[o + 1] << 8) | (b[o + 2] << 16);
                    // The three little-endian bytes are shifted to the top of an int and shifted
                    // back, which carries the sign bit down. For example, FF FF FF becomes -1.
                    v = ((x << 8) >> 8) / 8388608f;
                }
                else if (bits == 32 && format == 3)
                {
                    v = BitConverter.ToSingle(b, o);
                }
                else if (bits == 32)
                {
                    v = BitConverter.ToInt32(b, o) / 2147483648f;
                }
                else
                {
                    // Any other bit depth rejects the whole clip.
                    return null;
                }
                samples[i] = v;
            }
            // Length is given in frames per channel; false means the clip is not streamed.
            AudioClip clip = AudioClip.Create(name, frames, channels, rate, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}
