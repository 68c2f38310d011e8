using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Impostor.Api.Innersloth;
using Impostor.Server;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using SusPlugins.Data;
using SusPlugins.Plugins;
using SusPlugins.Services;
using Xunit;

namespace SusPlugins.Tests
{
    /// <summary>
    /// Starts the plug-in as the stand-in server does and reads back what it wrote to gamestats.db.
    /// The tests share that file, so each has its own game codes and player names.
    /// </summary>
    public class GameEventListenerTests
    {
        private readonly EventManager _eventManager = new EventManager();
        private readonly SusStatsPlugin _plugin;

        static GameEventListenerTests()
        {
            // Runs once for the class, before the first instance, so rows left by an earlier run
            // cannot match. File.Delete does nothing when the file is absent.
            File.Delete("gamestats.db");
        }

        public GameEventListenerTests()
        {
            _plugin = new SusStatsPlugin(NullLogger<SusStatsPlugin>.Instance, _eventManager);
            _plugin.EnableAsync();
        }

        private void Raise(params string[] lines)
        {
            foreach (var line in lines)
            {
                // Each line given here must match GameEvents.Forms. A null from Parse would reach
                // Raise, where IsInstanceOfType(null) is false, so no listener would run and only
                // the asserts would fail.
                _eventManager.Raise(GameEvents.Parse(line)!);
            }
        }

        private static GameStatsService Stored()
        {
            // Each call opens a new context on the file the plug-in writes, so assertions see what
            // was saved and not entities tracked by an earlier context.
            var options = new DbContextOptionsBuilder<GameStatsContext>().UseSqlite("Data Source=gamestats.db").Options;
            return new GameStatsService(new GameStatsContext(options));
        }

        private static bool IsOnline(string playerName)
        {
            return Stored().GetOnlinePlayers().Any(ps => ps.PlayerName == playerName);
        }

        [Fact]
        public void CreatedGameIsStoredAndEventsForUnknownCodesChangeNothing()
        {
            Raise("created CRE1");
            var game = Stored().GetGame("CRE1");
            Assert.Empty(game.Players);
            Assert.Equal(0, game.EmergencyMeetingsCalled + game.ReportedBodyMeetingsCalled + game.AlivePlayers + game.KilledPlayers);

            // Events for a code that was never created must leave no game row and no online
            // player, and GetGame is expected to give null for that code.
            Raise("joined NONE1 cid", "left NONE1 cid", "ended NONE1 HumansByTask", "destroyed NONE1");
            Assert.Null(Stored().GetGame("NONE1"));
            Assert.False(IsOnline("cid"));
        }

        [Fact]
        public void JoinedPlayerIsAliveAndOnlineAndCountedOnce()
        {
            // jan joins JOI1 twice, yet one player row and AlivePlayers of 1 are expected, so a
            // repeated join must not count again.
            Raise("created JOI1", "joined JOI1 jan", "joined JOI1 jan");
            var game = Stored().GetGame("JOI1");
            Assert.True(Assert.Single(game.Players).IsAlive);
            Assert.Equal(1, game.AlivePlayers);
            Assert.True(IsOnline("jan"));

            // The same name may join a second game without moving or duplicating its row in JOI1.
            Raise("created JOI2", "joined JOI2 jan");
            Assert.Equal("jan", Assert.Single(Stored().GetGame("JOI2").Players).PlayerName);
            Assert.Single(Stored().GetGame("JOI1").Players);
        }

        [Fact]
        public void EventsOfConcurrentGamesAreAllStored()
        {
            // Eight long-running tasks raise their lines on the shared _eventManager at once:
            // created, a join, 20 vents, then a second join. Per game the expected values are
            // AlivePlayers 2 and VentsEntered 20, so no vent from any thread may be lost.
            Task.WaitAll(Enumerable.Range(0, 8).Select(i => Task.Factory.StartNew(() => Raise([$"created PAR{i}", $"joined PAR{i} pat{i}",
                .. Enumerable.Repeat($"vent PAR{i} pat{i}", 20), $"joined PAR{i} pia{i}"]), TaskCreationOptions.LongRunning)));
            for (var i = 0; i < 8; i++)
            {
                var game = Stored().GetGame($"PAR{i}");
                Assert.Equal(2, game.AlivePlayers);
                Assert.Equal(20, game.Players.Single(p => p.PlayerName == $"pat{i}").VentsEntered);
            }
        }

        [Fact]
        public void VentsAndTasksAreWrittenAtTheNextSave()
        {
            // vik's join comes last so that a save follows val's two vents and one task, which the
            // test then expects as 2 and 1.
            Raise("created VEN1", "joined VEN1 val", "vent VEN1 val", "vent VEN1 val", "task VEN1 val", "joined VEN1 vik");
            var player = Stored().GetGame("VEN1").Players.Single(p => p.PlayerName == "val");
            Assert.Equal(2, player.VentsEntered);
            Assert.Equal(1, player.TasksCompleted);
        }

        [Fact]
        public void MeetingWithoutBodyIsEmergencyAndWithBodyIsReport()
        {
            // One meeting without a body and two with body mo give 1 emergency and 2 report
            // counts. mo never joined, so a reported body need not be a player of the game.
            Raise("created MEE1", "joined MEE1 mia", "meeting MEE1 mia", "meeting MEE1 mia mo", "meeting MEE1 mia mo", "ended MEE1 HumansByVote");
            var game = Stored().GetGame("MEE1");
            Assert.Equal(1, game.EmergencyMeetingsCalled);
            Assert.Equal(2, game.ReportedBodyMeetingsCalled);
        }

        [Fact]
        public void MurderKillsTheListedVictimOnly()
        {
            // The second murder names a victim who never joined. The expected 1 alive and 1 killed
            // show that it changes nothing, and the killer stays alive.
            Raise("created MUR1", "joined MUR1 kat", "joined MUR1 ken", "murder MUR1 kat ken", "murder MUR1 kat nobody", "ended MUR1 ImpostorByKill");
            var game = Stored().GetGame("MUR1");
            Assert.False(game.Players.Single(p => p.PlayerName == "ken").IsAlive);
            Assert.True(game.Players.Single(p => p.PlayerName == "kat").IsAlive);
            Assert.Equal(1, game.AlivePlayers);
            Assert.Equal(1, game.KilledPlayers);
        }

        [Fact]
        public void LeftPlayerIsRemovedFromItsCountAndGoesOffline()
        {
            // leo is murdered and then leaves along with lea, and lou never joined. Only liv
            // remains, giving 1 alive and 0 killed, so a dead player who leaves must also come off
            // the killed count.
            Raise("created LEF1", "joined LEF1 lea", "joined LEF1 leo", "joined LEF1 liv", "murder LEF1 lea leo", "left LEF1 lea", "left LEF1 leo", "left LEF1 lou");
            var game = Stored().GetGame("LEF1");
            Assert.Equal("liv", Assert.Single(game.Players).PlayerName);
            Assert.Equal(1, game.AlivePlayers);
            Assert.Equal(0, game.KilledPlayers);
            Assert.False(IsOnline("lea"));
            Assert.False(IsOnline("leo"));
        }

        [Fact]
        public void EndedGameStoresItsReason()
        {
            // ImpostorBySabotage is a GameOverReason name, so Parse accepts this line.
            Raise("created END1", "ended END1 ImpostorBySabotage");
            Assert.Equal(GameOverReason.ImpostorBySabotage, Stored().GetGame("END1").GameOverReason);
        }

        [Fact]
        public void DestroyedGameIsDeletedAndItsPlayersCanJoinAnother()
        {
            // After the destroy, DES1 must be gone from both GetGame and GetAllGames, and dan must
            // be offline. dan can then join DES2 as its only player.
            Raise("created DES1", "joined DES1 dan", "destroyed DES1");
            var stored = Stored();
            Assert.Null(stored.GetGame("DES1"));
            Assert.DoesNotContain(stored.GetAllGames(), gs => gs.GameCode == "DES1");
            Assert.False(IsOnline("dan"));

            Raise("created DES2", "joined DES2 dan");
            Assert.Equal("dan", Assert.Single(Stored().GetGame("DES2").Players).PlayerName);
        }

        [Fact]
        public async Task DisabledPluginIgnoresEvents()
        {
            // The game created before DisableAsync stays stored. The empty player list and dora
            // being offline show that the disabled plug-in no longer acts on this manager's
            // events.
            Raise("created DIS1");
            await _plugin.DisableAsync();
            Raise("joined DIS1 dora");
            Assert.Empty(Stored().GetGame("DIS1").Players);
            Assert.False(IsOnline("dora"));
        }
    }
}
