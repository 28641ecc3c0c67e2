/*
 * Binds the gramophone settings under the section "gram" and its debug key under "dbg", with short
 * key names and empty descriptions. The static entries stay null until Bind has run, so it must be
 * called before any of them is read. Distances default to a walk of 70 to 220 and a trigger radius
 * of 9; the beep settings give 4 beeps, 1 apart. The debug key defaults to F10.
 */
using BepInEx.Configuration;
using UnityEngine;
namespace ImplantsMod
{
    public static class GramophoneConfig
    {
        public static ConfigEntry<float> SpawnChance, Scale, TriggerRadius, MusicRange, MusicVolume;
        public static ConfigEntry<int> Beeps;
        public static ConfigEntry<float> BeepInterval, BeepVolume;
        public static ConfigEntry<bool> CancelOnLeave;
        public static ConfigEntry<float> MinWalkDistance, MaxWalkDistance;
        public static ConfigEntry<KeyCode> DebugKey;
        public static void Bind(ConfigFile c)
        {
            SpawnChance = c.Bind("gram","chance",0.5f,"");
            Scale = c.Bind("gram","scale",3f,"");
            TriggerRadius = c.Bind("gram","radius",9f,"");
            MusicRange = c.Bind("gram","mus_range",55f,"");
            MusicVolume = c.Bind("gram","mus_vol",1f,"");
            Beeps = c.Bind("gram","beeps",4,"");
            BeepInterval = c.Bind("gram","beep_int",1f,"");
            BeepVolume = c.Bind("gram","beep_vol",0.9f,"");
            CancelOnLeave = c.Bind("gram","cancel",true,"");
            MinWalkDistance = c.Bind("gram","min_dist",70f,"");
            MaxWalkDistance = c.Bind("gram","max_dist",220f,"");
            DebugKey = c.Bind("dbg","key_gram",KeyCode.F10,"");
        }
    }
}
