/*
 * Drives hSaveGameManager's save and load requests inside a running game and checks what they
 * leave behind: the files in the container folder, the static player, sound and score state read
 * back, the State and request flags, and the message on screen, compared pixel by pixel with a
 * picture rendered here. Each test works on a fresh folder under the temp path, which the
 * constructor makes the user data folder and Dispose removes. Players, score tables, mode and
 * level are reset per test, but hSound's volumes are not.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using State = BDE.hSaveGameManager.enumState;

namespace BDE.Tests
{
    /// <summary>
    /// Each test has a user data folder of its own, which the storage stand-in takes as the
    /// device, and starts from the default players and empty score tables.
    /// </summary>
    public class SaveTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder name; nothing
        /// creates the folder here.
        /// </summary>
        readonly string data = Path.Combine(Path.GetTempPath(), "bde-" + Guid.NewGuid());

        /// <summary>
        /// The container folder for the title Bomb Disposal Expert inside the data folder, where
        /// the tests look for the save files.
        /// </summary>
        string Container => Path.Combine(data, "Bomb Disposal Expert");

        public SaveTests()
        {
            // On Linux, Environment.GetFolderPath for LocalApplicationData follows XDG_DATA_HOME,
            // so the root of the selector's device becomes this test's folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            // hPlayers keeps its eight players in a static array that earlier tests may have
            // changed, so each slot gets its default player again.
            for (int i = 0; i < 8; i++) hPlayers.Players[i] = new hPlayers.cPlayer("Player " + (i + 1));
            hSaveGameManager.scoreData = new hSaveGameManager.cScoreData();
            hStaticVars.Mode = hStaticVars.Modes.TimeAttack;
            hStaticVars.Level = 0;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            // Directory.Delete throws on a missing folder, and a test may end with no folder made
            // or with it already deleted.
            if (Directory.Exists(data)) Directory.Delete(data, true);
        }

        /// <summary>
        /// What the screen should show: black, with the text drawn where the save manager
        /// places its message (x 128, bottom 648), or nothing.
        /// </summary>
        static Color[] Showing(Game game, string text)
        {
            // Draws the expected frame off screen with the game's own device and font and reads it
            // back; for empty text nothing is drawn, so the result is plain black.
            GraphicsDevice device = game.GraphicsDevice;
            using RenderTarget2D target = new RenderTarget2D(device, 1280, 720);
            using SpriteBatch batch = new SpriteBatch(device);
            using ContentManager content = new ContentManager(game.Services);
            SpriteFont font = content.Load<SpriteFont>("Menus/Content/Fonts/System");
            device.SetRenderTarget(target);
            device.Clear(Color.Black);
            batch.Begin();
            // The text's top sits its measured height above y 648, so its bottom lines up at 648
            // whatever the text.
            batch.DrawString(font, text, new Vector2(128, 648 - font.MeasureString(text).Y), Color.White);
            batch.End();
            device.SetRenderTarget(null);
            Color[] pixels = new Color[1280 * 720];
            target.GetData(pixels);
            return pixels;
        }

        static void AssertShows(FramedGame game, string text)
        {
            // The frame that FramedGame.EndDraw read back must match the rendered picture in every
            // one of its 1280 × 720 pixels.
            Assert.True(game.Frame.SequenceEqual(Showing(game, text)), "the frame does not show \"" + text + "\"");
        }

        [Fact]
        public void ALoadRestoresWhatASaveWroteThroughTheFiles()
        {
            GameThread.WithGame(game =>
            {
                for (int i = 1; i < 8; i++) hPlayers.Players[i].Name = "Friend " + i;
                hPlayers.Player.career[0] = 2;
                hPlayers.Player.career[20] = 75;
                hPlayers.Player.awards[14] = true;
                hSound.volumeFX = 3;
                hSound.volumeMusic = 1;
                hStaticVars.ScoresName = "Ana";
                // Goes into Scores[0][0], the TimeAttack level 0 table, as its first entry, under
                // the name Ana.
                hSaveGameManager.scoreData.inScores(42);

                hSaveGameManager.saveGame();
                Assert.Equal(State.Ok, hSaveGameManager.State);
                Assert.Equal("cGameData", XDocument.Load(Path.Combine(Container, "Player 1.sav")).Root.Name.LocalName);
                Assert.Equal("cScoreData", XDocument.Load(Path.Combine(Container, "scores.sav")).Root.Name.LocalName);

                for (int i = 1; i < 8; i++) hPlayers.Players[i].Name = "Someone";
                hPlayers.Player.career[0] = -1;
                hPlayers.Player.career[20] = 0;
                hPlayers.Player.awards[14] = false;
                hSound.volumeFX = 10;
                hSound.volumeMusic = 10;
                // Music starts here at volume 10; once the load restores volumeMusic to 1, no cue
                // may be playing, which matches the music stopping at volume 1 in SoundTests.
                hSound.Play(hSound.Sounds.MenuMusic);
                hSaveGameManager.scoreData = new hSaveGameManager.cScoreData();

                hSaveGameManager.loadGame();
                Assert.Equal(State.Ok, hSaveGameManager.State);
                Assert.Equal(Enumerable.Range(1, 7).Select(i => "Friend " + i), hPlayers.Players.Skip(1).Select(p => p.Name));
                Assert.Equal((2, 75, true), (hPlayers.Player.career[0], hPlayers.Player.career[20], hPlayers.Player.awards[14]));
                Assert.Equal((3, 1), (hSound.volumeFX, hSound.volumeMusic));
                Assert.Empty(SoundTests.Playing());
                hSaveGameManager.cScoreData.ScorePlayer best = hSaveGameManager.scoreData.Scores[0][0][0];
                Assert.Equal(("Ana", 42), (best.player, best.count));

                // The volumes are static and the constructor leaves them alone, so they go back to
                // 10 for the tests that follow.
                hSound.volumeFX = 10;
                hSound.volumeMusic = 10;
            });
        }

        [Fact]
        public void ASaveShowsItsMessageForTwoSecondsAndThenNothing()
        {
            GameThread.WithGame(game =>
            {
                // The loops below run frames until enough game time has passed since this frame,
                // so they do not depend on how long one frame is.
                TimeSpan saved = game.Time;
                hSaveGameManager.saveGame();
                game.RunOneFrame();
                AssertShows(game, "Save Completed.");

                while ((game.Time - saved).TotalSeconds < 1.5) game.RunOneFrame();
                AssertShows(game, "Save Completed.");

                while ((game.Time - saved).TotalSeconds < 2.2) game.RunOneFrame();
                AssertShows(game, "");

                hSaveGameManager.loadGame();
                game.RunOneFrame();
                AssertShows(game, "Load Completed.");
            });
        }

        [Fact]
        public void ALoadWithNoPlayerFileKeepsThePlayerAndReadsTheScores()
        {
            GameThread.WithGame(game =>
            {
                hStaticVars.ScoresName = "Ana";
                hSaveGameManager.scoreData.inScores(42);
                hSaveGameManager.saveGame();

                // The save above wrote its player file under the name Player 1, so for Newcomer
                // the load finds none.
                hPlayers.Players[0] = new hPlayers.cPlayer("Newcomer");
                hPlayers.Player.career[5] = 7;
                hSaveGameManager.scoreData = new hSaveGameManager.cScoreData();

                hSaveGameManager.loadGame();
                Assert.False(hSaveGameManager.loadRequested);
                // None of the eight players change, Players[1] included, while the score table is
                // still read back.
                Assert.Equal(("Newcomer", 7, "Player 2"), (hPlayers.Player.Name, hPlayers.Player.career[5], hPlayers.Players[1].Name));
                Assert.Equal("Ana", hSaveGameManager.scoreData.Scores[0][0][0].player);
            });
        }

        [Fact]
        public void ADisconnectedDeviceNeitherSavesNorLoads()
        {
            GameThread.WithGame(game =>
            {
                // This save makes the folder and files; deleting the folder afterwards makes the
                // device report IsConnected false.
                hSaveGameManager.saveGame();
                Directory.Delete(data, true);
                hPlayers.Player.career[1] = 9;

                hSaveGameManager.saveGame();
                Assert.Equal(State.Disconnected, hSaveGameManager.State);
                // The disconnected save must not re-create the folder, and career[1] keeping its
                // unsaved 9 after the load below shows neither request touched the files.
                Assert.False(Directory.Exists(data));
                game.RunOneFrame();
                AssertShows(game, "Device Disconnected. Save not Completed.");

                hSaveGameManager.loadGame();
                Assert.Equal(State.Disconnected, hSaveGameManager.State);
                Assert.Equal(9, hPlayers.Player.career[1]);
                game.RunOneFrame();
                AssertShows(game, "Device Disconnected. Load not Completed.");
            });
        }

        [Fact]
        public void ADeviceTheSelectorFindsDisconnectedEndsTheRequestAndShowsIt()
        {
            GameThread.WithGame(game =>
            {
                // Directory.Exists is false for a file, so the device the selector returns already
                // reports itself disconnected.
                File.WriteAllText(data, "not a folder");

                hSaveGameManager.saveGame();
                Assert.Equal((State.Disconnected, false), (hSaveGameManager.State, hSaveGameManager.saveRequested));
                game.RunOneFrame();
                AssertShows(game, "Device Disconnected. Save not Completed.");

                hSaveGameManager.Init();
                hSaveGameManager.loadGame();
                Assert.Equal((State.Disconnected, false), (hSaveGameManager.State, hSaveGameManager.loadRequested));
                game.RunOneFrame();
                AssertShows(game, "Device Disconnected. Load not Completed.");
                // Removed here because Dispose only deletes a directory and would leave this file
                // behind.
                File.Delete(data);
            });
        }

        [Fact]
        public void ALockedMemorySkipsSavesAndLoadsUntilInit()
        {
            GameThread.WithGame(game =>
            {
                hPlayers.Players[1].Name = "Saved";
                hSaveGameManager.saveGame();

                hSaveGameManager.lockMemory = true;
                hPlayers.Players[1].Name = "Locked";
                hSaveGameManager.saveGame();
                hSaveGameManager.loadGame();
                Assert.Equal("Locked", hPlayers.Players[1].Name);

                // Init lifts the lock; the load then reads the name from the first save, which
                // also shows the locked save wrote nothing.
                hSaveGameManager.Init();
                hSaveGameManager.loadGame();
                Assert.Equal("Saved", hPlayers.Players[1].Name);
            });
        }
    }
}
