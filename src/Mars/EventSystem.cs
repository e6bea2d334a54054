using System.Collections.Generic;

namespace Mars.Core
{
    /// <summary>A channel subscriber; it is called with the published Dbase.</summary>
    public delegate bool EventHandler(Dbase args);

    /// <summary>
    /// Named event channels. Publishing on a channel that does not exist does nothing;
    /// subscribing to one creates it.
    /// </summary>
    public class EventSystem
    {
        public static EventSystem Instance = new EventSystem();

        readonly Dictionary<string, List<EventHandler>> channels = new Dictionary<string, List<EventHandler>>();

        /// <summary>
        /// Creates the channel if it does not exist; an existing channel keeps its subscribers.
        /// The flag is taken for the callers' form and changes nothing here.
        /// </summary>
        public void CreateEventChannel(string name, bool flag = false)
        {
            if (!channels.ContainsKey(name))
                channels[name] = new List<EventHandler>();
        }

        public void DestroyEventChannel(string name)
        {
            channels.Remove(name);
        }

        public void SubscribeEventChannel(string name, EventHandler handler)
        {
            CreateEventChannel(name);
            channels[name].Add(handler);
        }

        /// <summary>Removes the same delegate that was subscribed.</summary>
        public void UnsubscribeEventChannel(string name, EventHandler handler)
        {
            List<EventHandler> handlers;
            if (channels.TryGetValue(name, out handlers))
                handlers.Remove(handler);
        }

        /// <summary>Calls the channel's subscribers in subscription order.</summary>
        public void PublishEvent(string name, Dbase args)
        {
            List<EventHandler> handlers;
            if (!channels.TryGetValue(name, out handlers))
                return;
            foreach (var handler in handlers.ToArray())
                handler(args);
        }
    }
}
