// Stand-in for XNA 3.1 IGameComponent, GameComponent and GameComponentCollection.
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework
{
    public interface IGameComponent
    {
        void Initialize();
    }

    /// <summary>
    /// Unlike XNA's, lacks Enabled and UpdateOrder; Update always runs.
    /// </summary>
    public class GameComponent : IGameComponent
    {
        public GameComponent(Game game)
        {
            Game = game;
        }

        public Game Game { get; private set; }

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }
    }

    public sealed class GameComponentCollection : Collection<IGameComponent>
    {
    }
}
