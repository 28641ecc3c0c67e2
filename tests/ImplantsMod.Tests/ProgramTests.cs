/*
 * Runs the console program end to end, feeding it typed commands from a string and capturing what
 * it prints. The output must show the load message, the install message and the implant listing.
 * The second test runs twice on the same folder, so the saved run is picked up on the next start.
 */
using System.IO;
using GameHost;
using Xunit;

namespace ImplantsMod.Tests
{
    public class ProgramTests : GameTest
    {
        /// <summary>The README's example: gives the items and installs the Medical implant through its chip minigame.</summary>
        const string InstallMedical = "press F9\napply implants_medical UpTorso\nhand 300 -230 5\nhand down\nhand -114 142 200\nhand up\n";

        [Fact]
        public void TheProgramInstallsAnImplantFromTypedActions()
        {
            // Unload comes before every Program.Run, including between the two runs below.
            Unload();
            string printed = Printed(() => Program.Run(new StringReader(InstallMedical), Folder));
            Assert.Contains("[Info   :Implants] Implants loaded.", printed);
            Assert.Contains("[Screen] Installed: Medical Implant", printed);
            Assert.Contains("  + implants: Medical", printed);
        }

        [Fact]
        public void TheProgramContinuesTheSavedRunWhenStartedAgain()
        {
            Unload();
            // The trailing save command stores the state that the second run, which only prints
            // state, must still list.
            Program.Run(new StringReader(InstallMedical + "save\n"), Folder);
            Unload();
            string printed = Printed(() => Program.Run(new StringReader("state\n"), Folder));
            Assert.Contains("  implants: Medical", printed);
        }
    }
}
