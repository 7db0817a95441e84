// Stand-in of the game's TaleWorlds.MountAndBlade: the base class that a module's SubModule derives from.
using TaleWorlds.Core;

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
        }

        public virtual void OnGameInitializationFinished(Game game)
        {
        }
    }
}
