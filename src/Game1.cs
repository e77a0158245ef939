/*
 * Runs a demo in which one model, seen from straight above, either sits where the arrow keys put
 * it or follows one of three prebuilt animations. Initialize registers the input, frame-counter
 * and model components, sets fixed camera matrices, and builds all three animations up front. Each
 * Update reads input, advances only the selected animation while movement is on, and writes its
 * position and rotation into the model's world matrix. Keys 1–3 pick LINEAR, KEYFRAME or CURVE and
 * start movement, M toggles movement, and Space resets the model.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace XNA4ModelAnimation
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        ModelNode myModel;

        float aspectRatio;
        /// <summary>
        /// Only the starting world; Update replaces the model's world matrix every frame.
        /// </summary>
        Matrix world;
        Matrix view;
        Matrix projection;

        /// <summary>
        /// Static, but each is assigned on every Initialize call.
        /// </summary>
        static InputHandler inputs;
        static FpsCounter fpsCounter;

        Vector3 modelPosition = Vector3.Zero;
        Quaternion modelRotation = Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(0f));
        Vector3 modelVelocity = Vector3.Zero;
        /// <summary>
        /// Camera sits 3000 units straight above the origin.
        /// </summary>
        Vector3 cameraPosition = new Vector3(0f, 3000f, 0f);

        ModelAnimation anim1;
        KeyframeModelAnimation anim2;
        CatmullRomCurveModelAnimation anim3;

        /// <summary>
        /// When false, no animation advances and the model stays where input leaves it.
        /// </summary>
        bool toggleMove = false;

        private enum AnimationMode : int
        {
            LINEAR = 1,
            KEYFRAME = 2,
            CURVE = 3
        }

        /// <summary>
        /// Selects which animation Update advances; starts as LINEAR but does nothing until
        /// toggleMove is set.
        /// </summary>
        AnimationMode g_animmode = AnimationMode.LINEAR;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            inputs = new InputHandler(this);
            // Components are added before base.Initialize so that call initializes them.
            // InputHandler polls inside base.Update, after UpdateInput, so UpdateInput sees states
            // captured in the previous frame.
            Components.Add(inputs);

            fpsCounter = new FpsCounter(this);
            Components.Add(fpsCounter);

            world =  Matrix.CreateFromQuaternion(modelRotation) * Matrix.CreateTranslation(modelPosition);
            // The view looks straight down the Y axis, so Vector3.Up would be parallel to the view
            // direction; Forward is used as the up vector instead.
            view = Matrix.CreateLookAt(cameraPosition, Vector3.Zero, Vector3.Forward);
            aspectRatio = (float)graphics.GraphicsDevice.Viewport.Width / graphics.GraphicsDevice.Viewport.Height;
            // The far plane of 10000 covers the ground plane, which is 3000 units from the camera.
            projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45.0f), aspectRatio, 1.0f, 10000.0f);

            myModel = new ModelNode(this,
                "Model\\p1_wedge", Vector3.Zero, new Vector3(0.5f,0.5f,0.5f), Quaternion.Identity);
            // The model receives the same view and projection for the whole run.
            myModel.World = world;
            myModel.View = view;
            myModel.Projection = projection;

            Components.Add(myModel);

            // All three are built once, so anim3's accumulated time persists across mode switches
            // and resets.
            InitModelAnimation();
            InitKeyframeModelAnimation();
            InitCurveModelAnimation();
             
            base.Initialize();
        }

        private void InitModelAnimation()
        {
            // Goes from the origin to (500, 0, 500) while turning from 0 to -90° about Y over 5
            // seconds.
            anim1 = new ModelAnimation(
                            Vector3.Zero, new Vector3(500,0, 500),
                            Quaternion.CreateFromAxisAngle(Vector3.Up, 0f),
                            Quaternion.CreateFromAxisAngle(Vector3.Up, -MathHelper.PiOver2),
                            TimeSpan.FromSeconds(5),
                            true
                            );
        }

        private void InitKeyframeModelAnimation()
        {
            //キーフレーム配列をつくる
            List<ModelAnimationFrame> keyframes = new List<ModelAnimationFrame>();
            // Keys alternate: 3 s moving along one edge of a 1000-unit square at a fixed heading,
            // then 3 s turning a further -90° in place. This totals 24 s and ends at -450°.
            keyframes.Add(new ModelAnimationFrame(new Vector3(-500, 0, -500), Quaternion.CreateFromAxisAngle(Vector3.Up, -MathHelper.PiOver2), TimeSpan.FromSeconds(0)));
            keyframes.Add(new ModelAnimationFrame(new Vector3(500, 0, -500), Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(-90f)), TimeSpan.FromSeconds(3)));
            keyframes.Add(new ModelAnimationFrame(new Vector3(500, 0, -500), Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(-180f)), TimeSpan.FromSeconds(6)));
            keyframes.Add(new ModelAnimationFrame(new Vector3(500, 0, 500), Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(-180f)), TimeSpan.FromSeconds(9)));
            keyframes.Add(new ModelAnimationFrame(new Vector3(500, 0, 500), Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(-270f)), TimeSpan.FromSeconds(12)));
            keyframes.Add(new ModelAnimationFrame(new Vector3(-500, 0, 500), Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(-270f)), TimeSpan.FromSeconds(15)));
            keyframes.Add(new ModelAnimationFrame(new Vector3(-500, 0, 500), Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(-360f)), TimeSpan.FromSeconds(18)));
            keyframes.Add(new ModelAnimationFrame(new Vector3(-500, 0, -500), Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(-360f)), TimeSpan.FromSeconds(21)));
            keyframes.Add(new ModelAnimationFrame(new Vector3(-500, 0, -500), Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(-450f)), TimeSpan.FromSeconds(24)));
            anim2 = new KeyframeModelAnimation(keyframes, false);
        }

        private void InitCurveModelAnimation()
        {
            //キーフレーム配列をつくる
            List<CurveModelAnimationFrame> keyframes = new List<CurveModelAnimationFrame>();
            // Four corners of a 1000-unit square, then four of a 1500-unit square, 3 s apart for
            // 21 s. Without looping, the model stops at (-750, 0, 750).
            keyframes.Add(new CurveModelAnimationFrame(new Vector3(-500, 0, -500), TimeSpan.FromSeconds(0)));
            keyframes.Add(new CurveModelAnimationFrame(new Vector3(500, 0, -500), TimeSpan.FromSeconds(3)));
            keyframes.Add(new CurveModelAnimationFrame(new Vector3(500, 0, 500), TimeSpan.FromSeconds(6)));
            keyframes.Add(new CurveModelAnimationFrame(new Vector3(-500, 0, 500), TimeSpan.FromSeconds(9)));
            
            keyframes.Add(new CurveModelAnimationFrame(new Vector3(-500, 0, -750), TimeSpan.FromSeconds(12)));
            keyframes.Add(new CurveModelAnimationFrame(new Vector3(750, 0, -750), TimeSpan.FromSeconds(15)));
            keyframes.Add(new CurveModelAnimationFrame(new Vector3(750, 0, 750), TimeSpan.FromSeconds(18)));
            keyframes.Add(new CurveModelAnimationFrame(new Vector3(-750, 0, 750), TimeSpan.FromSeconds(21)));

            anim3 = new CatmullRomCurveModelAnimation(keyframes, false);
        }

        protected override void LoadContent()
        {
            //  LoadContent will be called once per game and is the place to load
            //  all of your content.
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            // Allows the game to exit
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();

            // Input runs first, so arrow-key nudges are overwritten by the animation whenever
            // toggleMove is true.
            UpdateInput();

            //モデルを移動させる
            if (toggleMove)
            {
                // Only the active animation's Update runs; the other animations keep their state
                // until reselected.
                switch (g_animmode)
                {
                    case AnimationMode.LINEAR:
                        anim1.Update(gameTime.ElapsedGameTime);
                        modelPosition = anim1.Position;
                        modelRotation = anim1.Rotation;
                        break;
                    case AnimationMode.KEYFRAME:
                        anim2.Update(gameTime.ElapsedGameTime);
                        modelPosition = anim2.Position;
                        modelRotation = anim2.Rotation;
                        break;
                    case AnimationMode.CURVE:
                        anim3.Update(gameTime.ElapsedGameTime);
                        modelPosition = anim3.Position;
                        modelRotation = anim3.Rotation;
                        break;
                }
            }

            // Velocity is applied after the animation and decays by 5% per frame, for example 100
            // → 95 → 90.25.
            modelPosition += modelVelocity;
            modelVelocity *= 0.95f;
            
            // Rotation comes before translation, so the model turns about its own origin and is
            // then placed.
            Matrix worldMatrix = Matrix.CreateFromQuaternion(modelRotation) * Matrix.CreateTranslation(modelPosition);
            
            myModel.World = worldMatrix;

            base.Update(gameTime);
        }

        /// <summary>
        /// Arrow, Space and M share one else-if chain, so at most one of them acts per frame. They
        /// trigger on the press, not while held, and each arrow press moves 50 units along a world
        /// axis.
        /// </summary>
        protected void UpdateInput()
        {
            float speed=50f;
            // Also reached through Escape or a newly pressed Start button, besides the Back check
            // in Update.
            if (inputs.PauseGame)
            {
                this.Exit();
            }

            if (inputs.IsKeyPressed(Keys.Up))
            {
                modelPosition += Vector3.Up * speed;
                System.Diagnostics.Trace.WriteLine("modelPosition=" + modelPosition);
            }
            else if (inputs.IsKeyPressed(Keys.Down))
            {
                modelPosition += Vector3.Down * speed;
                System.Diagnostics.Trace.WriteLine("modelPosition=" + modelPosition);
            }
            else if (inputs.IsKeyPressed(Keys.Right))
            {
                modelPosition += Vector3.Right * speed;
                System.Diagnostics.Trace.WriteLine("modelPosition=" + modelPosition);
            }
            else if (inputs.IsKeyPressed(Keys.Left))
            {
                modelPosition += Vector3.Left * speed;
                System.Diagnostics.Trace.WriteLine("modelPosition=" + modelPosition);
            }
            else if (inputs.IsKeyPressed(Keys.Space))
            {
                // Resets the pose and stops movement, but anim3's elapsed time is not cleared, so
                // restarting CURVE resumes where it was.
                modelPosition = Vector3.Zero;
                modelVelocity = Vector3.Zero;
                modelRotation = Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(0f));
                toggleMove = false;
            }
            else if (inputs.IsKeyPressed(Keys.M))
            {
                toggleMove = !toggleMove;
                System.Diagnostics.Trace.WriteLine("toggleMove=" + toggleMove);
            }

            // The number keys are tested while held and outside the chain above, so holding 1, 2
            // or 3 forces toggleMove back on every frame, overriding M or Space.
            if (inputs.IsKeyDown(Keys.D1))
            {
                g_animmode = AnimationMode.LINEAR;
                toggleMove = true;
            }
            else if (inputs.IsKeyDown(Keys.D2))
            {
                g_animmode = AnimationMode.KEYFRAME;
                toggleMove = true;
            }
            else if (inputs.IsKeyDown(Keys.D3))
            {
                g_animmode = AnimationMode.CURVE;
                toggleMove = true;
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            // Registered drawable components draw during base.Draw, after the clear.
            base.Draw(gameTime);
        }
    }
}
