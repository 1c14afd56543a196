/*
 * Checks which of hSound's cues are playing after its play, stop and volume calls, by reading the
 * list of active cues in the audio engine it uses.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Helpers;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace BDE.Tests
{
    public class SoundTests
    {
        /// <summary>
        /// The names of the cues that hSound's audio engine is playing now.
        /// </summary>
        internal static List<string> Playing()
        {
            // Reads non-public members by name, hSound's static audioEngine and MonoGame's
            // AudioEngine.ActiveCues, so renaming either breaks this helper; names come back in
            // the list's order.
            AudioEngine engine = (AudioEngine)typeof(hSound).GetField("audioEngine", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            List<Cue> cues = (List<Cue>)typeof(AudioEngine).GetField("ActiveCues", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(engine);
            return cues.Where(cue => cue.IsPlaying).Select(cue => cue.Name).ToList();
        }

        [Fact]
        public void EffectsPlayAndStopSoundsCutsTheButtonCues()
        {
            GameThread.WithGame(game =>
            {
                hSound.Play(hSound.Sounds.MenuAccept);
                hSound.Play(hSound.Sounds.GameA);
                Assert.Equal(new[] { "MenuAccept", "GameA" }, Playing());

                // stopSounds stops the game effect but leaves the menu button cue playing.
                hSound.stopSounds();
                Assert.Equal(new[] { "MenuAccept" }, Playing());
            });
        }

        [Fact]
        public void MusicFollowsItsVolumeAndStopsAndStartsAgain()
        {
            GameThread.WithGame(game =>
            {
                hSound.Play(hSound.Sounds.MenuMusic);
                Assert.Equal(new[] { "MenuMusic" }, Playing());

                // At music volume 1 the music cue stops, and raising the volume to 10 starts it
                // again.
                hSound.volumeMusic = 1;
                Assert.Empty(Playing());
                hSound.volumeMusic = 10;
                Assert.Equal(new[] { "MenuMusic" }, Playing());

                hSound.stopMusic();
                Assert.Empty(Playing());
                hSound.playMusic();
                Assert.Equal(new[] { "MenuMusic" }, Playing());

                // Game music replaces the menu music rather than joining it, and stopMusic stops
                // whichever one is on.
                hSound.Play(hSound.Sounds.GameMusic);
                Assert.Equal(new[] { "GameMusic" }, Playing());
                hSound.stopMusic();
                Assert.Empty(Playing());
            });
        }

        [Fact]
        public void EffectsAreMutedAtVolumeZeroAndPlayAgainAtTen()
        {
            GameThread.WithGame(game =>
            {
                // At effect volume 0 the effect is not started at all, not just played silently.
                hSound.volumeFX = 0;
                hSound.Play(hSound.Sounds.MenuMove);
                Assert.Empty(Playing());

                hSound.volumeFX = 10;
                hSound.Play(hSound.Sounds.MenuMove);
                Assert.Equal(new[] { "MenuMove" }, Playing());
            });
        }
    }
}
