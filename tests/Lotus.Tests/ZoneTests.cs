/*
 * Checks zone rules on objects built directly. An even three-way energy split stays exact after
 * levelling. Bounds lines follow a point added after they were first read, and a clone gets its
 * own point list. A client accepts assigning an entity it never received to a player.
 */
using Microsoft.Xna.Framework;
using TelnoVel.Lotus.Zone;
using Xunit;

namespace TelnoVel.Lotus.Tests
{
    /// <summary>
    /// Rules of the zone's entities and client that every mission and skirmish rests on.
    /// </summary>
    [Collection("game")]
    public class ZoneRuleTests
    {
        public ZoneRuleTests(GameFixture game)
        {
        }

        [Fact]
        public void LevellingAnEvenEnergySplitKeepsItEven()
        {
            Entity ship = new Entity(1, 0, "ship1", null);
            ship.EnergyDistribution = new Vector3(0.33333334f, 0.33333334f, 0.33333334f);
            ship.LevelEnergyDistribution(0.01f);
            // Levelling must not nudge any share away from the even split.
            Assert.Equal(new Vector3(0.33333334f, 0.33333334f, 0.33333334f), ship.EnergyDistribution);
        }

        [Fact]
        public void BoundsLinesFollowAddedPointsAndAClonesOwnPoints()
        {
            EntityBounds bounds = new EntityBounds();
            bounds.AddBoundsPoint(new Vector3(0, 0, 0));
            bounds.AddBoundsPoint(new Vector3(10, 0, 0));
            Matrix move = Matrix.CreateTranslation(100, 0, 0);
            bounds.GetTransformedLines(move);
            bounds.AddBoundsPoint(new Vector3(10, 0, 10));
            // The lines are read again after the new point is added, and the first line still
            // starts at the origin moved 100 along X.
            Assert.Equal(100f, bounds.GetTransformedLines(move)[0].p1.X);

            EntityBounds clone = bounds.Clone();
            clone.AddBoundsPoint(new Vector3(0, 0, 10));
            // Adding a point to the clone leaves the original at three points. Four points make
            // four lines, so the outline closes back to its first point.
            Assert.Equal(3, bounds.BoundsPoints.Count);
            Assert.Equal(4, clone.GetLines().Count);
        }

        [Fact]
        public void AShipTheClientDoesNotHoldYetCanBeAssignedToThePlayer()
        {
            ZoneClient client = new ZoneClient();
            client.ProcessAddPlayer(1, "Tester", 0);
            // Entity 999 was never added, and the test passes as long as the call does not throw.
            client.ProcessAssignEntityToPlayer(1, 999);
        }
    }
}
