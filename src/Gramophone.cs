/*
 * Places a gramophone in a freshly generated world by chance. GramophoneWorld.OnNewBody marks a
 * placement as pending; Tick, called each frame, waits until generation ends, then restores a
 * position saved in a text file or rolls the spawn chance and searches with FindSpot. Each
 * GramophoneEntity plays looping music that fades and pans with the player's distance. Once the
 * living player enters its trigger radius, it beeps and shakes the camera in a countdown, deletes
 * the save file and calls the camera's self-destruct. GramophoneLook and GramophoneSounds build a
 * shared draw setup and a beep clip once and cache them.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace ImplantsMod
{
	/// <summary>
	/// One placed gramophone. Its state runs from idle to triggered (countdown running) to finished
	/// (self-destruct requested). Only CancelOnLeave moves it back from triggered to idle, and
	/// finished is never cleared.
	/// </summary>
	public class GramophoneEntity : MonoBehaviour
	{
		/// <summary>
		/// Every live instance, added in Awake and removed in OnDestroy.
		/// </summary>
		public static readonly List<GramophoneEntity> All = new List<GramophoneEntity>();

		/// <summary>
		/// Parents the object with its world position kept, then applies the scale, which is
		/// therefore relative to the parent. Scale is at least 0.5, and the object is raised by
		/// half of the extra size: with a scale of 2 it sits 0.5 units above pos.y. AddComponent
		/// runs Awake at once, which registers the instance in All.
		/// </summary>
		public static GramophoneEntity Create(Vector2 pos, Transform parent)
		{
			GameObject go = new GameObject("ImplantsGramophone");
			if (parent != null)
			{
				go.transform.SetParent(parent, true);
			}
			float s = Mathf.Max(0.5f, GramophoneConfig.Scale.Value);
			go.transform.localScale = new Vector3(s, s, 1f);
			go.transform.position = new Vector3(pos.x, pos.y + (s - 1f) * 0.5f, 0f);
			return go.AddComponent<GramophoneEntity>();
		}

		AudioSource music;
		AudioSource beeper;
		SpriteRenderer rend;
		/// <summary>
		/// triggered means the countdown is running. finished means self-destruct was already
		/// requested, which stops all trigger logic. beepsDone counts beeps of the current
		/// countdown, and timer is the seconds until the next step.
		/// </summary>
		bool triggered;
		bool finished;
		int beepsDone;
		float timer;

		/// <summary>
		/// Both audio sources are non-spatial, so Update sets volume and pan by hand. Music starts
		/// silent at a random point in the first 90% of the clip. If no clip is found, nothing
		/// plays and SetMusic does nothing.
		/// </summary>
		void Awake()
		{
			All.Add(this);
			rend = gameObject.AddComponent<SpriteRenderer>();
			rend.sprite = Assets.EntitySprite("gramophone.png", 32f);
			GramophoneLook.Apply(rend);

			music = gameObject.AddComponent<AudioSource>();
			music.playOnAwake = false;
			music.spatialBlend = 0f;
			music.loop = true;
			music.volume = 0f;
			music.clip = Assets.Clip("gramophone_music");

			beeper = gameObject.AddComponent<AudioSource>();
			beeper.playOnAwake = false;
			beeper.spatialBlend = 0f;

			if (music.clip != null)
			{
				music.time = UnityEngine.Random.value * music.clip.length * 0.9f;
				music.Play();
			}
		}

		void OnDestroy()
		{
			All.Remove(this);
		}

		/// <summary>
		/// Each frame the music is set from the distance first, then the countdown advances. A dead
		/// body hears the music at 30% and can neither trigger nor advance the countdown.
		/// </summary>
		void Update()
		{
			PlayerCamera cam = PlayerCamera.main;
			Body body = (cam != null) ? cam.body : null;

			// With no player body the music is muted and nothing else runs.
			if (body == null || rend == null)
			{
				SetMusic(0f, 0f);
				return;
			}

			Vector3 bp = body.transform.position;
			Vector3 p = transform.position;
			float dx = p.x - bp.x;
			float dy = p.y - bp.y;
			float dist = Mathf.Sqrt(dx * dx + dy * dy);

			// Volume falls linearly to zero at the range (at least 5 units) and is then
			// square-rooted, so it stays louder for longer. With range 40 and distance 10: 1 -
			// 0.25 = 0.75, and its square root is about 0.87, times MusicVolume.
			float range = Mathf.Max(5f, GramophoneConfig.MusicRange.Value);
			float vol = Mathf.Clamp01(1f - dist / range);
			vol = Mathf.Sqrt(vol) * GramophoneConfig.MusicVolume.Value;
			// Pan follows the horizontal offset, reaching full at 18 units and capped at 0.85. A
			// dx of 9 gives 0.5 * 0.85 = 0.425 toward the right.
			float pan = Mathf.Clamp(dx / 18f, -1f, 1f) * 0.85f;

			if (!body.alive)
			{
				vol *= 0.3f;
			}
			SetMusic(vol, pan);

			if (finished || !body.alive)
			{
				return;
			}

			float trigger = Mathf.Max(1f, GramophoneConfig.TriggerRadius.Value);

			if (!triggered)
			{
				// Entering the radius starts with timer 0, so the first beep plays on the next
				// frame.
				if (dist <= trigger)
				{
					triggered = true;
					beepsDone = 0;
					timer = 0f;
				}
				return;
			}

			// With CancelOnLeave set, stepping outside resets the countdown. Otherwise leaving
			// does not stop it.
			if (GramophoneConfig.CancelOnLeave.Value && dist > trigger)
			{
				triggered = false;
				beepsDone = 0;
				if (beeper != null)
				{
					beeper.Stop();
				}
				return;
			}

			timer -= Time.deltaTime;
			if (timer > 0f)
			{
				return;
			}

			// Beeps is read on every step. After each beep the wait is BeepInterval (at least 0.2
			// s), cut by 20% after the last beep, and the step after that finishes. With 3 beeps
			// and a 1 s interval, beeps come at about 0, 1 and 2 s, and the self-destruct comes at
			// 2.8 s.
			int total = Mathf.Max(1, GramophoneConfig.Beeps.Value);
			if (beepsDone < total)
			{
				DoBeep(cam, beepsDone, total);
				beepsDone++;
				timer = Mathf.Max(0.2f, GramophoneConfig.BeepInterval.Value);
				if (beepsDone >= total)
				{
					timer *= 0.8f;
				}
			}
			else
			{
				// finished and the file deletion come before the call, so a failing self-destruct
				// is logged once and not retried.
				finished = true;
				GramophoneWorld.Consumed(this);
				try
				{
					cam.StartSelfDestruct();
				}
				catch (Exception e)
				{
					Plugin.Log.LogWarning("Gramophone self-destruct failed: " + e.Message);
				}
			}
		}

		/// <summary>
		/// Pauses the music while the time scale is about zero and resumes it afterwards, keeping
		/// its place in the clip.
		/// </summary>
		void SetMusic(float volume, float pan)
		{
			if (music == null || music.clip == null)
			{
				return;
			}
			music.volume = volume;
			music.panStereo = pan;

			bool paused = Time.timeScale <= 0.001f;
			if (paused && music.isPlaying)
			{
				music.Pause();
			}
			else if (!paused && !music.isPlaying)
			{
				music.UnPause();
			}
		}

		/// <summary>
		/// Pitch rises linearly from 0.9 on the first beep to 1.45 on the last, and a single beep
		/// uses 1.45. With 5 beeps, index 2 gives t = 0.5 and a pitch of 1.175. Volume is
		/// BeepVolume times the global sound volume, clamped to 0..1. The shake grows by 14 per
		/// beep, from 18 up to 74 on the fifth.
		/// </summary>
		void DoBeep(PlayerCamera cam, int index, int total)
		{
			AudioClip clip = GramophoneSounds.Beep();
			if (clip != null && beeper != null)
			{
				float t = total <= 1 ? 1f : (float)index / (total - 1);
				beeper.pitch = Mathf.Lerp(0.9f, 1.45f, t);
				beeper.PlayOneShot(clip, Mathf.Clamp01(GramophoneConfig.BeepVolume.Value * Plugin.SoundVolume.Value));
			}
			if (cam != null && cam.shaker != null)
			{
				cam.shaker.Shake(18f + index * 14f);
			}
		}
	}

	/// <summary>
	/// Synthesizes the beep on first use and returns the same clip afterwards.
	/// </summary>
	public static class GramophoneSounds
	{
		static AudioClip beep;

		public static AudioClip Beep()
		{
			if (beep != null)
			{
				return beep;
			}
			// 0.22 s of mono audio at 44100 Hz is 9702 samples. Each sample mixes a 1450 Hz tone
			// (80%) with a 2900 Hz tone (20%). It ramps in over the first 120 samples (about 2.7
			// ms) and fades linearly to zero by the end, with a 0.7 peak.
			int rate = 44100;
			int length = (int)(rate * 0.22f);
			float[] data = new float[length];
			for (int i = 0; i < length; i++)
			{
				float t = (float)i / rate;
				float attack = Mathf.Min(1f, i / 120f);
				float decay = Mathf.Clamp01(1f - i / (float)length);
				float tone = Mathf.Sin(2f * Mathf.PI * 1450f * t) * 0.8f + Mathf.Sin(2f * Mathf.PI * 2900f * t) * 0.2f;
				data[i] = tone * attack * decay * 0.7f;
			}
			beep = AudioClip.Create("gramophone_beep", length, 1, rate, false);
			beep.SetData(data, 0);
			return beep;
		}
	}

	/// <summary>
	/// Makes gramophone sprites draw like the world's buildings. It copies the material, sorting
	/// layer and sorting order of the first SpriteRenderer found under a BuildingEntity.
	/// </summary>
	public static class GramophoneLook
	{
		static bool searched;
		static Material mat;
		static int layerId;
		/// <summary>
		/// Layer and order keep their last found values. Until a search succeeds, they are layer 0
		/// and order 5.
		/// </summary>
		static int order = 5;

		public static void Apply(SpriteRenderer target)
		{
			if (!searched)
			{
				// searched is set before the search, so a scene with no building, or a failed
				// search, is not searched again until Reset. The target then keeps its own
				// material.
				searched = true;
				try
				{
					SpriteRenderer[] all = UnityEngine.Object.FindObjectsOfType<SpriteRenderer>();
					for (int i = 0; i < all.Length; i++)
					{
						SpriteRenderer r = all[i];
						if (r == null || r.sharedMaterial == null)
						{
							continue;
						}
						if (r.GetComponentInParent<BuildingEntity>() == null)
						{
							continue;
						}
						mat = r.sharedMaterial;
						layerId = r.sortingLayerID;
						order = r.sortingOrder;
						break;
					}
				}
				catch (Exception e)
				{
					Plugin.Log.LogWarning("Gramophone look: " + e.Message);
				}
			}
			if (mat != null)
			{
				target.sharedMaterial = mat;
			}
			target.sortingLayerID = layerId;
			target.sortingOrder = order;
		}

		/// <summary>
		/// Called for each new body so the next Apply searches the new scene. layerId and order are
		/// kept.
		/// </summary>
		public static void Reset()
		{
			searched = false;
			mat = null;
		}
	}

	/// <summary>
	/// Decides when and where a gramophone appears. It keeps the gramophone's position in a file in
	/// persistentDataPath so a loaded run can restore it.
	/// </summary>
	public static class GramophoneWorld
	{
		/// <summary>
		/// need means a placement is pending. restore means that placement reads the file instead
		/// of rolling. wasGenerating is the generating flag from the previous Tick, and readyDelay
		/// is the seconds waited while placement was allowed.
		/// </summary>
		static bool need;
		static bool restore;
		static bool wasGenerating;
		static float readyDelay;

		static string FilePath
		{
			get { return System.IO.Path.Combine(Application.persistentDataPath, "implants_gramophone.txt"); }
		}

		/// <summary>
		/// A loaded run restores the saved position; any other run deletes the file and will roll
		/// fresh.
		/// </summary>
		public static void OnNewBody()
		{
			need = true;
			restore = SaveSystem.loadedRun;
			readyDelay = 0f;
			GramophoneLook.Reset();
			if (!restore)
			{
				DeleteFile();
			}
		}

		public static void Tick(Body body)
		{
			WorldGeneration wg = WorldGeneration.world;
			if (wg == null)
			{
				return;
			}

			bool generating = wg.generatingWorld;

			// A generation that ends while no placement is pending counts as a new world. The old
			// file is deleted and the next placement rolls instead of restoring.
			if (wasGenerating && !generating && !need)
			{
				need = true;
				restore = false;
				readyDelay = 0f;
				DeleteFile();
			}
			wasGenerating = generating;

			// The debug key is checked on every Tick, before the pending check.
			TickDebug(body);

			// Placement needs a generated world and a living body, then 1.5 s more of both.
			// readyDelay only grows while these hold and is not reset if they lapse in between.
			if (!need || generating || !wg.worldExists || !body.alive)
			{
				return;
			}

			readyDelay += Time.deltaTime;
			if (readyDelay < 1.5f)
			{
				return;
			}
			// need is cleared before placing, so a failing placement is logged once and not
			// retried until the next body or generation.
			need = false;

			try
			{
				if (restore)
				{
					Restore(wg);
				}
				else
				{
					Roll(wg, body);
				}
			}
			catch (Exception e)
			{
				Plugin.Log.LogWarning("Gramophone placement failed: " + e);
			}
		}

		static Transform GridParent(WorldGeneration wg)
		{
			if (wg == null || wg.worldGrid == null)
			{
				return null;
			}
			return wg.worldGrid.transform;
		}

		/// <summary>
		/// Places with probability SpawnChance: a chance of 0 or less never places, and 1 or more
		/// always does. The position is saved only after the entity is created.
		/// </summary>
		static void Roll(WorldGeneration wg, Body body)
		{
			float chance = GramophoneConfig.SpawnChance.Value;
			if (chance <= 0f || UnityEngine.Random.value > chance)
			{
				Plugin.Log.LogInfo("Gramophone: not placed on this layer");
				return;
			}

			Vector2 spot;
			if (!FindSpot(wg, body, out spot))
			{
				Plugin.Log.LogInfo("Gramophone: no suitable spot found");
				return;
			}

			GramophoneEntity.Create(spot, GridParent(wg));
			SaveFile(spot);
			Plugin.Log.LogInfo("Gramophone placed at " + spot.x.ToString("F1") + ", " + spot.y.ToString("F1"));
		}

		/// <summary>
		/// Expects "x y" with invariant-culture numbers, as SaveFile writes them. A missing file, a
		/// wrong field count or a parse error places nothing; the file is missing, for instance,
		/// after consumption.
		/// </summary>
		static void Restore(WorldGeneration wg)
		{
			try
			{
				if (!System.IO.File.Exists(FilePath))
				{
					return;
				}
				string[] parts = System.IO.File.ReadAllText(FilePath).Trim().Split(' ');
				if (parts.Length != 2)
				{
					return;
				}
				float x = float.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
				float y = float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
				GramophoneEntity.Create(new Vector2(x, y), GridParent(wg));
				Plugin.Log.LogInfo("Gramophone restored at " + x.ToString("F1") + ", " + y.ToString("F1"));
			}
			catch (Exception e)
			{
				Plugin.Log.LogWarning("Gramophone restore failed: " + e.Message);
			}
		}

		/// <summary>
		/// Deletes the saved position, so reloading this run does not bring the gramophone back.
		/// </summary>
		public static void Consumed(GramophoneEntity g)
		{
			DeleteFile();
		}

		/// <summary>
		/// Two decimals in invariant culture, so Restore parses the text the same way under any
		/// locale.
		/// </summary>
		static void SaveFile(Vector2 pos)
		{
			try
			{
				System.IO.File.WriteAllText(FilePath,
					pos.x.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + " " +
					pos.y.ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
			}
			catch (Exception e)
			{
				Plugin.Log.LogWarning("Could not save gramophone: " + e.Message);
			}
		}

		static void DeleteFile()
		{
			try
			{
				if (System.IO.File.Exists(FilePath))
				{
					System.IO.File.Delete(FilePath);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// On the debug key (KeyCode.None disables it), places an extra gramophone at the mouse, or
		/// 8 units right of the body when there is no main camera. It is not saved and leaves a
		/// pending placement untouched.
		/// </summary>
		static void TickDebug(Body body)
		{
			KeyCode key = GramophoneConfig.DebugKey.Value;
			if (key == KeyCode.None || !Input.GetKeyDown(key))
			{
				return;
			}

			Camera cam = Camera.main;
			Vector3 wp;
			if (cam != null)
			{
				wp = cam.ScreenToWorldPoint(Input.mousePosition);
			}
			else
			{
				wp = body.transform.position + new Vector3(8f, 0f, 0f);
			}

			WorldGeneration wg = WorldGeneration.world;
			GramophoneEntity.Create(new Vector2(wp.x, wp.y), GridParent(wg));
			Plugin.Log.LogInfo("Debug: gramophone placed at cursor");
		}

		/// <summary>
		/// Finds a resting spot reachable from the player within a walking budget. Cells whose
		/// block value is 0 count as open. A cost-bounded shortest-path search from the player's
		/// cell gives every cell a cost, and the best-scoring eligible open cell wins.
		/// </summary>
		static bool FindSpot(WorldGeneration wg, Body body, out Vector2 result)
		{
			result = Vector2.zero;

			int wWidth = (int)wg.width;
			int wHeight = (int)wg.height;

			// maxSteps is at least 40, and minSteps is clamped to 10..maxSteps-10. With
			// MaxWalkDistance 40 and MinWalkDistance 100, minSteps becomes 30.
			int maxSteps = Mathf.Max(40, (int)GramophoneConfig.MaxWalkDistance.Value);
			int minSteps = Mathf.Clamp((int)GramophoneConfig.MinWalkDistance.Value, 10, maxSteps - 10);

			Vector2Int startCell = wg.WorldToBlockPos(body.transform.position);
			Plugin.Log.LogInfo("Gramophone search: world " + wWidth + "x" + wHeight + ", start " + startCell.x + "," + startCell.y);

			// The box reaches maxSteps cells from the start in each direction, kept one cell
			// inside the world edges. A box narrower than 10 cells either way gives up.
			int fx0 = Mathf.Max(1, startCell.x - maxSteps);
			int fx1 = Mathf.Min(wWidth - 2, startCell.x + maxSteps);
			int fy0 = Mathf.Max(1, startCell.y - maxSteps);
			int fy1 = Mathf.Min(wHeight - 2, startCell.y + maxSteps);
			int fw = fx1 - fx0 + 1;
			int fh = fy1 - fy0 + 1;
			if (fw < 10 || fh < 10)
			{
				return false;
			}

			// Row-major grid in box coordinates, indexed y * fw + x; the same indexing is used for
			// bestCost.
			bool[] air = new bool[fw * fh];
			for (int y = 0; y < fh; y++)
			{
				for (int x = 0; x < fw; x++)
				{
					air[y * fw + x] = wg.GetBlock(new Vector2Int(fx0 + x, fy0 + y)) == 0;
				}
			}

			int sx = startCell.x - fx0;
			int sy = startCell.y - fy0;
			if (sx < 0 || sy < 0 || sx >= fw || sy >= fh)
			{
				return false;
			}
			// If the player's cell is solid, the start moves to the first open cell in squares of
			// radius 1 to 5 around it, scanned row by row. If none is found, the search fails.
			if (!air[sy * fw + sx])
			{
				bool found = false;
				for (int ring = 1; ring < 6 && !found; ring++)
				{
					for (int dy2 = -ring; dy2 <= ring && !found; dy2++)
					{
						for (int dx2 = -ring; dx2 <= ring && !found; dx2++)
						{
							int nx = sx + dx2;
							int ny = sy + dy2;
							if (nx < 0 || ny < 0 || nx >= fw || ny >= fh)
							{
								continue;
							}
							if (air[ny * fw + nx])
							{
								sx = nx;
								sy = ny;
								found = true;
							}
						}
					}
				}
				if (!found)
				{
					return false;
				}
			}

			// Dial's algorithm: bucket c holds cells reached at cost c, and buckets are processed
			// in increasing order. Stepping into an open cell costs 1 and into a solid cell 8.
			// Costs over maxSteps are dropped, so buckets up to index maxSteps are enough.
			int[] bestCost = new int[fw * fh];
			for (int i = 0; i < bestCost.Length; i++)
			{
				bestCost[i] = int.MaxValue;
			}
			List<int>[] buckets = new List<int>[maxSteps + 8 + 2];
			for (int i = 0; i < buckets.Length; i++)
			{
				buckets[i] = new List<int>();
			}
			bestCost[sy * fw + sx] = 0;
			buckets[0].Add(sy * fw + sx);

			int reached = 0;
			for (int c = 0; c <= maxSteps; c++)
			{
				List<int> bucket = buckets[c];
				for (int bi = 0; bi < bucket.Count; bi++)
				{
					int idx = bucket[bi];
					// A cell can be queued again each time its cost improves; only the entry
					// matching its best cost is expanded.
					if (bestCost[idx] != c)
					{
						continue;
					}
					reached++;
					int x = idx % fw;
					int y = idx / fw;
					for (int dir = 0; dir < 4; dir++)
					{
						int nx = x + (dir == 0 ? 1 : dir == 1 ? -1 : 0);
						int ny = y + (dir == 2 ? 1 : dir == 3 ? -1 : 0);
						if (nx < 0 || ny < 0 || nx >= fw || ny >= fh)
						{
							continue;
						}
						int ni = ny * fw + nx;
						// For example, a path crossing 2 solid cells and 5 open cells costs 2 * 8
						// + 5 = 21.
						int stepCost = air[ni] ? 1 : 8;
						int nc = c + stepCost;
						if (nc > maxSteps)
						{
							continue;
						}
						if (nc < bestCost[ni])
						{
							bestCost[ni] = nc;
							buckets[nc].Add(ni);
						}
					}
				}
				bucket.Clear();
			}

			int totalAir = 0;
			for (int i = 0; i < air.Length; i++)
			{
				if (air[i])
				{
					totalAir++;
				}
			}

			float bestScore = float.MinValue;
			int bestX = -1;
			int bestY = -1;
			int candidates = 0;

			// A candidate lies outside a 2-cell margin of the box, is open, has a cost within
			// [minSteps, maxSteps], and has a solid cell at row y - 1.
			for (int y = 2; y < fh - 2; y++)
			{
				for (int x = 2; x < fw - 2; x++)
				{
					int idx = y * fw + x;
					int cost = bestCost[idx];
					if (cost == int.MaxValue || cost < minSteps || cost > maxSteps)
					{
						continue;
					}
					if (!air[idx])
					{
						continue;
					}
					if (air[idx - fw])
					{
						continue;
					}
					candidates++;

					// Counts open cells in a run from row y + 1 onward, and left and right along
					// row y, each capped at 8, so width runs from 1 to 17.
					int airBelow = 0;
					while (airBelow < 8 && y + 1 + airBelow < fh && air[(y + 1 + airBelow) * fw + x])
					{
						airBelow++;
					}
					int left = 0;
					while (left < 8 && x - 1 - left >= 0 && air[y * fw + (x - 1 - left)])
					{
						left++;
					}
					int right = 0;
					while (right < 8 && x + 1 + right < fw && air[y * fw + (x + 1 + right)])
					{
						right++;
					}
					int width = left + right + 1;

					// A shorter run from y + 1 and a narrower row score higher. A run under 4
					// loses 20, so any run of 4 or more beats every shorter one, and jitter of up
					// to 2.5 decides between close spots. A run of 4 with width 3 gives 4 * 1.2 +
					// 13 * 0.35 = 9.35, and a run of 8 with width 5 gives 3.85.
					float score = (8 - airBelow) * 1.2f + (16 - Mathf.Min(width, 16)) * 0.35f;
					if (airBelow < 4)
					{
						score -= 20f;
					}
					score += UnityEngine.Random.value * 2.5f;

					if (score > bestScore)
					{
						bestScore = score;
						bestX = x;
						bestY = y;
					}
				}
			}

			Plugin.Log.LogInfo("Gramophone search: box " + fw + "x" + fh + ", air " + totalAir + ", reached " + reached + ", candidates " + candidates);

			if (bestX < 0)
			{
				return false;
			}
			result = wg.BlockToWorldPos(new Vector2Int(fx0 + bestX, fy0 + bestY));
			return true;
		}
	}
}
