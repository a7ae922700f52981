using System;
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Gui
{
	/// <summary>
	/// Gui visual.
	/// </summary>
	public class GuiVisual : IDisposable
	{
		/// <summary>
		/// Raised when the visual is initialized.
		/// </summary>
		/// <param name='obj'>
		/// The object that is using this visual.
		/// </param>
		public virtual void OnInit(GuiObject obj)
		{
		}
	
		/// <summary>
		/// Raised when the visual is to be updated. 
		/// </summary>		
		public virtual void OnUpdate()
		{
		}
		
		/// <summary>
		/// Raised when the visual is to be drawn. 
		/// </summary>
		/// <param name='gameTime'>
		/// Game time.
		/// </param>
		/// <param name='matWorld'>
		/// Local-to-world transform for the parent object.
		/// </param>
		/// <param name='opacity'>
		/// The parent object's opacity.
		/// </param>
		public virtual void OnDraw(GameTime gameTime, Matrix matWorld, float opacity)
		{
		}
		
		/// <summary>
		/// Raised when the visual is at the end of its lifetime. 
		/// </summary>
		public virtual void Dispose()
		{
		}
	}
}
