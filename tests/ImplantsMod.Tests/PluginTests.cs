/*
 * Checks what the plugin does when it loads and how an implant is installed. Booting registers
 * five items, each with its English name and a description that ends with the intelligence it
 * needs. One engine step later, every item gets a limb action. The config file is rewritten
 * without comment lines, and any value the user wrote into it is loaded and kept. Installing on
 * the wrong part, or with too little intelligence, changes nothing, and without a minigame host an
 * install happens at once and cannot be repeated.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ImplantsMod.Tests
{
    public class PluginTests : GameTest
    {
        /// <summary>
        /// The path is rebuilt on every read from the current Folder, and the file name comes from
        /// Plugin.Guid.
        /// </summary>
        string ConfigFile { get { return Path.Combine(Folder, "BepInEx", "config", Plugin.Guid + ".cfg"); } }

        [Fact]
        public void LoadingRegistersTheItemsAttachesLimbActionsAndCleansTheConfig()
        {
            Boot();
            // Each tuple holds an id, an English name and the intelligence the description must
            // quote. The Medical entry's 7 is the requirement that INT 6 fails in a later test.
            var expected = new[] { ("implants_impulse", "Impulse Implant", 9), ("implants_spatial", "Spatial Implant", 11),
                ("implants_medical", "Medical Implant", 7), ("implants_quantum", "Quantum Implant", 14), ("implants_tumorbot", "Tumor Bot", 10) };
            // Both sides are sorted, so the order does not matter but any extra or missing id
            // fails the check.
            Assert.Equal(expected.Select(e => e.Item1).OrderBy(i => i), Item.GlobalItems.Keys.OrderBy(i => i));
            foreach (var (id, name, required) in expected)
            {
                Assert.Equal(name, Item.GlobalItems[id].displayName["EN"]);
                Assert.EndsWith(" Requires intelligence " + required + ".", Item.GlobalItems[id].description["EN"]);
                // Boot alone leaves limb actions unset; they appear only after the engine step
                // below.
                Assert.Null(Item.GlobalItems[id].useLimbAction);
            }
            UnityEngine.Engine.Step();
            Assert.All(Item.GlobalItems.Values, info => Assert.True(info.useLimbAction != null && info.usableOnLimb && !info.usableWithLMB));

            string[] lines = File.ReadAllLines(ConfigFile);
            // Cleaning removes every line that starts with #, but every setting line with " = " is
            // still written.
            Assert.DoesNotContain(lines, l => l.StartsWith("#"));
            Assert.Equal(62, lines.Count(l => l.Contains(" = ")));
            Assert.Contains("[gram]", lines);
            Assert.Contains("weight = 2", lines);
        }

        [Fact]
        public void AValueTheUserWroteIntoTheConfigIsUsed()
        {
            // This is written before Boot, so the loaded values come from the file and not from
            // the defaults.
            File.WriteAllText(ConfigFile, "[req]\nimp = 3\n[spt]\nkey = F\n");
            Boot();
            Assert.Equal(3, Requirements.Impulse.Value);
            Assert.Equal(UnityEngine.KeyCode.F, Plugin.DashKey.Value);
            // The description is built from the loaded requirement, so it quotes 3 instead of the
            // default 9.
            Assert.EndsWith("Requires intelligence 3.", Item.GlobalItems[Plugin.ImpulseId].description["EN"]);
            // The rewrite after boot keeps the user's value.
            Assert.Contains("imp = 3", File.ReadAllLines(ConfigFile));
        }

        [Fact]
        public void UsingAnImplantOrTheBotDirectlyShowsItsHint()
        {
            Item implant = Give(Plugin.SpatialId);
            implant.info.useAction(body, implant);
            UnityEngine.Engine.Step();
            Assert.True(Shown(Text.UseHint()));
            Item bot = Give(Plugin.TumorBotId);
            bot.info.useAction(body, bot);
            UnityEngine.Engine.Step();
            Assert.True(Shown(Text.TumorBotHint()));
            Assert.True(implant != null && bot != null);
        }

        [Fact]
        public void AWrongPartOrTooLittleIntelligenceInstallsNothing()
        {
            Item item = Apply(Plugin.ImpulseId, "Head");
            Assert.True(Shown("This implant goes into the legs"));
            // INT 6 is one below Medical's 7, which gives the exact refusal message.
            body.skills.INT = 6;
            Item second = Apply(Plugin.MedicalId, "UpTorso");
            Assert.True(Shown("Not enough intelligence: 7 needed, you have 6"));
            Assert.False(ImplantState.Impulse || ImplantState.Medical);
            Assert.True(item != null && second != null);
            // Skin health is still 100, so a refusal makes no wound.
            Assert.Equal(100f, LimbNamed("UpTorso").skinHealth);
        }

        [Fact]
        public void WithNoMinigameHostAnImplantInstallsAtOnceAndOnlyOnce()
        {
            // Destroying the host and stepping once makes the install take the immediate path.
            UnityEngine.Object.Destroy(MinigameBase.main.gameObject);
            UnityEngine.Engine.Step();
            body.skills.INT = 11;
            Item item = Apply(Plugin.SpatialId, "DownTorso");
            Limb torso = LimbNamed("DownTorso");
            Assert.True(ImplantState.Spatial);
            Assert.True(Shown("Installed: Spatial Implant"));
            // The consumed item compares equal to null through Unity's destroyed-object equality.
            Assert.True(item == null);
            // An install wounds the limb: bleed 6, skin health 85, pain 10.
            Assert.Equal((6f, 85f, 10f), (torso.bleedAmount, torso.skinHealth, torso.pain));

            Item second = Apply(Plugin.SpatialId, "DownTorso");
            Assert.True(Shown("Already installed: Spatial Implant"));
            Assert.True(second != null);
            // Bleeding stays at 6, so a refused second install makes no second wound.
            Assert.Equal(6f, torso.bleedAmount);
        }
    }
}
