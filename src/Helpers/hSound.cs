#region using
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace Helpers
{
    class hSound : GameComponent
    {
        #region Audio data
        private static bool mFX = true; // Mute Fx
        private static bool mMusic = true; // Mute Music
        static Cue mMusicCue = null; // Music Cue

        static AudioEngine audioEngine; // Project AudioEngine
        static WaveBank waveBank; // WaveBank of Sounds
        static SoundBank soundBank; // Soundbank of Sounds

        static byte mFXVolume; // FXVolume
        static byte mMusicVolume; // MusicVolume

        static Cue[] mSounds; // Buffer of 4 Cue for Sounds

        public hSound(Game game)
            : base (game)
        {
        }

        public override void Initialize()
        {
            // Set before loading, so the volumes and this array are there even if loading fails.
            mFXVolume = 10;
            mMusicVolume = 10;

            mSounds = new Cue[4];

             // Load and Initialize AudioEngine
            try
            {
                // Creating the engine or banks throws if a file is missing or there is no audio
                // output; the empty catch leaves them null, every Play call then returns early and
                // the volumes are only kept.
                audioEngine = new AudioEngine(@"Shared/Sounds/Sounds.xgs");
                waveBank = new WaveBank(audioEngine, @"Shared/Sounds/Wave Bank.xwb");

                if (waveBank != null)
                {
                    soundBank = new SoundBank(audioEngine, @"Shared/Sounds/Sound Bank.xsb");
                }
            }
            catch
            {
            }

            base.Initialize();
        }
        #endregion

        #region Volume
        public static byte volumeMusic // Volume Music Property
        {
            get { return mMusicVolume; }
            set 
            { 
                mMusicVolume = value;

                if (value == 1)
                {
                    mMusic = false;
                    stopMusic();
                }
                else
                {
                    mMusic = true;
                    playMusic();
                }

                // Music volume runs 1..10 with 1 as mute, so value-1 over 9 maps it to 0..1; 10
                // gives 1.0, 4 gives 0.33. A value of 0 would give a negative volume.
                if (audioEngine != null) audioEngine.GetCategory("Music").SetVolume(((float)(value-1))/9);
            }
        }

        public static byte volumeFX // Volume FX Property
        {
            get { return mFXVolume; }
            set 
            { 
                mFXVolume = value;

                if (value == 0)
                {
                    mFX = false;
                }
                else
                {
                    // Raising FX volume also tries to resume the stored music cue; playMusic does
                    // nothing while music is muted.
                    playMusic(); 
                    mFX = true;
                }

                // Same mapping as music, although mute here is 0; 0 is held at volume 0, as a
                // negative volume throws, while mFX already blocks playback.
                if (audioEngine != null) audioEngine.GetCategory("Default").SetVolume(((float)Math.Max(value - 1, 0)) / 9); 
            }
        }
        #endregion

        #region Methods Play
        public static void Play(string soundName, bool music)
        {
            if (soundBank == null) return; // Invalid Sound

            try
            {
                // Play a music
                if (music)
                {
                    // A cue can only be played once; the current one is stopped and disposed here
                    // before a fresh cue replaces it.
                    stopMusic();
                    if ((mMusicCue != null) && (mMusicCue.IsStopped))
                        mMusicCue.Dispose();

                    // Kept even when music is muted, so playMusic can start it once music is
                    // turned back on.
                    mMusicCue = soundBank.GetCue(soundName); // Store for Pause or Stop

                    if (mMusic) mMusicCue.Play(); // If mMusic, play music
                }
                // Or Play a sound
                else if(mFX)
                {
                    switch (soundName)
                    {
                        // Other effects play fire-and-forget and cannot be stopped later; only the
                        // four button sounds are kept so stopSounds can cut them.
                        default: soundBank.PlayCue(soundName);
                            break;
                        case "GameA":
                            // A still-playing previous cue is not disposed, only overwritten, so
                            // both may sound together.
                            if ((mSounds[0] != null) && (mSounds[0].IsStopped))
                                mSounds[0].Dispose();
                            mSounds[0] = soundBank.GetCue(soundName); mSounds[0].Play();
                            break;
                        case "GameB":
                            if ((mSounds[1] != null) && (mSounds[1].IsStopped))
                                mSounds[1].Dispose();
                            mSounds[1] = soundBank.GetCue(soundName); mSounds[1].Play();
                            break;
                        case "GameX":
                            if ((mSounds[2] != null) && (mSounds[2].IsStopped))
                                mSounds[2].Dispose();
                            mSounds[2] = soundBank.GetCue(soundName); mSounds[2].Play();
                            break;
                        case "GameY":
                            if ((mSounds[3] != null) && (mSounds[3].IsStopped))
                                mSounds[3].Dispose();
                            mSounds[3] = soundBank.GetCue(soundName); mSounds[3].Play();
                            break;
                    }

                    
                }
            }
            catch
            {
            }
        }

        public static void stopSounds()
        {
            for (byte i = 0; i < 4; i++)
            {
                // Only playing cues are stopped and cleared; stopped ones stay in the slot until
                // Play or Dispose releases them.
                if ((mSounds[i] != null) && (mSounds[i].IsPlaying))
                {
                    mSounds[i].Stop(AudioStopOptions.Immediate);
                    mSounds[i].Dispose();
                    mSounds[i] = null;

                }
            }
        }

        /// <summary>
        /// Names must match the cue names in the sound bank, since ToString is passed as the cue
        /// name.
        /// </summary>
        public enum Sounds
        {
            MenuMove, MenuBack, MenuAccept,
            GameY, GameA, GameX, GameB,
            GameHeartbeat1, GameHeartbeat2,
            Victoria, Derrota,
            /// <summary>
            /// Every value from 50 up is treated as music by Play(Sounds), so new music entries
            /// must stay at or above GameMusic.
            /// </summary>
            GameMusic = 50,
            MenuMusic,
        }

        public static void Play(Sounds sound)
        {
            if (sound >= Sounds.GameMusic)
                Play(sound.ToString(), true);
            else
                Play(sound.ToString(), false);
        }
        #endregion

        #region Methods of Music
        public static void stopMusic()
        {
            if (soundBank == null) return; // Invalid Sound

            try
            {
                if (mMusicCue != null)
                {
                    mMusicCue.Stop(AudioStopOptions.Immediate);
                }
            }
            catch
            {
            }
        }

        public static void playMusic()
        {
            if (soundBank == null) return; // Invalid Sound

            try
            {
                if ((mMusicCue != null) && (mMusic))
                {
                    if (mMusicCue.IsStopped)
                    {
                        mMusicCue.Dispose();
                        // Name is read from the disposed cue to fetch a fresh copy of the same
                        // cue, since a stopped cue cannot be replayed.
                        mMusicCue = soundBank.GetCue(mMusicCue.Name);
                        mMusicCue.Play();
                    }
                    else if (mMusicCue.IsPrepared)
                    {
                        mMusicCue.Play();
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        #region GameComponent Methods
        public override void Update(GameTime gameTime)
        {
            // The XACT engine must be updated every frame for cues and category volumes to take
            // effect.
            if(audioEngine != null) audioEngine.Update();
        }

        protected override void Dispose(bool disposing)
        {
            // Dispose every sound
            if(mMusicCue != null)mMusicCue.Dispose(); // Music, if any
            // Cues are released before the banks and engine they come from.
            for (byte i = 0; i < 4; i++)
            {
                if(mSounds[i] != null) mSounds[i].Dispose();
            }

            if (soundBank != null) soundBank.Dispose();
            if (waveBank != null) waveBank.Dispose();
            if (audioEngine != null) audioEngine.Dispose();

            base.Dispose(disposing);
        }
        #endregion
    }
}
