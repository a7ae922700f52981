/*
 * Per-player record holding a byte id, name, team, stats, and an entity id that defaults to -1.
 */
namespace TelnoVel.Lotus.Zone
{
    public class ZonePlayer
    {
        public byte Id;
        public string Name = string.Empty;
        public int TeamId;
        public int EntityId = -1;
        public ZonePlayerStats Stats;
    }
}
