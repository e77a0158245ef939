/*
 * Measures frame rate by counting Update calls over windows of about one second, raises Updated
 * when a new rate is ready, and writes the latest rate into the window title on each Draw.
 */
using Microsoft.Xna.Framework;
using System;

namespace XNA4ModelAnimation
{
    public class FpsCounter : DrawableGameComponent
    {
        public float FPS { get { return fps; } }

        public event EventHandler<EventArgs> Updated;

        private float updateInterval = 1f;
        private float timeSinceLastUpdate = 0f;
        private float framecount = 0f;
        private float fps = 0f;

        public FpsCounter(Game game)
            : base(game)
        {
            this.Enabled = true;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            var timeDelta = (float)gameTime.ElapsedGameTime.TotalSeconds;
            framecount++;
            timeSinceLastUpdate += timeDelta;
            if (timeSinceLastUpdate > updateInterval)
            {
                fps = framecount / timeSinceLastUpdate;
                framecount = 0;
                // Subtracting keeps the overshoot: 61 frames over 1.02 s give fps of about 59.8,
                // and 0.02 s carries into the next window.
                timeSinceLastUpdate -= updateInterval;
                if (Updated != null) Updated(this, new EventArgs());
            }
        }

        public sealed override void Draw(GameTime gameTime)
        {
            this.Game.Window.Title = "FPS: " + fps;
        }
    }
}
