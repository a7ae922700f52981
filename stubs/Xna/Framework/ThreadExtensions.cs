// Stand-in for the Xbox 360 Thread.SetProcessorAffinity (absent on desktop .NET): does nothing. In Microsoft.Xna.Framework, which every calling file imports (GameMain does not import System.Threading).
using System.Threading;

namespace Microsoft.Xna.Framework
{
    public static class ThreadExtensions
    {
        public static void SetProcessorAffinity(this Thread thread, int[] cores)
        {
        }
    }
}
