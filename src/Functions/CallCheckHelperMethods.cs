using Microsoft.AspNetCore.SignalR;
using O365Service.Hubs;
using O365Service.Objects;
using O365SyncService.Objects;
using Serilog;
using TCX.Configuration;

namespace O365SyncService.Functions
{
    /// <summary>
    /// The call-tracking rules that CallChecker and Program call.
    /// </summary>
    public class CallCheckHelperMethods
    {
        private readonly CallChecker _callChecker;
        private readonly IHubContext<MessageHub> _messageHubContext;

        public CallCheckHelperMethods(CallChecker callChecker, IHubContext<MessageHub> messageHubContext)
        {
            _callChecker = callChecker;
            _messageHubContext = messageHubContext;
        }

        /// <summary>Whether the number is one of the PBX's external lines (trunks).</summary>
        public bool checkExternalLines(string number) => PhoneSystem.Root.GetExternalLines().Any(x => x.Number == number);

        private static bool IsExtension(string number) => PhoneSystem.Root.GetExtensions().Any(x => x.Number == number);

        /// <summary>"Outbound" for a leg on an external line, "Internal" for a leg whose external party is an extension, else "Inbound".</summary>
        public string CallDirection(ActiveConnection activeConnection)
        {
            if (activeConnection.DN.ToString().Contains("externalline"))
                return "Outbound";
            return IsExtension(activeConnection.ExternalParty) ? "Internal" : "Inbound";
        }

        /// <summary>
        /// The id of another Connected call in which the calling extension is already a party: the call that
        /// this new call is a consult for. 0 when there is none.
        /// </summary>
        public uint AttendedTransferID(string callerNumber, string destinationNumber, uint callId)
        {
            if (!IsExtension(callerNumber))
                return 0;
            return _callChecker.ActiveCalls.Values.FirstOrDefault(x => x is not null && x.callId != callId && x.status == ConnectionStatus.Connected
                && (x.callerNumber == callerNumber || x.destinationNumber == callerNumber))?.callId ?? 0;
        }

        /// <summary>The connection's extension number when it belongs to the call and is not the call's destination; else null.</summary>
        public string isBlindTransfer(ActiveCallsData call, ActiveConnection activeConnection)
        {
            if (activeConnection.CallID == call.callId && activeConnection.DN.ToString().Contains("extension") && activeConnection.DN.Number != call.destinationNumber)
                return activeConnection.DN.Number;
            return null;
        }

        /// <summary>
        /// For each group whose call now has a Connected leg on an extension, sends every member still recorded
        /// there a NO_ANSWER hangup and takes it out of the group and of destinationNumbersRingAll.
        /// </summary>
        public List<string> RingGroupHangups(List<string> destinationNumbersRingAll, Dictionary<uint, Dictionary<string, ActiveCallsData>> ringGroup)
        {
            var connectionsByCallId = PhoneSystem.Root.GetActiveConnectionsByCallID();
            foreach (var group in ringGroup)
            {
                if (!connectionsByCallId.TryGetValue(group.Key, out var connections)
                    || !connections.Any(x => x.Status == ConnectionStatus.Connected && x.DN.ToString().Contains("extension")))
                    continue;
                foreach (var member in group.Value.ToList())
                {
                    // Members stored as null get no message, as in Check's final cleanup.
                    if (member.Value is not null)
                    {
                        SocketMessage message = new SocketMessage
                        {
                            callerNumber = member.Value.callerNumber,
                            callId = member.Value.callId.ToString(),
                            destinationNumber = member.Value.destinationNumber,
                            direction = member.Value.direction,
                            extensionId = member.Value.destinationNumber,
                            extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == member.Value.destinationNumber).FirstOrDefault()?.EmailAddress,
                            message = "CALLSTATE",
                            status = "HANGUP",
                            hangupReason = "NO_ANSWER",
                            LineNumber = "262"
                        };
                        string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(message);
                        Log.Information(jsonString);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                    }
                    group.Value.Remove(member.Key);
                    destinationNumbersRingAll.Remove(member.Key);
                }
            }
            return destinationNumbersRingAll;
        }

        /// <summary>Whether the PBX still lists a live call with that id ("0" means none).</summary>
        public bool IsPrevCallExist(string prevCall) =>
            uint.TryParse(prevCall, out uint callId) && callId != 0 && PhoneSystem.Root.GetActiveConnectionsByCallID().ContainsKey(callId);

        /// <summary>Whether one of the call's live connections was joined from another call and has the given direction.</summary>
        public bool isAttendedTransferCall(string callId, CallType callType) =>
            PhoneSystem.Root.GetActiveConnectionsByCallID().TryGetValue(uint.Parse(callId), out var connections)
            && connections.Any(x => x.AttachedData.TryGetValue("prevCall", out var prevCall) && prevCall != "0" && CallDirection(x) == callType.ToString());

        /// <summary>
        /// Records every call that the PBX already lists as a null entry in ActiveCalls, so that calls begun before
        /// the service started are neither announced nor taken for new ones, and are dropped silently when they end.
        /// </summary>
        public void CheckCallsBeforeCallCheck()
        {
            foreach (uint callId in PhoneSystem.Root.GetActiveConnectionsByCallID().Keys)
                _callChecker.ActiveCalls.TryAdd(callId, null);
        }
    }
}
