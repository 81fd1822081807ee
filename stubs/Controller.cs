// Stand-in for the console's controllers: a connected pad is read as it is; where player one's
// pad is not connected, its state is made from the keyboard (arrows: D-pad, Enter: A,
// Escape: B, X: X, Y: Y, Q and E: left and right trigger, Tab: Back, P: Start,
// R: right stick click).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Stubs
{
    public static class Controller
    {
        /// <summary>
        /// Where the keyboard is read from; tests hand in the keys they press.
        /// </summary>
        public static Func<KeyboardState> ReadKeyboard = Keyboard.GetState;

        static readonly Keys[] keys = { Keys.Up, Keys.Down, Keys.Left, Keys.Right, Keys.Enter, Keys.Escape, Keys.X, Keys.Y, Keys.Q, Keys.E, Keys.Tab, Keys.P, Keys.R };
        static readonly Buttons[] buttons = { Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight, Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.LeftTrigger, Buttons.RightTrigger, Buttons.Back, Buttons.Start, Buttons.RightStick };

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            GamePadState state = GamePad.GetState(playerIndex);
            if (state.IsConnected || playerIndex != PlayerIndex.One)
                return state;

            KeyboardState keyboard = ReadKeyboard();
            List<Buttons> pressed = new List<Buttons>();
            for (int i = 0; i < keys.Length; i++)
            {
                if (keyboard.IsKeyDown(keys[i]))
                    pressed.Add(buttons[i]);
            }
            return new GamePadState(Vector2.Zero, Vector2.Zero, keyboard.IsKeyDown(Keys.Q) ? 1f : 0f, keyboard.IsKeyDown(Keys.E) ? 1f : 0f, pressed.ToArray());
        }
    }
}
