using BepInEx.Configuration;
namespace ImplantsMod
{
    /// <summary>
    /// Keys are short and have no descriptions, as in GramophoneConfig.
    /// </summary>
    public static class TumorBotConfig
    {
        public static ConfigEntry<float> DropWeight, WorkTime;
        public static void Bind(ConfigFile c)
        {
            DropWeight = c.Bind("bot","weight",2f,"");
            // Seconds of unscaled time that the bot works on a limb.
            WorkTime = c.Bind("bot","time",20f,"");
        }
    }
}
