/*
 * Draws a flag icon tinted with the team color of the network gamer stored in the parent's Tag, 32
 * pixels square at (375,20); campaign games draw nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

using TelnoVel.Lotus.Gui;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Scenes
{
	public class GameLobbyTeamColor : GuiObject
	{
		public GameLobbyTeamColor()
		{
			SetPosition(375, 20);
			SetSize(32, 32);
		}

		protected override void OnDraw(GameTime gameTime, Matrix matWorld, float opacity)
		{
			if (GameMain.Instance.Info.IsCampaign)
				return;

			NetworkGamer netGamer = (NetworkGamer)Parent.Tag;
			if (netGamer != null)
			{
				// The team is read from the NetworkGamerInfo attached to the gamer.
				int team = ((netGamer.Tag) as NetworkGamerInfo).team;
				// A team outside the color table, such as -1, draws no flag.
				if (team >= 0 && team < GameColors.SkirmishTeamMat0.Length)
				{
					Color teamColor = GameColors.SkirmishTeamMat0[team];

					Rectangle drawRect = new Rectangle(0, 0, Rect.Width, Rect.Height);

					Texture2D teamTex = GameMain.Instance.Assets.GetTexture("flag_icon");

					SpriteBatch sprites = GameMain.Instance.SpriteBatch;
					sprites.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, matWorld);
					sprites.Draw(teamTex, drawRect, teamColor);
					sprites.End();
				}
			}
		}
	}
}
