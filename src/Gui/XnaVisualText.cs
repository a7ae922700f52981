using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace TelnoVel.Lotus.Gui
{
	/// <summary>
	/// A visual that renders a piece of text
	/// </summary>
	public class XnaVisualText : GuiVisual
	{
		class TextChunk
		{
			public int offset;
			public string text;
			public SpriteFont font;
		}

		class ImageChunk
		{
			public int offset;
			public int width, height;
			public string name;
		}
		
		class TextLine
		{
			public int lineWidth;
			public int lineHeight;
			public List<TextChunk> chunks = new List<TextChunk>();
			public List<ImageChunk> images = new List<ImageChunk>();
		}

		private List<TextLine> _lines = new List<TextLine>();

		private GuiText _guiText;
		private SpriteFont _font;
				
		/// <summary>
		/// Called to initialize visual for a gui object.
		/// Will pass a valid GuiText object.
		/// </summary>
		/// <param name="obj"></param>
		public override void OnInit(GuiObject obj)
		{
			_guiText = (GuiText)obj;
		}
		
		/// <summary>
		/// Called every frame, allows for accumulation of data to be drawn in OnDraw.
		/// </summary>
		public override void OnUpdate()
		{
			_font = GameMain.Instance.Assets.GetFont(_guiText.TextFont);

			_lines.Clear();

			// only do the layout if not empty
			if (!String.IsNullOrEmpty(_guiText.Text))
			{
				_lines.Add(new TextLine());
				
				for (int i = 0; i < _guiText.Text.Length;)
				{
					// get reminder of tags
					int tagBeg = _guiText.Text.IndexOf('[', i);
					if (tagBeg == -1)
					{
						ProcessString(_guiText.Text.Substring(i));
						break;
					}

					ProcessString(_guiText.Text.Substring(i, tagBeg - i));
					
					int tagEnd = _guiText.Text.IndexOf(']', tagBeg + 1);
					if (tagEnd == -1)
						throw new Exception("No matching end of tag in GuiText!");
					
					ProcessTag(_guiText.Text.Substring(tagBeg + 1, tagEnd - tagBeg - 1));

					i = tagEnd + 1;
				}
			}
		}
		
		/// <summary>
		/// Process a (non-tag) string
		/// </summary>
		/// <param name="str"></param>
		private void ProcessString(string str)
		{
			TextLine line = _lines[_lines.Count - 1];
			TextChunk chunk = new TextChunk();
			chunk.offset = line.lineWidth;
			chunk.font = _font;
			
			line.lineHeight = Math.Max(line.lineHeight, _font.LineSpacing);
			
			int maxWidth = _guiText.Rect.Width;
			int spaceWidth = (int)_font.MeasureString(" ").X;
			foreach (string word in str.Split(' '))
		    {
				int wordWidth = (int)_font.MeasureString(word).X;
				if (line.lineWidth == 0)
				{
					// first word, no need for space
					chunk.text = word;
					line.lineWidth = wordWidth;
				}
				else if (line.lineWidth + spaceWidth + wordWidth > maxWidth)
				{
					// word won't fit, new line
					if (!String.IsNullOrEmpty(chunk.text))
						line.chunks.Add(chunk);
					
					line = new TextLine();
					line.lineWidth = wordWidth;
					_lines.Add(line);
					
					chunk = new TextChunk();
					chunk.text = word;
					chunk.font = _font;
					
					line.lineHeight = Math.Max(line.lineHeight, _font.LineSpacing);
				}
				else if (chunk.text == null)
				{
					// first word of new chunk, no space
					chunk.text = word;
					line.lineWidth += wordWidth;
				}
				else
				{
					// new word, but plenty of width
					chunk.text = chunk.text + " " + word;
					line.lineWidth += spaceWidth + wordWidth;
				}
		    }
			
			if (!String.IsNullOrEmpty(chunk.text))
				line.chunks.Add(chunk);
		}

		/// <summary>
		/// Process a tag (text inside []s)
		/// </summary>
		/// <param name="tag"></param>
		private void ProcessTag(string tag)
		{
			// split parameters
			string command;
			string[] parameters;
			
			int idx = tag.IndexOf(':');
			if (idx == -1)
			{
				// no parameters
				command = tag;
				parameters = new string[0];
			}
			else
			{
				// parameters
				command = tag.Substring(0, idx);
				parameters = tag.Substring(idx + 1).Split(',');
			}
			
			// process
			switch (command)
			{
			case "n":
				// new line
				_lines.Add(new TextLine());
				break;
				
			case "lb":
				// left bracket '['
				ProcessString("[");
				break;

			case "rb":
				// right bracket ']'
				ProcessString("]");
				break;

			case "t":
				// tab
				if (parameters.Length != 1)
					throw new Exception("Invalid tab tag in GuiText!");
				
				TextLine line = _lines[_lines.Count - 1];
				int x = int.Parse(parameters[0]);
				if (x > line.lineWidth)
					line.lineWidth = x;
				break;
				
			case "i":
				// image
				if (parameters.Length != 3)
					throw new Exception("Invalid image tag in GuiText!");
				
				TextLine line2 = _lines[_lines.Count - 1];
				ImageChunk image = new ImageChunk();
				image.offset = line2.lineWidth;
				image.name = parameters[0];
				image.width = int.Parse(parameters[1]);
				image.height = int.Parse(parameters[2]);
				line2.images.Add(image);
				line2.lineWidth += image.width;
				break;
				
			case "f":
				// font
				if (parameters.Length == 0)
				{
					// normal font
					_font = GameMain.Instance.Assets.GetFont(_guiText.TextFont);
				}
				else if (parameters.Length == 1)
				{
					// font by name
					_font = GameMain.Instance.Assets.GetFont(parameters[0]);
				}
				else
				{
					throw new Exception("Invalid font tag in GuiText!");
				}
				break;

			default:
				throw new Exception("Invalid tag in GuiText!");
			}
		}


		/// <summary>
		/// Called when we need to draw the button text
		/// </summary>
		/// <param name="gameTime"></param>
		/// <param name="matWorld"></param>
		/// <param name="opacity"></param>
		public override void OnDraw(GameTime gameTime, Matrix matWorld, float opacity)
		{
			SpriteBatch spriteBatch = GameMain.Instance.SpriteBatch;

			// calculate total height, so we can compensate for different alignments
			int totalHeight = 0;
			foreach (TextLine line in _lines)
			{
				totalHeight += line.lineHeight;
			}

			// y is the y coordinate of the current string we are drawing
			int y = 0;

			if ((_guiText.TextAlignment & TextAlignment.VCenter) != 0)
				y = (_guiText.Rect.Height - totalHeight) / 2;
			else if ((_guiText.TextAlignment & TextAlignment.Bottom) != 0)
				y = (_guiText.Rect.Height - totalHeight);
			
			Color textColor = new Color(_guiText.TextColor, (byte)(_guiText.TextColor.A * opacity));
			Color shadowColor = new Color(0, 0, 0, opacity);
			Color imageColor = new Color(1, 1, 1, opacity);
			
			spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, matWorld);

			foreach (TextLine line in _lines) 
			{
				int x = 0;

				// calculate x offset based on aligment
				if ((_guiText.TextAlignment & TextAlignment.HCenter) != 0)
					x = (_guiText.Rect.Width - line.lineWidth) / 2;
				else if ((_guiText.TextAlignment & TextAlignment.Right) != 0)
					x = (_guiText.Rect.Width - line.lineWidth);

				// actually draw the chunks
				foreach (TextChunk chunk in line.chunks)
				{
					Vector2 chunkPos = new Vector2(x + chunk.offset, y);
					
					// shadow
					if (_guiText.Outline)
					{
						spriteBatch.DrawString(chunk.font, chunk.text, chunkPos + new Vector2(-1, 0), shadowColor);
						spriteBatch.DrawString(chunk.font, chunk.text, chunkPos + new Vector2( 1, 0), shadowColor);
						spriteBatch.DrawString(chunk.font, chunk.text, chunkPos + new Vector2(0, -1), shadowColor);
						spriteBatch.DrawString(chunk.font, chunk.text, chunkPos + new Vector2(0,  1), shadowColor);
					}

					// chunk
					spriteBatch.DrawString(chunk.font, chunk.text, chunkPos, textColor);
				}
				
				// draw images
				foreach (ImageChunk image in line.images)
				{
					Rectangle rect = new Rectangle(
						x + image.offset,
						y + (line.lineHeight - image.height) / 2,
						image.width,
						image.height);
					
					spriteBatch.Draw(GameMain.Instance.Assets.GetTexture(image.name), rect, imageColor);
				}

				// increment by line height, so we can draw the next string
				y += line.lineHeight;
			}

			// draw cursor if desired
			if (!String.IsNullOrEmpty(_guiText.Cursor) && (DateTime.Now.Millisecond < 500))
			{
				int x = 0;
				int y2 = 0;

				// if empty, we still fake having a line
				if (_lines.Count == 0)
					totalHeight = _font.LineSpacing;
				
				// calculate y offset based on aligment
				if ((_guiText.TextAlignment & TextAlignment.VCenter) != 0)
					y2 = (_guiText.Rect.Height - totalHeight) / 2;
				else if ((_guiText.TextAlignment & TextAlignment.Bottom) != 0)
					y2 = (_guiText.Rect.Height - totalHeight);
				
				// since cursor is always at right on a new line
				y2 += (totalHeight - _font.LineSpacing);
				
				// calculate x offset based on aligment
				if (_lines.Count > 0)
				{
					TextLine line = _lines[_lines.Count - 1];
					if ((_guiText.TextAlignment & TextAlignment.HCenter) != 0)
						x = (_guiText.Rect.Width - line.lineWidth) / 2;
					else if ((_guiText.TextAlignment & TextAlignment.Right) != 0)
						x = (_guiText.Rect.Width - line.lineWidth);
					
					// since cursor is always at right on a new line
					x += line.lineWidth;
				}
				
				// draw
				spriteBatch.DrawString(_font, _guiText.Cursor, new Vector2(x, y2), textColor);
			}
			
			
			spriteBatch.End();
		}
	}
}
