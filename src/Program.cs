/*
 * Creates the game object, runs its loop, and disposes it once the loop returns.
 */
namespace TelnoVel.Lotus
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (GameMain game = new GameMain())
            {
                game.Run();
            }
        }
    }
}
