/*
 * Trial purchase prompt with sale text and box art. In exit mode A leaves through ExitScene, X
 * opens the purchase flow and B goes back; otherwise A opens the purchase flow. Going back resets
 * the game to the root menu, and leaving trial mode closes the scene.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using TelnoVel.Lotus.Gui;

namespace TelnoVel.Lotus.Scenes
{
    #region GameSellScene

    public class GameSellScene : MenuSceneBase
    {
        /// <summary>
        /// Chosen at construction; it decides both the button set and what A or Enter does.
        /// </summary>
        private bool _exit;
        public GameSellScene()
            : this(false)
        {
        }

        public GameSellScene(bool exit)
        {
            _exit = exit;

            SetMenuTitle(GameMain.Instance.Strings.Get("HeaderSell"));
            if (exit)
            {
                // Exit mode shows three buttons in a row.
                SetMenuButton(220, 600, "Buttons/buttonA", GameMain.Instance.Strings.Get("ButtonExitGame"));
                SetMenuButton(420, 600, "Buttons/buttonB", GameMain.Instance.Strings.Get("ButtonBack"));
                SetMenuButton(620, 600, "Buttons/buttonX", GameMain.Instance.Strings.Get("ButtonUnlockFullGame"));
            }
            else
            {
                SetMenuButton(220, 600, "Buttons/buttonA", GameMain.Instance.Strings.Get("ButtonUnlockFullGame"));
                SetMenuButton(420, 600, "Buttons/buttonB", GameMain.Instance.Strings.Get("ButtonBack"));
            }

            GuiText txt = new GuiText();
            txt.SetPosition(250, 220);
            txt.SetSize(400, 350);
            txt.TextColor = Color.White;
            txt.Text = GameMain.Instance.Strings.Get("SellText");
            AddChild(txt);

            GuiWindow box = new GuiWindow();
            box.SetPosition(675, 120);
            box.SetSize(400, 480);
            AddChild(box);

            GuiImage img = new GuiImage();
            img.SetPosition(20, 20);
            img.SetSize(360, 440);
            img.ImageName = "boxart";
            // Anchored on all sides so the art follows the window's size.
            img.Anchors = GuiObject.Anchor.All;
            box.AddChild(img);
        }

        private void UnlockFullGame(PlayerIndex idx)
        {
            // A signed-in player goes to the marketplace. Otherwise the sign-in guide opens with
            // one pane and online profiles only.
            if (GameMain.Instance.IsSignedIn(idx, true))
            {
                Guide.ShowMarketplace(idx);
            }
            else
            {
                Guide.ShowSignIn(1, true);
            }
        }

        // Control
        protected override bool OnKeyUp(Keys key)
        {
            if (key == Keys.Enter)
            {
                if (_exit)
                    _sceneMgr.NavigateForward(new ExitScene(), false, SceneManager.TransType.FastFade);
                else
                    UnlockFullGame(PlayerIndex.One);

                return true;
            }

            return base.OnKeyUp(key);
        }

        protected override bool OnButtonUp(Buttons btn, PlayerIndex idx)
        {
            if (btn == Buttons.A)
            {
                if (_exit)
                    _sceneMgr.NavigateForward(new ExitScene(), false, SceneManager.TransType.FastFade);
                else
                    UnlockFullGame(idx);

                return true;
            }
            else if ((btn == Buttons.X) && (_exit))
            {
                UnlockFullGame(idx);
            }

            return base.OnButtonUp(btn, idx);
        }

        public override void NavigateBack()
        {
            GameMain.Instance.Reset();
            _sceneMgr.NavigateBackToRoot();
        }

        public override void OnTrialModeChanged(bool trialMode)
        {
            // Player has bought the game - exit
            if (trialMode == false)
            {
                // Calls the scene manager directly rather than this class's NavigateBack, so no
                // reset happens on purchase.
                _sceneMgr.NavigateBack();
            }
        }
    }

    #endregion // GameSellScene
}
