using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace TelnoVel.Lotus
{
    public enum GameProperty   { Version, Type, Difficulty, Scenario, Controls };
    public enum GameType       { SinglePlayerCampaign, CooperativeCampaign, SinglePlayerSkirmish, MultiplayerSkirmish };
    public enum GameDifficulty { Easy, Normal, Hard };
    public enum GameControls   { Simple, Advanced };
    public enum InputMode      { Directional, TurnAndThrust };
}
