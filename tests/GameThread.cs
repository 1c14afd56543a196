using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Xunit;

// The game's helpers keep their state in statics, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BDE.Tests
{
    /// <summary>
    /// Runs every game step of the tests on one thread, the one MonoGame ties graphics to.
    /// </summary>
    static class GameThread
    {
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static GameThread()
        {
            new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
        }

        public static void Run(Action action)
        {
            ExceptionDispatchInfo error = null;
            using ManualResetEventSlim done = new ManualResetEventSlim();
            work.Add(() =>
            {
                try { action(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                done.Set();
            });
            done.Wait();
            error?.Throw();
        }

        /// <summary>
        /// Makes the game as Program does, runs its first frame, which initializes it and its
        /// components, hands it to the test and disposes it.
        /// </summary>
        public static void WithGame(Action<bdeGame> test)
        {
            Run(() =>
            {
                using bdeGame game = new bdeGame();
                game.RunOneFrame();
                test(game);
            });
        }
    }
}
