using System.Collections.Generic;

namespace SolneVo
{
    /// <summary>
    /// Implemented by the game's Menu (MenuManager.game); MultiplayerManager drives the match through it.
    /// </summary>
    public interface ISolneVoGame
    {
        void AllPlayersReady();
        void MultiplayerEnded();
        void GetRealTimeUpdate(int competitorScore);
        void GetCustomUpdate(Dictionary<string, object> updates);
    }

    public enum MatchResultStatus
    {
        StillPlaying,
        PlayerWon,
        CompetitorWon,
        Draw,
        Error,
        Idle
    }
}
