/*
 * A scene that exits the game once its activation transition has finished.
 */
using TelnoVel.Lotus.Scenes;
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Scenes
{
    public class ExitScene : Scene
    {
        public ExitScene() : base()
        {
        }
        
        public override void ActivateTransitionEnd()
        {
            GameMain.Instance.Exit();
        }
    }
}
