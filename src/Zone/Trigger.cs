/*
 * Declares the callback signatures for mission objective events and for scenario trigger events.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using G = Microsoft.Xna.Framework.Graphics;

namespace TelnoVel.Lotus.Zone
{
    public delegate void MissionObjectiveEvent();

    public delegate void ScenarioTriggerEvent(ScenarioTrigger trigger);
}
