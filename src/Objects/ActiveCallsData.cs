namespace O365SyncService.Objects
{
    /// <summary>
    /// A record, so two instances compare equal when every property value matches.
    /// </summary>
    public record ActiveCallsData
    {

        /// <summary> Current status of the participant </summary>
        public TCX.Configuration.ConnectionStatus status { get; set; }

        /// <summary> Unique call identifier </summary>
        public uint callId { get; set; }

        /// <summary> Call connection id </summary>
        public int callConnectionId { get; set; }

        /// <summary> Caller number </summary>
        public string callerNumber { get; set; }

        /// <summary> Destination number </summary>
        public string destinationNumber { get; set; }

        /// <summary> Call direction </summary>
        public string direction { get; set; }

        /// <summary> In ring group </summary>
        public bool ringGroup { get; set; }

        /// <summary> 
        /// Opposite active call id, usually proceeds or follows a call leg participating
        /// in call waiting, blind and attended transfer, call park; Zero otherwise.
        /// </summary>
        public uint AttendedCallId { get; set; }

        /// <summary>
        /// AttendedCallId is calculated
        /// </summary>
        public bool AttendedCallFlag { get; set; }

        /// <summary>
        /// Leaves out the connection id, the ring group flag and the attended-call fields.
        /// </summary>
        public override string ToString()
        {
            return $"CallID: {callId} Status: {status} Caller: {callerNumber} Destination Number: {destinationNumber} Direction: {direction}";
        }
    }
}
