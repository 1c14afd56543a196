/*
 * Creates the game, runs its loop, and disposes it on exit.
 */
namespace BDE
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (bdeGame game = new bdeGame())
            {
                game.Run();
            }
        }
    }
}
