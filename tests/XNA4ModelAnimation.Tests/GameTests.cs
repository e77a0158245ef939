/*
 * Drives the game through TestGame, one Update per call with a chosen elapsed time and the keys
 * held in that frame. After each step it checks the model node's World translation and forward
 * vector. Positions are compared with a tolerance that grows with the expected length, and facings
 * against Vector3.Forward turned about Y. The drawing test reads the back buffer back to the CPU.
 * The Escape test instead starts the built program as its own process and sends the key to its
 * window.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace XNA4ModelAnimation.Tests
{
    /// <summary>One test for each thing the game does, run through Game1 as Program starts it.</summary>
    public class GameTests
    {
        /// <summary>
        /// The tolerance is 1% of the expected length plus 0.01, so (250,0,250), about 353.6 long,
        /// allows an error of about 3.55, while Vector3.Zero allows only 0.01.
        /// </summary>
        internal static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 0.01f * (1 + expected.Length()),
                $"expected {expected}, got {actual}");
        }

        /// <summary>
        /// With XNA's rotation matrix, turning Forward (0,0,-1) by -90 degrees gives (1,0,0), and
        /// by -45 degrees about (0.71,0,-0.71).
        /// </summary>
        static Vector3 Turned(float degrees)
        {
            return Vector3.Transform(Vector3.Forward, Matrix.CreateRotationY(MathHelper.ToRadians(degrees)));
        }

        [Fact]
        public void StartDrawsTheWedgeAtTheCentreOnCornflowerBlue()
        {
            using var game = new TestGame();
            Assert.Equal(new Vector3(0.5f), game.Node.Scale);
            AssertNear(Vector3.Zero, game.Position);

            game.DrawFrame();
            int width = game.GraphicsDevice.PresentationParameters.BackBufferWidth;
            int height = game.GraphicsDevice.PresentationParameters.BackBufferHeight;
            var pixels = new Color[width * height];
            game.GraphicsDevice.GetBackBufferData(pixels);
            // The back buffer is row-major, so pixels[0] is the top-left corner, left at the clear
            // colour, and height / 2 * width + width / 2 is the middle pixel, which the wedge must
            // cover.
            Assert.Equal(Color.CornflowerBlue, pixels[0]);
            Assert.NotEqual(Color.CornflowerBlue, pixels[height / 2 * width + width / 2]);

            // A node left with its default World draws the model where it stands; one built
            // without a model can still be built and drawn.
            var plain = new ModelNode(game, "Model\\p1_wedge") { View = game.Node.View, Projection = game.Node.Projection };
            // Clearing first means the centre-pixel check sees only what the two extra nodes draw,
            // not the frame drawn above.
            game.GraphicsDevice.Clear(Color.CornflowerBlue);
            plain.Draw(new GameTime());
            new ModelNode(game, string.Empty).Draw(new GameTime());
            game.GraphicsDevice.GetBackBufferData(pixels);
            Assert.NotEqual(Color.CornflowerBlue, pixels[height / 2 * width + width / 2]);
        }

        [Fact]
        public void FpsCounterWritesTheRateIntoTheTitle()
        {
            using var game = new TestGame();
            var counter = game.Components.OfType<FpsCounter>().Single();
            int updated = 0;
            counter.Updated += (sender, e) => updated++;

            // One Update with 1.1 s elapsed crosses the counter's interval once, so Updated fires
            // once; the title is checked after a draw.
            game.Frame(1.1);
            game.DrawFrame();

            Assert.Equal(1, updated);
            Assert.True(counter.FPS > 0);
            Assert.Equal("FPS: " + counter.FPS, game.Window.Title);
        }

        [Fact]
        public void ArrowsMoveFiftyUnitsOncePerPressOneKeyPerFrame()
        {
            using var game = new TestGame();
            // On the second frame Right is held rather than freshly pressed, so the model moves
            // only once, 50 units, even though no time passes.
            game.Frame(0, Keys.Right);
            game.Frame(0, Keys.Right);
            AssertNear(new Vector3(50, 0, 0), game.Position);

            // An empty frame releases the keys so the next press counts; with Left and Up
            // together, only Up takes effect and raises Y to 50.
            game.Frame(0);
            game.Frame(0, Keys.Left, Keys.Up);
            AssertNear(new Vector3(50, 50, 0), game.Position);

            game.Frame(0);
            game.Frame(0, Keys.Down);
            game.Frame(0);
            game.Frame(0, Keys.Left);
            AssertNear(Vector3.Zero, game.Position);
        }

        [Fact]
        public void MSwitchesMotionOnAndOff()
        {
            using var game = new TestGame();
            game.Frame(0, Keys.M);
            game.Frame(2.5);
            AssertNear(new Vector3(250, 0, 250), game.Position);

            game.Frame(0, Keys.M);
            game.Frame(1);
            AssertNear(new Vector3(250, 0, 250), game.Position);
        }

        [Fact]
        public void OneRunsTheLinearAnimationInALoop()
        {
            using var game = new TestGame();
            game.Frame(0, Keys.D1);
            // The same 2.5 s turns the facing by -45 degrees. At 5 s the model is at (500,0,500)
            // facing +X, and at 7.5 s it is back at its 2.5 s position.
            game.Frame(2.5);
            AssertNear(new Vector3(250, 0, 250), game.Position);
            AssertNear(Turned(-45), game.Facing);

            game.Frame(2.5);
            AssertNear(new Vector3(500, 0, 500), game.Position);
            AssertNear(Turned(-90), game.Facing);

            game.Frame(2.5);
            AssertNear(new Vector3(250, 0, 250), game.Position);
        }

        [Fact]
        public void TwoGoesRoundTheSquareTurningAtCornersThenRests()
        {
            using var game = new TestGame();
            // Pressing 2 puts the model on the (-500,0,-500) corner in that same frame. 1.5 s
            // later it is midway along the first side facing +X, and at 4.5 s it is on the next
            // corner, turned a further 45 degrees.
            game.Frame(0, Keys.D2);
            AssertNear(new Vector3(-500, 0, -500), game.Position);
            game.Frame(1.5);
            AssertNear(new Vector3(0, 0, -500), game.Position);
            AssertNear(Turned(-90), game.Facing);

            game.Frame(3);
            AssertNear(new Vector3(500, 0, -500), game.Position);
            AssertNear(Turned(-135), game.Facing);

            game.Frame(20);
            AssertNear(new Vector3(-500, 0, -500), game.Position);
            AssertNear(Turned(-90), game.Facing);
        }

        [Fact]
        public void ThreeFollowsTheCurveFacingAlongItThenHolds()
        {
            using var game = new TestGame();
            // The 3 s elapsed in the frame that presses 3 already carry the model to (500,0,-500);
            // a further 0.1 s step checks that the facing follows the direction of travel.
            game.Frame(3, Keys.D3);
            AssertNear(new Vector3(500, 0, -500), game.Position);

            Vector3 before = game.Position;
            game.Frame(0.1);
            AssertNear(Vector3.Normalize(game.Position - before), game.Facing);

            // The heading is recorded at 20.9 s; one second later the model is at (-750,0,750)
            // with the same heading, so the last pose is held.
            game.Frame(17.8);
            Vector3 heading = game.Facing;
            game.Frame(1);
            AssertNear(new Vector3(-750, 0, 750), game.Position);
            AssertNear(heading, game.Facing);
        }

        [Fact]
        public void SpaceResetsTheModelAndKeepsAnimationProgress()
        {
            using var game = new TestGame();
            game.Frame(0, Keys.D1);
            game.Frame(2.5);

            // Space returns the model to the origin facing Forward, and the following second moves
            // nothing. Pressing M then restores the 2.5 s pose, so animation time was kept and did
            // not advance while the model was reset.
            game.Frame(0, Keys.Space);
            game.Frame(1);
            AssertNear(Vector3.Zero, game.Position);
            AssertNear(Vector3.Forward, game.Facing);

            game.Frame(0, Keys.M);
            AssertNear(new Vector3(250, 0, 250), game.Position);
        }

        [Fact]
        public void EscapeEndsTheProgram()
        {
            using var program = Process.Start(new ProcessStartInfo("dotnet", "XNA4ModelAnimation.dll")
                { WorkingDirectory = AppContext.BaseDirectory });
            try
            {
                // The xdotool call waits for a window of this process whose title begins with
                // "FPS: ", which means the counter has already updated once, then focuses it and
                // holds Escape for 0.2 s.
                using var keys = Process.Start("xdotool", $"search --sync --pid {program.Id} --name \"^FPS: \" "
                    + "windowfocus --sync keydown Escape sleep 0.2 keyup Escape");
                Assert.True(keys.WaitForExit(30000), "the game window did not open");
                Assert.True(program.WaitForExit(10000), "the program did not end");
            }
            finally
            {
                // Killing a program that did not exit keeps a failed run from leaving its window
                // open.
                if (!program.HasExited)
                    program.Kill();
            }
        }
    }
}
