// Stand-in of the game's TaleWorlds.Core: only what the module and the launcher use.
namespace TaleWorlds.Core
{
    public class GameType
    {
    }

    public interface IGameStarter
    {
    }

    public class Game
    {
        public Game(GameType gameType)
        {
            this.GameType = gameType;
        }

        public GameType GameType { get; }
    }
}
