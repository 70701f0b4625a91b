// Stand-in for the PBX's PhoneSystem. Once host and port are set, Root listens there for the PBX feed:
// one JSON object a line over TCP, giving the PBX's configuration or inserting, updating (by connection id,
// the whole connection) or deleting one live connection, each raising the matching event.
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TCX.Configuration
{
    public class PhoneSystem
    {
        public static string ApplicationName;
        public static string CfgServerHost;
        public static int CfgServerPort;
        public static string CfgServerUser;
        public static string CfgServerPassword;

        private static readonly PhoneSystem root = new();
        private static TcpListener listener;

        private static readonly JsonSerializerOptions feedOptions = new(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };

        private readonly object feedLock = new();
        private readonly Dictionary<int, ActiveConnection> connections = new();
        private Extension[] extensions = [];
        private Queue[] queues = [];
        private ExternalLine[] externalLines = [];
        private Dictionary<string, string> parameters = new();

        public static PhoneSystem Root
        {
            get
            {
                lock (root)
                {
                    if (listener is null && CfgServerHost is not null && CfgServerPort != 0)
                    {
                        var started = new TcpListener(IPAddress.Parse(CfgServerHost), CfgServerPort);
                        started.Start();
                        listener = started;
                        _ = Task.Run(ReadFeeds);
                    }
                }
                return root;
            }
        }

        /// <summary>False until the feed has sent the PBX's configuration.</summary>
        public bool Connected { get; private set; }

        public event EventHandler<NotificationEventArgs> Inserted;
        public event EventHandler<NotificationEventArgs> Updated;
        public event EventHandler<NotificationEventArgs> Deleted;

        /// <summary>The live connections grouped by call id, a fresh copy on each call.</summary>
        public Dictionary<uint, List<ActiveConnection>> GetActiveConnectionsByCallID()
        {
            lock (connections)
                return connections.Values.OrderBy(x => x.ID).GroupBy(x => (uint)x.CallID).ToDictionary(x => x.Key, x => x.ToList());
        }

        public Extension[] GetExtensions() => extensions;

        public Queue[] GetQueues() => queues;

        public ExternalLine[] GetExternalLines() => externalLines;

        public Parameter GetParameterByName(string name) =>
            parameters.TryGetValue(name, out var value) ? new Parameter { Value = value } : null;

        /// <summary>Handles one line of the PBX feed; lines from several feeds are handled one at a time.</summary>
        public void Handle(string line)
        {
            lock (feedLock)
                HandleInOrder(line);
        }

        private void HandleInOrder(string line)
        {
            var feed = JsonSerializer.Deserialize<FeedLine>(line, feedOptions);
            if (feed.Config is { } config)
            {
                extensions = (config.Extensions ?? []).Select(x => new Extension(x.Number, x.Email)).ToArray();
                queues = (config.Queues ?? []).Select(x => new Queue(x.Number, x.Strategy)).ToArray();
                externalLines = (config.ExternalLines ?? []).Select(x => new ExternalLine(x)).ToArray();
                parameters = config.Parameters ?? new();
                Connected = true;
                return;
            }
            ActiveConnection connection;
            EventHandler<NotificationEventArgs> notification;
            lock (connections)
            {
                if (feed.Insert is { } inserted)
                {
                    connection = ToConnection(inserted, null);
                    connections.Add(connection.ID, connection);
                    notification = Inserted;
                }
                else if (feed.Update is { } updated)
                {
                    connection = ToConnection(updated, connections[updated.Id]);
                    connections[connection.ID] = connection;
                    notification = Updated;
                }
                else
                {
                    connection = connections[feed.Delete.Id];
                    connections.Remove(connection.ID);
                    notification = Deleted;
                }
            }
            notification?.Invoke(this, new NotificationEventArgs { EntityName = "CONNECTION", ConfObject = connection });
        }

        private static ActiveConnection ToConnection(FeedConnection c, ActiveConnection previous) => new()
        {
            ID = c.Id,
            CallID = c.CallId,
            DN = ToDN(c.Dn),
            InternalParty = ToDN(c.InternalParty),
            OriginatedBy = ToDN(c.OriginatedBy),
            OnBehalfOf = ToDN(c.OnBehalfOf),
            ExternalParty = c.ExternalParty ?? "",
            DialedNumber = c.DialedNumber ?? "",
            Status = c.Status,
            AttachedData = c.AttachedData ?? new(),
            LastChangeStatus = previous?.Status == c.Status ? previous.LastChangeStatus : DateTime.UtcNow,
            IsInbound = c.IsInbound,
        };

        /// <summary>"extension.101" gives the extension DN numbered 101.</summary>
        private static DN ToDN(string name)
        {
            if (name is null)
                return null;
            var parts = name.Split('.', 2);
            return new DN(parts[0], parts[1]);
        }

        private static async Task ReadFeeds()
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(async () =>
                {
                    using var reader = new StreamReader(client.GetStream());
                    while (await reader.ReadLineAsync() is string line)
                    {
                        try
                        {
                            if (line.Trim().Length > 0)
                                root.Handle(line);
                        }
                        catch (Exception ex)
                        {
                            Console.Error.WriteLine($"PBX feed: {ex.Message} in {line}");
                        }
                    }
                    client.Dispose();
                });
            }
        }

        private record FeedLine(FeedConfig Config, FeedConnection Insert, FeedConnection Update, FeedConnection Delete);

        private record FeedConfig(List<FeedExtension> Extensions, List<FeedQueue> Queues, List<string> ExternalLines, Dictionary<string, string> Parameters);

        private record FeedExtension(string Number, string Email);

        private record FeedQueue(string Number, string Strategy);

        private record FeedConnection(int Id, int CallId, string Dn, string InternalParty, string OriginatedBy, string OnBehalfOf,
            string ExternalParty, string DialedNumber, ConnectionStatus Status, Dictionary<string, string> AttachedData, bool IsInbound);
    }
}
