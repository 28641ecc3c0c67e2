/*
 * Runs an implant-install drag minigame by taking over the game's ShrapnelMinigame. Begin creates
 * an instance, records a ChipState for it in a weak table, then starts it through MinigameBase.
 * The Harmony prefixes on Start and Update check Owns: for recorded instances they run Start or
 * Tick and skip the game's method, and any other shrapnel minigame runs as normal. Tick picks up
 * the chip on a click, moves it with the hand, calls Slip when the hand moves too fast, and on
 * release either finishes the install or sends the chip back to Home. The postfixes change the
 * guide text for recorded instances and stop the drag sound whenever any minigame ends.
 */
using System.Collections.Generic;
using HarmonyLib;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ImplantsMod
{
    // Per-chip progress, attached to the game's own ShrapnelMinigame so the
    // game drives the whole thing through its grip API.
    public class ChipState
    {
        public ImplantType Type;
        public Limb Limb;
        public Item Item;

        public RectTransform Chip;
        public RectTransform Target;
        public Image TargetImage;
        public bool Held;
        public bool Done;
        /// <summary>
        /// The gap between the chip and the hand at the moment of the grab, so the chip keeps its
        /// grab point under the hand instead of snapping its centre to it.
        /// </summary>
        public Vector2 Offset;
        public Vector2 Home;
        public float Age;
    }

    public static class ChipGame
    {
        /// <summary>
        /// The weak table keeps an entry only as long as its minigame object is alive, so states
        /// need no explicit removal.
        /// </summary>
        private static readonly ConditionalWeakTable<ShrapnelMinigame, ChipState> states =
            new ConditionalWeakTable<ShrapnelMinigame, ChipState>();

        private const string ScreenId = "Special/ShrapnelMinigame";

        public static void Begin(ImplantType type, Limb limb, Item item)
        {
            MinigameBase host = MinigameBase.main;
            if (host == null)
            {
                return;
            }
            ShrapnelMinigame game = new ShrapnelMinigame(limb, false);
            ChipState state = new ChipState { Type = type, Limb = limb, Item = item };
            // Recorded before the minigame is started, so patched Start and Update calls on this
            // instance already find their state.
            states.Add(game, state);
            host.StartMinigame(game, item);
        }

        public static bool Owns(ShrapnelMinigame mg, out ChipState s)
        {
            return states.TryGetValue(mg, out s);
        }

        // Target position per limb, plus a configurable nudge.
        private static Vector2 TargetFor(Limb limb)
        {
            Vector2 basePos;
            // UpTorso and DownTorso have their own spots and every other limb shares one. With a
            // config nudge of (10, 0), UpTorso gives (-104, 142).
            if (limb.name == "UpTorso")
            {
                basePos = new Vector2(-114f, 142f);
            }
            else if (limb.name == "DownTorso")
            {
                basePos = new Vector2(-114f, -29f);
            }
            else
            {
                basePos = new Vector2(-188f, -193f);
            }
            return basePos +
                new Vector2(Plugin.ChipTargetX.Value, Plugin.ChipTargetY.Value);
        }

        public static void Start(ChipState s)
        {
            MinigameBase host = MinigameBase.main;
            host.CreateScreen(ScreenId);
            // The screen created just above is the parent of everything this method adds.
            Transform scene = host.spawnedMiniGame.transform;

            if (Plugin.DumpMinigame.Value)
            {
                for (int i = 0; i < scene.childCount; i++)
                {
                    Transform c = scene.GetChild(i);
                    RectTransform r = c as RectTransform;
                    Plugin.Log.LogInfo("Minigame child " + i + " " + c.name +
                        " active=" + c.gameObject.activeSelf +
                        (r != null ? " pos=" + r.anchoredPosition + " size=" +
                            r.sizeDelta : ""));
                }
            }

            // Hide the first children the game laid out itself. Everything
            // below is created by the mod.
            for (int i = 0; i < 5 && i < scene.childCount; i++)
            {
                scene.GetChild(i).gameObject.SetActive(false);
            }

            GameObject targetGo = new GameObject("implant_target",
                typeof(RectTransform), typeof(Image));
            targetGo.transform.SetParent(scene, false);
            s.Target = targetGo.GetComponent<RectTransform>();
            s.Target.anchoredPosition = TargetFor(s.Limb);
            s.TargetImage = targetGo.GetComponent<Image>();
            Sprite tsprite = Assets.MoodleSprite("target.png");
            if (tsprite != null)
            {
                s.TargetImage.sprite = tsprite;
                s.Target.sizeDelta = new Vector2(tsprite.rect.width,
                    tsprite.rect.height) * Plugin.TargetScale.Value;
                s.TargetImage.color = Color.white;
            }
            else
            {
                // Without target.png, a blue-tinted 120-unit ring is used instead.
                s.TargetImage.sprite = Burst.RingSprite();
                s.Target.sizeDelta = new Vector2(120f, 120f);
                s.TargetImage.color = new Color(0.3f, 0.65f, 1f, 0.9f);
            }
            // The target ignores raycasts so it can never show up in uiCasts in place of the chip.
            s.TargetImage.raycastTarget = false;

            GameObject chipGo = new GameObject("implant_chip",
                typeof(RectTransform), typeof(Image));
            chipGo.transform.SetParent(scene, false);
            s.Chip = chipGo.GetComponent<RectTransform>();
            Image chipImage = chipGo.GetComponent<Image>();
            Sprite sprite = Assets.MoodleSprite("chip.png");
            chipImage.sprite = sprite;
            // The chip must be a raycast target, or it would never appear in uiCasts and could not
            // be grabbed.
            chipImage.raycastTarget = true;
            float scale = Plugin.ChipScale.Value;
            s.Chip.sizeDelta = sprite != null
                ? new Vector2(sprite.rect.width * scale, sprite.rect.height * scale)
                : new Vector2(120f, 140f);

            // Parked beside the target, not underneath it.
            s.Home = new Vector2(300f, -230f);
            s.Chip.anchoredPosition = s.Home;
        }

        // Called in place of the original method.
        public static void Tick(ChipState s, List<RaycastResult> uiCasts)
        {
            if (s.Done || s.Chip == null)
            {
                return;
            }
            MinigameBase host = MinigameBase.main;

            // Unscaled time keeps counting even if the game's time scale is changed.
            s.Age += Time.unscaledDeltaTime;

            if (!s.Held)
            {
                if (!host.handStartedClicking || uiCasts == null)
                {
                    return;
                }
                for (int i = 0; i < uiCasts.Count; i++)
                {
                    if (uiCasts[i].gameObject == s.Chip.gameObject)
                    {
                        s.Held = true;
                        // For example, a chip at (300, -230) grabbed with the hand at (280, -200)
                        // keeps an offset of (20, -30).
                        s.Offset = s.Chip.anchoredPosition - host.handPos;
                        return;
                    }
                }
                return;
            }

            s.Chip.anchoredPosition = host.handPos + s.Offset;
            // The drag sound plays only while the hand moves faster than 0.5.
            if (host.handVelocity.magnitude > 0.5f)
            {
                Assets.PlayDrag();
            }
            else
            {
                Assets.StopDrag();
            }

            // The speed check comes after the chip has moved. Going over ChipMaxSpeed drops the
            // chip and hurts the limb.
            if (host.handVelocity.magnitude > Plugin.ChipMaxSpeed.Value)
            {
                Slip(s, host);
                return;
            }

            if (host.handStoppedClicking)
            {
                s.Held = false;
                Assets.StopDrag();
                float dist = (s.Chip.anchoredPosition -
                    s.Target.anchoredPosition).magnitude;
                // With a radius of 40, a release 30 units from the target's centre installs the
                // chip.
                if (dist <= Plugin.ChipTargetRadius.Value)
                {
                    // Done makes every later Tick return at once, so the install runs only once.
                    s.Done = true;
                    Plugin.FinishInstall(s.Type, s.Limb, s.Item);
                    host.EndMinigame();
                }
                else
                {
                    s.Chip.anchoredPosition = s.Home;
                }
            }
        }

        // Slipping the chip tears the wound open.
        private static void Slip(ChipState s, MinigameBase host)
        {
            s.Held = false;
            Assets.StopDrag();
            host.ForceUngrab();
            s.Chip.anchoredPosition = s.Home;

            Limb limb = s.Limb;
            // Skin health loses 4 to 6 and never goes below zero. Bleeding grows by 0.4 to 1 and
            // pain by 9 to 16.
            limb.skinHealth = Mathf.Max(0f, limb.skinHealth -
                UnityEngine.Random.Range(4f, 6f));
            limb.bleedAmount += UnityEngine.Random.Range(0.4f, 1f);
            limb.pain += UnityEngine.Random.Range(9f, 16f);
            if (limb.body != null)
            {
                limb.body.DoGoreSound();
            }
        }
    }

    [HarmonyPatch(typeof(ShrapnelMinigame), "Start")]
    internal static class ChipStartPatch
    {
        private static bool Prefix(ShrapnelMinigame __instance)
        {
            ChipState s;
            if (!ChipGame.Owns(__instance, out s))
            {
                // Returning true runs the game's own Start for minigames this mod did not create.
                return true;
            }
            ChipGame.Start(s);
            return false;
        }
    }

    [HarmonyPatch(typeof(ShrapnelMinigame), "Update")]
    internal static class ChipUpdatePatch
    {
        private static bool Prefix(ShrapnelMinigame __instance,
            List<RaycastResult> uiCasts)
        {
            ChipState s;
            if (!ChipGame.Owns(__instance, out s))
            {
                return true;
            }
            ChipGame.Tick(s, uiCasts);
            // False skips the game's Update, so only Tick drives a chip minigame.
            return false;
        }
    }

    // The instruction text shares the method with shrapnel; rewrite it.
    [HarmonyPatch(typeof(ShrapnelMinigame), "GuideLocaleString")]
    internal static class ChipGuidePatch
    {
        private static void Postfix(ShrapnelMinigame __instance, ref string __result)
        {
            ChipState s;
            if (ChipGame.Owns(__instance, out s))
            {
                // The shrapnel guide text is replaced only for chip minigames.
                __result = "Carefully carry the chip to the marked spot and " +
                    "release it. Fast movement tears the wound.";
            }
        }
    }

    // Silence the drag loop however the minigame ends.
    [HarmonyPatch(typeof(MinigameBase), "EndMinigame")]
    internal static class ChipEndPatch
    {
        private static void Postfix()
        {
            // Runs after every EndMinigame, whichever minigame ends, so the drag sound never keeps
            // playing.
            Assets.StopDrag();
        }
    }
}
