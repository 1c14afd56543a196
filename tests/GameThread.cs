using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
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
        public static void WithGame(Action<FramedGame> test)
        {
            Run(() =>
            {
                using FramedGame game = new FramedGame();
                game.RunOneFrame();
                test(game);
            });
        }
    }

    /// <summary>
    /// The game, keeping the game time of its last frame and the picture it drew, read back
    /// before it is presented.
    /// </summary>
    class FramedGame : bdeGame
    {
        public TimeSpan Time;
        public readonly Color[] Frame = new Color[1280 * 720];

        protected override void Update(GameTime gameTime)
        {
            Time = gameTime.TotalGameTime;
            base.Update(gameTime);
        }

        protected override void EndDraw()
        {
            GraphicsDevice.GetBackBufferData(Frame);
            base.EndDraw();
        }
    }
}
