/*
 * Polls the keyboard and four gamepads once per frame and turns the change since the previous
 * frame into events: key down and up, repeated characters, button down and up per pad, and
 * repeated directions from arrow keys, D-pad and left stick. Update must be called every frame,
 * since it stores the new states in fields that the query methods read; between calls, queries
 * report the last polled frame. Characters and directions share one repeat scheme: the first event
 * fires at once, the next after 0.5 seconds, then every 0.1 seconds while held. The constructor
 * stores itself in the static Instance, so the most recently built object is the one returned.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace TelnoVel.Lotus.Gui {
public class GuiInput
{
	#region Constants
    /// <summary>
    /// Delay in seconds before the first repeat of a held key or direction; _keyRepeatRate is the
    /// interval between later repeats.
    /// </summary>
    private const float _keyInitRepeatRate = 0.5f;
    private const float _keyRepeatRate = 0.1f;
    #endregion
	
	#region Protected members
	private KeyboardState _keyState;
	private GamePadState[] _gamePadState = new GamePadState[4];
	/// <summary>
	/// Indexed by the Keys value; holds the game time after which each held key may produce its
	/// next character, with zero meaning the press has not fired yet.
	/// </summary>
	private float[] _keyRepeatTimes;
	/// <summary>
	/// Same scheme as _keyRepeatTimes, indexed by Direction; zero marks a direction that is not
	/// currently held.
	/// </summary>
	private float[] _dirRepeatTimes;
	#endregion
	
	#region Event handlers
    public event MousePressEventHandler OnMouseUp;
    public event MousePressEventHandler OnMouseDown;
    public event MouseMoveEventHandler OnMouseMove;
    public event KeyPressEventHandler OnKeyUp;
    public event KeyPressEventHandler OnKeyDown;
    public event KeyCharEventHandler OnKeyChar;
    public event ButtonPressEventHandler OnButtonUp;
    public event ButtonPressEventHandler OnButtonDown;
    public event DirectionEventHandler OnDirection;
    #endregion
    
	//---------------------------------------------------------------------
	// Constructor
	//---------------------------------------------------------------------
	#region Constructor
	private static GuiInput _instance;
	public static GuiInput Instance { get { return _instance; } }
	
	public GuiInput()
	{
		_instance = this;
		
		// Taking snapshots here means the first Update compares against the state at construction,
		// so keys or buttons already held then raise no down event.
		_keyState = Keyboard.GetState();
		_keyRepeatTimes = new float[256];
		for (int i = 0; i < 4; ++i) {
    		_gamePadState[i] = GamePad.GetState((PlayerIndex)i);
		}
		_dirRepeatTimes = new float[(int)Direction._Count];
	}
	#endregion

	#region States
	//---------------------------------------------------------------------
	// States
	//---------------------------------------------------------------------
	public GamePadState GamePadState(PlayerIndex idx) {
		return _gamePadState[(int)idx];
	}
	
	public Point MousePos {
    	get { return Point.Zero; }
	}
	
	public bool IsMousePressed(MouseButton btn)
	{
		return false;
	}
	
    public bool IsKeyPressed(Keys key)
    {
    	return _keyState.IsKeyDown(key);
    }
    
    public bool IsShiftKeyPressed()
    {
    	return IsKeyPressed(Keys.LeftShift) || IsKeyPressed(Keys.RightShift);
    }
    
    public bool IsAltKeyPressed()
    {
    	return IsKeyPressed(Keys.LeftAlt) || IsKeyPressed(Keys.RightAlt);
    }
    
    public bool IsControlKeyPressed()
    {
    	return IsKeyPressed(Keys.LeftControl) || IsKeyPressed(Keys.RightControl);
    }
    
    private char TranslateKey(Keys key)
    {
    	// Relies on the Keys values for letters, Back, Enter and Space matching their character
    	// codes, so the cast gives 'A' to 'Z', backspace, carriage return and space.
    	char keyChar = (char)key;
    	bool isShiftPressed = IsShiftKeyPressed();
    	
    	// Letters come through upper case and are lowered without Shift, so Keys.Q gives 'q' and
    	// Shift+Q gives 'Q'.
    	if (key >= Keys.A && key <= Keys.Z)
    		return isShiftPressed ? keyChar : char.ToLower(keyChar);

    	switch (key) {
    		case Keys.D1:	return isShiftPressed ? '!' : '1';
    		case Keys.D2:	return isShiftPressed ? '@' : '2';
    		case Keys.D3:	return isShiftPressed ? '#' : '3';
    		case Keys.D4:	return isShiftPressed ? '$' : '4';
    		case Keys.D5:	return isShiftPressed ? '%' : '5';
    		case Keys.D6:	return isShiftPressed ? '^' : '6';
    		case Keys.D7:	return isShiftPressed ? '&' : '7';
    		case Keys.D8:	return isShiftPressed ? '*' : '8';
    		case Keys.D9:	return isShiftPressed ? '(' : '9';
    		case Keys.D0:	return isShiftPressed ? ')' : '0';
    		case Keys.Back:
    		case Keys.Enter:
    		case Keys.Space:
	    		return keyChar;
	    }
    	
    	return '\0';
	}
	#endregion
	#region Gamepad States
	private static readonly Buttons[] ButtonValues = new Buttons[] {
		Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight,
		Buttons.Start, Buttons.Back, Buttons.LeftStick, Buttons.RightStick,
		Buttons.LeftShoulder, Buttons.RightShoulder,
		Buttons.A, Buttons.B, Buttons.X, Buttons.Y,
		Buttons.LeftThumbstickLeft, Buttons.RightTrigger, Buttons.LeftTrigger,
		Buttons.RightThumbstickUp, Buttons.RightThumbstickDown, Buttons.RightThumbstickRight, Buttons.RightThumbstickLeft,
		Buttons.LeftThumbstickUp, Buttons.LeftThumbstickDown, Buttons.LeftThumbstickRight
	};

	public bool IsButtonPressed(Buttons btn)
    {
    	// When play is locked to the active player only that pad counts; otherwise a press on any
    	// of the four pads is reported.
    	if (GameMain.Instance.LockedToActivePlayer)
	    	return _gamePadState[(int)GameMain.Instance.ActivePlayer].IsButtonDown(btn);
    	
    	for (int i = 0; i < 4; ++i) {
	    	if (_gamePadState[i].IsButtonDown(btn))
	    		return true;
    	}
    	return false;
    }
	#endregion
	
	//---------------------------------------------------------------------
	// Calculated states
	//---------------------------------------------------------------------
	#region Calculated states
    private void ProcessDirection(GameTime gameTime, Direction dir, bool pressed)
    {
    	// Fires OnDirection at most once per repeat interval while held. Example: held from t=3.0
    	// with a zero slot, it fires at once and stores 3.5; the first frame after 3.5 fires and
    	// stores about 3.6; releasing writes zero, so the next press fires immediately. Update
    	// checks OnDirection for null before calling this.
    	if (pressed) {
        	float timeRepeat = _dirRepeatTimes[(int)dir];
        	if (gameTime.TotalGameTime.TotalSeconds > timeRepeat) {
        		_dirRepeatTimes[(int)dir] = (float)gameTime.TotalGameTime.TotalSeconds + (timeRepeat == 0 ? _keyInitRepeatRate : _keyRepeatRate);
				OnDirection(dir);
    		}
    	} else {
    		_dirRepeatTimes[(int)dir] = 0;
    	}
	}
    #endregion
    
	//---------------------------------------------------------------------
	// Update
	//---------------------------------------------------------------------
	public void Update(GameTime gameTime)
    {
    	KeyboardState prevKeyState = _keyState;
    	_keyState = Keyboard.GetState();
		
		// Keydown
		if (OnKeyDown != null) {
	    	foreach (Keys key in _keyState.GetPressedKeys()) {
	    		if (!prevKeyState.IsKeyDown(key)) {
	    			OnKeyDown(key);
	    			// Zeroing the slot makes the character pass below fire this new press at once
	    			// and then wait the initial delay rather than the shorter interval.
	    			_keyRepeatTimes[(int)key] = 0;
	   			}
	   		}
   		}
   		
   		// Keyup
		if (OnKeyUp != null) {
	    	foreach (Keys key in prevKeyState.GetPressedKeys()) {
	    		if (!_keyState.IsKeyDown(key)) {
	    			OnKeyUp(key);
	   			}
	   		}
   		}
   		
    	// Keychar
		if (OnKeyChar != null) {
	    	foreach (Keys key in _keyState.GetPressedKeys()) {
	        	// Example: a key first pressed at t=10.0 yields a character at once, then nothing
	        	// until after 10.5, then one roughly every 0.1 seconds while held.
	        	float timeRepeat = _keyRepeatTimes[(int)key];
	        	if (gameTime.TotalGameTime.TotalSeconds > timeRepeat) {
	        		_keyRepeatTimes[(int)key] = (float)gameTime.TotalGameTime.TotalSeconds + (timeRepeat == 0 ? _keyInitRepeatRate : _keyRepeatRate);
	        		char keyChar = TranslateKey(key);
	        		if (keyChar != 0)
	        			OnKeyChar(keyChar);
	        	}
			}
   		}
   		    	
    	// GamePad
   		for (int i = 0; i < 4; ++i) {
    		GamePadState prevGamePadState = _gamePadState[i];
    		_gamePadState[i] = GamePad.GetState((PlayerIndex)i);

        	if (!GameMain.Instance.LockedToActivePlayer || GameMain.Instance.ActivePlayer == (PlayerIndex)i) {
        		if (OnButtonDown != null) {
		    		foreach (Buttons btn in ButtonValues)
		    			if (_gamePadState[i].IsButtonDown(btn) && !prevGamePadState.IsButtonDown(btn))
		    				OnButtonDown(btn, (PlayerIndex)i);
		   		}
		   		
		   		if (OnButtonUp != null) {
		    		// A button counts as released when it is up now but was not up in the previous
		    		// frame.
		    		foreach (Buttons btn in ButtonValues)
		    			if (_gamePadState[i].IsButtonUp(btn) && !prevGamePadState.IsButtonUp(btn))
		    				OnButtonUp(btn, (PlayerIndex)i);
		   		}
	   		}
		}
		
    	// Direction
		if (OnDirection != null) {
   			// Runs after the gamepad loop so IsButtonPressed sees this frame's pad states;
   			// keyboard and pad inputs are OR-ed, so holding both still gives a single repeat
   			// stream.
   			ProcessDirection(gameTime, Direction.Up, _keyState.IsKeyDown(Keys.Up) || IsButtonPressed(Buttons.DPadUp) || IsButtonPressed(Buttons.LeftThumbstickUp));
   			ProcessDirection(gameTime, Direction.Down, _keyState.IsKeyDown(Keys.Down) || IsButtonPressed(Buttons.DPadDown) || IsButtonPressed(Buttons.LeftThumbstickDown));
   			ProcessDirection(gameTime, Direction.Left, _keyState.IsKeyDown(Keys.Left) || IsButtonPressed(Buttons.DPadLeft) || IsButtonPressed(Buttons.LeftThumbstickLeft));
   			ProcessDirection(gameTime, Direction.Right, _keyState.IsKeyDown(Keys.Right) || IsButtonPressed(Buttons.DPadRight) || IsButtonPressed(Buttons.LeftThumbstickRight));
   		}
	}
}

}
