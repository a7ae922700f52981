/*
 * Lists a zone's phases: idle, pre-game story, briefing and objectives, play, completion.
 */
namespace TelnoVel.Lotus.Zone
{
    public enum ZoneState
    {
        Idle,
        PreGame_Story,
        PreGame_Briefing,
        PreGame_Objectives,
        GamePlay,
        GameComplete,
    }
}
