#region using
using Microsoft.Xna.Framework;
using Helpers;
#endregion

namespace BDE
{
    /// <summary>
    /// The game: a 1280x720 screen with the sound, vibration and save manager components.
    /// </summary>
    public class bdeGame : Game
    {
        GraphicsDeviceManager graphics;

        public bdeGame()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;

            Components.Add(new hSound(this));
            Components.Add(new hVibration(this));
            Components.Add(new hSaveGameManager(this));
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            base.Draw(gameTime);
        }
    }
}
