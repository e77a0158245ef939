/*
 * Polls gamepad one, the keyboard and the mouse once per update, keeping the previous poll beside
 * the current one so callers can detect presses and releases. Game code queries it through
 * IsKeyPressed, IsKeyDown, PauseGame and the public state fields.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace XNA4ModelAnimation
{
    class InputHandler : GameComponent
    {
        /// <summary>
        /// Public so callers can compare both states directly; both hold default values until the
        /// first polls.
        /// </summary>
        public GamePadState CurrentGamePadState;
        public GamePadState PrevGamePadState;
        public KeyboardState CurrentKeyboardState;
        public KeyboardState PrevKeyboardState;
        public MouseState CurrentMouseState;
        public MouseState PrevMouseState;
        
        Point prevMouseLocation;
        /// <summary>
        /// Previous minus current: a 10-pixel move to the right gives an X of -10.
        /// </summary>
        Vector2 mouseMoved;
        public Vector2 MouseMoved
        {
            get { return mouseMoved; }
        }

        public InputHandler(Game game)
            : base(game)
        {
            Enabled = true;
        }
        
        public override void Update(GameTime gameTime)
        {
            // Each current state is copied into its previous slot before a new poll; reversing the
            // order would make current and previous equal.
            PrevGamePadState = CurrentGamePadState;
            CurrentGamePadState = GamePad.GetState(PlayerIndex.One);
            PrevKeyboardState = CurrentKeyboardState;
            CurrentKeyboardState = Keyboard.GetState();
            PrevMouseState = CurrentMouseState;
            CurrentMouseState = Mouse.GetState();

            mouseMoved = new Vector2(
                PrevMouseState.X - CurrentMouseState.X,
                PrevMouseState.Y - CurrentMouseState.Y);

            prevMouseLocation = new Point(CurrentMouseState.X, CurrentMouseState.Y);
        }

        /// <summary>
        /// True for only one update per press, even if the key stays down.
        /// </summary>
        public bool IsKeyPressed(Keys key)
        {
            return (CurrentKeyboardState.IsKeyDown(key) &&
                PrevKeyboardState.IsKeyUp(key));
        }

        public bool IsKeyDown(Keys key)
        {
            return CurrentKeyboardState.IsKeyDown(key);
        }

        /// <summary>
        /// True on an Escape press, or when Back or Start on pad one changes from released to
        /// pressed.
        /// </summary>
        public bool PauseGame
        {
            get
            {
                return ((IsKeyPressed(Keys.Escape)) ||
                    ((CurrentGamePadState.Buttons.Back == ButtonState.Pressed) &&
                        (PrevGamePadState.Buttons.Back == ButtonState.Released)) ||
                    ((CurrentGamePadState.Buttons.Start == ButtonState.Pressed) &&
                        (PrevGamePadState.Buttons.Start == ButtonState.Released)));
            }
        }
    }
}
