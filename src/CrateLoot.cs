/*
 * Decides whether a destroyed building drops an implant item, rolling once per building instance.
 * The building id is matched against comma-separated keywords, then a chance roll is made, and one
 * item is picked from a pool and thrown out of the building. An implant that is already installed
 * is left out of the pool unless duplicates are allowed, and the tumor bot is added as many times
 * as its rounded weight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ImplantsMod
{
    public static class CrateLoot
    {
        /// <summary>
        /// Instance IDs already rolled, so repeat destroy calls for the same building roll only
        /// once. The set is emptied past 4096 entries to keep it from growing.
        /// </summary>
        private static readonly HashSet<int> rolled = new HashSet<int>();

        public static void OnDestroyed(BuildingEntity building)
        {
            if (rolled.Count > 4096)
            {
                rolled.Clear();
            }
            if (!rolled.Add(building.GetInstanceID()))
            {
                return;
            }

            string id = (building.id ?? string.Empty).ToLowerInvariant();
            if (Plugin.LogBuildings.Value)
            {
                Plugin.Log.LogInfo("Building destroyed: " + id);
            }
            if (!Matches(id))
            {
                return;
            }
            // With a DropChance of 0.25, about a quarter of the matching buildings drop something.
            if (UnityEngine.Random.value > Plugin.DropChance.Value)
            {
                return;
            }

            // Candidate items; the tumor bot is weighted.
            List<string> pool = new List<string>();
            if (Plugin.AllowDuplicateDrops.Value || !ImplantState.Impulse)
            {
                pool.Add(Plugin.ImpulseId);
            }
            if (Plugin.AllowDuplicateDrops.Value || !ImplantState.Spatial)
            {
                pool.Add(Plugin.SpatialId);
            }
            if (Plugin.AllowDuplicateDrops.Value || !ImplantState.Medical)
            {
                pool.Add(Plugin.MedicalId);
            }
            if (Plugin.AllowDuplicateDrops.Value || !ImplantState.Quantum)
            {
                pool.Add(Plugin.QuantumId);
            }
            // For example, a weight of 2 with all four implants in the pool makes 6 entries, so
            // the tumor bot is picked 2 times in 6. A weight of zero or less adds none.
            int weight = Mathf.RoundToInt(TumorBotConfig.DropWeight.Value);
            for (int i = 0; i < weight; i++)
            {
                pool.Add(Plugin.TumorBotId);
            }
            // The pool is empty only when every implant is installed, duplicates are off and the
            // tumor bot weight rounds to zero or less.
            if (pool.Count == 0)
            {
                return;
            }

            Vector3 pos = building.transform.position;
            Spawn(pool[UnityEngine.Random.Range(0, pool.Count)],
                new Vector2(pos.x, pos.y));
        }

        public static void Spawn(string itemId, Vector2 position)
        {
            GameObject go = Utils.Create(itemId, position, 0f);
            if (go == null)
            {
                Plugin.Log.LogWarning("Could not create item " + itemId);
                return;
            }
            Rigidbody2D rb = go.GetComponent<Rigidbody2D>();
            if (rb != null)
            {
                // The item gets a small sideways speed and an upward toss.
                rb.velocity = new Vector2(
                    UnityEngine.Random.Range(-2f, 2f),
                    UnityEngine.Random.Range(1f, 4f));
            }
        }

        private static bool Matches(string id)
        {
            // A keyword matches anywhere inside the lowercased id: "crate, box" matches
            // "woodcrate_big". Empty entries are skipped.
            string[] keywords = Plugin.CrateKeywords.Value.Split(',');
            for (int i = 0; i < keywords.Length; i++)
            {
                string k = keywords[i].Trim().ToLowerInvariant();
                if (k.Length > 0 && id.Contains(k))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
