/*
 * Leaves fading ghost copies of a body's visible sprites behind it. Spawn copies each enabled
 * child SpriteRenderer that has a sprite into a new object with no parent, at the same world
 * position, rotation and scale, tints it with the given color and draws it one sorting order below
 * the source. Each ghost gets its own Afterimage, whose fields are filled in right after
 * AddComponent and before its first Update. Update then fades the alpha in a straight line over
 * life seconds and destroys the ghost.
 */
using UnityEngine;

namespace ImplantsMod
{
    public class Afterimage : MonoBehaviour
    {
        private SpriteRenderer spriteRenderer;
        private Color baseColor;
        private float life;
        private float age;

        public static void Spawn(Body body, float life, Color color)
        {
            SpriteRenderer[] source = body.GetComponentsInChildren<SpriteRenderer>(false);
            for (int i = 0; i < source.Length; i++)
            {
                SpriteRenderer item = source[i];
                if (item == null || !item.enabled || item.sprite == null)
                {
                    continue;
                }

                GameObject ghost = new GameObject("implant_afterimage");
                ghost.transform.position = item.transform.position;
                ghost.transform.rotation = item.transform.rotation;
                // The ghost has no parent, so copying the world (lossy) scale into localScale
                // keeps it the same size on screen as the source.
                ghost.transform.localScale = item.transform.lossyScale;

                SpriteRenderer sprite = ghost.AddComponent<SpriteRenderer>();
                sprite.sprite = item.sprite;
                sprite.flipX = item.flipX;
                sprite.flipY = item.flipY;
                sprite.sortingLayerID = item.sortingLayerID;
                // One order lower draws the ghost behind the sprite it copies when both are on the
                // same sorting layer.
                sprite.sortingOrder = item.sortingOrder - 1;
                sprite.color = color;

                Afterimage component = ghost.AddComponent<Afterimage>();
                component.spriteRenderer = sprite;
                component.baseColor = color;
                component.life = life;
            }
        }

        private void Update()
        {
            age += Time.deltaTime;
            // t is the fraction of life left. For example, with life 0.5 and age 0.25, t is 0.5
            // and the ghost's alpha is half of the alpha it was spawned with.
            float t = 1f - age / life;
            if (t <= 0f)
            {
                Destroy(gameObject);
                return;
            }
            Color c = baseColor;
            c.a = baseColor.a * t;
            spriteRenderer.color = c;
        }
    }
}
