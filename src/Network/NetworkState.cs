/*
 * Names the states a network session can be in: idle, searching, hosting, joining, waiting in the
 * game lobby, or in active play.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using S = TelnoVel.Lotus.Scenes.SceneManager;

namespace TelnoVel.Lotus.Network
{
    public enum NetworkState
    {
        Idle,
        Searching,
        Hosting,
        Joining,
        GameLobby,
        GamePlay,
    }
}
