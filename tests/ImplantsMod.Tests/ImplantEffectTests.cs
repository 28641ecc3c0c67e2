/*
 * Checks each implant effect through the frame loop: the test sets an implant flag or presses a
 * key, runs frames, then reads body, limb, camera and runtime state. It covers the impulse air
 * jump and softer landings, the dash with its blood cost and cooldown, medical healing of small
 * wounds only, the quantum teleport with its wall stop and cooldown, and the debug keys.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ImplantsMod.Tests
{
    public class ImplantEffectTests : GameTest
    {
        /// <summary>
        /// Drops the body from y 4.9 at x 10.5, gives it 90 frames (one and a half seconds) to
        /// land, and returns how much skin health the left leg lost from 100.
        /// </summary>
        float FallDamage()
        {
            Limb leg = LimbNamed("LeftLeg");
            leg.skinHealth = 100f;
            body.transform.position = new Vector3(10.5f, 4.9f, 0f);
            Engine.Run(90);
            return 100f - leg.skinHealth;
        }

        [Fact]
        public void ImpulseAirJumpSpendsAJumpAndStaminaAndLandingsHurtLess()
        {
            float plain = FallDamage();
            ImplantState.Impulse = true;
            // With impulse on, the same fall must cost the plain damage times the configured
            // multiplier, to three decimal places.
            Assert.Equal(plain * Plugin.FallDamageMultiplier.Value, FallDamage(), 3);
            Assert.True(plain > 0f);
            Assert.Equal(1, ImplantRuntime.AirJumpsLeft);

            body.transform.position = new Vector3(10.5f, 4.9f, 0f);
            // Only 10 frames into the drop, so the space press comes in mid-air and spends the air
            // jump.
            Engine.Run(10);
            Press(KeyCode.Space);
            Assert.Equal(0, ImplantRuntime.AirJumpsLeft);
            Assert.Equal(99f, body.stamina);
            Assert.True(body.rb.velocity.y > 0f);
            Engine.Run(120);
            Assert.Equal(1, ImplantRuntime.AirJumpsLeft);
        }

        [Fact]
        public void DashCostsBloodAndMovesTheBodyButNotWhileCoolingOrBelowMinBlood()
        {
            ImplantState.Spatial = true;
            Press(KeyCode.Mouse2);
            Assert.True(ImplantRuntime.DashActive);
            Assert.Equal(98f, body.blood);
            Engine.Run(20);
            Assert.True(body.transform.position.x > 15f);
            Assert.False(ImplantRuntime.DashActive);

            // A second press right after the dash falls in the cooldown, so blood stays at 98.
            Press(KeyCode.Mouse2);
            Assert.Equal(98f, body.blood);
            Engine.Run(90);
            // After 90 frames the cooldown is over, so the refusal at 59 blood comes from the
            // minimum-blood rule alone.
            body.blood = 59f;
            Press(KeyCode.Mouse2);
            Assert.False(ImplantRuntime.DashActive);
            Assert.Equal(59f, body.blood);
        }

        [Fact]
        public void MedicalHealsSmallWoundsOnly()
        {
            ImplantState.Medical = true;
            Limb small = LimbNamed("LeftArm"), torn = LimbNamed("RightArm"), bleeding = LimbNamed("Head");
            small.skinHealth = 80f; small.bleedAmount = 5f; small.pain = 10f;
            torn.skinHealth = 30f; torn.bleedAmount = 5f;
            bleeding.skinHealth = 80f; bleeding.bleedAmount = 20f;
            Engine.Run(60);
            // One second of healing takes skin from 80 to about 81.2, bleeding from 5 to about 4.2
            // and pain from 10 to about 9.5.
            Assert.InRange(small.skinHealth, 81.1f, 81.3f);
            Assert.InRange(small.bleedAmount, 4.1f, 4.3f);
            Assert.InRange(small.pain, 9.4f, 9.6f);
            // The torn arm at skin 30 and the head bleeding at 20 must stay exactly as set.
            Assert.Equal((30f, 5f), (torn.skinHealth, torn.bleedAmount));
            Assert.Equal((80f, 20f), (bleeding.skinHealth, bleeding.bleedAmount));
        }

        [Fact]
        public void QuantumTeleportsWithinRangeStopsBeforeAWallAndCoolsDown()
        {
            ImplantState.Quantum = true;
            // Aims the mouse at world point (40, 1.5), beyond the quantum range, so the jump must
            // be cut to the range.
            Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(40f, 1.5f, 0f));
            Press(Plugin.QuantumKey.Value);
            float x = body.transform.position.x;
            Assert.InRange(x, 10.5f + Plugin.QuantumRange.Value - 0.15f, 10.5f + Plugin.QuantumRange.Value);
            Assert.Equal(Plugin.QuantumPain.Value, LimbNamed("Head").pain);
            Assert.Equal(36.6f + Plugin.QuantumHeat.Value, body.temperature, 3);
            // The camera must be zoomed in, between ViewSize times one minus the zoom share and
            // 0.1 below ViewSize.
            Assert.InRange(Camera.main.orthographicSize, PlayerCamera.ViewSize * (1f - Plugin.QuantumZoom.Value), PlayerCamera.ViewSize - 0.1f);
            Press(Plugin.QuantumKey.Value);
            Assert.Equal(x, body.transform.position.x);

            Engine.Run(180);
            Assert.Equal(PlayerCamera.ViewSize, Camera.main.orthographicSize);
            // Fills column 18, rows 0 to 5, with blocks as a wall across the path, so the next
            // teleport must end short of it.
            for (int y = 0; y < 6; y++) WorldGeneration.world.blocks[18, y] = 1;
            Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(40f, 1.5f, 0f));
            Press(Plugin.QuantumKey.Value);
            Assert.InRange(body.transform.position.x, 17.5f, 18f);
        }

        [Fact]
        public void DebugKeysGiveEveryItemAndSwitchAllEffects()
        {
            Press(Plugin.DebugGiveKey.Value);
            string[] ids = { Plugin.ImpulseId, Plugin.SpatialId, Plugin.MedicalId, Plugin.QuantumId, Plugin.TumorBotId };
            Assert.Equal(ids, Object.FindObjectsOfType<Item>().Select(i => i.name));

            ImplantState.Medical = true;
            Press(Plugin.DebugEffectsKey.Value);
            // Medical is already on, so the key turns every effect on rather than flipping each
            // one.
            Assert.True(ImplantState.Impulse && ImplantState.Spatial && ImplantState.Medical && ImplantState.Quantum);
            Assert.True(Shown("Debug: all implant effects on"));
            Press(Plugin.DebugEffectsKey.Value);
            Assert.False(ImplantState.Impulse || ImplantState.Spatial || ImplantState.Medical || ImplantState.Quantum);
        }
    }
}
