/*
 * Holds a gamer profile and a team number, which start as null and -1.
 */
using Microsoft.Xna.Framework.GamerServices;

namespace TelnoVel.Lotus.Network
{
    public class NetworkGamerInfo
    {
        public GamerProfile gamerProfile = null;
        public int team = -1;
    }
}
