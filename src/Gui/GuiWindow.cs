/*
 * A draggable window control. A mouse press starts a resize if it lands in the bottom-right
 * corner, and a move anywhere else; the press also captures the mouse, focuses the window and
 * raises it above its siblings. Each later mouse move applies only the distance since the previous
 * event, until capture is lost and the drag ends. Tab moves focus among the child controls.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TelnoVel.Lotus.Gui
{
	public class GuiWindow : GuiObject
	{
		#region Private Classes, Enums, and Constants

		/// <summary>
		/// Selects what mouse moves do while the window holds capture; None means no drag is in
		/// progress.
		/// </summary>
		private enum DragOp
		{
			None,
			MoveWindow,
			ResizeWindow
		}

		#endregion

		#region Private Members

		private DragOp _dragOp = DragOp.None;
		private Point _dragPoint;
		private bool _resizeable = true;
		private int _edge = GuiDefaults.WindowEdge;

		private string _imageNameNormal = GuiDefaults.WindowImageNormal;
		private string _imageNameHighlight = GuiDefaults.WindowImageHighlight;

		#endregion

		#region Public Properties

		public bool Resizeable
		{
			get { return _resizeable; }
			set { _resizeable = value; }
		}

		public int Edge
		{
			get { return _edge; }
			set { _edge = value; UpdateMinSize(); }
		}

		/// <summary>
		/// Keeps the minimum size at two edges per axis, so an edge of 8 gives a 16 by 16 minimum;
		/// this runs at construction and on every Edge change.
		/// </summary>
		private void UpdateMinSize()
		{
			_minWidth = _edge * 2;
			_minHeight = _edge * 2;
		}

		public string ImageNameNormal
		{
			get { return _imageNameNormal; }
			set { _imageNameNormal = value; _dirty = true; }
		}

		public string ImageNameHighlight
		{
			get { return _imageNameHighlight; }
			set { _imageNameHighlight = value; _dirty = true; }
		}

		#endregion

		#region Public Methods

		public GuiWindow()
			: base()
		{
			Visual = new XnaVisualWindow();

			UpdateMinSize();
		}

		#endregion

		#region Protected Methods

		protected override bool OnMouseDown(MouseButton btn, Point pos)
		{
			Point p = WorldToLocal(pos);

			// The resize grip is the edge-sized square in the local bottom-right corner: with
			// width 200 and edge 8, X must exceed 192. A window that cannot be resized treats that
			// corner as a move.
			if (p.X > _rect.Width - _edge && p.Y > _rect.Height - _edge && _resizeable)
			{
				_dragOp = DragOp.ResizeWindow;
			}
			else
			{
				_dragOp = DragOp.MoveWindow;
			}

			_dragPoint = pos;

			SetMouseCapture();

			SetFocus();
			if (_parent != null)
				_parent.BringChildToFront(this);

			return true;
		}

		protected override bool OnMouseUp(MouseButton btn, Point pos)
		{
			if (_dragOp != DragOp.None)
			{
				ReleaseMouseCapture();
				return true;
			}

			return false;
		}

		protected override bool OnMouseMove(Point pos, int dx, int dy)
		{
			if (_dragOp != DragOp.None)
			{
				if (_dragOp == DragOp.MoveWindow)
					Move(pos.X - _dragPoint.X, pos.Y - _dragPoint.Y);
				else if (_dragOp == DragOp.ResizeWindow)
					Resize(pos.X - _dragPoint.X, pos.Y - _dragPoint.Y);

				// Moving the anchor forward turns each event into an incremental delta; without it
				// the window would jump by the whole distance from the press on every event.
				_dragPoint = pos;

				return true;
			}

			return false;
		}

		protected override void OnSetMouseCapture()
		{
		}

		protected override void OnKillMouseCapture()
		{
			// This is the only place the drag ends; OnMouseUp just releases capture.
			_dragOp = DragOp.None;
		}

		protected override bool OnKeyDown(Keys key)
		{
			// With Shift the search follows GetNextChild, otherwise GetPrevChild, and skips
			// children that do not want focus; if it wraps back to the current child, focus stays
			// where it is.
			if (key == Keys.Tab && _focus != null)
			{
				bool shiftKey = GuiInput.Instance.IsShiftKeyPressed();

				GuiObject newFocus;

				if (shiftKey)
				{
					newFocus = GetNextChild(_focus, true);
					while (newFocus != _focus && !newFocus.WantsFocus())
						newFocus = GetNextChild(newFocus, true);
				}
				else
				{
					newFocus = GetPrevChild(_focus, true);
					while (newFocus != _focus && !newFocus.WantsFocus())
						newFocus = GetPrevChild(newFocus, true);
				}

				SetChildFocus(newFocus);

				return true;
			}

			return false;
		}

		#endregion
	}
}
