using System;
using System.IO;
using System.Linq;
using GameHost;
using HarmonyLib;
using ImplantsMod;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImplantsMod.Tests
{
    /// <summary>
    /// Each test boots the stand-in game with the plug-in loaded as the loader loads it, in a
    /// folder of its own, and starts a new run on a fixed layer.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string Folder = Directory.CreateTempSubdirectory("implants").FullName;
        protected Body body;

        protected GameTest()
        {
            Boot();
            body = Host.StartRun(false, 1234);
            GramophoneConfig.SpawnChance.Value = 0f;
            Engine.Run(2);
        }

        /// <summary>Loads the plug-in anew, as a fresh start of the game does.</summary>
        protected void Boot()
        {
            Unload();
            Host.Boot(Folder);
        }

        /// <summary>Takes the loaded plug-in's patches and items away before it is loaded again.</summary>
        protected static void Unload()
        {
            new Harmony(Plugin.Guid).UnpatchAll(Plugin.Guid);
            Item.GlobalItems.Clear();
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        protected Limb LimbNamed(string name)
        {
            return body.limbs.First(l => l.name == name);
        }

        protected Item Give(string id)
        {
            return Utils.Create(id, body.transform.position, 0f).GetComponent<Item>();
        }

        /// <summary>Applies the item to the limb in the health panel and runs a frame.</summary>
        protected Item Apply(string id, string limb)
        {
            Item item = Give(id);
            item.info.useLimbAction(LimbNamed(limb), item);
            Engine.Step();
            return item;
        }

        protected static void Press(KeyCode key)
        {
            Input.Press(key);
            Engine.Step();
        }

        protected static bool Shown(string text)
        {
            return GUI.drawn.Contains(text);
        }

        /// <summary>What the game printed while the action ran.</summary>
        protected static string Printed(Action action)
        {
            var output = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(old);
            }
            return output.ToString();
        }
    }
}
