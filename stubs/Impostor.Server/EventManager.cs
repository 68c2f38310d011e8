// Stand-in for the game server's event manager: it keeps the registered listeners and hands each
// raised event to their [EventListener] methods that take that event's kind.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Impostor.Api.Events;
using Impostor.Api.Events.Managers;

namespace Impostor.Server
{
    public class EventManager : IEventManager
    {
        private readonly List<IEventListener> _listeners = new List<IEventListener>();

        public IDisposable RegisterListener<TListener>(TListener listener) where TListener : IEventListener
        {
            _listeners.Add(listener);
            return new Registration(_listeners, listener);
        }

        public void Raise(IGameEvent gameEvent)
        {
            foreach (var listener in _listeners.ToList())
            {
                // Listeners run in registration order and the attribute's priority is ignored,
                // unlike the server, which orders handlers by EventPriority.
                foreach (var method in listener.GetType().GetMethods())
                {
                    var parameters = method.GetParameters();
                    if (method.IsDefined(typeof(EventListenerAttribute)) && parameters.Length == 1
                        && parameters[0].ParameterType.IsInstanceOfType(gameEvent))
                    {
                        method.Invoke(listener, BindingFlags.DoNotWrapExceptions, null, new object[] { gameEvent }, null);
                    }
                }
            }
        }

        private class Registration(List<IEventListener> listeners, IEventListener listener) : IDisposable
        {
            public void Dispose()
            {
                listeners.Remove(listener);
            }
        }
    }
}
