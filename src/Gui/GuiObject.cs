/*
 * Builds a tree of screen elements, each holding a rectangle relative to its parent, and routes
 * updating, drawing and input through that tree. Children are kept front-first: AddChild and
 * BringChildToFront put an element at index 0, hit testing walks from index 0, and Update and Draw
 * walk from the end, so the front child is drawn last. Keyboard, button and direction input
 * follows the chain of _focus links down from the root, then bubbles back up until a handler
 * reports it handled. Mouse capture is recorded on the root, which forwards mouse events straight
 * to the capturing element. An attached visual is initialized on first draw and refreshed whenever
 * the dirty flag is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelnoVel.Lotus.Gui
{
    public class GuiObject : IDisposable
    {
        /// <summary>
        /// Bit flags combined with |. An element anchored to both opposite edges stretches with its
        /// parent. One anchored only to Right or Bottom moves with that edge. With Left or Top
        /// alone, or no anchor, it stays where it is (see SetSize).
        /// </summary>
        public enum Anchor
        {
            None    = 0,
            Left    = 1,
            Right   = 2,
            Top     = 4,
            Bottom  = 8,
            RightBottom = Right | Bottom,
            All     = Left | Right | Top | Bottom,
        }
        
        /// <summary>
        /// Front-most child first: index 0 is hit-tested first and drawn last.
        /// </summary>
        protected List<GuiObject>   _children = new List<GuiObject>();
        /// <summary>
        /// Whether _visual.OnInit has run. It is cleared when a new visual is assigned, so Draw
        /// initializes that visual again.
        /// </summary>
        protected bool              _init;
        /// <summary>
        /// Starts true so the visual's OnUpdate runs on the first Draw; Draw resets it after the
        /// update.
        /// </summary>
        protected bool              _dirty = true;
        protected bool              _shown = true;
        /// <summary>
        /// When true, drawing of this element and its children is scissored to its rectangle
        /// intersected with the clip inherited from the parent.
        /// </summary>
        protected bool              _clip = true;
        protected string            _name = string.Empty;
        protected float             _opacity = 1.0f;
        /// <summary>
        /// Position is relative to the parent's origin. Size is changed through SetSize, so the
        /// minimums and child anchors apply.
        /// </summary>
        protected Rectangle         _rect;
        /// <summary>
        /// Lower bounds enforced by SetSize; both start at zero.
        /// </summary>
        protected int               _minWidth;
        protected int               _minHeight;
        protected GuiObject         _parent;
        /// <summary>
        /// The child that has focus within this element. It is one link of the chain followed from
        /// the root down to the focused element.
        /// </summary>
        protected GuiObject         _focus;
        /// <summary>
        /// Only the root's value is used as the capturing element, because SetMouseCapture and
        /// ReleaseMouseCapture always go through Root.
        /// </summary>
        protected GuiObject         _mouseCapture;
        protected Anchor            _anchor;
        protected GuiVisual         _visual;
        protected object            _tag;
        
		public GuiObject()
        {
        }

        /// <summary>
        /// Disposes the attached visual and nulls the reference, so a repeated call does nothing;
        /// children are not touched.
        /// </summary>
        public virtual void Dispose()
        {
            if (_visual != null)
            {
                _visual.Dispose();
                _visual = null;
            }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public float Opacity
        {
            get { return _opacity; }
            set { _opacity = value; }
        }
        
        public bool Clip
        {
            get { return _clip; }
            set { _clip = value; }
        }
        
        public GuiVisual Visual
        {
            get { return _visual; }
            // Disposes the previous visual, then clears _init and sets _dirty so the new visual
            // gets OnInit and OnUpdate on the next Draw.
            set
            {
                if (_visual != null)
                    _visual.Dispose();
                _visual = value;
                _init = false;
                _dirty = true;
            }
        }

        public bool IsDirty
        {
            get { return _dirty; }
            set { _dirty = value; }
        }

        public bool IsShown
        {
            get { return _shown; }
            set { _shown = value; }
        }

        /// <summary>
        /// Rectangle is a struct, so this returns a copy that cannot be edited in place; use
        /// SetPosition, SetSize, Move or Resize instead.
        /// </summary>
        public Rectangle Rect
        {
            get { return _rect; }
        }

        public Anchor Anchors
        {
            get { return _anchor; }
            set { _anchor = value; }
        }

        protected virtual void OnSizeChanged()
        {            
        }
        
        /// <summary>
        /// Clamps to the minimum size, marks the element dirty and calls OnSizeChanged even when
        /// the size is unchanged, then shifts anchored children by the size change. Example: width
        /// 200 to 250 moves a Right-only child 50 to the right and widens a Left|Right child by 50,
        /// while a Left-only child stays put.
        /// </summary>
        public void SetSize(int width, int height)
        {
            // The old size is kept to compute the delta handed to anchored children after the
            // update.
            int oldWidth = _rect.Width;
            int oldHeight = _rect.Height;

            _rect.Width = Math.Max(width, _minWidth);
            _rect.Height = Math.Max(height, _minHeight);
            _dirty = true;
            OnSizeChanged();

            // Update anchored positions of child objects.
            foreach (GuiObject child in _children)
            {
                // Resize calls SetSize on the child, so a stretched child in turn repositions its
                // own anchored children.
                if ((child.Anchors & Anchor.Right) != 0)
                {
                    if ((child.Anchors & Anchor.Left) != 0)
                        child.Resize(_rect.Width - oldWidth, 0);
                    else
                        child.Move(_rect.Width - oldWidth, 0);
                }
                if ((child.Anchors & Anchor.Bottom) != 0)
                {
                    if ((child.Anchors & Anchor.Top) != 0)
                        child.Resize(0, _rect.Height - oldHeight);
                    else
                        child.Move(0, _rect.Height - oldHeight);
                }
            }
        }

        protected virtual void OnPositionChanged()
        {
        }

        /// <summary>
        /// OnPositionChanged fires only on an actual change. Children need no update because their
        /// rectangles are relative to this one.
        /// </summary>
        public void SetPosition(int x, int y)
        {
            if (_rect.X != x || _rect.Y != y)
            {
                _rect.X = x;
                _rect.Y = y;
                OnPositionChanged();
            }
        }
        
        /// <summary>
        /// Relative forms of SetPosition and SetSize; Resize still goes through the minimum-size
        /// clamp.
        /// </summary>
        public void Move(int deltaX, int deltaY)
        {
            SetPosition(Rect.X + deltaX, Rect.Y + deltaY);
        }

        public void Resize(int deltaX, int deltaY)
        {
            SetSize(Rect.Width + deltaX, Rect.Height + deltaY);
        }
        
        /// <summary>
        /// True only when every ancestor's _focus points down the chain to this element; the root
        /// always counts as focused. Example: root._focus = panel and panel._focus = button makes
        /// the button report true, but any other child of the panel reports false.
        /// </summary>
        public bool HasFocus
        {
            get
            {
                if (_parent == null)
                    return true;
                return (_parent._focus == this) && _parent.HasFocus;
            }
        }

        public virtual bool WantsFocus()
        {
            return false;
        }

        protected virtual void OnSetFocus()
        {
        }

        protected virtual void OnKillFocus()
        {
        }

        /// <summary>
        /// Recursion focuses the ancestors top-down first, so SetChildFocus sees the parent already
        /// focused and runs the OnSetFocus hooks. On the root this returns at once.
        /// </summary>
        public void SetFocus()
        {
            if (HasFocus)
                return;

            if (_parent != null)
            {
                _parent.SetFocus();
                _parent.SetChildFocus(this);
            }
        }

        /// <summary>
        /// Compares against the root's record, so it gives the same answer from any element in the
        /// tree.
        /// </summary>
        public bool HasMouseCapture
        {
            get { return Root._mouseCapture == this; }
        }

        protected virtual void OnSetMouseCapture()
        {
        }

        protected virtual void OnKillMouseCapture()
        {
        }

        /// <summary>
        /// The previous holder is cleared before its OnKillMouseCapture runs, so during that hook
        /// it no longer reports HasMouseCapture.
        /// </summary>
        public void SetMouseCapture()
        {
            GuiObject root = this.Root;
            
            if (root._mouseCapture == this)
                return;

            if (root._mouseCapture != null)
            {
                GuiObject oldCap = root._mouseCapture;
                root._mouseCapture = null;
                oldCap.OnKillMouseCapture();
            }
            
            root._mouseCapture = this;
            OnSetMouseCapture();
        }

        /// <summary>
        /// Does nothing unless this element holds the capture.
        /// </summary>
        public void ReleaseMouseCapture()
        {
            GuiObject root = this.Root;
            
            if (root._mouseCapture != this)
                return;

            root._mouseCapture = null;
            OnKillMouseCapture();
        }

        /// <summary>
        /// New children go to index 0, the front. Adding a child that is already present is ignored
        /// and does not reorder it.
        /// </summary>
        public void AddChild(GuiObject child)
        {
            if (!_children.Contains(child))
            {
                _children.Insert(0, child);
                child._parent = this;
            }
        }

        public void AddChildWithFocus(GuiObject child)
        {
            AddChild(child);
            SetChildFocus(child);
        }

        /// <summary>
        /// The focus link is cleared directly, so no OnKillFocus hook runs for the removed
        /// children. Each child gives up capture while still attached, because ReleaseMouseCapture
        /// finds the root through _parent.
        /// </summary>
        public void RemoveAllChildren()
        {
            _focus = null;
            foreach (GuiObject child in _children)
            {
                child.ReleaseMouseCapture();
                child._parent = null;
            }
            _children.Clear();            
        }

        /// <summary>
        /// Ignored unless the child belongs to this element. Capture is released before _parent is
        /// cleared, for the same root-lookup reason as in RemoveAllChildren.
        /// </summary>
        public void RemoveChild(GuiObject child)
        {
            if (child._parent == this)
            {
                if (_focus == child)
                    _focus = null;
                child.ReleaseMouseCapture();
                child._parent = null;
                _children.Remove(child);
            }
        }

        /// <summary>
        /// Removes the match from the element that actually holds it, which may be a descendant
        /// several levels down.
        /// </summary>
        public void RemoveChildByName(string childPath)
        {
            GuiObject child = GetChildByName(childPath);
            if (child != null)
            {
                GuiObject parent = child.Parent;
                parent.RemoveChild(child);
            }
        }

        /// <summary>
        /// Resolves a backslash-separated path one segment per level, and a leading backslash
        /// restarts the search at the root. Example: "Menu\\Start" finds the child named Menu, then
        /// that child's child named Start. With duplicate names the front-most match wins. Returns
        /// null when any segment is missing.
        /// </summary>
        public GuiObject GetChildByName(string childPath)
        {
            int delimiter = childPath.IndexOf('\\');
            
            if (delimiter == -1)
            {
                foreach (GuiObject child in _children)
                    if (child._name == childPath)
                        return child;
            }
            else
            {
                if (delimiter == 0)
                    return Root.GetChildByName(childPath.Substring(1));
                    
                string childName = childPath.Substring(0, delimiter);
                
                foreach (GuiObject child in _children)
                    if (child._name == childName)
                        return child.GetChildByName(childPath.Substring(delimiter + 1));
            }
            
            return null;
        }

        /// <summary>
        /// Returns the neighbour toward the front (lower index). At index 0 it wraps to the last
        /// child or returns null. Also returns null for a child not in the list, including null.
        /// </summary>
        public GuiObject GetPrevChild(GuiObject child, bool wrap)
        {
            int n = _children.IndexOf(child);
            
            if (n != -1)
            {
                if (n == 0)
                {
                    if (!wrap)
                        return null;
                    return _children[_children.Count - 1];
                }
                return _children[n - 1];
            }
            
            return null;
        }
        
        /// <summary>
        /// Mirror of GetPrevChild toward the back; at the last index it wraps to index 0 or returns
        /// null.
        /// </summary>
        public GuiObject GetNextChild(GuiObject child, bool wrap)
        {
            int n = _children.IndexOf(child);
            
            if (n != -1)
            {
                if (n == _children.Count - 1)
                {
                    if (!wrap)
                        return null;
                    return _children[0];
                }
                return _children[n + 1];
            }
            
            return null;
        }
        
        /// <summary>
        /// Also brings this element to the front of its own parent, and so on up to the root, so
        /// the whole branch ends up on top.
        /// </summary>
        public void BringChildToFront(GuiObject child)
        {
            if (_children.Contains(child))
            {
                _children.Remove(child);
                _children.Insert(0, child);

                if (_parent != null)
                    _parent.BringChildToFront(this);
            }
        }

        /// <summary>
        /// Tears down the old focus chain first. Then, if this element is itself focused,
        /// OnSetFocus runs on the new child and down every _focus link that child already holds,
        /// since that whole chain becomes focused at once.
        /// </summary>
        protected void SetChildFocus(GuiObject child)
        {
            if (_focus != child)
            {
                KillChildFocus();
                _focus = child;
                if (HasFocus)
                {
                    for (GuiObject p = _focus; p != null; p = p._focus)
                        p.OnSetFocus();
                }
            }
        }

        /// <summary>
        /// Works bottom-up: the deeper chain is cleared while this._focus still points at the
        /// child, because the child's HasFocus test depends on that link. The hook fires only when
        /// this element is focused, since only then was the child focused.
        /// </summary>
        protected void KillChildFocus()
        {
            if (_focus != null)
            {
                _focus.KillChildFocus();
                
                GuiObject oldFocus = _focus;
                _focus = null;
                if (HasFocus)
                    oldFocus.OnKillFocus();
            }
        }

        public List<GuiObject> Children
        {
            get { return _children; }
        }

        public GuiObject Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Walks _parent links to the top; an element with no parent is its own root.
        /// </summary>
        public GuiObject Root
        {
            get
            {
                GuiObject p = this;
                while (p._parent != null)
                    p = p._parent;
                return p;
            }
        }

        /// <summary>
        /// Subtracts the offsets of this element and every ancestor, giving a point relative to
        /// this element's origin, the space its children's rectangles use. Example: root at (0,0)
        /// and panel at (100,50) turn the point (130,70) into (30,20) for the panel.
        /// </summary>
        protected Point WorldToLocal(Point p)
        {
            for (GuiObject node = this; node != null; node = node._parent)
            {
                p.X -= node.Rect.X;
                p.Y -= node.Rect.Y;
            }
            return p;
        }

        /// <summary>
        /// Inverse of WorldToLocal: adds this element's and every ancestor's offset.
        /// </summary>
        protected Point LocalToWorld(Point p)
        {
            for (GuiObject node = this; node != null; node = node._parent)
            {
                p.X += node.Rect.X;
                p.Y += node.Rect.Y;
            }
            return p;
        }
        
        protected virtual bool OnMouseDown(MouseButton btn, Point pos)
        {
            return false;
        }

        /// <summary>
        /// When another element holds capture at this level, the event goes straight to it and
        /// skips hit testing. Otherwise children containing the point are tried front to back until
        /// one handles it, and only then does this element get it. Handlers receive the position in
        /// world coordinates.
        /// </summary>
        public void ProcessMouseDown(MouseButton btn, Point pos, ref bool handled)
        {
            if (_mouseCapture != null && _mouseCapture != this)
            {
                _mouseCapture.ProcessMouseDown(btn, pos, ref handled);
                return;
            }
            
            foreach (GuiObject child in _children)
            {
                // The point is converted to this element's local space because child rectangles
                // are relative to it.
                if (child._rect.Contains(WorldToLocal(pos)))
                {
                    child.ProcessMouseDown(btn, pos, ref handled);
                    if (handled)
                        break;
                }
            }
            
            if (!handled)
                handled = OnMouseDown(btn, pos);
        }

        protected virtual bool OnMouseUp(MouseButton btn, Point pos)
        {
            return false;
        }

        /// <summary>
        /// Same capture, hit-test and bubbling order as ProcessMouseDown.
        /// </summary>
        public void ProcessMouseUp(MouseButton btn, Point pos, ref bool handled)
        {
            if (_mouseCapture != null && _mouseCapture != this)
            {
                _mouseCapture.ProcessMouseUp(btn, pos, ref handled);
                return;
            }
            
            foreach (GuiObject child in _children)
            {
                if (child._rect.Contains(WorldToLocal(pos)))
                {
                    child.ProcessMouseUp(btn, pos, ref handled);
                    if (handled)
                        break;
                }
            }
            
            if (!handled)
                handled = OnMouseUp(btn, pos);
        }

        protected virtual bool OnMouseMove(Point pos, int dx, int dy)
        {
            return false;
        }

        /// <summary>
        /// Same routing as ProcessMouseDown; dx and dy are passed through unchanged.
        /// </summary>
        public void ProcessMouseMove(Point pos, int dx, int dy, ref bool handled)
        {
            if (_mouseCapture != null && _mouseCapture != this)
            {
                _mouseCapture.ProcessMouseMove(pos, dx, dy, ref handled);
                return;
            }
            
            foreach (GuiObject child in _children)
            {
                if (child._rect.Contains(WorldToLocal(pos)))
                {
                    child.ProcessMouseMove(pos, dx, dy, ref handled);
                    if (handled)
                        break;
                }
            }
            
            if (!handled)
                handled = OnMouseMove(pos, dx, dy);
        }

        /// <summary>
        /// Has an effect only on the element holding the capture record, which SetMouseCapture
        /// keeps on the root; the former holder is cleared before its hook runs.
        /// </summary>
        public void ProcessMouseCaptureChanged()
        {
            if (_mouseCapture != null)
            {
                GuiObject oldCap = _mouseCapture;
                _mouseCapture = null;
                oldCap.OnKillMouseCapture();
            }
        }

        protected virtual bool OnKeyChar(char ch)
        {
            return false;
        }

        /// <summary>
        /// The focused chain gets the event first, so the deepest focused element handles it before
        /// its ancestors. An ancestor's OnKeyChar runs only if nothing below handled it.
        /// </summary>
        public void ProcessKeyChar(char ch, ref bool handled)
        {
            if (_focus != null)
                _focus.ProcessKeyChar(ch, ref handled);
            
            if (!handled)
                handled = OnKeyChar(ch);
        }

        protected virtual bool OnKeyDown(Microsoft.Xna.Framework.Input.Keys key)
        {
            return false;
        }

        /// <summary>
        /// Key, button and direction events use the same focus-first, bubble-up routing as
        /// ProcessKeyChar.
        /// </summary>
        public void ProcessKeyDown(Microsoft.Xna.Framework.Input.Keys key, ref bool handled)
        {
            if (_focus != null)
                _focus.ProcessKeyDown(key, ref handled);
            
            if (!handled)
                handled = OnKeyDown(key);
        }

        protected virtual bool OnKeyUp(Microsoft.Xna.Framework.Input.Keys key)
        {
            return false;
        }

        public void ProcessKeyUp(Microsoft.Xna.Framework.Input.Keys key, ref bool handled)
        {
            if (_focus != null)
                _focus.ProcessKeyUp(key, ref handled);
            
            if (!handled)
                handled = OnKeyUp(key);
        }

        protected virtual bool OnButtonDown(Microsoft.Xna.Framework.Input.Buttons btn, Microsoft.Xna.Framework.PlayerIndex idx)
        {
            return false;
        }

        public void ProcessButtonDown(Microsoft.Xna.Framework.Input.Buttons btn, Microsoft.Xna.Framework.PlayerIndex idx, ref bool handled)
        {
            if (_focus != null)
                _focus.ProcessButtonDown(btn, idx, ref handled);
            
            if (!handled)
                handled = OnButtonDown(btn, idx);
        }

        protected virtual bool OnButtonUp(Microsoft.Xna.Framework.Input.Buttons btn, Microsoft.Xna.Framework.PlayerIndex idx)
        {
            return false;
        }

        public void ProcessButtonUp(Microsoft.Xna.Framework.Input.Buttons btn, Microsoft.Xna.Framework.PlayerIndex idx, ref bool handled)
        {
            if (_focus != null)
                _focus.ProcessButtonUp(btn, idx, ref handled);
            
            if (!handled)
                handled = OnButtonUp(btn, idx);
        }

        protected virtual bool OnDirection(Direction dir)
        {
            return false;
        }
        
        public void ProcessDirection(Direction dir, ref bool handled)
        {
            if (_focus != null)
                _focus.ProcessDirection(dir, ref handled);
            
            if (!handled)
                handled = OnDirection(dir);             
        }
        
        /// <summary>
        /// Maps a rectangle through a matrix: the corner gets the full transform, the size gets
        /// TransformNormal so translation does not alter it. A negative extent from a flip is
        /// folded back to give a positive size. Example: corner x 100 with transformed width -20
        /// becomes x 80, width 20.
        /// </summary>
        private Rectangle TransformRect(Rectangle rect, Matrix trans)
        {
            Vector2 p = Vector2.Transform(new Vector2(rect.X, rect.Y), trans);
            Vector2 s = Vector2.TransformNormal(new Vector2(rect.Width, rect.Height), trans);
            
            if (s.X < 0)
            {
                p.X += s.X;
                s.X = -s.X;
            }
            if (s.Y < 0)
            {
                p.Y += s.Y;
                s.Y = -s.Y;
            }
            return new Rectangle((int)p.X, (int)p.Y, (int)s.X, (int)s.Y);
        }

        /// <summary>
        /// Returns the overlap, or an empty rectangle when the two only touch or are apart.
        /// Example: (0,0,100,100) and (50,50,100,100) give (50,50,50,50).
        /// </summary>
        private Rectangle IntersectRect(Rectangle rect1, Rectangle rect2)
        {
            int x1 = Math.Max(rect1.Left, rect2.Left);
            int y1 = Math.Max(rect1.Top, rect2.Top);
            int x2 = Math.Min(rect1.Right, rect2.Right);
            int y2 = Math.Min(rect1.Bottom, rect2.Bottom);
            
            if (x2 <= x1 || y2 <= y1)
                return new Rectangle();
                
            return new Rectangle(x1, y1, x2 - x1, y2 - y1);
        }
        
        protected virtual void OnUpdate(GameTime gameTime)
        {
        }

        /// <summary>
        /// Runs this element's hook before its children, and visits the children from back to front
        /// as Draw does.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            OnUpdate(gameTime);

            for (int n = _children.Count - 1; n >= 0; n--)
                _children[n].Update(gameTime);
        }

        protected virtual void OnDraw(GameTime gameTime, Matrix matWorld, float opacity)
        {
        }

        protected virtual void OnPostDraw(GameTime gameTime, Matrix matWorld, float opacity)
        {
        }
        
        /// <summary>
        /// Hidden elements skip their whole subtree. The world matrix gains this element's offset,
        /// and opacity multiplies down the tree, so 0.5 under 0.5 draws at 0.25. With clipping on,
        /// the scissor is this rectangle intersected with the inherited clip.
        /// </summary>
        public void Draw(GameTime gameTime, Matrix matWorld, float opacity, Rectangle clipRect)
        {
            if (_shown)
            {
                Matrix matWorld1 = matWorld * Matrix.CreateTranslation(_rect.X, _rect.Y, 0);
                float opacity1 = opacity * _opacity;
                // The own rectangle is transformed with the parent's matrix, since it is expressed
                // in the parent's space.
                Rectangle clipRect1 = _clip ? IntersectRect(clipRect, TransformRect(_rect, matWorld)) : clipRect;

                GameMain.Instance.GraphicsDevice.ScissorRectangle = clipRect1;
                GameMain.Instance.GraphicsDevice.RenderState.ScissorTestEnable = _clip;
                                
                OnDraw(gameTime, matWorld1, opacity1);
                
                if (_visual != null)
                {
                    // OnInit runs once per assigned visual; OnUpdate runs only after something has
                    // set the element dirty.
                    if (!_init)
                    {
                        _visual.OnInit(this);
                        _init = true;
                    }
                    if (_dirty)
                    {
                        _visual.OnUpdate();
                        _dirty = false;
                    }
                    
                    _visual.OnDraw(gameTime, matWorld1, opacity1);
                }

                // Back to front, so index 0 is drawn on top.
                for (int n = _children.Count - 1; n >= 0; n--)
                    _children[n].Draw(gameTime, matWorld1, opacity1, clipRect1);

                // Children overwrite the scissor state, so it is restored before OnPostDraw draws
                // over them.
                GameMain.Instance.GraphicsDevice.ScissorRectangle = clipRect1;
                GameMain.Instance.GraphicsDevice.RenderState.ScissorTestEnable = _clip;
                OnPostDraw(gameTime, matWorld1, opacity1);
                
                // Turned off after the element, so drawing that follows this subtree is not
                // scissored by its clip.
                GameMain.Instance.GraphicsDevice.RenderState.ScissorTestEnable = false;
            }
        }
    }
}
