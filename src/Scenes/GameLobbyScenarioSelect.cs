/*
 * A window that lists the scenarios a player may pick for the network session. Choosing an entry
 * writes its index to the session's GameScenario property and removes the window. B, Back,
 * Backspace or Escape remove it with no change. Every direction, button release and key release is
 * reported as handled.
 */
using System.IO.Compression;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

using TelnoVel.Lotus.Gui;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Scenes
{
	public class GameLobbyScenarioSelect : GuiWindow
	{
		public GameLobbyScenarioSelect()
		{
			GameInfo info = GameMain.Instance.Info;

			GuiText header = new GuiText();
			header.Text = GameMain.Instance.Strings.Get("HeaderSelectMission");
			header.TextFont = "Miramo18B";
			header.SetPosition(30, 30);
			header.SetSize(400, 30);
			this.AddChild(header);

			GuiImage scrollUp = new GuiImage();
			scrollUp.ImageName = "scroll_up";
			scrollUp.ImageColor = GameColors.ScrollEnd;
			scrollUp.SetPosition(361, 445);
			scrollUp.SetSize(32, 16);
			this.AddChild(scrollUp);

			GuiImage scrollDown = new GuiImage();
			scrollDown.ImageName = "scroll_down";
			scrollDown.ImageColor = GameColors.ScrollEnd;
			scrollDown.SetPosition(398, 445);
			scrollDown.SetSize(32, 16);
			this.AddChild(scrollDown);

			GuiList list = new GuiList();
			list.SetPosition(30, 60);
			list.SetSize(400, 390);

			// Lists scenarios from 0 up to the lower of the maximum and the unlocked count, each
			// tagged with its index: with a maximum of 10 and 3 unlocked, items 0 to 3 appear.
			for (int i = 0; i <= info.GameMaxScenario && i <= info.GameScenarioUnlocked; i++)
			{
				list.AddListItem(info.GetScenarioName(i), i);
			}

			list.ListScrollPrev = scrollUp;
			list.ListScrollNext = scrollDown;
			// The scroll arrows are attached before the items are laid out, and the selection is
			// set afterwards to the current scenario.
			list.UpdateListItems();
			list.Selected = info.GameScenario;

			list.OnPressed += listMission_OnPressed;

			this.AddChildWithFocus(list);
		}

		private void listMission_OnPressed(GuiListItem item, PlayerIndex idx)
		{
			NetworkManager networkManager = GameMain.Instance.Network;

			// The item's tag is the scenario index set in the constructor.
			networkManager.Session.SessionProperties[NumProp.GameScenario] = (int)item.Tag;

			Parent.RemoveChild(this);
		}

		#region Gui Overrides

		protected override bool OnDirection(Direction dir)
		{
			return true;
		}

		protected override bool OnButtonUp(Buttons btn, PlayerIndex idx)
		{
			if (btn == Buttons.B || btn == Buttons.Back)
			{
				Parent.RemoveChild(this);
			}

			return true;
		}

		protected override bool OnKeyUp(Keys key)
		{
			if (key == Keys.Back || key == Keys.Escape)
			{
				Parent.RemoveChild(this);
			}

			return true;
		}

		#endregion
	}
}
