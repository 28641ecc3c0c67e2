/*
 * Follows the Tumor Bot through one full job. It refuses a limb with no infection, then starts on
 * the infected limb and puts the body to sleep. While the job runs it refuses a second bot, and
 * when it finishes it clears the infection and leaves the same wound that an install makes.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ImplantsMod.Tests
{
    public class TumorBotTests : GameTest
    {
        [Fact]
        public void TheBotCuresAnInfectedLimbWhileTheBodySleeps()
        {
            // A work time of 1 lets the job finish within the 60 engine steps run below.
            TumorBotConfig.WorkTime.Value = 1f;
            // A clean limb only shows a hint, and the bot is kept.
            Item bot = Apply(Plugin.TumorBotId, "LeftArm");
            Assert.True(Shown(Text.TumorBotNoInfection()));
            Assert.True(bot != null);

            Press(Plugin.DebugInfectKey.Value);
            // The debug key infects exactly one limb, which is found by its positive infection.
            Limb infected = body.limbs.Single(l => l.infection > 0f);
            Assert.True(Shown("Debug: infected " + infected.name));

            // Using the bot on the infected limb consumes it and puts the body to sleep.
            bot.info.useLimbAction(infected, bot);
            Engine.Step();
            Assert.True(Shown(Text.TumorBotStarted()));
            Assert.True(bot == null && body.sleeping);
            // A second bot is refused while the job is running.
            Item second = Apply(Plugin.TumorBotId, body.limbs.First(l => l != infected).name);
            Assert.True(Shown(Text.TumorBotBusy()));
            Assert.True(second != null);

            Engine.Run(60);
            Assert.True(Shown(Text.TumorBotDone()));
            Assert.False(body.sleeping);
            // The job ends with no infection and a bleed of 6, skin health of 85 and pain of 10.
            Assert.Equal((0f, 6f, 85f, 10f), (infected.infection, infected.bleedAmount, infected.skinHealth, infected.pain));
        }
    }
}
