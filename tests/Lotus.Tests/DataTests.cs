/*
 * Checks that campaign scenarios 0 to 10 and skirmish scenarios 0 to 2 each start with entities on
 * the shipped data. It runs as a purchased copy, so that StartScenario's trial assertion does not
 * stop scenarios past the trial limit.
 */
using TelnoVel.Lotus.Zone;
using Xunit;

namespace TelnoVel.Lotus.Tests
{
    [Collection("game")]
    public class DataTests
    {
        readonly GameFixture _game;

        public DataTests(GameFixture game)
        {
            _game = game;
        }

        // The fixture's GameMain has loaded EntityConfig.xml and StringTable_en-us.xml as the game does.
        [Fact]
        public void EveryScenarioStartsOnTheShippedData()
        {
            using (_game.Purchased())
            {
                for (int scenario = 0; scenario <= 10; scenario++)
                    Assert.NotEmpty(_game.StartScenario(GameType.SinglePlayerCampaign, scenario).Entities);
                for (int scenario = 0; scenario <= 2; scenario++)
                    Assert.NotEmpty(_game.StartScenario(GameType.SinglePlayerSkirmish, scenario).Entities);
            }
        }
    }
}
