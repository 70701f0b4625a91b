namespace O365Service.Objects
{
    /// <summary>
    /// The JSON message pushed to every client as "ServerMessage". The names are the JSON that clients read.
    /// </summary>
    public class SocketMessage
    {
        public string callerNumber { get; set; }
        public string callId { get; set; }
        public string destinationNumber { get; set; }
        public string direction { get; set; }
        public string extensionId { get; set; }
        public string extensionMailAddress { get; set; }
        public string message { get; set; }
        public string status { get; set; }
        public string hangupReason { get; set; }
        public string updateNumber { get; set; }
        public string LineNumber { get; set; }
    }
}
