/*
 * A GUI element that serves as a screen managed by a SceneManager, with virtual hooks for
 * activation, deactivation, pre-drawing, trial-mode changes and storage events. Escape or Back
 * keys and the B or Back gamepad buttons call NavigateBack, which hands off to the manager. Up and
 * Down directions move focus among children that want it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TelnoVel.Lotus.Gui;

namespace TelnoVel.Lotus.Scenes
{
    public class Scene : GuiObject
    {
        public enum NavigateDir {
            Forward,
            Back,
        }
        
        protected SceneManager       _sceneMgr;
        
        public Scene() : base()
        {
        }
        
        public SceneManager SceneManager
        {
            get { return _sceneMgr; }
            set { _sceneMgr = value; }
        }
        
        public virtual bool AllowNavigateBack()
        {
            return true;
        }
        
        public virtual void Activate(NavigateDir navDir)
        {
        }
        
        public virtual void ActivateTransitionEnd()
        {
        }
        
        public virtual void Deactivate(NavigateDir navDir)
        {
        }
        
        public virtual void DeactivateTransitionEnd()
        {
        }
        
        public virtual void PreDraw(GameTime gameTime)
        {
        }
        
        /// <summary>
        /// SceneManager must have been set first; with a null manager this throws a
        /// NullReferenceException.
        /// </summary>
        public virtual void NavigateBack()
        {
            _sceneMgr.NavigateBack();
        }

        public virtual void OnTrialModeChanged(bool trialMode)
        {
        }

        public virtual void OnStorageDeviceChanged()
        {
        }

        public virtual void OnStorageLoaded()
        {
        }

        /// <summary>
        /// Acts on key release, and only for keys that no focused child handled first.
        /// </summary>
        protected override bool OnKeyUp(Keys key)
        {
            if (key == Keys.Escape || key == Keys.Back)
            {
                NavigateBack();
                return true;
            }
            else
                return base.OnKeyUp(key);
        }

        protected override bool OnButtonUp(Buttons btn, PlayerIndex idx)
        {
            if (btn == Buttons.B || btn == Buttons.Back)
            {
                NavigateBack();
                return true;
            }
            else
                return base.OnButtonUp(btn, idx);
        }

        /// <summary>
        /// Up steps toward higher indexes (further back), Down toward index 0, skipping children
        /// whose WantsFocus is false and never wrapping. Both count as handled even when focus
        /// stays put, such as at the end of the list or when nothing is focused, because
        /// GetNextChild of null returns null.
        /// </summary>
        protected override bool OnDirection(Direction dir)
        {
            if (dir == Direction.Up)
            {
                GuiObject child = GetNextChild(_focus, false);
                while (child != null && !child.WantsFocus())
                    child = GetNextChild(child, false);
                if (child != null)
                    SetChildFocus(child);
                
                return true;
            }
            else if (dir == Direction.Down)
            {
                GuiObject child = GetPrevChild(_focus, false);
                while (child != null && !child.WantsFocus())
                    child = GetPrevChild(child, false);
                if (child != null)
                    SetChildFocus(child);
                
                return true;
            }
            else
                return base.OnDirection(dir);
        }
    }
}
