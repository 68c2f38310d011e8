/*
 * Turns Impostor server events into stored per-game statistics. Each handler takes the lock, loads
 * the game by code through GameStatsService, then adjusts counters on the game or on one of its
 * players found by name. A game row exists from creation until destruction, and ending a game only
 * records its reason. Player online flags live apart from games in PlayerStatus rows, set on join
 * and cleared on leave or destruction. Writes happen only at calls that save: AddGame, SaveGame,
 * RemoveGame and every SetPlayerStatus.
 */
using Microsoft.Extensions.Logging;
using Impostor.Api.Events;
using Impostor.Api.Events.Player;
using Impostor.Api.Innersloth;
using SusPlugins.Models;
using SusPlugins.Services;
using System.Linq;
using SusPlugins.Plugins;
using System.Threading;

namespace SusPlugins.Handlers
{
    /// <summary>
    /// Each handler reloads the game by its code and ignores events for codes that have no stored
    /// row. The context is shared, so the handlers get back the same tracked GameStats instance.
    /// Edits made without a save are written at the next SaveChanges from any handler. Since the
    /// context is not thread-safe, events from different games are handled one at a time.
    /// </summary>
    public class GameEventListener : IEventListener
    {
        private readonly ILogger<SusStatsPlugin> _logger;
        private readonly GameStatsService _gameStatsService;
        /// <summary>
        /// One lock for the whole listener, so each handler runs alone against the shared context;
        /// EnterScope gives a scope that releases it when the handler returns.
        /// </summary>
        private readonly Lock _contextLock = new Lock();

        public GameEventListener(ILogger<SusStatsPlugin> logger, GameStatsService gameStatsService)
        {
            _logger = logger;
            _gameStatsService = gameStatsService;
        }

        /// <summary>
        /// Matches names exactly and returns the first match; null means the name never joined or
        /// has left, which callers treat as an event to ignore.
        /// </summary>
        private PlayerStats? GetPlayerStats(GameStats stats, string playerName)
        {
            return stats.Players.FirstOrDefault(p => p.PlayerName == playerName);
        }

        /// <summary>
        /// Taking the player out of the tracked collection is what the next save writes for that
        /// row.
        /// </summary>
        private void RemovePlayerStats(GameStats stats, string playerName)
        {
            var player = GetPlayerStats(stats, playerName);
            if (player != null)
            {
                stats.Players.Remove(player);
            }
        }

        [EventListener(EventPriority.Normal)]
        public void OnGameCreated(IGameCreatedEvent e)
        {
            using var scope = _contextLock.EnterScope();
            var gameCode = e.Game.Code.Code;
            _logger.LogInformation($"Game {gameCode} created!");

            var gameStats = new GameStats
            {
                GameCode = gameCode
            };

            // AddGame saves at once, so later events for this code find the row.
            _gameStatsService.AddGame(gameCode, gameStats);
        }

        [EventListener(EventPriority.Normal)]
        public void OnGameDestroyed(IGameDestroyedEvent e)
        {
            using var scope = _contextLock.EnterScope();
            _logger.LogInformation("IGameDestroyedEvent fired");

            var gameCode = e.Game.Code.Code;

            // A code with no stored row, as after an earlier destroy, does nothing.
            if (_gameStatsService.TryGetGame(gameCode, out var gameStats))
            {
                
                
                _logger.LogInformation($"Game {gameStats.GameCode} destroyed.");
                
                // Each SetPlayerStatus call saves on its own, so offline flags are written one
                // player at a time before the game is saved.
                foreach (var player in gameStats.Players)
                {
                    _gameStatsService.SetPlayerStatus(player.PlayerName, false);
                    _logger.LogInformation($"Player {player.PlayerName} set to offline.");
                }
                
                // Saving first writes any counters still pending; RemoveGame then loads the row
                // again by code and deletes it.
                _gameStatsService.SaveGame(gameStats);
                
                _gameStatsService.RemoveGame(gameCode);
            }
        }


        [EventListener(EventPriority.Normal)]
        public void OnGameEnded(IGameEndedEvent e)
        {
            using var scope = _contextLock.EnterScope();

            _logger.LogInformation("IGameEndedEvent fired");
            var gameCode = e.Game.Code.Code;

            if (_gameStatsService.TryGetGame(gameCode, out var gameStats))
            {
                // Only the reason is set here; the save also writes the counters and player
                // changes made since the last save, and the row stays until the game is destroyed.
                gameStats.GameOverReason = e.GameOverReason;

                _gameStatsService.SaveGame(gameStats);

                _logger.LogInformation($"Game {gameStats.GameCode} ended. Reason: {gameStats.GameOverReason}");
                
            }
        }

        [EventListener(EventPriority.Normal)]
        public void OnPlayerJoined(IGamePlayerJoinedEvent e)
        {
            using var scope = _contextLock.EnterScope();
            _logger.LogInformation("IGamePlayerJoinedEvent fired");

            var gameCode = e.Game.Code.Code;

            if (_gameStatsService.TryGetGame(gameCode, out var gameStats))
            {
                // A name already listed, as on a rejoin, keeps its row and counts; only a new name
                // adds a player and raises AlivePlayers, so three distinct joins give 3.
                var player = GetPlayerStats(gameStats, e.Player.Client.Name);
                if (player == null)
                {
                    // GameCode is left unset here; because the player is added to a tracked game's
                    // collection, EF Core fills it in from the relationship when the context next
                    // detects changes.
                    player = new PlayerStats
                    {
                        PlayerName = e.Player.Client.Name,
                        IsAlive = true
                    };
                    gameStats.Players.Add(player);
                    gameStats.AlivePlayers++;
                }

                // The SaveChanges inside SetPlayerStatus is also what writes the new player row
                // and the raised count.
                _gameStatsService.SetPlayerStatus(e.Player.Client.Name, true);

                _logger.LogInformation($"{e.Player.Client.Name} joined game {gameStats.GameCode}. Alive players: {gameStats.AlivePlayers}, Killed players: {gameStats.KilledPlayers}");
            }
        }

        [EventListener(EventPriority.Normal)]
        public void OnPlayerLeft(IGamePlayerLeftEvent e)
        {
            using var scope = _contextLock.EnterScope();
            _logger.LogInformation("IGamePlayerLeftEvent fired");

            var gameCode = e.Game.Code.Code;

            if (_gameStatsService.TryGetGame(gameCode, out var gameStats))
            {
                

                var player = GetPlayerStats(gameStats, e.Player.Client.Name);
                // The count taken off matches the player's state, which keeps AlivePlayers +
                // KilledPlayers equal to the list size. A name that is not listed takes off none.
                if (player?.IsAlive == true)
                {
                    gameStats.AlivePlayers--;
                }
                else if (player != null)
                {
                    gameStats.KilledPlayers--;
                }

                // Runs after the counts are adjusted, since the lookup above needs the player
                // still listed.
                RemovePlayerStats(gameStats, e.Player.Client.Name);
                
                // Its save writes the removal and the lowered count along with the offline flag.
                _gameStatsService.SetPlayerStatus(e.Player.Client.Name, false);

                _logger.LogInformation($"{e.Player.Client.Name} left game {gameStats.GameCode}. Alive players: {gameStats.AlivePlayers}, Killed players: {gameStats.KilledPlayers}");
            }
        }



        [EventListener(EventPriority.Normal)]
        public void OnPlayerEnterVent(IPlayerEnterVentEvent e)
        {
            using var scope = _contextLock.EnterScope();
            _logger.LogInformation("IPlayerEnterVentEvent fired");

            var gameCode = e.Game.Code.Code;

            if (_gameStatsService.TryGetGame(gameCode, out var gameStats))
            {
                // The lookup uses the client name, the same name stored on join; an unlisted name
                // leaves the count alone.
                var player = GetPlayerStats(gameStats, e.ClientPlayer.Client.Name);
                if (player != null)
                {
                    player.VentsEntered++;
                    _logger.LogInformation($"{e.ClientPlayer.Client.Name} entered a vent in game {gameCode}. Total vents entered: {player.VentsEntered}");
                }
            }
        }

        [EventListener(EventPriority.Normal)]
        public void OnPlayerCompletedTask(IPlayerCompletedTaskEvent e)
        {
            using var scope = _contextLock.EnterScope();
            _logger.LogInformation("IPlayerCompletedTaskEvent fired");

            var gameCode = e.Game.Code.Code;

            if (_gameStatsService.TryGetGame(gameCode, out var gameStats))
            {
                var player = GetPlayerStats(gameStats, e.ClientPlayer.Client.Name);
                if (player != null)
                {
                    player.TasksCompleted++;
                    _logger.LogInformation($"{e.ClientPlayer.Client.Name} completed a task in game {gameCode}. Total tasks completed: {player.TasksCompleted}");
                }
            }
        }

        [EventListener(EventPriority.Normal)]
        public void OnPlayerStartMeeting(IPlayerStartMeetingEvent e)
        {
            using var scope = _contextLock.EnterScope();
            _logger.LogInformation("IPlayerStartMeetingEvent fired");

            var gameCode = e.Game.Code.Code;

            if (_gameStatsService.TryGetGame(gameCode, out var gameStats))
            {
                // A meeting with no body is an emergency button press; any reported body counts as
                // a body report instead.
                if (e.Body == null)
                {
                    gameStats.EmergencyMeetingsCalled++;
                    _logger.LogInformation($"Emergency meeting called in game {gameCode}. Total emergency meetings: {gameStats.EmergencyMeetingsCalled}");
                }
                else
                {
                    gameStats.ReportedBodyMeetingsCalled++;
                    _logger.LogInformation($"Dead body was reported in game {gameCode}. Total reported body meetings: {gameStats.ReportedBodyMeetingsCalled}");
                }
            }
        }

        [EventListener(EventPriority.Normal)]
        public void OnPlayerMurder(IPlayerMurderEvent e)
        {
            using var scope = _contextLock.EnterScope();
            _logger.LogInformation("IPlayerMurderEvent fired");

            var gameCode = e.Game.Code.Code;

            if (_gameStatsService.TryGetGame(gameCode, out var gameStats))
            {
                // The victim is found by its in-game PlayerInfo name, not its client name, so the
                // kill only counts when that matches the name stored at join.
                var player = GetPlayerStats(gameStats, e.Victim.PlayerInfo.PlayerName);
                if (player != null)
                {
                    // The kill moves one from alive to killed, for example 5 and 0 become 4 and 1,
                    // so the total stays at the list size.
                    player.IsAlive = false;
                    gameStats.AlivePlayers--;
                    gameStats.KilledPlayers++;
                    _logger.LogInformation($"{e.Victim.PlayerInfo.PlayerName} was killed in game {gameCode}. Alive players: {gameStats.AlivePlayers}, Killed players: {gameStats.KilledPlayers}");
                }
            }
        }
    }
}
