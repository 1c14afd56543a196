#region using
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Helpers
{
    /// <summary>
    /// A drawable component with its own SpriteBatch, for components that draw text on screen.
    /// </summary>
    public class hRender : DrawableGameComponent
    {
        protected SpriteBatch mSpriteBatch;

        public hRender(Game game)
            : base(game)
        {
        }

        protected override void LoadContent()
        {
            mSpriteBatch = new SpriteBatch(GraphicsDevice);

            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            if (mSpriteBatch != null) mSpriteBatch.Dispose();

            base.UnloadContent();
        }

        /// <summary>
        /// Draws the text with its top left corner at (x, y); call it between mSpriteBatch's
        /// Begin and End.
        /// </summary>
        protected void DrawText(SpriteFont font, string text, float x, float y)
        {
            mSpriteBatch.DrawString(font, text, new Vector2(x, y), Color.White);
        }
    }
}
