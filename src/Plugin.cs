/*
 * Loads as a BepInEx plugin that binds settings, applies Harmony patches and registers four
 * implant items plus a tumor bot item through ScavLib's CustomItemBuilder, each built from the 9mm
 * gun template. Using one of these items directly only shows a hint. Installing happens through
 * limb use, which EnsureLimbUse wires up by reflection onto static handlers that lead to
 * InstallOnLimb. InstallOnLimb checks the limb, any existing install and the intelligence
 * requirement, then starts ChipGame or calls FinishInstall. Each frame Update tracks the camera's
 * body, resets or loads implant state when it changes and passes the body to the runtime ticks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using ScavLib.item;
using UnityEngine;

namespace ImplantsMod
{
    /// <summary>
    /// The hard dependency makes BepInEx skip this plugin when ScavLib is not loaded.
    /// </summary>
    [BepInPlugin(Guid, "Implants", "1.0.0")]
    [BepInDependency("com.kanisuko.scavlib", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony instance id in Awake.
        /// </summary>
        public const string Guid = "com.implantsmod.scavprototype";
        /// <summary>
        /// These ids are the keys PatchInfo looks up in Item.GlobalItems, so they must match the
        /// ids passed to the builder.
        /// </summary>
        public const string ImpulseId = "implants_impulse";
        public const string SpatialId = "implants_spatial";
        public const string MedicalId = "implants_medical";
        public const string QuantumId = "implants_quantum";
        public const string TumorBotId = "implants_tumorbot";
        public static Plugin Instance;
        public static ManualLogSource Log;
        public static ConfigEntry<float> SoundVolume;
        public static ConfigEntry<KeyCode> DebugGiveKey, DebugInfectKey, DebugEffectsKey;
        public static ConfigEntry<bool> LogBuildings;
        public static ConfigEntry<float> DropChance;
        public static ConfigEntry<bool> AllowDuplicateDrops;
        public static ConfigEntry<string> CrateKeywords;
        public static ConfigEntry<int> AirJumps;
        public static ConfigEntry<float> AirJumpPower;
        public static ConfigEntry<float> AirJumpStaminaCost;
        public static ConfigEntry<float> FallDamageMultiplier;
        public static ConfigEntry<KeyCode> DashKey;
        public static ConfigEntry<float> DashSpeed, DashAngle, SoundVariation;
        public static ConfigEntry<bool> ChipMinigame, DumpMinigame;
        public static ConfigEntry<float> ChipMaxSpeed, ChipTargetRadius;
        public static ConfigEntry<float> ChipScale;
        public static ConfigEntry<float> TargetScale;
        public static ConfigEntry<float> ChipTargetX;
        public static ConfigEntry<float> ChipTargetY;
        public static ConfigEntry<KeyCode> QuantumKey;
        public static ConfigEntry<float> QuantumRange, QuantumCooldown, QuantumHeat, QuantumPain, QuantumVomitChance, QuantumZoom;
        public static ConfigEntry<float> ImplantBleed, ImplantSkinDamage, ImplantPain;
        public static ConfigEntry<float> DashDuration, DashCooldown, DashBloodCost, DashMinBlood;
        public static ConfigEntry<float> RegenSkin, RegenBleed, RegenPain, SmallWoundSkinMin, SmallBleedMax;
        /// <summary>
        /// Body seen on the previous Update; comparing against it detects a new body, and
        /// FixedUpdate ticks it.
        /// </summary>
        Body lastBody;
        /// <summary>
        /// nextBeat and beats limit the state heartbeat log to six lines, at least ten real seconds
        /// apart.
        /// </summary>
        float nextBeat;
        int beats;
        bool firstUpdate;
        /// <summary>
        /// Unscaled time before which EnsureLimbUse does nothing, giving at most one pass per
        /// second.
        /// </summary>
        float nextItemCheck;

        void Awake()
        {
            // HideAndDontSave together with DontDestroyOnLoad keeps this object, and so its Update
            // loop, alive across scene loads.
            Instance = this; gameObject.hideFlags = HideFlags.HideAndDontSave; DontDestroyOnLoad(gameObject);
            // Log and every config entry must exist before the next line reads DebugGiveKey.Value
            // and DashKey.Value.
            Log = Logger; BindConfig();
            Log.LogInfo("Implants loaded. GiveImplantsKey=" + DebugGiveKey.Value + " DashKey=" + DashKey.Value);
            Assets.Init(gameObject);
            // PatchAll applies every Harmony patch class in this assembly.
            new Harmony(Guid).PatchAll();
            // All four implants share one icon file; only the tumor bot uses its own.
            RegisterItem(ImplantType.Impulse, ImpulseId, "implant.png");
            RegisterItem(ImplantType.Spatial, SpatialId, "implant.png");
            RegisterItem(ImplantType.Medical, MedicalId, "implant.png");
            RegisterItem(ImplantType.Quantum, QuantumId, "implant.png");
            RegisterTumorBot();
        }

        /// <summary>
        /// Each Bind takes section, key, default and an empty description, and returns the value
        /// stored in the config file when one exists. ConfigClean.Run is called after all of the
        /// binds here, including those made by Requirements, GramophoneConfig and TumorBotConfig.
        /// </summary>
        void BindConfig()
        {
            SoundVariation = Config.Bind("gen", "snd_var", 0.08f, "");
            ChipMinigame = Config.Bind("mini", "on", true, "");
            DumpMinigame = Config.Bind("mini", "log", true, "");
            ChipMaxSpeed = Config.Bind("mini", "max_spd", 3.5f, "");
            ChipTargetRadius = Config.Bind("mini", "tgt_rad", 70f, "");
            ChipScale = Config.Bind("mini", "chip_sc", 3f, "");
            TargetScale = Config.Bind("mini", "tgt_sc", 2f, "");
            ChipTargetX = Config.Bind("mini", "tgt_x", 0f, "");
            ChipTargetY = Config.Bind("mini", "tgt_y", 0f, "");
            QuantumKey = Config.Bind("qnt", "key", KeyCode.RightShift, "");
            QuantumRange = Config.Bind("qnt", "range", 5f, "");
            QuantumCooldown = Config.Bind("qnt", "cd", 3f, "");
            QuantumHeat = Config.Bind("qnt", "heat", 0.7f, "");
            QuantumPain = Config.Bind("qnt", "pain", 12f, "");
            QuantumVomitChance = Config.Bind("qnt", "vomit", 0.25f, "");
            QuantumZoom = Config.Bind("qnt", "zoom", 0.15f, "");
            ImplantBleed = Config.Bind("gen", "ins_bld", 6f, "");
            ImplantSkinDamage = Config.Bind("gen", "ins_skin", 15f, "");
            ImplantPain = Config.Bind("gen", "ins_pain", 10f, "");
            SoundVolume = Config.Bind("gen", "snd_vol", 0.8f, "");
            DebugGiveKey = Config.Bind("dbg", "key_give", KeyCode.F9, "");
            DebugInfectKey = Config.Bind("dbg", "key_inf", KeyCode.F8, "");
            DebugEffectsKey = Config.Bind("dbg", "key_fx", KeyCode.F7, "");
            Requirements.Bind(Config);
            GramophoneConfig.Bind(Config);
            TumorBotConfig.Bind(Config);
            LogBuildings = Config.Bind("dbg", "log_bld", false, "");
            DropChance = Config.Bind("drop", "chance", 0.06f, "");
            AllowDuplicateDrops = Config.Bind("drop", "dupes", true, "");
            CrateKeywords = Config.Bind("drop", "crates", "crate,box,chest", "");
            AirJumps = Config.Bind("imp", "jumps", 1, "");
            AirJumpPower = Config.Bind("imp", "power", 0.9f, "");
            AirJumpStaminaCost = Config.Bind("imp", "stam", 1f, "");
            FallDamageMultiplier = Config.Bind("imp", "fall", 0.5f, "");
            DashKey = Config.Bind("spt", "key", KeyCode.Mouse2, "");
            DashSpeed = Config.Bind("spt", "speed", 34f, "");
            DashAngle = Config.Bind("spt", "angle", 14f, "");
            DashDuration = Config.Bind("spt", "dur", 0.2f, "");
            DashCooldown = Config.Bind("spt", "cd", 1.5f, "");
            DashBloodCost = Config.Bind("spt", "blood", 2f, "");
            DashMinBlood = Config.Bind("spt", "min_blood", 60f, "");
            RegenSkin = Config.Bind("med", "skin_ps", 1.2f, "");
            RegenBleed = Config.Bind("med", "bleed_ps", 0.8f, "");
            RegenPain = Config.Bind("med", "pain_ps", 0.5f, "");
            SmallWoundSkinMin = Config.Bind("med", "skin_min", 50f, "");
            SmallBleedMax = Config.Bind("med", "bleed_max", 15f, "");
            ConfigClean.Run(Config);
        }

        void RegisterItem(ImplantType type, string id, string iconFile)
        {
            // English and Russian entries both get the same text from Text.
            var names = new Dictionary<string, string> { { "EN", Text.Name(type) }, { "RU", Text.Name(type) } };
            var desc = new Dictionary<string, string> { { "EN", Text.Description(type) }, { "RU", Text.Description(type) } };
            // Clones the 9mm gun template with weight 0.1 and value 300. Left-click use is turned
            // off, and plain use only reaches UseImplant. Register reports a failure through err
            // instead of throwing, so a failed item is only logged.
            CustomItemBuilder.Create(id, "ImplantsMod", ItemTemplate.Gun_9mm)
                .Category("implant").Tags("implant").Weight(0.1f).Value(300).RotSpeed(0f).UsableWithLMB(false)
                .DisplayName(names).Description(desc)
                .Usable(new ItemInfo.Use((body, item) => UseImplant(type, item)), true)
                .OnSpawn(go => ApplyIcon(go, iconFile))
                .Register(out var err);
            if (!string.IsNullOrEmpty(err)) Log.LogError("Item " + id + ": " + err);
        }

        void RegisterTumorBot()
        {
            var names = new Dictionary<string, string> { { "EN", Text.TumorBotName() }, { "RU", Text.TumorBotName() } };
            var desc = new Dictionary<string, string> { { "EN", Text.TumorBotDescription() }, { "RU", Text.TumorBotDescription() } };
            // Same setup as the implants but with value 250. Its plain use only shows a hint, and
            // the real work happens in LimbTumorBot.
            CustomItemBuilder.Create(TumorBotId, "ImplantsMod", ItemTemplate.Gun_9mm)
                .Category("implant").Tags("implant").Weight(0.1f).Value(250).RotSpeed(0f).UsableWithLMB(false)
                .DisplayName(names).Description(desc)
                .Usable(new ItemInfo.Use((body, item) => Hud.Toast(Text.TumorBotHint())), true)
                .OnSpawn(go => ApplyIcon(go, "tumorbot.png"))
                .Register(out var err);
            if (!string.IsNullOrEmpty(err)) Log.LogError("Item " + TumorBotId + ": " + err);
        }

        /// <summary>
        /// Objects without a SpriteRenderer are left alone. The current sprite is passed to
        /// Assets.ItemSprite, and the renderer is changed only when that call returns a sprite.
        /// </summary>
        static void ApplyIcon(GameObject go, string iconFile)
        {
            var sr = go.GetComponent<SpriteRenderer>();
            if (sr == null) return;
            var sprite = Assets.ItemSprite(iconFile, sr.sprite);
            if (sprite != null) sr.sprite = sprite;
        }

        /// <summary>
        /// Ignores type and item; installing is done through limb use, not here.
        /// </summary>
        static void UseImplant(ImplantType type, Item item)
        {
            Hud.Toast(Text.UseHint());
        }

        /// <summary>
        /// The checks run in a fixed order: null inputs, wrong limb, already installed,
        /// intelligence. All but the first and last show their own toast, and Requirements.Check
        /// shows its own. The chip minigame runs only when a MinigameBase instance exists and
        /// ChipMinigame is enabled; otherwise the install finishes at once.
        /// </summary>
        static void InstallOnLimb(ImplantType type, Limb limb, Item item)
        {
            if (limb == null || item == null) return;
            if (!LimbMatches(type, limb))
            {
                Hud.Toast(Text.WrongPart(type));
                return;
            }
            if (ImplantState.Has(type))
            {
                Hud.Toast(Text.AlreadyInstalled(type));
                return;
            }
            if (!Requirements.Check(limb.body, Requirements.For(type))) return;
            if (MinigameBase.main != null && ChipMinigame.Value)
                ChipGame.Begin(type, limb, item);
            else
                FinishInstall(type, limb, item);
        }

        /// <summary>
        /// Checks Has again, so a repeated call for an installed type does nothing. With the
        /// defaults the limb gains 6 bleed and 10 pain, and skin loses 15 but is clamped at zero,
        /// so skin 10 becomes 0. The item is destroyed last.
        /// </summary>
        public static void FinishInstall(ImplantType type, Limb limb, Item item)
        {
            if (ImplantState.Has(type)) return;
            ImplantState.Set(type, true);
            Assets.Play("implant_use");
            Hud.Toast(Text.Installed(type));
            limb.bleedAmount += ImplantBleed.Value;
            limb.skinHealth = Mathf.Max(0f, limb.skinHealth - ImplantSkinDamage.Value);
            limb.pain += ImplantPain.Value;
            var cam = PlayerCamera.main;
            if (cam != null && cam.shaker != null) cam.shaker.Shake(40f);
            if (item != null) Destroy(item.gameObject);
        }

        /// <summary>
        /// Impulse fits any leg and Spatial and Medical need the exact limb names. Any other type,
        /// which here means Quantum, needs the head.
        /// </summary>
        static bool LimbMatches(ImplantType type, Limb limb)
        {
            switch (type)
            {
                case ImplantType.Impulse: return limb.isLegLimb;
                case ImplantType.Spatial: return limb.name == "DownTorso";
                case ImplantType.Medical: return limb.name == "UpTorso";
                default: return limb.isHead;
            }
        }

        /// <summary>
        /// PatchInfo finds these wrappers by name as static non-public methods. A rename, or a
        /// signature that no longer fits the useLimbAction field type, makes the delegate creation
        /// fail.
        /// </summary>
        static void LimbImpulse(Limb limb, Item item) { InstallOnLimb(ImplantType.Impulse, limb, item); }
        static void LimbSpatial(Limb limb, Item item) { InstallOnLimb(ImplantType.Spatial, limb, item); }
        static void LimbMedical(Limb limb, Item item) { InstallOnLimb(ImplantType.Medical, limb, item); }
        static void LimbQuantum(Limb limb, Item item) { InstallOnLimb(ImplantType.Quantum, limb, item); }
        /// <summary>
        /// Tumor bot use skips the limb, duplicate and intelligence checks made by InstallOnLimb.
        /// </summary>
        static void LimbTumorBot(Limb limb, Item item) { TumorBot.Apply(limb, item); }

        /// <summary>
        /// Repeats every second and waits until Item.GlobalItems exists. Repeated passes cost
        /// little because PatchInfo skips entries that are already wired.
        /// </summary>
        void EnsureLimbUse()
        {
            if (Time.unscaledTime < nextItemCheck) return;
            nextItemCheck = Time.unscaledTime + 1f;
            if (Item.GlobalItems == null) return;
            var field = typeof(ItemInfo).GetField("useLimbAction");
            if (field == null) return;
            PatchInfo(ImpulseId, "LimbImpulse", field);
            PatchInfo(SpatialId, "LimbSpatial", field);
            PatchInfo(MedicalId, "LimbMedical", field);
            PatchInfo(QuantumId, "LimbQuantum", field);
            PatchInfo(TumorBotId, "LimbTumorBot", field);
        }

        /// <summary>
        /// Ids not yet registered are skipped. An entry is left unchanged only when it is already
        /// usable on a limb, has a limb action and has left-click use off. In every other case the
        /// action is replaced with the named handler.
        /// </summary>
        static void PatchInfo(string id, string method, FieldInfo field)
        {
            ItemInfo info;
            if (!Item.GlobalItems.TryGetValue(id, out info) || info == null) return;
            if (info.usableOnLimb && field.GetValue(info) != null && !info.usableWithLMB) return;
            var mi = typeof(Plugin).GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic);
            var d = Delegate.CreateDelegate(field.FieldType, mi);
            field.SetValue(info, d);
            info.usableOnLimb = true;
            info.usableWithLMB = false;
        }

        /// <summary>
        /// Runs even when there is no body, so the heartbeat, body change detection and limb wiring
        /// keep working on menus.
        /// </summary>
        void Update()
        {
            if (!firstUpdate) { firstUpdate = true; Log.LogInfo("Update is running"); }
            var cam = PlayerCamera.main;
            var body = cam != null ? cam.body : null;
            // Heartbeat: at most six state lines, at least ten real seconds apart.
            if (beats < 6 && Time.realtimeSinceStartup > nextBeat)
            {
                nextBeat = Time.realtimeSinceStartup + 10f;
                beats++;
                Log.LogInfo("State: camera=" + (cam != null) + " body=" + (body != null) + " scene=" + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            }
            // When the body becomes null, lastBody also becomes null, which stops FixedUpdate
            // ticking.
            if (body != lastBody)
            {
                lastBody = body;
                if (body != null) OnNewBody();
            }
            EnsureLimbUse();
            if (body == null) return;
            // Implant runtime uses scaled delta time and the tumor bot uses unscaled delta time.
            ImplantRuntime.Tick(body, Time.deltaTime);
            GramophoneWorld.Tick(body);
            TumorBot.Tick(body, Time.unscaledDeltaTime);
        }

        void LateUpdate()
        {
            ImplantRuntime.ApplyZoom();
        }

        void FixedUpdate()
        {
            if (lastBody == null) return;
            ImplantRuntime.FixedTick(lastBody);
        }

        /// <summary>
        /// Runtime and tumor bot state reset for every new body. Saved implants are reloaded only
        /// for a loaded run; a new run clears them and deletes the save file.
        /// </summary>
        void OnNewBody()
        {
            Log.LogInfo("New player body detected. loadedRun=" + SaveSystem.loadedRun);
            ImplantRuntime.Reset();
            TumorBot.Reset();
            GramophoneWorld.OnNewBody();
            if (SaveSystem.loadedRun) ImplantState.Load();
            else { ImplantState.Reset(); ImplantState.DeleteFile(); }
        }

        void OnGUI()
        {
            Hud.Draw();
        }

    }

    /// <summary>
    /// Minimum intelligence per implant type. A value of zero or less disables the check.
    /// </summary>
    public static class Requirements
    {
        public static ConfigEntry<int> Impulse, Spatial, Medical, Quantum, TumorBot;

        public static void Bind(ConfigFile c)
        {
            Medical = c.Bind("req", "med", 7, "");
            Impulse = c.Bind("req", "imp", 9, "");
            Spatial = c.Bind("req", "spt", 11, "");
            Quantum = c.Bind("req", "qnt", 14, "");
            TumorBot = c.Bind("req", "bot", 10, "");
        }

        /// <summary>
        /// Any type not listed, which is Quantum, uses the Quantum threshold. The TumorBot entry is
        /// never returned here.
        /// </summary>
        public static int For(ImplantType t)
        {
            switch (t)
            {
                case ImplantType.Impulse: return Impulse.Value;
                case ImplantType.Spatial: return Spatial.Value;
                case ImplantType.Medical: return Medical.Value;
                default: return Quantum.Value;
            }
        }

        /// <summary>
        /// For example, 9 gives " Requires intelligence 9.", and 0 gives an empty string.
        /// </summary>
        public static string Suffix(int required)
        {
            if (required <= 0) return "";
            return " Requires intelligence " + required + ".";
        }

        /// <summary>
        /// A missing body or skills counts as intelligence 0. For example, required 11 with INT 9
        /// shows "11 needed, you have 9" and returns false.
        /// </summary>
        public static bool Check(Body body, int required)
        {
            if (required <= 0) return true;
            int i = body != null && body.skills != null ? body.skills.INT : 0;
            if (i >= required) return true;
            Hud.Toast("Not enough intelligence: " + required + " needed, you have " + i);
            return false;
        }
    }
}
