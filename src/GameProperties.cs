/*
 * Declares the enumerations for a game's setup (type, difficulty, controls, input style) and the
 * GameProperty keys, while NumProp gives fixed integer indices for the session properties; these
 * follow GameProperty's declaration order, so GameProperty.Scenario and NumProp.GameScenario both
 * equal 3.
 */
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

    // Indices of the network session properties (set in GameCreateScene)
    public static class NumProp
    {
        public const int GameVersion    = 0;
        public const int GameType       = 1;
        public const int GameDifficulty = 2;
        public const int GameScenario   = 3;
        public const int GameControls   = 4;
    }
}
