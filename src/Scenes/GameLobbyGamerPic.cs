/*
 * Draws the gamer picture of the network gamer stored in the parent's Tag as a 50 by 50 square at
 * (10,10), faded by the opacity passed in.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

using TelnoVel.Lotus.Gui;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Scenes
{
	public class GameLobbyGamerPic : GuiObject
	{
		public GameLobbyGamerPic()
		{
			SetPosition(10, 10);
			SetSize(50, 50);
		}

		protected override void OnDraw(GameTime gameTime, Matrix matWorld, float opacity)
		{
			NetworkGamer netGamer = (NetworkGamer)Parent.Tag;

			if (netGamer != null)
			{
				// The profile is read from the NetworkGamerInfo attached to the gamer; nothing is
				// drawn while it is null.
				GamerProfile profile = ((netGamer.Tag) as NetworkGamerInfo).gamerProfile;

				if (profile != null)
				{
					Color backColor = new Color(1f, 1f, 1f, opacity);
					Rectangle drawRect = new Rectangle(0, 0, Rect.Width, Rect.Height);

					SpriteBatch sprites = GameMain.Instance.SpriteBatch;
					sprites.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, matWorld);
					sprites.Draw(profile.GamerPicture, drawRect, backColor);
					sprites.End();
				}
			}
		}
	}
}
