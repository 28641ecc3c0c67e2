/*
 * Holds which of the four implants are installed as static flags. It persists them to a key=value
 * text file in persistentDataPath, one line per implant with 1 or 0.
 */
using System;
using System.IO;
using UnityEngine;

namespace ImplantsMod
{
	public static class ImplantState
	{
		public static bool Impulse;
		public static bool Spatial;
		public static bool Medical;
		public static bool Quantum;

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "implants_state.txt"); }
		}

		/// <summary>
		/// Any type other than Impulse, Spatial or Medical maps to the Quantum flag, in Has and Set
		/// alike.
		/// </summary>
		public static bool Has(ImplantType type)
		{
			switch (type)
			{
				case ImplantType.Impulse: return Impulse;
				case ImplantType.Spatial: return Spatial;
				case ImplantType.Medical: return Medical;
				default: return Quantum;
			}
		}

		public static void Set(ImplantType type, bool value)
		{
			switch (type)
			{
				case ImplantType.Impulse: Impulse = value; break;
				case ImplantType.Spatial: Spatial = value; break;
				case ImplantType.Medical: Medical = value; break;
				default: Quantum = value; break;
			}
		}

		public static void Reset()
		{
			Impulse = false;
			Spatial = false;
			Medical = false;
			Quantum = false;
		}

		/// <summary>
		/// Called after every game save through SavePatch. Write errors are only logged.
		/// </summary>
		public static void Save()
		{
			try
			{
				string text = "impulse=" + (Impulse ? 1 : 0) + "\n" +
					"spatial=" + (Spatial ? 1 : 0) + "\n" +
					"medical=" + (Medical ? 1 : 0) + "\n" +
					"quantum=" + (Quantum ? 1 : 0) + "\n";
				File.WriteAllText(FilePath, text);
			}
			catch (Exception e)
			{
				Plugin.Log.LogWarning("Could not save implant state: " + e.Message);
			}
		}

		/// <summary>
		/// Starts with all flags off, so a missing file means no implants. Lines without exactly
		/// one '=' and unknown keys are skipped, and any value other than "1" reads as off. A read
		/// error resets everything.
		/// </summary>
		public static void Load()
		{
			Reset();
			try
			{
				if (!File.Exists(FilePath))
				{
					return;
				}
				string[] lines = File.ReadAllLines(FilePath);
				for (int i = 0; i < lines.Length; i++)
				{
					string[] kv = lines[i].Split('=');
					if (kv.Length != 2)
					{
						continue;
					}
					bool on = kv[1].Trim() == "1";
					switch (kv[0].Trim())
					{
						case "impulse": Impulse = on; break;
						case "spatial": Spatial = on; break;
						case "medical": Medical = on; break;
						case "quantum": Quantum = on; break;
					}
				}
			}
			catch (Exception e)
			{
				Plugin.Log.LogWarning("Could not load implant state: " + e.Message);
				Reset();
			}
		}

		public static void DeleteFile()
		{
			try
			{
				if (File.Exists(FilePath))
				{
					File.Delete(FilePath);
				}
			}
			catch (Exception e)
			{
				Plugin.Log.LogWarning("Could not delete implant state: " + e.Message);
			}
		}
	}
}
