/*
 * Checks hVibration against a virtual SDL pad that records the motor values it was last given:
 * vibration reaches the pad at once, ends after its duration as the component's Update runs, and
 * is skipped for a player with no pad or with vibration turned off.
 */
using System;
using System.Linq;
using Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BDE.Tests
{
    public class VibrationTests
    {
        /// <summary>
        /// Each Update gets 16 ms of elapsed time.
        /// </summary>
        static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));

        /// <summary>
        /// Plugs the stand-in pad in, then starts the game, which registers it as player one.
        /// </summary>
        static void WithPad(Action<VirtualPad, hVibration> test)
        {
            GameThread.Run(() =>
            {
                // Made before the game so the pad is there when the game starts and is registered
                // as player one; disposing the game unplugs it.
                VirtualPad pad = new VirtualPad();
                using FramedGame game = new FramedGame();
                game.RunOneFrame();
                Assert.True(GamePad.GetCapabilities(PlayerIndex.One).IsConnected, "the pad was not registered");
                test(pad, game.Components.OfType<hVibration>().Single());
            });
        }

        [Fact]
        public void TheMotorsRunUntilTheSeventhFrameAndAPlayerWithNoPadIsLeftAlone()
        {
            WithPad((pad, vibration) =>
            {
                // Player two has no pad; these calls must not fail or move player one's motors.
                hVibration.setVibration(PlayerIndex.Two, 1, 1, 100);
                hVibration.stopVibration(PlayerIndex.Two);
                Assert.Equal((0f, 0f), (pad.LeftMotor, pad.RightMotor));

                hVibration.setVibration(PlayerIndex.One, 1, 0.5f, 100);
                // 0.5 goes through SDL's 0 to 65535 scale and comes back only close to 0.5, so it
                // is rounded to three places.
                Assert.Equal((1f, 0.5f), (pad.LeftMotor, (float)Math.Round(pad.RightMotor, 3)));
                // At 16 ms each, six updates make 96 ms, under the 100 ms asked for, and the
                // seventh makes 112 ms, past it.
                for (int frame = 1; frame <= 6; frame++) vibration.Update(Frame);
                Assert.Equal(1f, pad.LeftMotor);
                vibration.Update(Frame);
                Assert.Equal((0f, 0f), (pad.LeftMotor, pad.RightMotor));
            });
        }

        [Fact]
        public void TurningVibrationOffStopsThePadAndKeepsItStillUntilTurnedOn()
        {
            WithPad((pad, vibration) =>
            {
                hVibration.setVibration(PlayerIndex.One, 1, 1, 1000);
                // Turning vibration off stops the running motors at once, and setVibration then
                // leaves them at 0 until it is turned on again.
                hVibration.setActivateVibrate(PlayerIndex.One, false);
                Assert.Equal((0f, 0f), (pad.LeftMotor, pad.RightMotor));
                Assert.False(hVibration.getActivateVibrate(PlayerIndex.One));

                hVibration.setVibration(PlayerIndex.One, 1, 1, 1000);
                Assert.Equal(0f, pad.LeftMotor);

                hVibration.setActivateVibrate(PlayerIndex.One, true);
                Assert.True(hVibration.getActivateVibrate(PlayerIndex.One));
                hVibration.setVibration(PlayerIndex.One, 1, 1, 1000);
                Assert.Equal(1f, pad.LeftMotor);
            });
        }

        [Fact]
        public void StopVibrationStopsThePadAtOnce()
        {
            WithPad((pad, vibration) =>
            {
                hVibration.setVibration(PlayerIndex.One, 0.5f, 1, 1000);
                // The motors stop before any Update runs.
                hVibration.stopVibration(PlayerIndex.One);
                Assert.Equal((0f, 0f), (pad.LeftMotor, pad.RightMotor));
            });
        }
    }
}
