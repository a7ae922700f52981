namespace TelnoVel.Lotus.Network
{
    // Team ids passed to ZoneServer.AddEntity
    public static class PlayerNetworkIds
    {
        public const int All   = -1;
        public const int Enemy = 1;
    }
}
