/*
 * Holds shared static colors for the map, entity diagrams, radar, ortho view and HUD, plus
 * per-team material color tables. The byte constructor takes red, green, blue and alpha from 0 to
 * 255, and the float constructor takes 0 to 1. None of the fields are readonly, so assigning one
 * at runtime changes that color for every later reader.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelnoVel.Lotus
{
    static class GameColors
    {
        public static Color ScrollEnd = new Color(196, 255, 255, 255);

        // MAP //
        public static Color MapGridBackground = new Color(48, 48, 64, 224);
        /// <summary>
        /// Grid lines keep the background's alpha of 224 but double each channel (48 to 96, 64 to
        /// 128), so they stand out against the grid fill.
        /// </summary>
        public static Color MapGridLines = new Color(96, 96, 128, 224);

        /// <summary>
        /// The neutral, friendly and enemy trio is repeated for radar and offscreen markers, so
        /// change all three groups together to keep sides recognisable.
        /// </summary>
        public static Color MapEntityNeutral = Color.White;
        public static Color MapEntityFriendly = Color.LightGreen;
        public static Color MapEntityEnemy = Color.Red;

        public static Color MapWaypointHighlight = Color.White;
        /// <summary>
        /// Mid gray at alpha 192, about 75% opaque, so normal waypoints are dimmer than the
        /// highlighted white one.
        /// </summary>
        public static Color MapWaypointNormal = new Color(128, 128, 128, 192);

        // ENTITY DIAGRAMS //
        public static Color EntityDiagramActiveHardpoint = new Color(128, 128, 128, 224);
        /// <summary>
        /// Same alpha as the active hardpoint but darker (48 against 128), so a destroyed hardpoint
        /// reads as switched off.
        /// </summary>
        public static Color EntityDiagramDestroyedHardpoint = new Color(48, 48, 48, 224);
        public static Color EntityDiagramSelectedHardpoint = Color.Yellow;

        /// <summary>
        /// Hull colors step from white to yellow to red as the condition worsens.
        /// </summary>
        public static Color EntityDiagramHullNormal = Color.White;
        public static Color EntityDiagramHullDamaged = Color.Yellow;
        public static Color EntityDiagramHullCritical = Color.Red;

        // RADAR //
        public static Color RadarBackground = new Color(128, 128, 128, 64);

        public static Color RadarEntityNeutral = Color.White;
        public static Color RadarEntityFriendly = Color.LightGreen;
        public static Color RadarEntityEnemy = Color.Red;

        /// <summary>
        /// Small friendly and enemy contacts use darker shades of the regular radar colors.
        /// </summary>
        public static Color RadarEntitySmallFriendly = Color.DarkGreen;
        public static Color RadarEntitySmallEnemy = Color.DarkRed;
        public static Color RadarTargetHighlight = Color.Yellow;

        // ORTHO VIEW //
        public static Color OffscreenEntityNeutral = new Color(Color.White, 160);
        public static Color OffscreenEntityFriendly = new Color(Color.LightGreen, 160);
        public static Color OffscreenEntityEnemy = new Color(Color.Red, 160);
        
        /// <summary>
        /// Waypoints and landing paths share identical normal and highlight values.
        /// </summary>
        public static Color WaypointNormal = new Color(128, 128, 128, 128);
        public static Color WaypointHighlight = new Color(255, 255, 255, 192);

        public static Color LandingPathNormal = new Color(128, 128, 128, 128);
        public static Color LandingPathHighlight = new Color(255, 255, 255, 192);

        public static Color EntityDisplayName = Color.White;
        public static Color EntityCircle = new Color(255, 255, 255, 128);

        /// <summary>
        /// Float channels are scaled to bytes, so 0.6f becomes about 153 of 255.
        /// </summary>
        public static Color LotusLinks = new Color(0.6f, 0.85f, 0.9f, 1);
        public static Color LaserBeamFriendly = Color.LightGreen;
        public static Color LaserBeamEnemy = Color.Red;

        public static Color MoveReticle = Color.Gray;
        /// <summary>
        /// An alpha of 0.35f is about 89 of 255.
        /// </summary>
        public static Color PlayerReticle = new Color(1.0f, 1.0f, 1.0f, 0.35f);

        // HUD //
        public static Color WeaponSelectButton = new Color(255, 255, 255, 160);
        public static Color WeaponSelectIconTrigger = new Color(255, 255, 255, 160);

        /// <summary>
        /// Each face-button icon has its own hue, and all of them share alpha 160.
        /// </summary>
        public static Color WeaponSelectIconA = new Color(0, 192, 0, 160);
        public static Color WeaponSelectIconB = new Color(255, 32, 32, 160);
        public static Color WeaponSelectIconX = new Color(32, 32, 255, 160);
        public static Color WeaponSelectIconY = new Color(255, 192, 32, 160);

        /// <summary>
        /// This is a bare byte alpha, not a Color: 80 of 255 is about 31% opaque.
        /// </summary>
        public static byte WeaponSelectEmptyAlpha = 80;

        public static Color EnergyBar = Color.White;
        public static Color EnergyBarCaret = new Color(255, 255, 255, 160);
        public static Color EnergyBarIcon = new Color(255, 255, 255, 160);
        public static Color EnergyBarWarn = Color.Red;

        public static Color LogText = Color.White;
        public static Color LogHeader = Color.White;
        public static Color LogBubble = new Color(128, 128, 128, 64);

        // TEAM COLORS //
        public static Color DefaultMat0 = new Color(0.75f, 0.75f, 0.75f);
        public static Color DefaultMat1 = new Color(0.25f, 0.25f, 0.25f);

        /// <summary>
        /// Mat0 and Mat1 arrays are parallel, so the same index gives the same team. The campaign
        /// tables hold two entries, so only indices 0 and 1 are valid.
        /// </summary>
        public static Color[] CampaignTeamMat0 =
        {
            new Color(0.35f, 0.55f, 0.20f), // blue team
            new Color(0.65f, 0.35f, 0.10f), // red team
        };

        public static Color[] CampaignTeamMat1 =
        {
            new Color(0.75f, 0.75f, 0), // blue team
            new Color(0.75f, 0, 0), // red team
        };

        /// <summary>
        /// The skirmish tables hold eight entries each, indexed 0 to 7. Any higher index throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static Color[] SkirmishTeamMat0 =
        {
            new Color(0.7f, 0.0f, 0.0f), // red team
            new Color(0.0f, 0.0f, 0.9f), // blue team
            new Color(0.0f, 0.75f, 0.0f), // green team
            new Color(0.9f, 0.9f, 0.0f), // yellow tean
            new Color(0.75f, 0.375f, 0.0f), // orange team
            new Color(0.75f, 0.0f, 0.75f), // magenta team
            new Color(0.0f, 0.75f, 0.75f), // cyan team
            new Color(0.75f, 0.75f, 0.75f), // white team            
        };
        public static Color[] SkirmishTeamMat1 =
        {
            new Color(0.9f, 0.9f, 0.0f), // red team
            new Color(0.75f, 0.75f, 0.75f), // blue team
            new Color(0.9f, 0.9f, 0.0f), // green team
            new Color(0.25f, 0.25f, 0.25f), // yellow tean
            new Color(0.75f, 0.75f, 0.75f), // orange team
            new Color(0.75f, 0.75f, 0.75f), // magenta team
            new Color(0.0f, 0.75f, 0.0f), // cyan team
            new Color(0.75f, 0.0f, 0.0f), // white team            
        };


    }
}
