// Replaces the game server's API package, which no registry here serves: only what src/ uses.
using System;
using Impostor.Api.Games;
using Impostor.Api.Innersloth;
using Impostor.Api.Net;

namespace Impostor.Api.Events
{
    /// <summary>
    /// Marks a class whose [EventListener] methods the event manager calls.
    /// </summary>
    public interface IEventListener
    {
    }

    public enum EventPriority
    {
        Lowest,
        Low,
        Normal,
        High,
        Highest,
        Monitor
    }

    /// <summary>
    /// Marks a method that takes one event; it is called for each event of that kind.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class EventListenerAttribute : Attribute
    {
        public EventListenerAttribute(EventPriority priority)
        {
        }
    }

    public interface IGameEvent
    {
        Game Game { get; }
    }

    public interface IGameCreatedEvent : IGameEvent
    {
    }

    public interface IGameDestroyedEvent : IGameEvent
    {
    }

    public interface IGameEndedEvent : IGameEvent
    {
        GameOverReason GameOverReason { get; }
    }
}

namespace Impostor.Api.Events.Managers
{
    public interface IEventManager
    {
        /// <summary>
        /// Disposing the result unregisters the listener.
        /// </summary>
        IDisposable RegisterListener<TListener>(TListener listener) where TListener : IEventListener;
    }
}

namespace Impostor.Api.Events.Player
{
    public interface IGamePlayerJoinedEvent : IGameEvent
    {
        ClientPlayer Player { get; }
    }

    public interface IGamePlayerLeftEvent : IGameEvent
    {
        ClientPlayer Player { get; }
    }

    public interface IPlayerEvent : IGameEvent
    {
        ClientPlayer ClientPlayer { get; }
    }

    public interface IPlayerEnterVentEvent : IPlayerEvent
    {
    }

    public interface IPlayerCompletedTaskEvent : IPlayerEvent
    {
    }

    public interface IPlayerStartMeetingEvent : IPlayerEvent
    {
        /// <summary>
        /// The reported body, or null for an emergency meeting.
        /// </summary>
        PlayerControl? Body { get; }
    }

    public interface IPlayerMurderEvent : IPlayerEvent
    {
        PlayerControl Victim { get; }
    }
}
