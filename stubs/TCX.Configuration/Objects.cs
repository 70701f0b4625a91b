// Stand-in for the PBX's configuration objects: only the members that the service calls.
namespace TCX.Configuration
{
    public enum ConnectionStatus { Ringing, Dialing, Connected }

    /// <summary>A directory number; ToString() names its kind in lower case with its number, such as "extension.101".</summary>
    public class DN
    {
        private readonly string kind;

        public DN(string kind, string number)
        {
            this.kind = kind;
            Number = number;
        }

        public string Number { get; }

        public override string ToString() => $"{kind}.{Number}";
    }

    public class Extension : DN
    {
        public Extension(string number, string emailAddress) : base("extension", number) => EmailAddress = emailAddress;

        public string EmailAddress { get; }
    }

    public class Queue : DN
    {
        public Queue(string number, string pollingStrategy) : base("queue", number) => PollingStrategy = pollingStrategy;

        /// <summary>The strategy's name: RingAll, HuntBy3s, First3Available, Hunt, ...</summary>
        public string PollingStrategy { get; }
    }

    public class ExternalLine : DN
    {
        public ExternalLine(string number) : base("externalline", number) { }
    }

    public class Parameter
    {
        public string Value { get; init; }
    }

    public class ActiveConnection
    {
        public int ID { get; init; }
        public int CallID { get; init; }
        public DN DN { get; init; }
        public DN InternalParty { get; init; }
        public DN OriginatedBy { get; init; }
        public DN OnBehalfOf { get; init; }
        public string ExternalParty { get; init; }
        public string DialedNumber { get; init; }
        public ConnectionStatus Status { get; init; }
        public Dictionary<string, string> AttachedData { get; init; }
        public DateTime LastChangeStatus { get; init; }
        public bool IsInbound { get; init; }

        /// <summary>The call's other live connections.</summary>
        public ActiveConnection[] OtherCallParties =>
            PhoneSystem.Root.GetActiveConnectionsByCallID().TryGetValue((uint)CallID, out var legs) ? legs.Where(x => x.ID != ID).ToArray() : [];

        public override string ToString() =>
            $"Connection {ID} of call {CallID}: {DN} {Status}, external party {ExternalParty}, internal party {InternalParty}, originated by {OriginatedBy}, on behalf of {OnBehalfOf}";
    }

    public class NotificationEventArgs : EventArgs
    {
        public string EntityName { get; init; }
        public object ConfObject { get; init; }
    }
}
