/*
 * Shows a large logo and starts asset loading when reached by forward navigation. Each update
 * checks whether the assets are loaded and more than two seconds of total game time have passed.
 * Once both hold, it replaces itself with StartScene using a slow fade.
 */
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using TelnoVel.Lotus.Gui;

namespace TelnoVel.Lotus.Scenes
{
    public class LoadingScene : Scene
    {
        public LoadingScene()
        {
            GuiImage logo = new GuiImage();
            logo.ImageName = "logo_large";
            logo.SetPosition(340, 318);
            logo.SetSize(600, 85);

            AddChild(logo);
        }

        public override void Activate(NavigateDir navDir)
        {
            if (navDir == NavigateDir.Forward)
                GameMain.Instance.Assets.LoadContent();
            
            base.Activate(navDir);
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            if (GameMain.Instance.Assets.IsLoaded && 
                gameTime.TotalGameTime.TotalSeconds > 2.0)
            {
                _sceneMgr.NavigateForward(new StartScene(), true, SceneManager.TransType.SlowFade);
            }
            else
            {
                // Sleeping 10 ms between checks keeps the update loop from spinning while it
                // waits.
                Thread.Sleep(10);
            }
            
            base.OnUpdate(gameTime);
        }
    }
}
