/*
 * Plays a short effect: an expanding ring and a spray of debris dots that fade out. Spawn builds a
 * host object with a ring child and 16 debris children, all on the given sorting layer and order
 * and tinted with one color. The host's Update animates them and destroys the host once every part
 * has expired. The dot and ring sprites are drawn in code once and kept in static fields, so all
 * bursts share them, and RingSprite hands the same ring to other code.
 */
using UnityEngine;

namespace ImplantsMod
{
    // Short flash: an expanding ring and a spray of debris that fade out.
    public class Burst : MonoBehaviour
    {
        /// <summary>
        /// A struct, so Update works on a copy; a change to vel has to be written back into the
        /// array.
        /// </summary>
        private struct Particle
        {
            public Transform t;
            public SpriteRenderer r;
            public Vector2 vel;
            public float life;
            public float startScale;
        }

        private static Sprite dot;
        private static Sprite ring;

        private Particle[] particles;
        private Transform ringT;
        private SpriteRenderer ringR;
        /// <summary>
        /// The ring expands and fades over 0.3 seconds.
        /// </summary>
        private float ringLife = 0.3f;
        private float age;
        private Color color;

        public static void Spawn(Vector3 pos, int layerId, int order, Color color)
        {
            EnsureSprites();

            GameObject host = new GameObject("implant_burst");
            host.transform.position = pos;
            Burst burst = host.AddComponent<Burst>();
            burst.color = color;

            // Expanding ring.
            GameObject ringGo = new GameObject("ring");
            ringGo.transform.SetParent(host.transform, false);
            burst.ringT = ringGo.transform;
            burst.ringT.localScale = Vector3.one * 0.3f;
            burst.ringR = ringGo.AddComponent<SpriteRenderer>();
            burst.ringR.sprite = ring;
            burst.ringR.sortingLayerID = layerId;
            burst.ringR.sortingOrder = order;
            burst.ringR.color = color;

            // Debris.
            int count = 16;
            burst.particles = new Particle[count];
            for (int i = 0; i < count; i++)
            {
                // The angles are spread evenly around a full circle with up to ±0.2 rad of jitter.
                // With no jitter, debris 4 of 16 flies straight up (π/2).
                float angle = (i / (float)count) * Mathf.PI * 2f +
                    UnityEngine.Random.Range(-0.2f, 0.2f);
                float speed = UnityEngine.Random.Range(4f, 9f);
                GameObject p = new GameObject("p");
                p.transform.SetParent(host.transform, false);
                SpriteRenderer r = p.AddComponent<SpriteRenderer>();
                r.sprite = dot;
                r.sortingLayerID = layerId;
                r.sortingOrder = order;
                r.color = color;
                float s = UnityEngine.Random.Range(0.12f, 0.3f);
                p.transform.localScale = Vector3.one * s;
                burst.particles[i] = new Particle
                {
                    t = p.transform,
                    r = r,
                    vel = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * speed,
                    life = UnityEngine.Random.Range(0.3f, 0.55f),
                    startScale = s
                };
            }
        }

        // The ring sprite alone.
        public static Sprite RingSprite()
        {
            EnsureSprites();
            return ring;
        }

        private static void EnsureSprites()
        {
            if (dot == null)
            {
                // An inner radius of 0 makes a filled disc. The ring is a band from 0.82 to 1.0 of
                // the radius.
                dot = MakeSprite(32, 0f, 1f);
            }
            if (ring == null)
            {
                ring = MakeSprite(64, 0.82f, 1f);
            }
        }

        private static Sprite MakeSprite(int size, float inner, float outer)
        {
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            // Distances are divided by half so the edge of the texture is at 1. For a size of 64,
            // half is 31.5.
            float half = (size - 1) * 0.5f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float d = Mathf.Sqrt((x - half) * (x - half) +
                        (y - half) * (y - half)) / half;
                    float a = 0f;
                    if (d <= outer && d >= inner)
                    {
                        // Soft on both edges.
                        a = Mathf.Clamp01(Mathf.Min((outer - d) / 0.12f,
                            inner > 0f ? (d - inner) / 0.08f : 1f));
                    }
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            }
            tex.Apply();
            return Sprite.Create(
                tex,
                new Rect(0f, 0f, size, size),
                new Vector2(0.5f, 0.5f),
                size);
        }

        private void Update()
        {
            age += Time.deltaTime;
            bool any = false;

            for (int i = 0; i < particles.Length; i++)
            {
                Particle p = particles[i];
                if (age >= p.life)
                {
                    p.r.enabled = false;
                    continue;
                }
                any = true;
                float k = 1f - age / p.life;
                p.t.position += (Vector3)(p.vel * Time.deltaTime);
                // Written into the array because p is a copy. Scaling by (1 - 4·dt) slows the
                // debris, by about 6.7% per frame at 60 fps.
                particles[i].vel = p.vel * (1f - 4f * Time.deltaTime);
                p.t.localScale = Vector3.one * p.startScale * k;
                Color c = color;
                c.a = color.a * k;
                p.r.color = c;
            }

            if (age < ringLife)
            {
                any = true;
                float k = age / ringLife;
                ringT.localScale = Vector3.one *
                    Mathf.Lerp(0.3f, 3f, 1f - (1f - k) * (1f - k));
                Color c = color;
                c.a = color.a * (1f - k);
                ringR.color = c;
            }
            else
            {
                ringR.enabled = false;
            }

            // The host is destroyed only once every debris piece (at most 0.55 s) and the ring
            // (0.3 s) have ended.
            if (!any)
            {
                Destroy(gameObject);
            }
        }
    }
}
