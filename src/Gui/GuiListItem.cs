/*
 * Marks a button as a GuiList entry; it behaves exactly like GuiButton.
 */
namespace TelnoVel.Lotus.Gui
{
    public class GuiListItem : GuiButton
    {
        public GuiListItem()
            : base()
        {
        }
    }
}
