/*
 * Starts a real game process on empty temporary storage and presses Enter at the title to reach
 * the main menu. Escape there must end the process within 20 seconds.
 */
using System.IO;
using Xunit;

namespace TelnoVel.Lotus.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartsToTheMainMenuAndEscapeEndsTheProcess()
        {
            string storage = Directory.CreateTempSubdirectory().FullName;
            using (var game = new GameProcess(storage))
            {
                game.WaitFor("Press A or Enter to start");
                game.Type(GameProcess.Enter);
                game.WaitFor("Main Menu", "Campaign", "Skirmish", "Help and Options", "Exit Game");
                game.Type(GameProcess.Escape);
                Assert.True(game.WaitForExit(20000), game.Output);
            }
        }
    }
}
