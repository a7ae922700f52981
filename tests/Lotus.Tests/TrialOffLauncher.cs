using System.Reflection;
using Microsoft.Xna.Framework.GamerServices;

namespace TelnoVel.Lotus.Tests
{
    /// <summary>
    /// `dotnet Lotus.Tests.dll` starts the game as a purchased copy: the trial switch is flipped
    /// here, among the tests, and nowhere else.
    /// </summary>
    public static class TrialOffLauncher
    {
        public static void SwitchTrialOff()
        {
            typeof(Guide).GetField("_isTrialMode", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        }

        public static void Main(string[] args)
        {
            SwitchTrialOff();
            typeof(GameMain).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }
    }
}
