using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TelnoVel;
using TelnoVel.Lotus.Scenes;


namespace TelnoVel.Lotus.Gui
{
    // Gui event handler delegate (in-class event handling)
    // These events take place when the user performs an action
    // on an Gui class instance object (bound to that instance).
    //
    // Depending on the event type, this is equivalent to either
    // an "OnMouseDown", "OnKeyPress", or like event, etc.
    //
    // See individual classes for more info.

    public enum Direction { Up, Down, Left, Right, _Count };
    public enum MouseButton { Left, Center, Right };

    [Flags]
    public enum TextAlignment
    {
        Left = 0,
        HCenter = 1,
        Right = 2,
        Top = 0,
        VCenter = 4,
        Bottom = 8,
    }

    public delegate void ButtonPressEventHandler(Buttons btn, PlayerIndex idx);
    public delegate void DirectionEventHandler(Direction dir);
    public delegate void GuiButtonPressedEventHandler(GuiButton btn, PlayerIndex idx);
    public delegate void GuiListPressedEventHandler(GuiListItem item, PlayerIndex idx);
    public delegate void GuiListSelectionChangedEventHandler(GuiListItem oldSelItem, GuiListItem newSelItem);
    public delegate void KeyCharEventHandler(char ch);
    public delegate void KeyPressEventHandler(Keys key);
    public delegate void MouseMoveEventHandler(Point pos, int dx, int dy);
    public delegate void MousePressEventHandler(MouseButton btn, Point pos);
}
