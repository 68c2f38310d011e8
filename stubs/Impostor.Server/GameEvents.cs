// Stand-in for the game server's events: each carries the values of one line of standard input.
using System;
using Impostor.Api.Events;
using Impostor.Api.Events.Player;
using Impostor.Api.Games;
using Impostor.Api.Innersloth;
using Impostor.Api.Net;

namespace Impostor.Server
{
    public static class GameEvents
    {
        public const string Forms = "created CODE | joined CODE NAME | left CODE NAME | vent CODE NAME | task CODE NAME"
            + " | meeting CODE NAME | meeting CODE NAME BODY | murder CODE KILLER VICTIM | ended CODE REASON | destroyed CODE";

        /// <summary>
        /// Returns null for a line that is not one of the forms, or whose REASON is no GameOverReason name.
        /// </summary>
        public static IGameEvent? Parse(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2)
            {
                return null;
            }

            // A new Game is built per line, so events for one code never share an instance, unlike
            // the real server's single Game per code.
            var game = new Game(new GameCode(words[1]));
            var player = new ClientPlayer(new Client(words.Length > 2 ? words[2] : ""));
            var other = words.Length > 3 ? new PlayerControl(new PlayerInfo(words[3])) : null;
            return (words[0], words.Length) switch
            {
                ("created", 2) => new GameCreatedEvent(game),
                ("destroyed", 2) => new GameDestroyedEvent(game),
                ("ended", 3) when Enum.TryParse(words[2], out GameOverReason reason) && Enum.IsDefined(reason)
                    => new GameEndedEvent(game, reason),
                ("joined", 3) => new GamePlayerJoinedEvent(game, player),
                ("left", 3) => new GamePlayerLeftEvent(game, player),
                ("vent", 3) => new PlayerEnterVentEvent(game, player),
                ("task", 3) => new PlayerCompletedTaskEvent(game, player),
                ("meeting", 3) => new PlayerStartMeetingEvent(game, player, null),
                ("meeting", 4) => new PlayerStartMeetingEvent(game, player, other),
                ("murder", 4) => new PlayerMurderEvent(game, player, other!),
                _ => null
            };
        }
    }

    public record GameCreatedEvent(Game Game) : IGameCreatedEvent;

    public record GameDestroyedEvent(Game Game) : IGameDestroyedEvent;

    public record GameEndedEvent(Game Game, GameOverReason GameOverReason) : IGameEndedEvent;

    public record GamePlayerJoinedEvent(Game Game, ClientPlayer Player) : IGamePlayerJoinedEvent;

    public record GamePlayerLeftEvent(Game Game, ClientPlayer Player) : IGamePlayerLeftEvent;

    public record PlayerEnterVentEvent(Game Game, ClientPlayer ClientPlayer) : IPlayerEnterVentEvent;

    public record PlayerCompletedTaskEvent(Game Game, ClientPlayer ClientPlayer) : IPlayerCompletedTaskEvent;

    public record PlayerStartMeetingEvent(Game Game, ClientPlayer ClientPlayer, PlayerControl? Body) : IPlayerStartMeetingEvent;

    public record PlayerMurderEvent(Game Game, ClientPlayer ClientPlayer, PlayerControl Victim) : IPlayerMurderEvent;
}
