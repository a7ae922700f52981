/*
 * Keeps a stack of scenes and sends every input event only to the top scene. Navigation pushes or
 * pops scenes, keeps the outgoing one as _prevScene and starts a transition. Draw advances the
 * transition each frame, sliding and cross-fading the two scenes, and disposes the outgoing scene
 * when the transition ends if it has left the stack. Update first polls trial mode and storage
 * state and notifies all scenes of changes. It then polls input and updates only the top scene.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

using TelnoVel.Lotus.Gui;

#pragma warning disable 162

namespace TelnoVel.Lotus.Scenes
{
    public class SceneManager
    {
        /// <summary>
        /// None means no transition is running. Forward and Back slide the scenes as well as fade
        /// them, while SlowFade and FastFade only fade. SlowFade lasts 1.5 seconds and every other
        /// type lasts 0.5 seconds.
        /// </summary>
        public enum TransType
        {
            None, 
            SlowFade, 
            FastFade, 
            Forward, 
            Back
        }

        /// <summary>
        /// This is the logical scene size. A viewport narrower than this is centred by the xOff
        /// shift in Draw.
        /// </summary>
        private const int _sceneWidth = 1280;
        private const int _sceneHeight = 720;

        private Stack<Scene> _scenes = new Stack<Scene>();
        private GuiInput _input;

        private GuiWindow _messageBox;
        private Scene _prevScene;

        private bool _trialMode;
        private bool _storageDevice;
        private bool _storageLoaded;

        private TransType _transType;
        /// <summary>
        /// Runs from 0 to 1 across a transition and serves as both the slide progress and the fade
        /// alpha.
        /// </summary>
        private float _transVal;

        public SceneManager()
        {
            _input = new GuiInput();
            _input.OnButtonDown += _input_OnButtonDown;
            _input.OnButtonUp += _input_OnButtonUp;
            _input.OnKeyChar += _input_OnKeyChar;
            _input.OnKeyDown += _input_OnKeyDown;
            _input.OnKeyUp += _input_OnKeyUp;
            _input.OnMouseDown += _input_OnMouseDown;
            _input.OnMouseMove += _input_OnMouseMove;
            _input.OnMouseUp += _input_OnMouseUp;
            _input.OnDirection += _input_OnDirection;

            _trialMode = Guide.IsTrialMode;
        }

        /// <summary>
        /// Input reaches scenes only while at least one exists and the game window is active. The
        /// handlers below pass each event to the top scene alone and do not use its handled flag
        /// afterwards.
        /// </summary>
        private bool AllowInput 
        { 
            get { return _scenes.Count > 0 && GameMain.Instance.IsActive; } 
        }

        private void _input_OnMouseUp(MouseButton btn, Point pos)
        {
            if (AllowInput)
            {
                bool handled = false;
                _scenes.Peek().ProcessMouseUp(btn, pos, ref handled);
            }
        }

        private void _input_OnMouseMove(Point pos, int dx, int dy)
        {
            if (AllowInput)
            {
                bool handled = false;
                _scenes.Peek().ProcessMouseMove(pos, dx, dy, ref handled);
            }
        }

        private void _input_OnMouseDown(MouseButton btn, Point pos)
        {
            if (AllowInput)
            {
                bool handled = false;
                _scenes.Peek().ProcessMouseDown(btn, pos, ref handled);
            }
        }

        private void _input_OnKeyUp(Keys key)
        {
            if (AllowInput)
            {
                bool handled = false;
                _scenes.Peek().ProcessKeyUp(key, ref handled);
            }
        }

        private void _input_OnKeyDown(Keys key)
        {
            if (AllowInput)
            {
                bool handled = false;
                _scenes.Peek().ProcessKeyDown(key, ref handled);
            }
        }

        private void _input_OnKeyChar(char ch)
        {
            if (AllowInput)
            {
                bool handled = false;
                _scenes.Peek().ProcessKeyChar(ch, ref handled);
            }
        }

        private void _input_OnButtonUp(Buttons btn, PlayerIndex idx)
        {
            if (AllowInput)
            {
                bool handled = false;
                _scenes.Peek().ProcessButtonUp(btn, idx, ref handled);
            }
        }

        private void _input_OnButtonDown(Buttons btn, PlayerIndex idx)
        {
            if (AllowInput)
            {
                bool handled = false;
                _scenes.Peek().ProcessButtonDown(btn, idx, ref handled); 
            }
        }

        private void _input_OnDirection(Direction dir)
        {
            if (AllowInput)
            {
                bool handled = false;
                _scenes.Peek().ProcessDirection(dir, ref handled);
            }
        }

        /// <summary>
        /// Releases a scene still left over from an unfinished transition before _prevScene is
        /// overwritten, unless it is still on the stack.
        /// </summary>
        private void DisposePrevScene()
        {
            if (_prevScene != null)
            {
                if (!_scenes.Contains(_prevScene))
                    _prevScene.Dispose();
                _prevScene = null;
            }
        }

        public bool IsInTransition
        {
            get { return _transType != TransType.None; }
        }

        /// <summary>
        /// Builds a fixed 400x200 window at (440, 260), which centres it on the 1280x720 scene:
        /// (1280-400)/2 = 440 and (720-200)/2 = 260. It is only drawn and gets no input, and any
        /// navigation removes it.
        /// </summary>
        public void ShowMessageBox(string text)
        {
            _messageBox = new GuiWindow();
            _messageBox.SetPosition(440, 260);
            _messageBox.SetSize(400, 200);

            GuiText textObj = new GuiText();
            textObj.SetPosition(0, 0);
            textObj.SetSize(400, 200);
            textObj.TextAlignment = TextAlignment.HCenter | TextAlignment.VCenter;
            textObj.Text = text;

            _messageBox.AddChildWithFocus(textObj);
        }

        public void CancelMessageBox()
        {
            _messageBox = null;
        }

        public void NavigateForward(Scene scene)
        {
            NavigateForward(scene, false, TransType.Forward);
        }

        /// <summary>
        /// With replace, the current top is popped, so Draw later finds it off the stack and
        /// disposes it. Without replace it stays under the new scene for Back. The navigate sound
        /// is skipped for SlowFade and when the stack was empty.
        /// </summary>
        public void NavigateForward(Scene scene, bool replace, TransType transType)
        {
            CancelMessageBox();

            if (_scenes.Count > 0)
            {
                DisposePrevScene();
                _prevScene = replace ? _scenes.Pop() : _scenes.Peek();
                _prevScene.Deactivate(Scene.NavigateDir.Forward);

                if (transType != TransType.SlowFade)
                    GameMain.Instance.Assets.PlaySound("ui_navigate");
            }

            _scenes.Push(scene);
            scene.SetSize(_sceneWidth, _sceneHeight);

            // The manager is assigned before Activate so the scene can already reach it while
            // activating.
            scene.SceneManager = this;
            scene.Activate(Scene.NavigateDir.Forward);

            // Resetting _transVal to 0 restarts the transition even if another one was still
            // running.
            _transType = transType;
            _transVal = 0.0f;
        }

        public void NavigateBack()
        {
            CancelMessageBox();

            // With one scene or none there is nothing to go back to, so the call does nothing.
            if (_scenes.Count > 1)
            {
                DisposePrevScene();

                _prevScene = _scenes.Pop();
                _prevScene.Deactivate(Scene.NavigateDir.Back);

                // Scenes that refuse AllowNavigateBack are skipped and disposed at once. The
                // bottom scene always stays, even if it refuses.
                while (_scenes.Count > 1 && !_scenes.Peek().AllowNavigateBack())
                    _scenes.Pop().Dispose();

                _scenes.Peek().Activate(Scene.NavigateDir.Back);

                _transType = TransType.Back;
                _transVal = 0.0f;

                GameMain.Instance.Assets.PlaySound("ui_navigate");
            }
        }

        public void NavigateBackToRoot()
        {
            CancelMessageBox();

            if (_scenes.Count > 1)
            {
                DisposePrevScene();

                _prevScene = _scenes.Pop();
                _prevScene.Deactivate(Scene.NavigateDir.Back);

                // Everything between the popped top and the root is disposed immediately. Only the
                // popped top is kept as _prevScene, so it can slide out.
                while (_scenes.Count > 1)
                    _scenes.Pop().Dispose();

                _scenes.Peek().Activate(Scene.NavigateDir.Back);

                _transType = TransType.Back;
                _transVal = 0.0f;

                GameMain.Instance.Assets.PlaySound("ui_navigate");
            }
        }

        public void Update(GameTime gameTime)
        {
            // Trial mode and storage are polled only while GameMain.Instance.Client is null. Each
            // change is broadcast once to every scene on the stack. The loaded notice fires only
            // the first time storage reports loaded.
            if (GameMain.Instance.Client == null)
            {
                bool trialMode = Guide.IsTrialMode;
                if (_trialMode != trialMode)
                {
                    _trialMode = trialMode;

                    // The stack is copied first because a handler may navigate, and changing a
                    // Stack during foreach would throw.
                    foreach (Scene scene in new List<Scene>(_scenes))
                        scene.OnTrialModeChanged(trialMode);
                }

                StorageManager storage = GameMain.Instance.Storage;
                bool storageDevice = storage.IsStorageAllowed && storage.IsStorageDeviceValid;

                if (_storageDevice != storageDevice)
                {
                    _storageDevice = storageDevice;

                    foreach (Scene scene in new List<Scene>(_scenes))
                        scene.OnStorageDeviceChanged();
                }
                
                if (!_storageLoaded && storage.IsStorageLoaded)
                {
                    _storageLoaded = true;

                    foreach (Scene scene in new List<Scene>(_scenes))
                        scene.OnStorageLoaded();
                }
            }

            // Input is polled before the top scene updates, so its events are handled in the same
            // frame.
            _input.Update(gameTime);

            if (_scenes.Count > 0)
                _scenes.Peek().Update(gameTime);
        }

        public void PreDraw(GameTime gameTime)
        {
            if (_scenes.Count > 0)
                _scenes.Peek().PreDraw(gameTime);

            // Both the incoming and the outgoing scene are pre-drawn, since both are visible
            // during a transition.
            if (_prevScene != null)
                _prevScene.PreDraw(gameTime);
        }

        public void Draw(GameTime gameTime)
        {
            GraphicsDevice graphics = GameMain.Instance.GraphicsDevice;
            Rectangle clipRect = new Rectangle(0, 0, graphics.Viewport.Width, graphics.Viewport.Height);

            // Centres the 1280-wide scene. With a 1024-pixel viewport, xOff = 128, so everything
            // shifts 128 pixels left and both sides are cropped equally.
            int xOff = (_sceneWidth - graphics.Viewport.Width) / 2;

            if (_transType != TransType.None)
            {
                float transTime = _transType == TransType.SlowFade ? 1.5f : 0.5f;

                // Transition time advances here in Draw, not in Update. At 60 frames per second a
                // 0.5-second transition adds about 0.033 per frame and ends after roughly 30
                // frames.
                _transVal += (float)gameTime.ElapsedGameTime.TotalSeconds / transTime;

                // On completion the outgoing scene is told its transition ended, and it is
                // disposed only if it is no longer on the stack. After that the new top scene is
                // told its transition ended.
                if (_transVal > 1.0f)
                {
                    _transType = TransType.None;
                    _transVal = 1.0f;

                    if (_prevScene != null)
                    {
                        _prevScene.DeactivateTransitionEnd();
                        if (!_scenes.Contains(_prevScene))
                            _prevScene.Dispose();
                        _prevScene = null;
                    }

                    if (_scenes.Count > 0)
                        _scenes.Peek().ActivateTransitionEnd();
                }
            }

            if (_scenes.Count > 0)
            {
                float advance = 0.0f;

                // Forward brings the new scene in from the right: at _transVal 0.25 it sits at
                // 0.75 * 1280 = 960 pixels. Back brings it in from the left. Fades leave advance
                // at 0.
                if (_transType == TransType.Forward)
                    advance = (1.0f - _transVal) * _sceneWidth;
                else if (_transType == TransType.Back)
                    advance = (1.0f - _transVal) * -_sceneWidth;

                _scenes.Peek().Draw(gameTime, Matrix.CreateTranslation(advance - xOff, 0.0f, 0.0f), _transVal, clipRect);                
            }

            if (_prevScene != null)
            {
                float advance = 0.0f;

                // The outgoing scene moves the opposite way with alpha 1 - _transVal, so the two
                // scenes cross-fade.
                if (_transType == TransType.Forward)
                    advance = _transVal * -_sceneWidth;
                else if (_transType == TransType.Back)
                    advance = _transVal * _sceneWidth;

                _prevScene.Draw(gameTime, Matrix.CreateTranslation(advance - xOff, 0.0f, 0.0f), 1.0f - _transVal, clipRect);
            }

            // The message box is drawn last, over both scenes, with only the centring offset.
            if (_messageBox != null)
                _messageBox.Draw(gameTime, Matrix.CreateTranslation(-xOff, 0.0f, 0.0f), 1.0f, clipRect);
        }
    }
}
