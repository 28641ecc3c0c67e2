// Stand-in for the game's program: starts the engine, loads the plug-in as the loader does, and
// makes runs (a player body with its limbs, its camera, a world layer, the minigame host).
using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

namespace GameHost
{
    public static class Host
    {
        static readonly string[] LimbNames = { "LeftLeg", "RightLeg", "DownTorso", "UpTorso", "Head", "LeftArm", "RightArm" };

        /// <summary>Persistent data and the config folder live under the folder.</summary>
        public static void Boot(string folder)
        {
            Engine.Reset();
            string root = Path.GetFullPath(folder);
            Application.persistentDataPath = Path.Combine(root, "save");
            Paths.ConfigPath = Path.Combine(root, "BepInEx", "config");
            Directory.CreateDirectory(Application.persistentDataPath);
            Chainloader.LoadPlugin(Path.Combine(AppContext.BaseDirectory, "ImplantsMod.dll"));
        }

        /// <summary>A new run, or the saved one; null when there is no saved run to load.</summary>
        public static Body StartRun(bool load, int seed = 0)
        {
            Vector2 position = WorldGeneration.Spawn;
            if (seed == 0) seed = new System.Random().Next(1, 100000);
            if (load && !SaveSystem.LoadGame(out seed, out position)) return null;
            Engine.LoadScene();
            SaveSystem.loadedRun = load;
            new GameObject("World").AddComponent<WorldGeneration>().NewLayer(seed);

            var player = new GameObject("Player");
            player.transform.position = position;
            Body body = player.AddComponent<Body>();
            var blank = Sprite.Create(new Texture2D(8, 8, TextureFormat.RGBA32, false), new Rect(0f, 0f, 8f, 8f), new Vector2(0.5f, 0.5f), 16f);
            for (int i = 0; i < LimbNames.Length; i++)
            {
                var part = new GameObject(LimbNames[i], typeof(SpriteRenderer));
                part.transform.SetParent(player.transform, false);
                part.transform.localPosition = new Vector3(0f, 0.25f * i, 0f);
                part.GetComponent<SpriteRenderer>().sprite = blank;
                Limb limb = part.AddComponent<Limb>();
                limb.body = body;
                limb.isLegLimb = LimbNames[i].EndsWith("Leg");
                limb.isHead = LimbNames[i] == "Head";
            }
            body.limbs = player.transform.GetComponentsInChildren<Limb>(true);
            player.AddComponent<MoodleManager>();
            new GameObject("Camera").AddComponent<PlayerCamera>().body = body;
            new GameObject("Minigames").AddComponent<MinigameBase>();
            return body;
        }

        /// <summary>A new layer of the world, with the body at its start.</summary>
        public static void NewLayer()
        {
            WorldGeneration.world.NewLayer(new System.Random().Next(1, 100000));
            Body body = PlayerCamera.main.body;
            body.transform.position = WorldGeneration.Spawn;
            body.rb.velocity = Vector2.zero;
        }
    }
}
