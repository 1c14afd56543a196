/*
 * Runs timed rumble for up to four controllers. setVibration starts a pad's motors and records a
 * countdown in milliseconds, Update subtracts each frame's elapsed time and zeroes the motors once
 * it drops below zero, and stopVibration clears a pad at once. All state lives in static arrays
 * indexed by PlayerIndex, so callers need no instance. The countdown only advances while this
 * component is updated. Until Initialize runs, the per-player enable flags are false, so
 * setVibration does nothing.
 */
#region using
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace Helpers
{
    class hVibration: GameComponent
    {
        static int[] timeVibration = new int[4]; // Store the time in miliseconds of the vibration
        static bool[] vibration = new bool[4]; // Indicate if we are invibration of not
        /// <summary>
        /// Lets Update skip the loop when no pad was started. It is cleared only once all four pads
        /// are idle.
        /// </summary>
        static bool vibrate = false; // Indicate if we are vibrating in something
        static bool[] activateVibration = new bool[4]; // User can decide use vibration


        public hVibration(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            for (byte i = 0; i < 4; i++)
            {
                timeVibration[i] = 0;
                vibration[i] = false;
                activateVibration[i] = true;
            }

            base.Initialize();
        }

        public static void setActivateVibrate(PlayerIndex playerIndex, bool active)
        {
            // Disabling a player also stops their motors immediately.
            activateVibration[(int)playerIndex] = active;

            if (!active)
            {
                stopVibration(playerIndex);
            }
        }

        public static bool getActivateVibrate(PlayerIndex playerIndex)
        {
            return activateVibration[(int)playerIndex];
        }

        public static void setVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor, int miliSecs)
        {
            if (activateVibration[(int)playerIndex])
            {
                // Timing state is recorded only when SetVibration reports success, so a failed
                // start leaves no countdown.
                if (GamePad.SetVibration(playerIndex, leftMotor, rightMotor))
                {
                    vibrate = true;
                    // A repeated call replaces the remaining time rather than adding to it.
                    timeVibration[(int)playerIndex] = miliSecs;
                    vibration[(int)playerIndex] = true;
                }
            }
        }

        public static void stopVibration(PlayerIndex playerIndex)
        {
            // Clear the motors regardless of player's preferences
            GamePad.SetVibration(playerIndex, 0, 0);
            timeVibration[(int)playerIndex] = 0;
            vibration[(int)playerIndex] = false;
        }

        // GameComponent method
        public override void Update(GameTime gameTime)
        {
            if (vibrate == true)
            {
                byte stop = 0; // Indicates if is no one player vibrating

                for (byte i = 0; i < 4; i++)
                {
                    if (vibration[i] == true)
                    {
                        // For example, 200 ms at about 16 ms per frame gives 8 after twelve frames
                        // and -8 on the thirteenth, which stops the pad.
                        timeVibration[i] -= gameTime.ElapsedGameTime.Milliseconds;

                        if (timeVibration[i] < 0)
                        {
                            if (GamePad.SetVibration((PlayerIndex)i, 0, 0) == false)
                            {
                                // Stopping failed, so this value goes negative next frame and the
                                // stop is retried.
                                timeVibration[i] = 1;
                            }
                            else
                            {
                                vibration[i] = false;
                                stop++;
                            }
                        }
                    }
                    else
                    {
                        stop++;
                    }
                }

                // Counts the idle pads this frame; four means nothing is still vibrating.
                if (stop == 4)
                {
                    vibrate = false;
                }
            }
        }
    }
}
