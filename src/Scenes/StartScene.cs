using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TelnoVel.Lotus.Gui;

namespace TelnoVel.Lotus.Scenes
{
    public class StartScene : Scene
    {
        public StartScene()
        {
            //Background
            GuiImage background = new GuiImage();
            background.ImageName = "background_menu";
            background.SetPosition(0, 0);
            // Placed at the origin and sized 1280 by 720, the same canvas on which the items below
            // are centred.
            background.SetSize(1280, 720);
            AddChild(background);

            GuiImage title = new GuiImage();
            title.ImageName = "lotus_title";
            // An x of 240 with a width of 800 leaves 240 on each side of a 1280-wide layout, which
            // centres the title. The text boxes below follow the same rule: 390+500+390 and
            // 440+400+440.
            title.SetPosition(240, 180);
            title.SetSize(800, 180);
            AddChild(title);

            GuiImage baseLogo = new GuiImage();
            baseLogo.ImageName = "logo_small";
            baseLogo.SetPosition(950, 520);
            baseLogo.SetSize(100, 150);
            AddChild(baseLogo);

            GuiText subTitle = new GuiText();
            subTitle.SetPosition(390, 370);
            subTitle.SetSize(500, 80);
            subTitle.Text = GameMain.Instance.Strings.Get("SubTitle");
            subTitle.TextAlignment = TextAlignment.HCenter;
            subTitle.TextFont = "Miramo24B";
            AddChild(subTitle);

            GuiText clickStart = new GuiText();
            clickStart.SetPosition(440, 450);
            clickStart.SetSize(400, 50);
            clickStart.Text = GameMain.Instance.Strings.Get("PressAtoStart");
            clickStart.TextFont = "Miramo18B";
            clickStart.TextAlignment = TextAlignment.HCenter;
            // Only the fader is added as a child, so the prompt reaches the scene through the
            // GuiFader that wraps it.
            GuiFader fader = new GuiFader(clickStart);
            AddChild(fader);

            GuiText copyright = new GuiText();
            copyright.SetPosition(390, 600);
            copyright.SetSize(500, 80);
            copyright.Text = GameMain.Instance.Strings.Get("Copyright");
            copyright.TextAlignment = TextAlignment.HCenter;
            copyright.TextFont = "Miramo18B";
            AddChild(copyright);
        }

        public override void Activate(NavigateDir navDir)
        {
            GameMain.Instance.Assets.PlayMusic("song1", true);
            base.Activate(navDir);
        }

        protected override bool OnButtonUp(Buttons btn, PlayerIndex idx)
        {
            // Only A is handled here. Other buttons fall through to the base handler, and its
            // result is returned unchanged.
            if (btn == Buttons.A)
            {
                Start();
                return true;
            }
            return base.OnButtonUp(btn, idx);
        }

        protected override bool OnKeyUp(Keys key)
        {
            if (key == Keys.Enter)
            {
                Start();
                return true;
            }

            return base.OnKeyUp(key);
        }

        protected override bool OnMouseUp(MouseButton btn, Point pos)
        {
            // Handles tap to start on Zune
            Start();
	        return true;
        }

        protected void Start()
        {
            // The storage device is requested before navigating away.
            GameMain.Instance.Storage.SelectStorageDevice();
            _sceneMgr.NavigateForward(new MainMenuScene(), true, SceneManager.TransType.FastFade);
        }
    }
}
