using System.Linq;
using TelnoVel;

namespace TelnoVel.Lotus.Zone
{
    /// <summary>
    /// Notification to implementing entities that the flag has
    /// been picked up or dropped. Allow the entity to implement
    /// any effects they may wish (i.e. a cloaked rabbit)
    /// </summary>
    public interface IFlagBehaviorNotify
    {
        /// <summary>
        /// The flag has left its home and is on the board (i.e. unclaimed)
        /// </summary>
        void OnFlagLeaveHome(FlagBehavior behavior, Entity flag);
        /// <summary>
        /// The flag has returned home (either from the 'out' state or the 'captured' state)
        /// </summary>
        void OnFlagReturnHome(FlagBehavior behavior, Entity flag);
        /// <summary>
        /// The flag is being carried by the specified entity
        /// </summary>
        void OnFlagCaptured(FlagBehavior behavior, Entity flag, Entity capturedBy);
        /// <summary>
        /// The flag is no longer carried by an entity (it will either be dropped or returned home)
        /// </summary>
        void OnFlagReleased(FlagBehavior behavior, Entity flag);
    }
}
