using System;

namespace BelveNex.Communications.Client
{
    /// <summary>One connection to a management server, keyed by its unique ID.</summary>
    public class Connection
    {
        public Connection()
        {
            ID = Guid.NewGuid().ToString();
        }

        public string ID { get; private set; }
        public bool Connected { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public int ReconnectionCount { get; private set; }
    }

    /// <summary>One agent connected to the management server.</summary>
    public class ConnectionInformation
    {
        public string AgentID { get; set; }
    }

    /// <summary>Kind of client that opens a session.</summary>
    public enum ClientType
    {
        SMC,
        WFD,
        Web
    }
}
