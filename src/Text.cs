/*
 * Fixed English strings shown for the implants and the tumor bot.
 */
namespace ImplantsMod
{
	public static class Text
	{
		/// <summary>
		/// Any type other than Impulse, Spatial or Medical gets the Quantum text. The same default
		/// holds in Description and WrongPart.
		/// </summary>
		public static string Name(ImplantType t)
		{
			switch (t)
			{
				case ImplantType.Impulse: return "Impulse Implant";
				case ImplantType.Spatial: return "Spatial Implant";
				case ImplantType.Medical: return "Medical Implant";
				default: return "Quantum Implant";
			}
		}

		/// <summary>
		/// Each description ends with whatever Requirements.Suffix returns for that implant's
		/// requirement setting, which is read on every call.
		/// </summary>
		public static string Description(ImplantType t)
		{
			switch (t)
			{
				case ImplantType.Impulse:
					return "Install into the legs. Grants a double jump and reduces fall damage." + Requirements.Suffix(Requirements.Impulse.Value);
				case ImplantType.Spatial:
					return "Install into the pelvis. Grants a dash." + Requirements.Suffix(Requirements.Spatial.Value);
				case ImplantType.Medical:
					return "Install into the torso. Regenerates small wounds." + Requirements.Suffix(Requirements.Medical.Value);
				default:
					return "Install into the head. Grants a short-range teleport toward the cursor." + Requirements.Suffix(Requirements.Quantum.Value);
			}
		}

		/// <summary>
		/// Installed and AlreadyInstalled build on Name, so changing a name there changes these
		/// messages too.
		/// </summary>
		public static string Installed(ImplantType t)
		{
			return "Installed: " + Name(t);
		}

		public static string AlreadyInstalled(ImplantType t)
		{
			return "Already installed: " + Name(t);
		}

		public static string WrongPart(ImplantType t)
		{
			switch (t)
			{
				case ImplantType.Impulse: return "This implant goes into the legs";
				case ImplantType.Spatial: return "This implant goes into the pelvis";
				case ImplantType.Medical: return "This implant goes into the torso";
				default: return "This implant goes into the head";
			}
		}

		public static string TumorBotName()
		{
			return "Tumor Bot";
		}

		/// <summary>
		/// Like the implant descriptions, this ends with the suffix for the TumorBot requirement
		/// setting.
		/// </summary>
		public static string TumorBotDescription()
		{
			return "Apply to an infected body part. Take a painkiller first. You will fall asleep while it works. The infection will be gone, but a wound will remain." + Requirements.Suffix(Requirements.TumorBot.Value);
		}

		public static string TumorBotHint()
		{
			return "Apply it to an infected body part in the health panel";
		}

		public static string TumorBotNoInfection()
		{
			return "No infection here";
		}

		public static string TumorBotBusy()
		{
			return "The bot is already working";
		}

		public static string TumorBotStarted()
		{
			return "The bot is working";
		}

		public static string TumorBotDone()
		{
			return "The infection is gone";
		}

		/// <summary>
		/// A general hint for any body part, unlike TumorBotHint, which points to infected parts.
		/// </summary>
		public static string UseHint()
		{
			return "Apply it to a body part in the health panel";
		}
	}
}
