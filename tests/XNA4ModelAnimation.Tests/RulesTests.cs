/*
 * Checks the rules the game rests on directly, on the objects that hold them rather than through
 * key presses. Animations are advanced by explicit Update calls, InputHandler's states are set by
 * hand, and an FpsCounter is fed fixed frame times. The pause and FPS tests need a TestGame to
 * host their objects. The animation and quaternion checks build their objects alone.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static XNA4ModelAnimation.Tests.GameTests;

namespace XNA4ModelAnimation.Tests
{
    /// <summary>
    /// The rules that the game rests on: segment lookup and looping, fresh presses, the FPS interval;
    /// and the public quaternion helpers.
    /// </summary>
    public class RulesTests
    {
        static TimeSpan Seconds(double seconds)
        {
            return TimeSpan.FromSeconds(seconds);
        }

        [Fact]
        public void AnimationsFindUnevenSegmentsAndLoopByTheLastFrameTime()
        {
            var keyframes = new KeyframeModelAnimation(new List<ModelAnimationFrame>
            {
                new ModelAnimationFrame(Vector3.Zero, Quaternion.Identity, Seconds(0)),
                new ModelAnimationFrame(new Vector3(10, 0, 0), Quaternion.Identity, Seconds(1)),
                new ModelAnimationFrame(new Vector3(10, 0, 20), Quaternion.Identity, Seconds(3)),
            }, true);
            // Update adds to the animation's clock. At 2 s the model is halfway through the 1–3 s
            // segment, so z = 10. A further 3.5 s makes 5.5 s, which wraps by the last frame's 3 s
            // to 2.5 s, three quarters of that segment, so z = 15.
            keyframes.Update(Seconds(2));
            AssertNear(new Vector3(10, 0, 10), keyframes.Position);
            keyframes.Update(Seconds(3.5));
            AssertNear(new Vector3(10, 0, 15), keyframes.Position);

            var curve = new CatmullRomCurveModelAnimation(new List<CurveModelAnimationFrame>
            {
                new CurveModelAnimationFrame(Vector3.Zero, Seconds(0)),
                new CurveModelAnimationFrame(new Vector3(10, 0, 0), Seconds(1)),
                new CurveModelAnimationFrame(new Vector3(10, 0, 20), Seconds(3)),
                new CurveModelAnimationFrame(new Vector3(0, 0, 20), Seconds(4)),
            }, true);
            // The curve passes through its keys. At 3 s it sits on the third key; 2 s more makes 5
            // s, which wraps by 4 s to 1 s, the second key.
            curve.Update(Seconds(3));
            AssertNear(new Vector3(10, 0, 20), curve.Position);
            curve.Update(Seconds(2));
            AssertNear(new Vector3(10, 0, 0), curve.Position);
        }

        [Fact]
        public void OnlyFreshPressesOfEscapeBackOrStartPause()
        {
            using var game = new TestGame();
            var input = game.Input;
            input.CurrentKeyboardState = new KeyboardState(Keys.Escape);
            Assert.True(input.PauseGame);
            // Copying the current state into the previous one makes Escape a held key, which no
            // longer counts as a pause.
            input.PrevKeyboardState = input.CurrentKeyboardState;
            Assert.False(input.PauseGame);

            foreach (var button in new[] { Buttons.Back, Buttons.Start })
            {
                // A default GamePadState has no buttons down, so each button starts as a fresh
                // press.
                input.PrevGamePadState = new GamePadState();
                input.CurrentGamePadState = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, button);
                Assert.True(input.PauseGame);
                input.PrevGamePadState = input.CurrentGamePadState;
                Assert.False(input.PauseGame);
            }
        }

        [Fact]
        public void FpsCounterMeasuresEachIntervalAndCarriesTheRestOver()
        {
            using var game = new TestGame();
            var counter = new FpsCounter(game);
            int updated = 0;
            counter.Updated += (sender, e) => updated++;

            // Four 0.3 s frames make 1.2 s, which is past the 1 s interval, so FPS is 4 / 1.2. The
            // 0.2 s over the interval carries forward, and three more frames reach 1.1 s, giving 3
            // / 1.1.
            for (int i = 0; i < 4; i++)
                counter.Update(new GameTime(TimeSpan.Zero, Seconds(0.3)));
            Assert.Equal(1, updated);
            Assert.Equal(4 / 1.2f, counter.FPS, 3);

            for (int i = 0; i < 3; i++)
                counter.Update(new GameTime(TimeSpan.Zero, Seconds(0.3)));
            Assert.Equal(2, updated);
            Assert.Equal(3 / 1.1f, counter.FPS, 3);
        }

        static Quaternion TurnY(float degrees)
        {
            return Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(degrees));
        }

        static void AssertSameRotation(Quaternion expected, Quaternion actual)
        {
            // q and -q give the same rotation, so the absolute dot product is compared against a
            // value close to 1.
            Assert.True(Math.Abs(Quaternion.Dot(expected, actual)) > 0.9999f, $"expected {expected}, got {actual}");
        }

        [Fact]
        public void SquadSetupKeepsAConstantRotationAndGivesAnEvenTurnsInnerKeys()
        {
            var q = TurnY(90);
            // With all four keys equal, every value SquadSetup returns must be that same rotation.
            foreach (var point in CatmullRomCurveModelAnimation.SquadSetup(q, q, q, q))
                AssertSameRotation(q, point);

            // For keys spaced evenly by 30 degrees, the first three values returned are 30, 60 and
            // 60 degrees.
            var even = CatmullRomCurveModelAnimation.SquadSetup(TurnY(0), TurnY(30), TurnY(60), TurnY(90));
            AssertSameRotation(TurnY(30), even[0]);
            AssertSameRotation(TurnY(60), even[1]);
            AssertSameRotation(TurnY(60), even[2]);
        }
    }
}
