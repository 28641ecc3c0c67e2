/*
 * Checks crate drops, save and new-run handling of the implant flags, and the status moodles. Each
 * test sets config values and implant flags directly, breaks buildings or starts runs, and then
 * counts live items or inspects the state.
 */
using System.IO;
using System.Linq;
using GameHost;
using UnityEngine;
using Xunit;

namespace ImplantsMod.Tests
{
    public class RunTests : GameTest
    {
        /// <summary>
        /// These are the names of all live Item objects, so each drop shows up as one more entry.
        /// </summary>
        static string[] Items()
        {
            return Object.FindObjectsOfType<Item>().Select(i => i.name).ToArray();
        }

        static BuildingEntity Break(string id)
        {
            // Damage equal to the building's full health breaks it whatever its id is.
            var building = new GameObject("Building").AddComponent<BuildingEntity>();
            building.id = id;
            building.Damage(building.health);
            return building;
        }

        [Fact]
        public void BreakingACrateDropsOneItemOnceAndOtherBuildingsNone()
        {
            // A chance of 1 makes a drop certain, so the result depends only on whether the id
            // counts as a crate.
            Plugin.DropChance.Value = 1f;
            BuildingEntity crate = Break("Wooden_Crate_2");
            // Checking damage again on the already broken crate must not drop a second item.
            crate.CheckDamage();
            Engine.Step();
            Assert.Single(Items());
            Assert.True(crate == null);
            // A Wall drops nothing, and with chance 0 neither does a box, so the count stays at
            // one.
            Break("Wall");
            Plugin.DropChance.Value = 0f;
            Break("box");
            Assert.Single(Items());
        }

        [Fact]
        public void WithDupesOffInstalledImplantsAreLeftOutOfThePool()
        {
            Plugin.DropChance.Value = 1f;
            Plugin.AllowDuplicateDrops.Value = false;
            // With the bot's weight at 0 and three implants installed, only Quantum is left in the
            // pool, so five breaks give five Quantum items.
            TumorBotConfig.DropWeight.Value = 0f;
            ImplantState.Impulse = ImplantState.Spatial = ImplantState.Medical = true;
            for (int i = 0; i < 5; i++) Break("crate");
            Assert.Equal(Enumerable.Repeat(Plugin.QuantumId, 5), Items());
            // With Quantum installed too the pool is empty, and the break drops nothing.
            ImplantState.Quantum = true;
            Break("crate");
            Assert.Equal(5, Items().Length);
        }

        [Fact]
        public void SavingAndLoadingKeepsTheImplantsAndANewRunClearsThem()
        {
            ImplantState.Medical = ImplantState.Quantum = true;
            SaveSystem.SaveGame();
            // Impulse is set after the save, so continuing the run restores only Medical and
            // Quantum.
            ImplantState.Impulse = true;
            Host.StartRun(true);
            Engine.Run(2);
            Assert.True(ImplantState.Medical && ImplantState.Quantum);
            Assert.False(ImplantState.Impulse);

            // A fresh run clears every flag and deletes the state file.
            Host.StartRun(false);
            Engine.Run(2);
            Assert.False(ImplantState.Medical || ImplantState.Quantum);
            Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "implants_state.txt")));
        }

        [Fact]
        public void EachInstalledImplantShowsItsMoodle()
        {
            ImplantState.Impulse = ImplantState.Quantum = true;
            // One step lets the moodles appear: one per installed implant, in implant order, each
            // with a 32-pixel-wide icon.
            Engine.Step();
            var moodles = body.GetComponent<MoodleManager>().moodles;
            Assert.Equal(new[] { "effect_impulse", "effect_quantum" }, moodles.Select(m => m.key));
            Assert.Equal(new[] { Text.Name(ImplantType.Impulse), Text.Name(ImplantType.Quantum) }, moodles.Select(m => m.name));
            Assert.Equal(Text.Description(ImplantType.Quantum), moodles[1].description);
            Assert.All(moodles, m => Assert.Equal(32f, m.icon.rect.width));
        }
    }
}
