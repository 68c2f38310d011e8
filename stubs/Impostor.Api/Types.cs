// Replaces the game server's API package, which no registry here serves: only what src/ uses.
namespace Impostor.Api.Games
{
    public record GameCode(string Code);

    public record Game(GameCode Code);
}

namespace Impostor.Api.Net
{
    public record Client(string Name);

    public record ClientPlayer(Client Client);

    public record PlayerInfo(string PlayerName);

    public record PlayerControl(PlayerInfo PlayerInfo);
}

namespace Impostor.Api.Innersloth
{
    public enum GameOverReason
    {
        HumansByVote,
        HumansByTask,
        ImpostorByVote,
        ImpostorByKill,
        ImpostorBySabotage,
        ImpostorDisconnect,
        HumansDisconnect
    }
}
