/*
 * Harmony patches that apply the implants to the player's body only, identified through
 * PlayerCamera.main. Jump gains an air jump, impact force is scaled, breaking a building can drop
 * loot, every game save also saves implant state, and installed implants add their own moodles.
 */
using HarmonyLib;
using UnityEngine;

namespace ImplantsMod
{
	internal static class PlayerCheck
	{
		public static bool IsPlayer(Body body)
		{
			PlayerCamera cam = PlayerCamera.main;
			return cam != null && cam.body != null && cam.body == body;
		}
	}

	[HarmonyPatch(typeof(Body), "Jump")]
	internal static class JumpPatch
	{
		/// <summary>
		/// Private property getters are resolved once. If either one is missing, its wall-jump
		/// check is skipped.
		/// </summary>
		static readonly System.Reflection.MethodInfo wallLeft =
			AccessTools.PropertyGetter(typeof(Body), "canWalljumpLeft");
		static readonly System.Reflection.MethodInfo wallRight =
			AccessTools.PropertyGetter(typeof(Body), "canWalljumpRight");

		/// <summary>
		/// Returning true runs the original Jump unchanged; only when every check passes is the
		/// jump replaced by ImplantRuntime.AirJump. Triple-underscore parameters are Body fields
		/// injected by Harmony, and jumpCooldown is passed by ref so the air jump can set it.
		/// </summary>
		static bool Prefix(Body __instance, ref float ___jumpCooldown, bool ___movingAllowed, float ___timeSinceGrounded)
		{
			if (!ImplantState.Impulse)
			{
				return true;
			}
			if (!PlayerCheck.IsPlayer(__instance))
			{
				return true;
			}
			if (ImplantRuntime.AirJumpsLeft <= 0)
			{
				return true;
			}

			if (!Input.GetKeyDown(KeyBinds.GetBind("jump")))
			{
				return true;
			}
			if (!__instance.standing || ___jumpCooldown > 0f || __instance.forceWalk || !___movingAllowed)
			{
				return true;
			}
			if (__instance.grounded || __instance.currentClimbable != null)
			{
				return true;
			}
			// Within 0.11 s of leaving the ground the normal jump still applies, so no air jump is
			// spent there.
			if (___timeSinceGrounded <= 0.11f)
			{
				return true;
			}
			if (__instance.bodyAffect != null && __instance.bodyAffect.wasWater)
			{
				return true;
			}
			if (wallLeft != null && (bool)wallLeft.Invoke(__instance, null))
			{
				return true;
			}
			if (wallRight != null && (bool)wallRight.Invoke(__instance, null))
			{
				return true;
			}

			ImplantRuntime.AirJump(__instance, ref ___jumpCooldown);
			return false;
		}
	}

	[HarmonyPatch(typeof(Limb), "ImpactDamage")]
	internal static class ImpactPatch
	{
		/// <summary>
		/// Both reductions multiply. A force of 100 with a FallDamageMultiplier of 0.5, during an
		/// active dash, becomes 100 * 0.5 * 0.15 = 7.5.
		/// </summary>
		static void Prefix(Limb __instance, ref float force)
		{
			if (!PlayerCheck.IsPlayer(__instance.body))
			{
				return;
			}
			if (ImplantState.Impulse)
			{
				force = force * Plugin.FallDamageMultiplier.Value;
			}
			if (ImplantState.Spatial && ImplantRuntime.DashActive)
			{
				force = force * 0.15f;
			}
		}
	}

	[HarmonyPatch(typeof(BuildingEntity), "CheckDamage")]
	internal static class CratePatch
	{
		/// <summary>
		/// Runs before the damage check of any breakable building that is below 0.5 health.
		/// </summary>
		static void Prefix(BuildingEntity __instance)
		{
			if (__instance.indestructible || __instance.health >= 0.5f)
			{
				return;
			}
			CrateLoot.OnDestroyed(__instance);
		}
	}

	[HarmonyPatch(typeof(SaveSystem), "SaveGame")]
	internal static class SavePatch
	{
		static void Postfix()
		{
			ImplantState.Save();
		}
	}

	[HarmonyPatch(typeof(MoodleManager), "AddAllMoodles")]
	internal static class MoodlePatch
	{
		static void Prefix(MoodleManager __instance, Body ___body)
		{
			if (___body == null || !___body.alive)
			{
				return;
			}
			if (!ImplantState.Impulse && !ImplantState.Spatial && !ImplantState.Medical && !ImplantState.Quantum)
			{
				return;
			}
			Add(__instance, ImplantType.Impulse, ImplantState.Impulse, "effect_impulse");
			Add(__instance, ImplantType.Spatial, ImplantState.Spatial, "effect_spatial");
			Add(__instance, ImplantType.Medical, ImplantState.Medical, "effect_medical");
			Add(__instance, ImplantType.Quantum, ImplantState.Quantum, "effect_quantum");
		}

		static void Add(MoodleManager m, ImplantType type, bool active, string key)
		{
			if (!active)
			{
				return;
			}
			// The sprite is stored under the same key that is passed to AddMoodle, so the moodle
			// finds its icon. Without the dictionary or the sprite, the moodle is skipped.
			System.Collections.Generic.Dictionary<string, Sprite> icons = m.icons as System.Collections.Generic.Dictionary<string, Sprite>;
			if (icons == null)
			{
				return;
			}
			Sprite sprite = Assets.MoodleSprite(key + ".png");
			if (sprite == null)
			{
				return;
			}
			icons[key] = sprite;
			m.AddMoodle(0, key, Text.Name(type), Text.Description(type), false, false);
		}
	}
}
