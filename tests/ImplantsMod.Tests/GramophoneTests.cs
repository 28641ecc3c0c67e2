/*
 * Checks how the gramophone spawns, is saved and acts. With spawn chance 1 a new layer places
 * exactly one on a floor within walking range and writes its spot to a text file; with chance 0
 * none appears and the file is gone. A loaded run restores the saved position. A body that stays
 * near hears the configured beeps and dies, while one that walks away lives and hears the music
 * fade.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using GameHost;
using UnityEngine;
using Xunit;

namespace ImplantsMod.Tests
{
    public class GramophoneTests : GameTest
    {
        static string SpotFile { get { return Path.Combine(Application.persistentDataPath, "implants_gramophone.txt"); } }

        [Fact]
        public void ANewLayerGetsAGramophoneOnAFloorWithChanceOneAndNoneWithChanceZero()
        {
            GramophoneConfig.SpawnChance.Value = 1f;
            Host.NewLayer();
            Engine.Run(100);
            Assert.Single(GramophoneEntity.All);
            // The spot file holds x and y as two space-separated numbers in invariant culture.
            float[] spot = File.ReadAllText(SpotFile).Split(' ').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            WorldGeneration wg = WorldGeneration.world;
            Vector2Int cell = wg.WorldToBlockPos(new Vector3(spot[0], spot[1], 0f));
            // The cell at the spot is empty and the one below it is not, so the gramophone stands
            // on a floor.
            Assert.Equal(0, wg.GetBlock(cell));
            Assert.NotEqual(0, wg.GetBlock(new Vector2Int(cell.x, cell.y - 1)));
            // The Manhattan distance from (10.5, 1) must lie between 8.75 and the configured
            // maximum walk distance.
            Assert.InRange(Mathf.Abs(spot[0] - 10.5f) + Mathf.Abs(spot[1] - 1f), 70f / 8f, GramophoneConfig.MaxWalkDistance.Value);

            GramophoneConfig.SpawnChance.Value = 0f;
            Host.NewLayer();
            Engine.Run(100);
            Assert.Empty(GramophoneEntity.All);
            Assert.False(File.Exists(SpotFile));
        }

        [Fact]
        public void ALoadedRunBringsTheGramophoneBackAndANewRunDoesNot()
        {
            GramophoneConfig.SpawnChance.Value = 1f;
            Engine.Run(100);
            Vector3 placed = Assert.Single(GramophoneEntity.All).transform.position;
            SaveSystem.SaveGame();
            GramophoneConfig.SpawnChance.Value = 0f;
            // Spawn chance is 0 here, so any gramophone after loading can only come from the save.
            Host.StartRun(true);
            Engine.Run(100);
            Assert.Equal(placed, Assert.Single(GramophoneEntity.All).transform.position);

            Host.StartRun(false);
            Engine.Run(100);
            Assert.Empty(GramophoneEntity.All);
            Assert.False(File.Exists(SpotFile));
        }

        [Fact]
        public void ABodyWithinTheRadiusHearsTheBeepsThenSelfDestructs()
        {
            GramophoneEntity g = GramophoneEntity.Create(new Vector2(14f, 1.5f), WorldGeneration.world.worldGrid.transform);
            string printed = Printed(() => Engine.Run(60 * 5));
            // 300 frames are five seconds at 60 frames a second, and each beep shows as one logged
            // line that starts with the beep clip's name.
            Assert.Equal(GramophoneConfig.Beeps.Value, printed.Split('\n').Count(l => l.StartsWith("[Sound] plays gramophone_beep")));
            Assert.False(body.alive);
        }

        [Fact]
        public void ABodyThatLeavesFirstIsSparedAndTheMusicIsLouderNearer()
        {
            GramophoneEntity g = GramophoneEntity.Create(new Vector2(14f, 1.5f), WorldGeneration.world.worldGrid.transform);
            AudioSource music = g.GetComponentsInChildren<AudioSource>(true)[0];
            Engine.Run(30);
            float near = music.volume;
            // At x 28.5 the body is 14.5 units from the gramophone at x 14.
            body.transform.position = new Vector3(28.5f, 1f, 0f);
            Engine.Run(300);
            Assert.True(body.alive);
            Assert.True(near > music.volume && music.volume > 0f);
        }
    }
}
