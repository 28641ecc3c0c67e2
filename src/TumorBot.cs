using UnityEngine;

namespace ImplantsMod
{
    /// <summary>
    /// Works on one infected limb at a time while the body sleeps. The infection is gone at the
    /// end, and a wound remains as an implant leaves one.
    /// </summary>
    public static class TumorBot
    {
        static Limb limb;
        static float left;

        public static void Apply(Limb target, Item item)
        {
            if (target == null || item == null) return;
            // Requirements.Check shows its own message on failure.
            if (!Requirements.Check(target.body, Requirements.TumorBot.Value)) return;
            if (limb != null)
            {
                Hud.Toast(Text.TumorBotBusy());
                return;
            }
            if (target.infection <= 0f)
            {
                Hud.Toast(Text.TumorBotNoInfection());
                return;
            }
            limb = target;
            left = TumorBotConfig.WorkTime.Value;
            target.body.sleeping = true;
            Object.Destroy(item.gameObject);
            Hud.Toast(Text.TumorBotStarted());
        }

        public static void Tick(Body body, float dt)
        {
            KeyCode key = Plugin.DebugInfectKey.Value;
            if (key != KeyCode.None && Input.GetKeyDown(key) && body.limbs.Length > 0)
            {
                Limb infected = body.limbs[Random.Range(0, body.limbs.Length)];
                infected.infection = 100f;
                Hud.Toast("Debug: infected " + infected.name);
            }
            if (limb == null) return;
            left -= dt;
            if (left > 0f) return;
            limb.infection = 0f;
            limb.bleedAmount += Plugin.ImplantBleed.Value;
            limb.skinHealth = Mathf.Max(0f, limb.skinHealth - Plugin.ImplantSkinDamage.Value);
            limb.pain += Plugin.ImplantPain.Value;
            if (limb.body != null) limb.body.sleeping = false;
            limb = null;
            Hud.Toast(Text.TumorBotDone());
        }

        public static void Draw()
        {
            if (limb == null) return;
            // Ten steps, so the bar changes only every tenth of the working time.
            int done = Mathf.Clamp(10 - Mathf.RoundToInt(10f * left / Mathf.Max(0.01f, TumorBotConfig.WorkTime.Value)), 0, 10);
            GUI.Label(new Rect(0f, 100f, Screen.width, 30f),
                Text.TumorBotName() + " [" + new string('#', done) + new string('-', 10 - done) + "] " + limb.name);
        }

        public static void Reset()
        {
            limb = null;
            left = 0f;
        }
    }
}
