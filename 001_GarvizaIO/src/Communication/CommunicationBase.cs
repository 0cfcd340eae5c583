using System.Collections.Generic;

namespace Garviza.IO.Communication
{
    /// <summary>
    /// What the port classes share: the port is open while at least one sender holds it, so a search
    /// closing its use does not close a port that a running measurement still holds.
    /// </summary>
    public abstract class CommunicationBase
    {
        private readonly HashSet<object> _senders = new HashSet<object>();
        protected readonly Dictionary<string, object> Config = new Dictionary<string, object>();

        // opens the port unless it is open; closes it if it is
        protected abstract void Connect();
        protected abstract void Disconnect();

        public abstract bool setConfig(string key, object value);

        public void open(object sender)
        {
            lock (_senders)
            {
                Connect();
                _senders.Add(sender);
            }
        }

        public void close(object sender)
        {
            lock (_senders)
            {
                _senders.Remove(sender);
                if (_senders.Count == 0)
                {
                    Disconnect();
                }
            }
        }

        public void setConfig(Dictionary<string, object> config)
        {
            foreach (var entry in config)
            {
                setConfig(entry.Key, entry.Value);
            }
        }

        public Dictionary<string, object> getConfigCopy()
        {
            return new Dictionary<string, object>(Config);
        }
    }
}
