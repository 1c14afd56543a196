/*
 * Keeps the player's progress and awards, the other players' names, the audio volumes and the
 * high-score tables, and writes or reads them as XML files in an XNA storage container. saveGame
 * and loadGame set up an on-screen notice and, on the first request, open the Guide's storage
 * device selector asynchronously; its callback stores the chosen device and does the file work,
 * while later requests reuse that stored device directly. All of this is coordinated through
 * static fields (mState, mAction, saveRequested, loadRequested, lockMemory, result, device) that
 * the menus, the callbacks and Update/Draw share. Init clears that state, and LoadContent must run
 * before Draw can show a notice.
 */
namespace BDE
{
    /// <summary>
    /// A helper class for storing and reading data from XNA's storage API.
    /// </summary>
    /// <remarks>
    ///
    /// Even though the user selects a storage device for our game to use (which is required on the 360),
    /// it can still be swapped out at any time. The device may have been removed, and explicitly swapped out
    /// for another device. It is important to have the correct using statements. Failing to do so will
    /// result in missing access to some of the classes and method calls.
    ///
    /// * StorageDevice: http://msdn.microsoft.com/en-us/library/microsoft.xna.framework.storage.storagedevice.aspx
    /// * StorageContainer: http://msdn.microsoft.com/en-us/library/microsoft.xna.framework.storage.storagecontainer.aspx
    /// </remarks>

    // Inherits from Helpers.hRender

    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Storage;

    // XML SERIALIZATION
    using System.IO;
    using System.Xml.Serialization;
    using Helpers;

    /// <summary>
    /// Game component whose instance only loads the notice texture and font and draws the notice;
    /// the save/load state and operations are static, so menu code calls saveGame or loadGame
    /// without holding a reference to the component.
    /// </summary>
    public class hSaveGameManager : Helpers.hRender
    {
        #region Constructor

        /// <summary>
        /// The ContentManager is built from the game's services and kept in a static field, so
        /// constructing a second instance replaces the one the first instance loaded through.
        /// </summary>
        public hSaveGameManager(Game game)
            : base(game)
        {
            mContent = new ContentManager(game.Services);
        }

        #endregion

        #region Data to Save/Load

        /// <summary>
        /// Payload written to the per-player file; its fields are public so XmlSerializer writes
        /// them, and the parameterless constructor both satisfies XmlSerializer and supplies the
        /// defaults used until a file is loaded.
        /// </summary>
        public class cGameData
        {
            public string[] names;      // Todos los nombres que no sean del Player 1 (tiene el mismo que nosotros)
            public int[] career;        // Inicio de carrera y porcentajes completados
            public bool[] awards;       // 15 logros
            public byte volumeMusic;   // Volumen de la música
            public byte volumeFX;      // Volumen de los sonidos

            public cGameData()
            {
                // Seven names line up with hPlayers.Players[1..7]; the defaults run from i = 0
                // giving "Player 2" up to i = 6 giving "Player 8".
                names = new string[7];

                for (int i = 0; i < 7; i++)
                {
                    names[i] = "Player " + (i + 2).ToString();
                }

                // Only the first of the 21 entries starts at -1, which sets it apart from the 20
                // zeroed entries after it.
                career = new int[21];

                career[0] = -1;

                for (int i = 1; i < 21; i++)
                {
                    career[i] = 0;
                }

                awards = new bool[15];

                for (int i = 0; i < 15; i++)
                {
                    awards[i] = false;
                }

                // These defaults reach hSound only when doLoadGame copies them across.
                volumeMusic = 10;
                volumeFX = 10;

            }
        }

        /// <summary>
        /// High-score tables indexed [mode][level][place], 2 modes by 4 levels by 5 places, kept in
        /// scores.sav, which is shared by every player name on the device.
        /// </summary>
        public class cScoreData
        {
            /// <summary>
            /// A slot holding this name counts as empty, so inScores always accepts a new score
            /// while its table has a gap.
            /// </summary>
            public const string NO_PLAYER = "##NO PLAYER";

            //[modo][level][place].count
            //[modo][level][place].player
            public ScorePlayer[][][] Scores = new ScorePlayer[2][][];

            public cScoreData()
            {
                for (int m = 0; m < 2; m++)
                {
                    Scores[m] = new ScorePlayer[4][];
                    for (int l = 0; l < 4; l++)
                    {
                        Scores[m][l] = new ScorePlayer[5];
                        for (int p = 0; p < 5; p++)
                        {
                            // ScorePlayer is a struct, so the array elements already exist and can
                            // be set in place without allocating each one.
                            Scores[m][l][p].count = 0;
                            Scores[m][l][p].player = NO_PLAYER;
                        }
                    }
                }
            }

            public struct ScorePlayer
            {
                public int count;
                public string player;
            }

            /// <summary>
            /// Inserts value into the table for the current hStaticVars mode and level and returns
            /// the place it took, or -1 if it didn't qualify or the mode is neither of the two
            /// handled. TimeAttack ranks lower counts higher; Unlimited ranks higher counts higher.
            /// The scan runs from place 4 down to 0 and keeps overwriting currentPlace, so it ends
            /// at the best place that is empty or held by a worse score. A value equal to an
            /// existing score does not beat it, so the new entry goes below that score.
            /// </summary>
            public int inScores(int value)
            {
                int currentPlace = -1;

                // The mode cast to int must be 0 or 1, and Level must be 0 to 3, or the indexing
                // throws IndexOutOfRangeException.
                if (hStaticVars.Mode == hStaticVars.Modes.TimeAttack)
                {
                    // Example: counts [30, 45, 60, empty, empty] and value 50 give p=4 and p=3
                    // (empty), then p=2 (60 > 50); 45 and 30 don't qualify, so currentPlace ends
                    // at 2.
                    for (int p = 4; p >= 0; p--)
                    {
                        if (Scores[(int)hStaticVars.Modes.TimeAttack][(int)hStaticVars.Level][p].player == NO_PLAYER ||
                            Scores[(int)hStaticVars.Modes.TimeAttack][(int)hStaticVars.Level][p].count > value)
                            currentPlace = p;
                    }

                    if (currentPlace != -1)
                    {
                        // Shifting from place 3 downward copies each entry before it is
                        // overwritten, and the old place-4 entry drops off; in the example above
                        // the result is [30, 45, 50, 60, empty].
                        for (int p = 3; p >= currentPlace; p--)
                        {
                            Scores[(int)hStaticVars.Modes.TimeAttack][(int)hStaticVars.Level][p + 1].player = Scores[(int)hStaticVars.Modes.TimeAttack][(int)hStaticVars.Level][p].player;
                            Scores[(int)hStaticVars.Modes.TimeAttack][(int)hStaticVars.Level][p + 1].count = Scores[(int)hStaticVars.Modes.TimeAttack][(int)hStaticVars.Level][p].count;
                        }

                        // The entry takes its name from hStaticVars.ScoresName, not from the
                        // player whose file is being saved.
                        Scores[(int)hStaticVars.Modes.TimeAttack][(int)hStaticVars.Level][currentPlace].player = hStaticVars.ScoresName;
                        Scores[(int)hStaticVars.Modes.TimeAttack][(int)hStaticVars.Level][currentPlace].count = value;
                    }
                }
                else if (hStaticVars.Mode == hStaticVars.Modes.Unlimited)
                {
                    for (int p = 4; p >= 0; p--)
                    {
                        // Same scan as TimeAttack with the comparison reversed, so a larger value
                        // beats a stored count.
                        if (Scores[(int)hStaticVars.Modes.Unlimited][(int)hStaticVars.Level][p].player == NO_PLAYER ||
                            Scores[(int)hStaticVars.Modes.Unlimited][(int)hStaticVars.Level][p].count < value)
                            currentPlace = p;
                    }

                    if (currentPlace != -1)
                    {
                        for (int p = 3; p >= currentPlace; p--)
                        {
                            Scores[(int)hStaticVars.Modes.Unlimited][(int)hStaticVars.Level][p + 1].player = Scores[(int)hStaticVars.Modes.Unlimited][(int)hStaticVars.Level][p].player;
                            Scores[(int)hStaticVars.Modes.Unlimited][(int)hStaticVars.Level][p + 1].count = Scores[(int)hStaticVars.Modes.Unlimited][(int)hStaticVars.Level][p].count;
                        }

                        Scores[(int)hStaticVars.Modes.Unlimited][(int)hStaticVars.Level][currentPlace].player = hStaticVars.ScoresName;
                        Scores[(int)hStaticVars.Modes.Unlimited][(int)hStaticVars.Level][currentPlace].count = value;
                    }
                }

                // -1 = No está // [0..4] = está en la posicion [0..4]
                return currentPlace;
            }
        }

        // Data.
        static cGameData gameData = new cGameData();

        /// <summary>
        /// Public so score code can call inScores on it; doLoadGame replaces the whole object when
        /// scores.sav exists.
        /// </summary>
        public static cScoreData scoreData = new cScoreData();

        #endregion

        #region Declarations

        /// <summary>
        /// Select is the starting state; NotSelected means the selector returned no device,
        /// Disconnected means the device was lost, and Ok follows a completed save or load.
        /// </summary>
        public enum enumState
        {
            Select = 0,
            NotSelected,
            Disconnected,
            Ok,
        };

        /// <summary>
        /// Notice duration in milliseconds.
        /// </summary>
        const int TIMEMESSAGE = 2000;
        enum enumAction
        {
            NoAction = 0,
            Save,
            Load,
        };

        static ContentManager mContent;
        static enumState mState = enumState.Select;
        static Texture2D mMessageTexture;
        static SpriteFont mMessageFont;
        static int mTimeMessage = 0;
        static enumAction mAction = enumAction.NoAction;

        // The result of the asynchronous operation, saved so 
        // that it can be retrieved in the return  methods.
        static IAsyncResult result = null;
        /// <summary>
        /// Device chosen in the selector callback. Once result is non-null the selector has
        /// completed, and saveGame or loadGame use this device without showing the selector again;
        /// when no device was chosen, lockMemory stops them before they reach it.
        /// </summary>
        public static StorageDevice device;

        /// <summary>
        /// To save game, called by the user menu.
        /// </summary>
        public static bool saveRequested;   // Save?

        /// <summary>
        /// To load game, called by the user menu.
        /// </summary>
        public static bool loadRequested;   // Load?

        /// <summary>
        /// Set when the player closes the selector without choosing a device; from then on saveGame
        /// and loadGame only arm the notice and return. Only Init clears it.
        /// </summary>
        public static bool lockMemory;   // Only read
        #endregion

        #region Inicializaciones

        /// <summary>
        /// Because all state is static, this reset makes the next save or load show the device
        /// selector again and clears any lock.
        /// </summary>
        public static void Init()
        {
            lockMemory = false;
            result = null;

            mState = enumState.Select;

            loadRequested = false;
            saveRequested = false;

            mAction = enumAction.NoAction;
            mTimeMessage = 0;
        }

        public override void Initialize()
        {
            Init();

            base.Initialize();
        }

        #endregion

        #region Load / Unload
        protected override void LoadContent()
        {
            if (mMessageTexture == null)
            {
                // The guard leaves the static texture and font alone when they are already loaded.
                mMessageTexture = mContent.Load<Texture2D>(@"Menus/Content/Textures/Shared/Message");
                mMessageFont = mContent.Load<SpriteFont>(@"Menus/Content/Fonts/System");
            }

            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            if (mMessageTexture != null)
            {
                // Resetting both to null makes the next LoadContent load them again.
                mMessageTexture.Dispose();
                mMessageTexture = null;
                mMessageFont = null;
            }

            mContent.Unload();

            base.UnloadContent();
        }
        #endregion

        #region Update / Draw

        public override void Update(GameTime gameTime)
        {
            // The countdown pauses while a request is pending, so the notice's two seconds start
            // only once the save or load has finished; at 60 frames per second that is about 125
            // frames of about 16 ms.
            if (mTimeMessage > 0 && !saveRequested && !loadRequested)
            {
                mTimeMessage -= gameTime.ElapsedGameTime.Milliseconds;
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (mTimeMessage > 0 && !saveRequested && !loadRequested)
            {
                // In the Select or NotSelected states no case sets msg, so an empty string is
                // drawn.
                String msg = "";

                // Notify...

                switch (mAction)
                {
                    case enumAction.Save:
                        switch (mState)
                        {
                            case enumState.Disconnected:
                                msg = "Device Disconnected. Save not Completed.";
                                break;
                            case enumState.Ok:
                                msg = "Save Completed.";
                                break;
                        }
                        break;
                    case enumAction.Load:
                        switch (mState)
                        {
                            case enumState.Disconnected:
                                msg = "Device Disconnected. Load not Completed.";
                                break;
                            case enumState.Ok:
                                msg = "Load Completed.";
                                break;
                        }
                        break;
                }

                // Deferred sorting draws in call order, with alpha blending. MonoGame has no
                // SaveStateMode: each component sets the device state it needs itself.
                mSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                // Subtracting the measured height puts the bottom of the text at y = 648 whatever
                // the font size.
                DrawText(mMessageFont, msg, 128, 648 - mMessageFont.MeasureString(msg).Y);
                mSpriteBatch.End();
            }

            base.Draw(gameTime);
        }
        #endregion

        #region State Accessor
        public static enumState State
        {
            get { return mState; }
        }
        #endregion

        #region Operations

        /// <summary>
        /// The action and timer are set before the lock check, so even a locked call arms the
        /// notice. Current game state is copied into gameData on every call, before the pending
        /// check, so a save that completes later writes the latest values. The first call opens the
        /// selector; when the Guide is already visible the flag is cleared so the next call can try
        /// again.
        /// </summary>
        public static void saveGame()
        {
            mAction = enumAction.Save;
            mTimeMessage = TIMEMESSAGE;
            if (lockMemory)
                return;

            // Save the current state of the game

            for (int i = 1; i < 8; i++)
            {
                // Players[1..7] map to names[0..6]; Player 1's name is not stored here but names
                // the save file itself.
                gameData.names[i - 1] = hPlayers.Players[i].Name;
            }

            gameData.career = hPlayers.Player.career;
            gameData.awards = hPlayers.Player.awards;

            gameData.volumeFX = hSound.volumeFX;
            gameData.volumeMusic = hSound.volumeMusic;

            // Load and save on async are locked...
            if (!saveRequested)
            {
                saveRequested = true;
                if (result == null)
                {
                    // Update...
                    if (!Guide.IsVisible)
                        Guide.BeginShowStorageDeviceSelector(AsyncCallbackSave, null);
                    else
                        saveRequested = false;
                }
                else
                {
                    // Driver lost?
                    if (device.IsConnected)
                    {
                        // doSaveGame clears saveRequested itself, so after this synchronous save a
                        // new request can follow at once.
                        doSaveGame(device);
                        mState = enumState.Ok;
                        return;
                    }
                    else
                    {
                        mState = enumState.Disconnected;
                        saveRequested = false;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors saveGame, but nothing is copied out beforehand; the loaded values are pushed
        /// into the game by doLoadGame.
        /// </summary>
        public static void loadGame()
        {
            mAction = enumAction.Load;
            mTimeMessage = TIMEMESSAGE;
            if (lockMemory)
                return;

            // Load and save on async are locked...
            if (!loadRequested)
            {
                loadRequested = true;
                if (result == null)
                {
                    // Update...
                    if (!Guide.IsVisible)
                        Guide.BeginShowStorageDeviceSelector(AsyncCallbackLoad, null);
                    else
                        loadRequested = false;
                }
                else
                {
                    // Driver lost?
                    if (device.IsConnected)
                    {
                        doLoadGame(device);
                        mState = enumState.Ok;
                        return;
                    }
                    else
                    {
                        mState = enumState.Disconnected;
                        loadRequested = false;
                    }
                }
            }
        }

        /// <summary>
        /// The selector completes here, outside the saveGame call.
        /// </summary>
        static void AsyncCallbackSave(IAsyncResult ar)
        {
            // Set the variable to whatever value the EndShowStorageDeviceSelector method returns.
            result = ar;

            // Save the value of EndShowStorageDeviceSelector to the device variable.
            device = Guide.EndShowStorageDeviceSelector(result);

            // If no device was selected, exit.
            if (device == null)
            {
                // The request flag stays set and lockMemory blocks further saves and loads until
                // Init runs.
                mState = enumState.NotSelected;
                lockMemory = true;
                return;
            }

            // If the device is connected, save; otherwise it was lost.
            if (device.IsConnected)
            {
                // The save runs inside the callback, after saveGame has already returned, so
                // mState only becomes Ok here.
                doSaveGame(device);
                mState = enumState.Ok;
            }
            else // Lost device
            {
                mState = enumState.Disconnected;
                saveRequested = false;
            }
        }

        /// <summary>
        /// Same flow as AsyncCallbackSave, ending in doLoadGame instead of doSaveGame.
        /// </summary>
        static void AsyncCallbackLoad(IAsyncResult ar)
        {
            // Set the variable to whatever value the EndShowStorageDeviceSelector method returns.
            result = ar;

            // Save the value of EndShowStorageDeviceSelector to the device variable.
            device = Guide.EndShowStorageDeviceSelector(result);

            // If no device was selected, exit.
            if (device == null)
            {
                mState = enumState.NotSelected;
                lockMemory = true;
                return;
            }

            // If the device is connected, load; otherwise it was lost.
            if (device.IsConnected)
            {
                doLoadGame(device);
                mState = enumState.Ok;
            }
            else // Lost device
            {
                mState = enumState.Disconnected;
                loadRequested = false;
            }
        }

        /// <summary>
        /// Saves game data to a specified device.
        /// </summary>
        static void doSaveGame(StorageDevice device)
        {
            // Both files live in the same container: one named after Player 1 for progress, and
            // the shared scores.sav.
            StorageContainer container = device.OpenContainer("Bomb Disposal Expert");
            string filename = Path.Combine(container.Path, hPlayers.Player.Name + ".sav");
            FileStream f;

            // Truncate empties an existing file so a shorter XML document leaves none of the older
            // content behind.
            if (File.Exists(filename))
                f = File.Open(filename, FileMode.Truncate);
            else
                f = File.Open(filename, FileMode.Create);

            XmlSerializer xs = new XmlSerializer(typeof(cGameData));
            xs.Serialize(f, gameData);
            f.Close();

            filename = Path.Combine(container.Path, "scores.sav");
            if (File.Exists(filename))
                f = File.Open(filename, FileMode.Truncate);
            else
                f = File.Open(filename, FileMode.Create);

            xs = new XmlSerializer(typeof(cScoreData));
            xs.Serialize(f, scoreData);
            f.Close();

            // The container is disposed only after both files are closed.
            container.Dispose();

            // Clearing the flag here lets the next saveGame call proceed.
            saveRequested = false;
        }

        /// <summary>
        /// Loads game data from a specified device.
        /// </summary>
        static void doLoadGame(StorageDevice device)
        {
            // Scores load first and independently; if scores.sav is missing, the scores in memory
            // stay as they are.
            StorageContainer container = device.OpenContainer("Bomb Disposal Expert");
            string filename = Path.Combine(container.Path, "scores.sav");
            FileStream f;
            XmlSerializer xs;

            if (File.Exists(filename))
            {
                f = File.Open(filename, FileMode.Open, FileAccess.Read);
                xs = new XmlSerializer(typeof(cScoreData));
                scoreData = (cScoreData)xs.Deserialize(f);
                f.Close();
            }
            filename = Path.Combine(container.Path, hPlayers.Player.Name + ".sav");
            // With no file for this player, scores may already have been replaced, but names,
            // progress and volumes keep their current values and the caller still reports Ok.
            if (!File.Exists(filename))
            {
                container.Dispose();
                loadRequested = false;
                return;
            }

            f = File.Open(filename, FileMode.Open, FileAccess.Read);
            xs = new XmlSerializer(typeof(cGameData));
            gameData = (cGameData)xs.Deserialize(f);
            f.Close();

            // The loaded names array must hold at least seven entries, or this copy throws
            // IndexOutOfRangeException.
            for (int i = 1; i < 8; i++)
            {
                hPlayers.Players[i].Name = gameData.names[i - 1];
            }

            hPlayers.Player.career = gameData.career;
            hPlayers.Player.awards = gameData.awards;

            hSound.volumeFX = gameData.volumeFX;
            hSound.volumeMusic = gameData.volumeMusic;

            container.Dispose();

            // Clearing the flag here lets the next loadGame call proceed.
            loadRequested = false;
        }

        #endregion   
    }
}
