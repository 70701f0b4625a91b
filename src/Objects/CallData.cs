/*
 * Mutable record of one tracked call: the numbers involved, the start time, its CallType and a set
 * of flags for transfer, mobile, ring-all, voicemail and connection states. It holds no logic
 * beyond default values and a text dump for logging.
 */
using System;
using System.Collections.Generic;

namespace O365SyncService.Objects
{
    /// <summary>
    /// Call Record oluşturur.
    /// </summary>
    public class CallData
    {
        public string DestinationNumber { get; set; }
        public string TransfererNumber { get; set; }
        public string TransferedNumber { get; set; }
        public DateTime CallStartTime { get; set; }
        public string CallerNumber { get; set; }
        public string CallID { get; set; }
        public bool IsTransferHangup { get; set; }
        public bool AttendedTransferBusy { get; set; }
        public bool IsSafeBlindTransfer { get; set; }
        public bool IsConnected { get; set; }
        public bool isTransferred { get; set; }
        public bool isMobile { get; set; }
        public bool isMobileRingAll { get; set; } 
        public bool isMakeCall { get; set; }
        public bool isTransferredFromWebClient { get; set; }
        public bool isInboundAttendedTransfer { get; set; }
        public bool isOutboundAttendedTransfer { get; set; }
        public bool isInternalAttendedTransfer { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add extensions without a null check.
        /// </summary>
        public List<string> RingAllExtensions { get; set; } = new List<string>();
        /// <summary>
        /// A public field rather than a property, initialised empty; keys are strings, so calling
        /// Add with a key already present throws.
        /// </summary>
        public Dictionary<string, bool> RingAllMobileFlags = new Dictionary<string, bool>();

        public bool VoiceMail { get; set; } = false;
        public bool InternalCallConnected { get; set; } = false;
        public CallType CallType { get; set; } 
        public bool LostRace { get; set; }

        public override string ToString()
        {
            // Concatenation turns null strings into empty text, and bool values print as "True" or
            // "False", so this never throws on unset fields.
            return "Call id " + CallID + 
                "Destination Number : " + DestinationNumber +
                " TransfererNumber " + TransfererNumber + 
                " Transfered Number " + TransferedNumber + 
                " Caller Number  " + CallerNumber + 
                " isConnected " + IsConnected.ToString() +
                " CallType " + this.CallType.ToString() + 
                " is Mobile " + isMobile.ToString() +
                " isinboundTransfer "+ isInboundAttendedTransfer.ToString() +
                " isTransferred " + isTransferred.ToString() +
                " isInternalAttendedTransfered "+ isInternalAttendedTransfer.ToString();
        }











    }
}
