// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Input.GamePad and its state types: no controller is ever connected.
namespace Microsoft.Xna.Framework.Input
{
    public static class GamePad
    {
        /// <summary>
        /// The player index is ignored, so every player gets the same state, where XNA reads the
        /// controller for that player.
        /// </summary>
        public static GamePadState GetState(PlayerIndex playerIndex) => new GamePadState();

        // False: there is no controller to vibrate.
        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor) => false;
    }

    // The state of a disconnected controller: every button released, sticks centred, triggers at rest.
    public struct GamePadState
    {
        public GamePadButtons Buttons => new GamePadButtons();
        public GamePadThumbSticks ThumbSticks => new GamePadThumbSticks();
        public GamePadTriggers Triggers => new GamePadTriggers();

        public bool IsButtonDown(Buttons button) => false;
        public bool IsButtonUp(Buttons button) => true;
    }

    public struct GamePadButtons
    {
        public ButtonState RightStick => ButtonState.Released;
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left => Vector2.Zero;
        public Vector2 Right => Vector2.Zero;
    }

    public struct GamePadTriggers
    {
        public float Left => 0;
    }

    public enum ButtonState
    {
        Released,
        Pressed,
    }

    public enum Buttons
    {
        DPadUp = 1,
        DPadDown = 2,
        DPadLeft = 4,
        DPadRight = 8,
        Start = 16,
        Back = 32,
        LeftStick = 64,
        RightStick = 128,
        LeftShoulder = 256,
        RightShoulder = 512,
        A = 4096,
        B = 8192,
        X = 16384,
        Y = 32768,
        LeftThumbstickLeft = 2097152,
        RightTrigger = 4194304,
        LeftTrigger = 8388608,
        RightThumbstickUp = 16777216,
        RightThumbstickDown = 33554432,
        RightThumbstickRight = 67108864,
        RightThumbstickLeft = 134217728,
        LeftThumbstickUp = 268435456,
        LeftThumbstickDown = 536870912,
        LeftThumbstickRight = 1073741824,
    }
}
