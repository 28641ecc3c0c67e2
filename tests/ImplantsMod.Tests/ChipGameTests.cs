/*
 * Plays the chip minigame through the frame loop by steering the minigame's hand and pressing or
 * releasing it, with one Engine.Step per change. A slow carry released on the target must install
 * the medical implant and close the game. A fast drag must leave the chip at home and hurt the
 * torso, and an off-target release must send it home without installing.
 */
using UnityEngine;
using Xunit;

namespace ImplantsMod.Tests
{
    public class ChipGameTests : GameTest
    {
        static readonly Vector2 Home = new Vector2(300f, -230f);
        static MinigameBase Minigames { get { return MinigameBase.main; } }
        /// <summary>
        /// The chip is read as the seventh child of the spawned game, and the first test checks its
        /// name, so a changed child order fails there first.
        /// </summary>
        static RectTransform Chip { get { return (RectTransform)Minigames.spawnedMiniGame.transform.GetChild(6); } }

        static void MoveHand(float x, float y, int frames)
        {
            Vector2 from = Minigames.hand;
            for (int i = 1; i <= frames; i++)
            {
                // Because i starts at 1, the first frame already moves and the last frame lands
                // exactly on the target. From (300, -230) to (-114, 142) in 200 frames is about
                // 2.8 units a frame, while 100 units in 5 frames is 20.
                Minigames.hand = from + (new Vector2(x, y) - from) * (i / (float)frames);
                Engine.Step();
            }
        }

        static void Hand(bool down)
        {
            Minigames.handDown = down;
            Engine.Step();
        }

        [Fact]
        public void CarryingTheChipSlowlyOntoTheTargetInstallsTheImplant()
        {
            Apply(Plugin.MedicalId, "UpTorso");
            string guide = "Carefully carry the chip to the marked spot and release it. Fast movement tears the wound.";
            Assert.Equal(guide, Minigames.guide);
            Assert.True(Shown(guide));
            Assert.Equal("implant_chip", Chip.name);

            MoveHand(Home.x, Home.y, 5);
            Hand(true);
            MoveHand(-114f, 142f, 200);
            Assert.False(ImplantState.Medical);
            Hand(false);
            Assert.True(ImplantState.Medical);
            Assert.True(Minigames.spawnedMiniGame == null);
        }

        [Fact]
        public void AFastMoveSlipsAndAReleaseAwayFromTheTargetSendsTheChipHome()
        {
            Apply(Plugin.MedicalId, "UpTorso");
            Limb torso = LimbNamed("UpTorso");
            MoveHand(Home.x, Home.y, 5);
            Hand(true);
            MoveHand(200f, -230f, 5);
            Assert.Equal(Home, Chip.anchoredPosition);
            Assert.True(torso.skinHealth < 100f && torso.bleedAmount > 0f && torso.pain > 0f);
            Hand(false);

            MoveHand(Home.x, Home.y, 40);
            Hand(true);
            MoveHand(100f, -100f, 100);
            Assert.NotEqual(Home, Chip.anchoredPosition);
            Hand(false);
            Assert.Equal(Home, Chip.anchoredPosition);
            Assert.False(ImplantState.Medical);
        }
    }
}
