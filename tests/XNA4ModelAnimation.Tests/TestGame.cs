using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

// Game1 keeps its InputHandler in a static field and MonoGame runs one game at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XNA4ModelAnimation.Tests
{
    /// <summary>
    /// Game1 started by one frame of MonoGame's loop, then stepped one Update at a time with a
    /// chosen elapsed time and the keys held in that frame, as InputHandler hands them over.
    /// </summary>
    class TestGame : Game1
    {
        KeyboardState last;

        public TestGame()
        {
            RunOneFrame();
        }

        public InputHandler Input => Components.OfType<InputHandler>().Single();
        public ModelNode Node => Components.OfType<ModelNode>().Single();
        public Vector3 Position => Node.World.Translation;
        public Vector3 Facing => Node.World.Forward;

        public void Frame(double seconds, params Keys[] down)
        {
            Input.PrevKeyboardState = last;
            Input.CurrentKeyboardState = last = new KeyboardState(down);
            Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds)));
        }

        public void DrawFrame()
        {
            Draw(new GameTime());
        }
    }
}
