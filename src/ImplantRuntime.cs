/*
 * Applies the effects of installed implants to a body from per-frame and fixed-step hooks. Tick
 * runs once a frame and does the following: handles the debug keys, refills air jumps on the
 * ground, counts down the dash, starts a dash or teleport on their keys, heals small wounds and
 * fades the zoom pulse. FixedTick overrides the body's velocity while a dash lasts, and ApplyZoom
 * narrows the camera while the pulse is above zero. All timers and counters are static and shared
 * by every body passed in, and Reset zeroes them.
 */
using UnityEngine;

namespace ImplantsMod
{
    /// <summary>
    /// Effects of the installed implants on the player's body: air jumps, dash, regeneration,
    /// teleport and its zoom pulse. Each works only while its implant is installed.
    /// </summary>
    public static class ImplantRuntime
    {
        /// <summary>
        /// Refilled from the config on the ground and decremented by AirJump, which does not test
        /// it, so any check that a jump is left belongs before that call.
        /// </summary>
        public static int AirJumpsLeft;
        /// <summary>
        /// True from TryDash until dashLeft runs out in Tick, and read by FixedTick every physics
        /// step.
        /// </summary>
        public static bool DashActive;
        static float dashLeft;
        /// <summary>
        /// Counted down every frame even below zero. Since TryDash only refuses above zero, a
        /// negative value just means ready.
        /// </summary>
        static float dashCooldown;
        static float quantumCooldown;
        /// <summary>
        /// Zoom pulse strength, 1 right after a teleport and falling to 0.
        /// </summary>
        static float zoomPulse;

        /// <summary>
        /// The dash countdown runs before a new dash can start, so a dash begun this frame keeps
        /// its full duration. The pulse fades before Teleport sets it, so a fresh pulse starts at
        /// exactly 1.
        /// </summary>
        public static void Tick(Body body, float dt)
        {
            TickDebug(body);
            // Jumps are refilled only while standing on the ground.
            if (ImplantState.Impulse && body.grounded)
            {
                AirJumpsLeft = Plugin.AirJumps.Value;
            }

            dashCooldown -= dt;
            if (DashActive)
            {
                dashLeft -= dt;
                // For example, dashLeft 0.05 and dt 0.1 give -0.05, so the dash ends this frame
                // and no afterimage spawns.
                DashActive = dashLeft > 0f;
                if (DashActive)
                {
                    Afterimage.Spawn(body, 0.25f, new Color(0.4f, 0.7f, 1f, 0.5f));
                }
            }
            if (ImplantState.Spatial && Input.GetKeyDown(Plugin.DashKey.Value))
            {
                TryDash(body);
            }

            if (ImplantState.Medical)
            {
                Regenerate(body, dt);
            }

            quantumCooldown -= dt;
            // The pulse fades out over about a third of a second.
            zoomPulse = Mathf.Max(0f, zoomPulse - dt * 3f);
            if (ImplantState.Quantum && Input.GetKeyDown(Plugin.QuantumKey.Value))
            {
                Teleport(body);
            }
        }

        public static void FixedTick(Body body)
        {
            if (!DashActive || body.rb == null)
            {
                return;
            }
            // Held at full speed in the facing direction, tilted up by the dash angle.
            float a = Plugin.DashAngle.Value * Mathf.PI / 180f;
            // For example, a 30 degree angle, speed 20 and facing -1 give a velocity of (-17.3,
            // 10).
            body.rb.velocity = new Vector2(body.facing * Mathf.Cos(a), Mathf.Sin(a)) * Plugin.DashSpeed.Value;
        }

        /// <summary>
        /// Replaces only the vertical velocity, scaled from jumpSpeed (10 with power 1.2 gives 12),
        /// and writes the caller's cooldown through the ref.
        /// </summary>
        public static void AirJump(Body body, ref float jumpCooldown)
        {
            AirJumpsLeft--;
            body.stamina = Mathf.Max(0f, body.stamina - Plugin.AirJumpStaminaCost.Value);
            body.rb.velocity = new Vector2(body.rb.velocity.x, body.jumpSpeed * Plugin.AirJumpPower.Value);
            // The same cooldown as the body's own jump.
            jumpCooldown = 0.25f;
        }

        static void TryDash(Body body)
        {
            // The blood cost is taken only after every check passes. For example, with a minimum
            // of 20, a cost of 10 and 25 blood, the dash starts and leaves 15, so the next one is
            // refused.
            if (dashCooldown > 0f || !body.alive || body.blood < Plugin.DashMinBlood.Value)
            {
                return;
            }
            body.blood -= Plugin.DashBloodCost.Value;
            DashActive = true;
            dashLeft = Plugin.DashDuration.Value;
            dashCooldown = Plugin.DashCooldown.Value;
        }

        static void Regenerate(Body body, float dt)
        {
            for (int i = 0; i < body.limbs.Length; i++)
            {
                Limb limb = body.limbs[i];
                // Only small wounds heal: enough skin left and little bleeding.
                if (limb.skinHealth < Plugin.SmallWoundSkinMin.Value || limb.bleedAmount > Plugin.SmallBleedMax.Value)
                {
                    continue;
                }
                // Rates are per second. For example, RegenSkin 5 at dt 0.02 adds 0.1 skin.
                limb.skinHealth = Mathf.Min(100f, limb.skinHealth + Plugin.RegenSkin.Value * dt);
                limb.bleedAmount = Mathf.Max(0f, limb.bleedAmount - Plugin.RegenBleed.Value * dt);
                limb.pain = Mathf.Max(0f, limb.pain - Plugin.RegenPain.Value * dt);
            }
        }

        static void Teleport(Body body)
        {
            Camera cam = Camera.main;
            WorldGeneration wg = WorldGeneration.world;
            // A missing camera skips the teleport, but a missing world only skips the block test
            // below, so the path then runs unobstructed.
            if (quantumCooldown > 0f || !body.alive || cam == null)
            {
                return;
            }
            Vector2 from = body.transform.position;
            Vector2 delta = (Vector2)cam.ScreenToWorldPoint(Input.mousePosition) - from;
            float dist = Mathf.Min(delta.magnitude, Plugin.QuantumRange.Value);
            // With the mouse exactly on the body, the direction is zero and dist is 0. The loop
            // then never runs, so the body stays put while the cooldown and costs still apply.
            Vector2 dir = delta.normalized;
            // Walks the line in small steps and stops on the last free point before a solid block.
            Vector2 to = from;
            // Because of the 0.1 steps, the landing point can fall up to 0.1 short of the target
            // in open space. For example, dist 1.05 ends about 1.0 along.
            for (float d = 0.1f; d <= dist; d += 0.1f)
            {
                Vector2 p = from + dir * d;
                if (wg != null && wg.GetBlock(wg.WorldToBlockPos(p)) != 0)
                {
                    break;
                }
                to = p;
            }
            body.transform.position = to;
            quantumCooldown = Plugin.QuantumCooldown.Value;
            body.temperature += Plugin.QuantumHeat.Value;
            // Pain goes to every limb flagged as head, so to none when no limb is.
            for (int i = 0; i < body.limbs.Length; i++)
            {
                if (body.limbs[i].isHead)
                {
                    body.limbs[i].pain += Plugin.QuantumPain.Value;
                }
            }
            // A chance of 0 or below never triggers.
            if (Random.value < Plugin.QuantumVomitChance.Value)
            {
                body.Vomit();
            }
            Color c = new Color(0.7f, 0.4f, 1f, 0.9f);
            Burst.Spawn(from, 0, 10, c);
            Burst.Spawn(to, 0, 10, c);
            Assets.PlayFirst("teleport", "implant_use");
            zoomPulse = 1f;
        }

        public static void ApplyZoom()
        {
            if (zoomPulse <= 0f)
            {
                return;
            }
            Camera cam = Camera.main;
            if (cam == null)
            {
                return;
            }
            // The camera sets its own size each frame, so narrowing it here never accumulates.
            cam.orthographicSize *= 1f - Plugin.QuantumZoom.Value * zoomPulse;
        }

        /// <summary>
        /// After this, no air jumps are left until a grounded Tick with Impulse refills them.
        /// </summary>
        public static void Reset()
        {
            AirJumpsLeft = 0;
            DashActive = false;
            dashLeft = 0f;
            dashCooldown = 0f;
            quantumCooldown = 0f;
            zoomPulse = 0f;
        }

        /// <summary>
        /// One key drops one item of each listed id a unit above the body. The other switches all
        /// four effect flags on, or all off if all were already on.
        /// </summary>
        static void TickDebug(Body body)
        {
            if (Input.GetKeyDown(Plugin.DebugGiveKey.Value))
            {
                Vector3 p = body.transform.position;
                string[] ids = { Plugin.ImpulseId, Plugin.SpatialId, Plugin.MedicalId, Plugin.QuantumId, Plugin.TumorBotId };
                for (int i = 0; i < ids.Length; i++)
                {
                    CrateLoot.Spawn(ids[i], new Vector2(p.x, p.y + 1f));
                }
                Hud.Toast("Debug: one of each item given");
            }
            if (Input.GetKeyDown(Plugin.DebugEffectsKey.Value))
            {
                // For example, with only Medical on, allOn is false and all four become true.
                bool allOn = ImplantState.Impulse && ImplantState.Spatial && ImplantState.Medical && ImplantState.Quantum;
                ImplantState.Impulse = ImplantState.Spatial = ImplantState.Medical = ImplantState.Quantum = !allOn;
                Hud.Toast(allOn ? "Debug: all implant effects off" : "Debug: all implant effects on");
            }
        }
    }
}
