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
        public static void SetTrialMode(bool trial)
        {
            typeof(Guide).GetField("_isTrialMode", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, trial);
        }

        public static void Main(string[] args)
        {
            SetTrialMode(false);
            typeof(GameMain).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }
    }
}
