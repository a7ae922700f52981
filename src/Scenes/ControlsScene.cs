/*
 * Builds the controls help screen: a title, a back button, a 512x512 controller picture and
 * fifteen outlined white labels placed around it, each label's text looked up from the string
 * table by key.
 */
using Microsoft.Xna.Framework.Graphics;
using TelnoVel.Lotus.Gui;

namespace TelnoVel.Lotus.Scenes
{
    public class ControlsScene : MenuSceneBase
    {
        public ControlsScene()
        {
            SetMenuTitle(GameMain.Instance.Strings.Get("HeaderControls"));
            SetMenuButton(220, 635, "Buttons/buttonB", GameMain.Instance.Strings.Get("ButtonBack"));

            // Top-left at (384, 140), so the picture spans to (896, 652).
            GuiImage controller = new GuiImage();
            controller.ImageName = "controller";
            controller.SetPosition(384, 140);
            controller.SetSize(512, 512);
            AddChild(controller);

            // Label positions are absolute screen coordinates, not offsets from the controller
            // image, so moving or resizing the image means moving these labels to keep each beside
            // its control.
            SetControlsText(260, 220, GameMain.Instance.Strings.Get("ControlsLT"));
            SetControlsText(230, 245, GameMain.Instance.Strings.Get("ControlsLB"));
            SetControlsText(540, 195, GameMain.Instance.Strings.Get("ControlsBack"));
            SetControlsText(565, 220, GameMain.Instance.Strings.Get("ControlsStart"));
            SetControlsText(790, 220, GameMain.Instance.Strings.Get("ControlsRT"));
            SetControlsText(820, 245, GameMain.Instance.Strings.Get("ControlsRB"));
            SetControlsText(765, 320, GameMain.Instance.Strings.Get("ControlsABXY"));
            SetControlsText(240, 325, GameMain.Instance.Strings.Get("ControlsLeftStick"));
            SetControlsText(725, 405, GameMain.Instance.Strings.Get("ControlsRightStick"));
            SetControlsText(745, 430, GameMain.Instance.Strings.Get("ControlsRightStick_left"));
            SetControlsText(900, 430, GameMain.Instance.Strings.Get("ControlsRightStick_right"));
            SetControlsText(745, 455, GameMain.Instance.Strings.Get("ControlsRightStick_up"));
            SetControlsText(900, 455, GameMain.Instance.Strings.Get("ControlsRightStick_down"));
            SetControlsText(310, 485, GameMain.Instance.Strings.Get("ControlsDpadLeftRight"));
            SetControlsText(335, 510, GameMain.Instance.Strings.Get("ControlsDpadUpDown"));
        }

        /// <summary>
        /// Every label gets the same 400x40 box, so x and y are the only per-label layout; the
        /// right-column labels at x = 900 end at x = 1300.
        /// </summary>
        private void SetControlsText(int x, int y, string text)
        {
            GuiText label = new GuiText();
            label.SetPosition(x, y);
            label.SetSize(400, 40);
            label.Text = text;
            label.TextColor = Color.White;
            label.Outline = true;
            AddChild(label);
        }
    }
}
