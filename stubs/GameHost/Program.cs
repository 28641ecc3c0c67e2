// Stand-in for the game's program: loads the plug-in, makes a run, and takes the player's actions
// from standard input, one a line, printing what each changed. What the plug-in logs, plays or
// draws is printed as it happens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ImplantsMod;
using UnityEngine;

namespace GameHost
{
    public static class Program
    {
        const string Help = "commands: wait N | press KEY | walk left|right N | mouse X Y | use ITEM | apply ITEM LIMB | " +
            "hand X Y [N] | hand down | hand up | break ID | save | newrun | load | layer | state | quit";
        static List<string> shown = new List<string>();

        public static int Main(string[] args)
        {
            Run(Console.In, args.Length > 0 ? args[0] : ".");
            return 0;
        }

        public static void Run(TextReader input, string folder)
        {
            Host.Boot(folder);
            if (Host.StartRun(true) == null) Host.StartRun(false);
            Frames(2);
            Console.WriteLine(Help);
            List<string> before = State(false);
            string line;
            while ((line = input.ReadLine()) != null && line.Trim() != "quit")
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                Console.WriteLine("> " + line.Trim());
                try
                {
                    Execute(words);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message + " (" + Help + ")");
                }
                List<string> after = State(false);
                foreach (string gone in before.Except(after)) Console.WriteLine("  - " + gone);
                foreach (string changed in after.Except(before)) Console.WriteLine("  + " + changed);
                before = after;
            }
        }

        static void Execute(string[] w)
        {
            Body body = PlayerCamera.main.body;
            MinigameBase minigame = MinigameBase.main;
            switch (w[0])
            {
                case "wait": Frames(Number(w[1])); break;
                case "press": Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); Frames(1); break;
                case "walk":
                    KeyCode key = KeyBinds.GetBind(w[1] == "left" ? "left" : "right");
                    Input.Hold(key, true);
                    Frames(Number(w[2]));
                    Input.Hold(key, false);
                    break;
                case "mouse":
                    Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(Float(w[1]), Float(w[2]), 0f));
                    break;
                case "use":
                    Item used = FindItem(w[1]);
                    used.info.useAction(body, used);
                    Frames(1);
                    break;
                case "apply":
                    Item item = FindItem(w[1]);
                    Limb limb = body.limbs.First(l => l.name.Equals(w[2], StringComparison.OrdinalIgnoreCase));
                    if (!item.info.usableOnLimb || item.info.useLimbAction == null) throw new InvalidOperationException(w[1] + " is not used on a body part");
                    item.info.useLimbAction(limb, item);
                    Frames(1);
                    break;
                case "hand":
                    if (w[1] == "down" || w[1] == "up") { minigame.handDown = w[1] == "down"; Frames(1); break; }
                    Vector2 from = minigame.hand, to = new Vector2(Float(w[1]), Float(w[2]));
                    int steps = w.Length > 3 ? Number(w[3]) : 1;
                    for (int i = 1; i <= steps; i++)
                    {
                        minigame.hand = from + (to - from) * (i / (float)steps);
                        Frames(1);
                    }
                    break;
                case "break":
                    var building = new GameObject("Building").AddComponent<BuildingEntity>();
                    building.id = w[1];
                    building.transform.position = body.transform.position + new Vector3(2f, 0f, 0f);
                    building.Damage(building.health);
                    Frames(1);
                    break;
                case "save": SaveSystem.SaveGame(); break;
                case "newrun": Host.StartRun(false); Frames(2); break;
                case "load":
                    if (Host.StartRun(true) == null) throw new InvalidOperationException("no saved run");
                    Frames(2);
                    break;
                case "layer": Host.NewLayer(); Frames(2); break;
                case "state": foreach (string s in State(true)) Console.WriteLine("  " + s); break;
                default: throw new InvalidOperationException("unknown command " + w[0]);
            }
        }

        /// <summary>Runs frames, printing each label that the screen shows anew.</summary>
        static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.Step();
                foreach (string text in GUI.drawn.Except(shown)) Console.WriteLine("[Screen] " + text);
                shown = GUI.drawn.ToList();
            }
        }

        /// <summary>An item in the world, by its id or by its number in the state's item list.</summary>
        static Item FindItem(string name)
        {
            Item[] items = UnityEngine.Object.FindObjectsOfType<Item>();
            int index;
            Item found = int.TryParse(name, out index) ? items.ElementAtOrDefault(index) : items.FirstOrDefault(i => i.name == name);
            if (found == null) throw new InvalidOperationException("no item " + name + " in the world");
            return found;
        }

        static List<string> State(bool withScreen)
        {
            var lines = new List<string>();
            Body body = PlayerCamera.main.body;
            lines.Add(string.Format(CultureInfo.InvariantCulture, "body at {0}{1}{2}{3}, INT {4}, stamina {5:F1}, blood {6:F1}, temperature {7:F1}",
                body.transform.position, body.alive ? "" : ", dead", body.grounded ? ", grounded" : "", body.sleeping ? ", asleep" : "",
                body.skills.INT, body.stamina, body.blood, body.temperature));
            foreach (Limb l in body.limbs)
                lines.Add(string.Format(CultureInfo.InvariantCulture, "limb {0}: skin {1:F1}, bleeding {2:F1}, pain {3:F1}, infection {4:F0}",
                    l.name, l.skinHealth, l.bleedAmount, l.pain, l.infection));
            var implants = Enum.GetValues(typeof(ImplantType)).Cast<ImplantType>().Where(ImplantState.Has);
            lines.Add("implants: " + (implants.Any() ? string.Join(", ", implants) : "none"));
            Item[] items = UnityEngine.Object.FindObjectsOfType<Item>();
            for (int i = 0; i < items.Length; i++) lines.Add("item " + i + ": " + items[i].name + " at " + items[i].transform.position);
            Transform grid = WorldGeneration.world.worldGrid.transform;
            for (int i = 0; i < grid.childCount; i++) lines.Add("object " + grid.GetChild(i).name + " at " + grid.GetChild(i).position);
            foreach (Moodle m in body.GetComponent<MoodleManager>().moodles)
                lines.Add("moodle " + m.key + (m.icon != null ? " [icon " + m.icon.rect.width + "x" + m.icon.rect.height + "]" : "") + ": " + m.name + " - " + m.description);
            MinigameBase minigame = MinigameBase.main;
            if (minigame.spawnedMiniGame != null)
                foreach (RectTransform r in minigame.spawnedMiniGame.transform.GetComponentsInChildren<RectTransform>(false).Skip(1))
                    lines.Add("minigame " + r.name + " at " + r.anchoredPosition);
            if (withScreen) lines.AddRange(GUI.drawn.Select(t => "screen: " + t));
            return lines;
        }

        static int Number(string s) { return int.Parse(s, CultureInfo.InvariantCulture); }
        static float Float(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
    }
}
