using TelnoVel;

namespace TelnoVel.Lotus.Zone
{
}
