/*
 * A grid of text items that fills rows or columns, scrolls to keep the selected item in view, and
 * moves the selection with directional input. List index i maps to child Count-1-i through
 * GetListItem. Setting Selected clamps the index, scrolls, focuses the item and, on a change,
 * plays a click and raises OnSelectionChanged. Item presses reach ListItemPressed, which selects
 * the item and raises OnPressed. UpdateListItems works out how many cells fit, places and shows or
 * hides each item, and dims the optional scroll arrows.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TelnoVel.Lotus.Gui
{
    public class GuiList : GuiObject
    {
        public event GuiListPressedEventHandler OnPressed;
        public event GuiListSelectionChangedEventHandler OnSelectionChanged;

        /// <summary>
        /// Item size and gap are in pixels; each setter sets _dirty instead of relaying out at
        /// once.
        /// </summary>
        protected int _listItemWidth = GuiDefaults.ListItemWidth;
        protected int _listItemHeight = GuiDefaults.ListItemHeight;
        protected int _listItemSpacing = GuiDefaults.ListItemSpacing;

        public int ListItemWidth
        {
            get { return _listItemWidth; }
            set { _listItemWidth = value; _dirty = true; }
        }

        public int ListItemHeight
        {
            get { return _listItemHeight; }
            set { _listItemHeight = value; _dirty = true; }
        }

        public int ListItemSpacing
        {
            get { return _listItemSpacing; }
            set { _listItemSpacing = value; _dirty = true; }
        }

        /// <summary>
        /// VerticalScroll fills each row left to right and scrolls by whole rows; HorizontalScroll
        /// fills each column top to bottom and scrolls by whole columns.
        /// </summary>
        public enum Layout { VerticalScroll, HorizontalScroll };

        protected Layout _listItemLayout;
        public Layout ListItemLayout
        {
            get { return _listItemLayout; }
            set { _listItemLayout = value; _dirty = true; }
        }

        /// <summary>
        /// These hold how many whole cells fit across and down. Both UpdateListItems and
        /// UpdateScroll recompute them from Rect, so a resize takes effect on the next call to
        /// either.
        /// </summary>
        protected int _listItemsVisibleX;
        protected int _listItemsVisibleY;


        public int ListItemCount { get { return _children.Count; } }


        /// <summary>
        /// This counts the rows (vertical) or columns (horizontal) scrolled past;
        /// GetListItemGridPos subtracts it so visible cells start at 0.
        /// </summary>
        protected int _scroll;

        /// <summary>
        /// The scroll arrows are optional outside objects that this list only shows, hides and
        /// fades.
        /// </summary>
        protected GuiObject _scrollNext;
        public GuiObject ListScrollNext
        {
            get { return _scrollNext; }
            set { _scrollNext = value; }
        }


        protected GuiObject _scrollPrev;
        public GuiObject ListScrollPrev
        {
            get { return _scrollPrev; }
            set { _scrollPrev = value; }
        }


        /// <summary>
        /// A value of -1 means nothing is selected, which the setter only keeps when the list is
        /// empty.
        /// </summary>
        protected int _selected = -1;
        public int Selected
        {
            get { return _selected; }
            set
            {
                int old = _selected;
                _selected = value;

                // Out-of-range values are clamped, not rejected. With 5 items, setting 9 gives 4
                // and setting -1 gives 0, so a non-empty list cannot be cleared through this
                // setter.
                if (ListItemCount == 0)
                {
                    _selected = -1;
                }
                else if (_selected >= ListItemCount)
                {
                    _selected = ListItemCount - 1;
                }
                else if (_selected < 0)
                {
                    _selected = 0;
                }

                // Scrolling happens before focus so the focused item is already in view; with an
                // empty list, GetListItem(-1) hands null to SetChildFocus.
                UpdateScroll();
                SetChildFocus(GetListItem(_selected));

                // SelectionChanged
                if (old != _selected)
                {
                    GameMain.Instance.Assets.PlaySound("ui_click");

                    // oldItem is null when old was -1, which makes the first selection also click
                    // and fire with a null old item.
                    if (OnSelectionChanged != null)
                        OnSelectionChanged(GetListItem(old), GetListItem(_selected));
                }
            }
        }

        /// <summary>
        /// This selects the first item whose Tag equals the argument. With no match it falls back
        /// to index 0, which the setter turns into -1 on an empty list.
        /// </summary>
        public void SetSelectedByTag(Object tag)
        {
            for (int i = 0; i < _children.Count; ++i)
            {
                if (Equals(GetListItem(i).Tag, tag))
                {
                    Selected = i;
                    return;
                }
            }

            Selected = 0;
        }

        /// <summary>
        /// Each item's OnPressed is wired here. The pressed button is found by reference, selected,
        /// and passed on with the pressing player's index. An unknown button sets -1, which clamps
        /// to the first item on a non-empty list.
        /// </summary>
        public void ListItemPressed(GuiButton btn, PlayerIndex idx)
        {
            for (int i = 0; i < _children.Count; ++i)
            {
                if (GetListItem(i) == btn)
                {
                    Selected = i;

                    if (OnPressed != null)
                        OnPressed(this.GetListItem(_selected), idx);
                    return;
                }
            }

            Selected = -1;
        }


        public GuiListItem AddListItem(String text, Object tag)
        {
            GuiListItem item = new GuiListItem();
            item.Text = text;
            item.Tag = tag;
            item.OnPressed += new GuiButtonPressedEventHandler(ListItemPressed);
            this.AddChild(item);
            // Marks the layout stale; the new item is not positioned until UpdateListItems runs.
            _dirty = true;
            return item;
        }

        /// <summary>
        /// Out-of-range indices, including -1, return null rather than throwing, and the selection
        /// events rely on this.
        /// </summary>
        public GuiListItem GetListItem(int idx)
        {
            if (idx >= 0 && idx < _children.Count)
                return (GuiListItem)_children[_children.Count - idx - 1];
            else
                return null;
        }

        public GuiListItem SelectedListItem { get { return GetListItem(Selected); } }

        /// <summary>
        /// This returns the item's cell relative to the scrolled view. For example, with a vertical
        /// layout, 3 per row and _scroll 1, index 7 gives X 1, Y 2-1=1. If no whole cell fits, it
        /// returns (0,0) for every item.
        /// </summary>
        Point GetListItemGridPos(int idx)
        {
            Point pt = new Point();

            switch (_listItemLayout)
            {
                case GuiList.Layout.VerticalScroll:
                    if (_listItemsVisibleX != 0)
                    {
                        pt.X = idx % _listItemsVisibleX;
                        pt.Y = idx / _listItemsVisibleX - _scroll;
                    }
                    break;

                case GuiList.Layout.HorizontalScroll:
                    if (_listItemsVisibleY != 0)
                    {
                        pt.X = idx / _listItemsVisibleY - _scroll;
                        pt.Y = idx % _listItemsVisibleY;
                    }
                    break;
            }

            return pt;
        }

        /// <summary>
        /// This is the inverse of GetListItemGridPos. With 3 per row and _scroll 1, cell (1,1)
        /// gives (1+1)*3+1=7. A column outside the row width yields -1, but rows beyond the view
        /// are allowed so the selection can move off-screen and UpdateScroll follows it.
        /// </summary>
        int GetListItemIndex(Point p)
        {
            int idx = 0;

            switch (_listItemLayout)
            {
                case GuiList.Layout.VerticalScroll:
                    idx = (p.X < 0 || p.X >= _listItemsVisibleX) ? -1 : ((p.Y + _scroll) * _listItemsVisibleX + p.X);
                    break;

                case GuiList.Layout.HorizontalScroll:
                    idx = (p.Y < 0 || p.Y >= _listItemsVisibleY) ? -1 : ((p.X + _scroll) * _listItemsVisibleY + p.Y);
                    break;
            }

            if (idx < 0 || idx >= ListItemCount)
                idx = -1;

            return idx;
        }

        public void UpdateListItems()
        {
            // One extra spacing is added because the last cell needs no gap after it. With a width
            // of 300, item width 90 and spacing 15, (300+15)/(90+15) gives 3 per row.
            _listItemsVisibleX = (Rect.Width + _listItemSpacing) / (_listItemWidth + _listItemSpacing);
            _listItemsVisibleY = (Rect.Height + _listItemSpacing) / (_listItemHeight + _listItemSpacing);

            for (int i = 0; i < _children.Count; ++i)
            {
                Point p = this.GetListItemGridPos(i);

                GuiObject o = GetListItem(i);
                o.SetPosition((p.X) * (_listItemWidth + _listItemSpacing),
                              (p.Y) * (_listItemHeight + _listItemSpacing));
                o.SetSize(_listItemWidth, _listItemHeight);
                // Items scrolled above, below or beside the visible grid stay laid out but are
                // hidden.
                o.IsShown = (p.X >= 0) && (p.X < _listItemsVisibleX) && (p.Y >= 0 && p.Y < _listItemsVisibleY);
            }

            if (_scrollNext != null)
            {
                _scrollNext.IsShown = _children.Count > 0;
                // The next arrow is fully opaque only while the last item is hidden, meaning there
                // is more to scroll to, and is faded to 0.25 otherwise; the previous arrow below
                // does the same for the first item.
                _scrollNext.Opacity = (_children.Count > 0 && GetListItem(_children.Count - 1).IsShown == false) ? 1.0f : 0.25f;
            }

            if (_scrollPrev != null)
            {
                _scrollPrev.IsShown = _children.Count > 0;
                _scrollPrev.Opacity = (_children.Count > 0 && GetListItem(0).IsShown == false) ? 1.0f : 0.25f;
            }
        }

        /// <summary>
        /// This shifts _scroll by the least amount that brings the selected row or column into
        /// view. For example, with 4 visible rows and the selection at view row 5, _scroll grows by
        /// 5-4+1=2, which leaves the item on the bottom row 3.
        /// </summary>
        void UpdateScroll()
        {
            _listItemsVisibleX = (Rect.Width + _listItemSpacing) / (_listItemWidth + _listItemSpacing);
            _listItemsVisibleY = (Rect.Height + _listItemSpacing) / (_listItemHeight + _listItemSpacing);

            Point p = GetListItemGridPos(_selected);
            int old_scroll = _scroll;

            if (_listItemLayout == GuiList.Layout.VerticalScroll)
            {
                if (p.Y < 0)
                {
                    _scroll += p.Y;
                    p = GetListItemGridPos(_selected);
                }
                else if (p.Y >= _listItemsVisibleY)
                {
                    _scroll += p.Y - _listItemsVisibleY + 1;
                    p = GetListItemGridPos(_selected);
                }
            }
            else if (_listItemLayout == GuiList.Layout.HorizontalScroll)
            {
                if (p.X < 0)
                {
                    _scroll += p.X;
                    p = GetListItemGridPos(_selected);
                }
                else if (p.X >= _listItemsVisibleX)
                {
                    _scroll += p.X - _listItemsVisibleX + 1;
                    p = GetListItemGridPos(_selected);
                }
            }

            // Items are only repositioned here when the scroll actually moved; other layout
            // changes wait for an explicit UpdateListItems.
            if (_scroll != old_scroll)
                this.UpdateListItems();
        }

        /// <summary>
        /// The step is taken in grid cells, so Up and Down move by a whole row in vertical layout.
        /// When the target cell holds no item, such as past the last item or beyond the row's edge,
        /// the selection is left unchanged and false is returned.
        /// </summary>
        bool MoveSelection(int x, int y)
        {
            Point p = GetListItemGridPos(_selected);
            p.X += x;
            p.Y += y;
            int i = GetListItemIndex(p);

            if (i != -1)
            {
                Selected = i;
                return true;
            }

            return false;
        }

        protected override bool OnDirection(Direction dir)
        {
            if (dir == Direction.Up)
                return this.MoveSelection(0, -1);
            else if (dir == Direction.Down)
                return this.MoveSelection(0, 1);
            else if (dir == Direction.Left)
                return this.MoveSelection(-1, 0);
            else if (dir == Direction.Right)
                return this.MoveSelection(1, 0);
            else
                return false;
        }

        public override bool WantsFocus()
        {
            return true;
        }

        /// <summary>
        /// A list never keeps focus on itself; it hands focus to the selected item, or passes null
        /// when nothing is selected.
        /// </summary>
        protected override void OnSetFocus()
        {
            SetChildFocus(this.GetListItem(_selected));
        }
    }
}
