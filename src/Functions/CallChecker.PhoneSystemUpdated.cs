/*
 * Turns phone-system connection notifications into call-state messages for web clients. The
 * handler looks up the tracked CallData for the connection's external party in CustomerDictionary.
 * It compares the connection's status, parties and attached data with that record's numbers and
 * flags. On a match it updates the record, broadcasts a JSON SocketMessage to every SignalR hub
 * client under ServerMessage, and writes log lines. The flags set on the shared record
 * (IsConnected, InternalCallConnected, isTransferredFromWebClient, IsTransferHangup, LostRace,
 * isTransferred) keep later notifications for the same call from repeating a report. Work splits
 * on whether the connection came from a ring group, and the two halves differ mainly in how a
 * mobile-answered call is recognised.
 */
using Coravel;
using O365SyncService.Objects;
using TCX.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Serilog;
using System.Net.WebSockets;
using Microsoft.Extensions.Logging;
using O365SyncService.Functions;
using System;
using System.Linq;

namespace O365SyncService.Functions;

public partial class CallChecker
{
    /// <summary>
    /// Handles one notification per call and returns nothing. CallData is a reference type here,
    /// since a lookup result is compared with null further down. So every flag and number written
    /// to postdata changes the record held in CustomerDictionary, and the next notification for the
    /// same call sees that change. Within one notification, at most one branch of each else-if
    /// chain fires, plus the separate pickup and last blind transfer checks at the end of each
    /// half.
    /// </summary>
    internal void PhoneSystemUpdated(object? sender, NotificationEventArgs e)
    {
        // Only connection notifications matter; changes to any other entity name leave the method
        // at once, before any dictionary is read.
        if (e.EntityName != "CONNECTION")
            return;
        // The pattern match both filters and casts: a ConfObject of another type, or a null one,
        // ends the call here, and from here on ac refers to a real ActiveConnection.
        if (e.ConfObject is not ActiveConnection ac)
            return;
        // Calls already present in ActiveCalls or QueueIdDictionary are not handled here at all.
        // ActiveCalls is probed with the call ID cast to uint, QueueIdDictionary with the int
        // value as it comes.
        if (ActiveCalls.ContainsKey((uint)ac.CallID) || QueueIdDictionary.ContainsKey(ac.CallID))
            return;

        if (ac != null)
        {
            // Everything below sits inside one try. Any exception, such as int.Parse meeting a
            // CallID that is not numeric, ends the handling of this notification and is only
            // logged; the next notification starts fresh.
            try
            {
                // On a miss, the fresh CallData has an empty CallID and the block below is skipped.
                CallData postdata = CustomerDictionary.TryGetValue(ac.ExternalParty, out var storedCall)
                    ? storedCall
                    : new CallData();
                // Most branches below compare the record's CallID with ac.CallID through
                // int.Parse, so matching only starts once the record carries a call ID. A stored
                // record whose CallID is null or empty is treated like a missing one, and nothing
                // is sent or changed.
                if (!string.IsNullOrEmpty(postdata.CallID))
                {
                    // A public_push_callerid key in the connection's attached data marks the call
                    // as mobile. The !isMobile test makes this a one-time step per record: once
                    // the flag is set, later notifications skip the block.
                    if (ac.AttachedData.ContainsKey("public_push_callerid") && !postdata.isMobile)
                    {
                        // Setting isMobile here takes effect at once in the non-ring-group half.
                        // That half reads the flag in its scan, its blind transfer, answer and
                        // internal checks, and its last blind transfer check during this same
                        // notification.
                        postdata.isMobile = true;
                        // When the first mobile connection also came from a ring group, the record
                        // is flagged isMobileRingAll as well. A later ring group notification
                        // cannot set it, because the outer test already fails once isMobile is
                        // true.
                        if (ac.OriginatedBy != null && ac.OriginatedBy.ToString().Contains("ringgroup"))
                        {
                            postdata.isMobileRingAll = true;
                        }
                    }
                    // Picks one of two halves that run the same chain of checks. Connections whose
                    // originator text contains ringgroup come here and judge mobile answering by
                    // RingAllMobileFlags looked up with DestinationNumber. All others, including a
                    // null OriginatedBy, go to the else half, which uses the record's isMobile
                    // flag instead.
                    if (ac.OriginatedBy != null && ac.OriginatedBy.ToString().Contains("ringgroup"))
                    {
                        // Scans every active connection in the system, grouped by call ID, for the
                        // leg of this call that is connected on the destination extension while
                        // that destination is flagged for mobile ring-all. The loop keeps walking
                        // after a match; the !IsConnected test inside is what stops a second
                        // matching leg from sending again.
                        foreach (var callids in PhoneSystem.Root.GetActiveConnectionsByCallID())
                        {
                            // Each group holds the connections of one call ID; the inner test, not
                            // the grouping, picks the call, so legs of every other call are
                            // visited and rejected.
                            foreach (var active in callids.Value)
                            {
                                // Example: with CallID "57", caller 5551234 and destination 101,
                                // only a connected leg with CallID 57, external party 5551234 and
                                // DN 101 qualifies, and only while the record is Inbound and not
                                // yet connected.
                                if (active.CallID == int.Parse(postdata.CallID) && active.ExternalParty == postdata.CallerNumber && postdata.RingAllMobileFlags[postdata.DestinationNumber] && active.InternalParty != null && active.DN != null && active.Status == ConnectionStatus.Connected && active.DN.Number == postdata.DestinationNumber && postdata.CallType == CallType.Inbound && !postdata.IsConnected)
                                {
                                    // Setting IsConnected before the send makes the match
                                    // once-only. It also shuts out the later branches of this
                                    // chain that need !IsConnected, such as the plain inbound
                                    // answer, for this and later notifications.
                                    postdata.IsConnected = true;
                                    var message = new O365Service.Objects.SocketMessage();
                                    message.callerNumber = postdata.CallerNumber;
                                    // callId is the record's string form, not the int from the
                                    // connection, so clients receive the same text the record was
                                    // stored with.
                                    message.callId = postdata.CallID;
                                    message.destinationNumber = postdata.DestinationNumber;
                                    // The payload names the destination both as destination and as
                                    // the extension the message concerns, so clients keyed on
                                    // extensionId see the answering extension.
                                    message.extensionId = postdata.DestinationNumber;
                                    // The mail address comes from the extension whose number
                                    // equals the destination. When no extension has that number,
                                    // FirstOrDefault yields null and the address is sent as null.
                                    message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x=>x.Number == postdata.DestinationNumber)?.FirstOrDefault()?.EmailAddress;
                                    message.message = "CALLSTATE";
                                    message.status = "ACTIVE";
                                    // LineNumber carries a fixed tag per kind of match. The same
                                    // tag is reused by the twin branch in the other half, so it
                                    // identifies the case but not which half sent it.
                                    message.LineNumber = "931";
                                    // The message is serialized to JSON, logged and then broadcast
                                    // to all hub clients under ServerMessage; every branch below
                                    // follows this same serialize, log and send order.
                                    var messageString = JsonConvert.SerializeObject(message);
                                    Serilog.Log.Information(messageString);
                                    _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                                    LogHelper.Log($" MOBILE {ac.CallID} callid {postdata.CallerNumber} numara {postdata.DestinationNumber} numaralı dahiliye connected oldu. Durumu = Connected/Active , Yön = Inbound-Mobile");
                                }
                            }
                        }
                       
                        // A ring group member answers an inbound call from the stored caller. The
                        // RingAllExtensions test below filters out connections on extensions that
                        // were not among those rung. Such connections leave the record unconnected
                        // for a later notification.
                        if (ac.InternalParty != null && postdata.CallerNumber == ac.ExternalParty && ac.Status == ConnectionStatus.Connected && postdata.CallType == CallType.Inbound && ac.OriginatedBy != null && ac.OriginatedBy.ToString().Contains("ringgroup") && !postdata.IsConnected)
                        {
                            // Example: with RingAllExtensions 101, 102 and 103 and the connection
                            // on DN 102, the match succeeds. A connection on DN 110 fails, and no
                            // other branch of this chain is tried, because the outer if already
                            // matched.
                            if (postdata.RingAllExtensions.Any(x => x == ac.DN.Number))
                            {
                                // DestinationNumber is replaced by the extension that picked up.
                                // Later checks, including the RingAllMobileFlags lookups and
                                // transfer handling, then refer to 102 rather than the previous
                                // destination.
                                postdata.DestinationNumber = ac.DN.Number;
                                postdata.IsConnected = true;
                                var message = new O365Service.Objects.SocketMessage();
                                message.callerNumber = postdata.CallerNumber;
                                message.callId = postdata.CallID;
                                // Destination and extension fields use the connection's DN
                                // directly; after the assignment above this is the same value as
                                // DestinationNumber.
                                message.destinationNumber = ac.DN.Number;
                                message.extensionId = ac.DN.Number;
                                message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == ac.DN.Number)?.FirstOrDefault()?.EmailAddress;
                                message.message = "CALLSTATE";
                                message.status = "ACTIVE";
                                message.LineNumber = "1005";
                                var messageString = JsonConvert.SerializeObject(message);
                                Serilog.Log.Information(messageString);
                                _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                                LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} numara {ac.DN.Number} numaralı dahiliye connected oldu. Durumu = Connected/Active-RingGroup , Yön = Inbound");
                            }
                        }
                        else if (ac.DN.ToString().Contains("externalline") && ac.Status == ConnectionStatus.Connected && ac.CallID == int.Parse(postdata.CallID) && ac.InternalParty != null && ac.InternalParty.ToString().Contains("extension") && ac.InternalParty.Number == postdata.CallerNumber && postdata.CallType == CallType.Outbound && !postdata.IsConnected && string.IsNullOrEmpty(postdata.TransferedNumber))
                        {
                            // Outbound answer: the connection sits on an external line, its
                            // internal party is the calling extension, and no transfer target has
                            // been recorded. The calling extension is the one reported, so
                            // extensionId and the mail lookup use CallerNumber.
                            postdata.IsConnected = true;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.DestinationNumber;
                            message.extensionId = postdata.CallerNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "ACTIVE";
                            message.LineNumber = "1035";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} numara {ac.InternalParty.Number} numaralı dahiliye connected oldu. Durumu = Connected/Active , Yön = Outbound");
                        }
                        else if (ac.DN != null && ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Connected && ac.InternalParty != null && !string.IsNullOrEmpty(postdata.TransfererNumber) && ac.ExternalParty == postdata.CallerNumber && postdata.CallType == CallType.Inbound && !postdata.isTransferredFromWebClient && !postdata.IsConnected && !postdata.isInboundAttendedTransfer)
                        {
                            // First connection of an inbound call after a transfer was recorded
                            // (TransfererNumber set), before the call was marked connected. The
                            // payload reports the transfer target as destination and the
                            // transferer as extensionId, while the mail address comes from the
                            // extension the connection is on. isTransferredFromWebClient limits
                            // this report to one per call.
                            postdata.isTransferredFromWebClient = true;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.TransferedNumber;
                            message.extensionId = postdata.TransfererNumber;
                            // The mail lookup uses ac.DN.Number, the extension this connection is
                            // on, while extensionId two lines up names the transferer, so the two
                            // fields can refer to different extensions.
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == ac.DN.Number)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "ACTIVE";
                            message.LineNumber = "1067";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} numara {ac.DN.Number} numaralı dahiliye connected oldu. (BLIND TRANSFER) Durumu = Connected-Transfer , Yön = Inbound");
                        }
                        else if (ac.DN != null && ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Connected && ac.InternalParty != null && !string.IsNullOrEmpty(postdata.TransfererNumber) && ac.ExternalParty == postdata.CallerNumber && postdata.CallType == CallType.Inbound && !postdata.isTransferredFromWebClient && postdata.IsConnected && !postdata.isInboundAttendedTransfer && !postdata.RingAllMobileFlags[postdata.DestinationNumber])
                        {
                            // Same situation as the branch above, but for a call already marked
                            // connected, and only when the destination is not flagged for mobile
                            // ring-all. Both branches require isTransferredFromWebClient false and
                            // then set it, so at most one of them reports per call.
                            postdata.isTransferredFromWebClient = true;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.TransferedNumber;
                            message.extensionId = postdata.TransfererNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == ac.DN.Number)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "ACTIVE";
                            message.LineNumber = "1099";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} numara {ac.DN.Number} numaralı dahiliye connected oldu. (BLIND TRANSFER safe) Durumu = Connected-Transfer , Yön = Inbound");
                        }
                        else if (ac.DN != null && ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Dialing && ac.AttachedData["prevCall"] != "0" && ac.AttachedData["prevLeg"] != "0" && ac.CallID == int.Parse(postdata.CallID) && ac.InternalParty != null && ac.ExternalParty == postdata.CallerNumber && postdata.CallType == CallType.Internal && !postdata.IsTransferHangup)
                        {
                            // Internal attended transfer: a leg of this internal call is Dialing
                            // on an extension, and its attached data names a previous call and leg
                            // other than "0". The record is rewritten so the caller becomes the
                            // transferer and the dialled extension the target. IsTransferHangup
                            // keeps this from firing again.
                            postdata.TransfererNumber = postdata.CallerNumber;
                            postdata.TransferedNumber = ac.DN.Number;
                            postdata.isInternalAttendedTransfer = true;
                            // IsTransferHangup is the only guard on this branch besides the
                            // connection state; once set, later Dialing legs for this call fall
                            // through to the branches below.
                            postdata.IsTransferHangup = true;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.DestinationNumber;
                            message.extensionId = postdata.CallerNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            // The caller's side is told its leg ended because of a transfer, with
                            // updateNumber naming the caller. The destination fields still hold
                            // the earlier values, because DestinationNumber is not changed in this
                            // branch.
                            message.status = "HANGUP";
                            message.hangupReason = "TRANSFER";
                            message.updateNumber = postdata.CallerNumber;
                            message.LineNumber = "1136";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} numara1 {ac.DN.Number} numaralı dahiliye connected  (Attended Transfer Internal ). Durumu = Connected/Active , Yön = Internal");
                        }
                        else if (ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Connected && ac.InternalParty != null && postdata.CallType == CallType.Inbound && !postdata.IsConnected && !postdata.RingAllMobileFlags[postdata.DestinationNumber])
                        {
                            // Plain inbound answer on an extension when the destination is not
                            // flagged for mobile ring-all; ordinary direct inbound calls reach
                            // their ACTIVE report here.
                            postdata.IsConnected = true;
                            // A call with no transferer gets TransferedNumber cleared, and one
                            // with a transferer records the answering extension as target.
                            // Example: TransfererNumber "105" and DN 107 give TransferedNumber
                            // "107"; an empty TransfererNumber gives null.
                            postdata.TransferedNumber = string.IsNullOrEmpty(postdata.TransfererNumber) ? null : ac.DN.Number;
                            LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} numara {ac.DN.Number} numaralı dahiliye connected oldu. Durumu = Connected/Active , Yön = Inbound");
                            // Transferred calls stop here after logging, so no ACTIVE message is
                            // sent for them. The return leaves the whole handler, skipping the
                            // pickup and last blind transfer checks below for this notification.
                            if (!string.IsNullOrEmpty(postdata.TransfererNumber))
                                return;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.DestinationNumber;
                            message.extensionId = postdata.DestinationNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.DestinationNumber)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "ACTIVE";
                            message.LineNumber = "1203";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                        }
                        else if (ac.Status == ConnectionStatus.Connected && !postdata.InternalCallConnected && ac.InternalParty != null && ac.InternalParty.ToString().Contains("extension") && ac.DN.Number == postdata.DestinationNumber && ac.ExternalParty == postdata.CallerNumber && ac.IsInbound && postdata.CallType == CallType.Internal && !postdata.RingAllMobileFlags[postdata.DestinationNumber])
                        {
                            // Internal call answered: the connection is inbound on the destination
                            // extension, with the calling extension as its internal party. It uses
                            // its own InternalCallConnected flag instead of IsConnected, so it
                            // reports once and leaves the IsConnected-based branches open.
                            postdata.InternalCallConnected = true;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.DestinationNumber;
                            // For internal calls the message is addressed to the calling
                            // extension, which is also whose mail address is looked up, while
                            // destinationNumber still names the extension that answered.
                            message.extensionId = postdata.CallerNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "ACTIVE";
                            message.LineNumber = "1225";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {postdata.CallerNumber} numara {postdata.DestinationNumber} numaralı dahiliye connected oldu. (Internal Normal) Durumu = Connected/Active , Yön = Internal");
                        }
                        else if (ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Connected && ac.AttachedData.ContainsKey("onbehlfof") && ac.AttachedData["onbehlfof"]
                                        == postdata.TransfererNumber && ac.InternalParty != null && ac.InternalParty.ToString().Contains("externalline") && !postdata.IsConnected && postdata.CallType == CallType.Inbound)
                        {
                            // Inbound call handed on by another party: attached data onbehlfof
                            // equals the recorded transferer and the other side is an external
                            // line. The record becomes connected on the new extension, but only a
                            // log line is written and nothing is broadcast.
                            postdata.IsConnected = true;
                            postdata.DestinationNumber = ac.DN.Number;
                            LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} numara {ac.DN.Number} numaralı dahiliye connected oldu (Incoming Call Transfer). Durumu = Connected/Active , Yön = Inbound");
                        }
                        else if (ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Connected && ac.AttachedData.ContainsKey("onbehlfof") && ac.AttachedData["onbehlfof"]
                                        == postdata.TransfererNumber && ac.InternalParty != null && ac.InternalParty.ToString().Contains("extension") && !postdata.IsConnected && postdata.CallType == CallType.Internal)
                        {
                            // Internal counterpart of the branch above: the other side is an
                            // extension and the call type is Internal. Here the new destination is
                            // broadcast, addressed to the caller.
                            postdata.IsConnected = true;
                            postdata.DestinationNumber = ac.DN.Number;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.DestinationNumber;
                            message.extensionId = postdata.CallerNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "ACTIVE";
                            message.LineNumber = "1272";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} dahili no  {ac.DN.Number} numaralı dahiliye connected oldu (Internal Transfer). Durumu = Connected/Active , Yön = Internal");
                        }
                        else if (ac.Status == ConnectionStatus.Connected && !string.IsNullOrEmpty(postdata.TransferedNumber) && ac.CallID == int.Parse(postdata.CallID) && postdata.CallType == CallType.Outbound && !postdata.IsConnected && ac.ExternalParty == postdata.DestinationNumber && ac.OnBehalfOf != null && ac.OnBehalfOf.Number == postdata.TransfererNumber && ac.InternalParty.Number == postdata.TransferedNumber)
                        {
                            // Outbound transfer completed, seen from the leg whose OnBehalfOf is
                            // the transferer and whose internal party is the target. The external
                            // number becomes callerNumber, and the target extension is both
                            // destination and extensionId, so the message reads from the target's
                            // side.
                            postdata.IsConnected = true;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.DestinationNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.TransferedNumber;
                            message.extensionId = postdata.TransferedNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.TransferedNumber)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "ACTIVE";
                            message.LineNumber = "1301";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {postdata.DestinationNumber} external numara  {postdata.TransferedNumber} numaralı dahiliye connected oldu (Outbound Transfer). Durumu = Connected/Active , Yön = Outbound");
                        }
                        else if (ac.Status == ConnectionStatus.Connected && !string.IsNullOrEmpty(postdata.TransferedNumber) && ac.CallID == int.Parse(postdata.CallID) && postdata.CallType == CallType.Outbound && !postdata.IsConnected && ac.ExternalParty == postdata.DestinationNumber && ac.InternalParty.Number == postdata.TransfererNumber)
                        {
                            // Second form of the outbound transfer: there is no OnBehalfOf test,
                            // and the internal party is the transferer itself. The payload matches
                            // the branch above except for its tag.
                            postdata.IsConnected = true;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.DestinationNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.TransferedNumber;
                            message.extensionId = postdata.TransferedNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.TransferedNumber)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "ACTIVE";
                            message.LineNumber = "1328";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {postdata.DestinationNumber} external numara  {postdata.TransferedNumber} numaralı dahiliye connected oldu (Outbound Transfer). Durumu = Connected/Active , Yön = Outbound");
                        }
                        else if (ac.Status == ConnectionStatus.Connected && !string.IsNullOrEmpty(postdata.TransferedNumber) && ac.CallID == int.Parse(postdata.CallID) && postdata.CallType == CallType.Outbound && !postdata.IsConnected && ac.ExternalParty == postdata.DestinationNumber && ac.DN.Number == postdata.TransferedNumber)
                        {
                            // Third form: the connection's DN is the target extension. Only one of
                            // the three outbound forms reports per call, because each sets
                            // IsConnected and all three require it false.
                            postdata.IsConnected = true;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.DestinationNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.TransferedNumber;
                            message.extensionId = postdata.TransferedNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.TransferedNumber)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "ACTIVE";
                            message.LineNumber = "1355";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {postdata.DestinationNumber} external numara  {postdata.TransferedNumber} numaralı dahiliye connected oldu (Outbound BLIND Transfer). Durumu = Connected/Active , Yön = Outbound");
                        }
                        else if (ac.DN != null && ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Connected && ac.AttachedData["prevCall"] != "0" && ac.AttachedData["prevLeg"] != "0" && ac.CallID == int.Parse(postdata.CallID) && ac.InternalParty != null && ac.InternalParty.ToString().Contains("externalline") && postdata.TransferedNumber != ac.DN.Number && postdata.CallType == CallType.Inbound)
                        {
                            // Inbound attended transfer seen from the target: a connected
                            // extension leg with non-"0" prevCall and prevLeg, the other side an
                            // external line, and a target that differs from the one recorded.
                            // Example: destination 101 moves the call to 104, giving
                            // TransferedNumber "104" and TransfererNumber "101".
                            postdata.TransferedNumber = ac.DN.Number;
                            postdata.TransfererNumber = postdata.DestinationNumber;
                            var message = new O365Service.Objects.SocketMessage();
                            // CALLUPDATE rather than CALLSTATE: it reports the move to the
                            // transferer's extension, with extensionId still DestinationNumber
                            // (101 in the example) and the customer number in updateNumber. Repeat
                            // notifications for 104 send nothing, because the branch needs a new
                            // target; a further move to another extension reports again.
                            message.callerNumber = postdata.TransfererNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.TransferedNumber;
                            message.extensionId = postdata.DestinationNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.DestinationNumber)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLUPDATE";
                            message.status = "TRANSFER";
                            message.updateNumber = postdata.CallerNumber;
                            message.LineNumber = "1429";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} numara {ac.DN.Number} numaralı dahiliye connected oldu (Attended Transfer Inbound TYPE 1). Durumu = Connected/Active , Yön = Inbound");
                        }
                        else if (ac.DN != null && ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Connected && ac.AttachedData["prevCall"] != "0" && ac.AttachedData["prevLeg"] != "0" && ac.CallID == int.Parse(postdata.CallID) && ac.InternalParty != null && ac.InternalParty.Number == postdata.DestinationNumber && postdata.TransferedNumber != ac.DN.Number)
                        {
                            // Second inbound attended transfer form: the leg's internal party is
                            // the current destination, and no call type is checked. Besides
                            // recording transferer and target, it sets isTransferred, which also
                            // keeps the last blind transfer check below from firing for this
                            // record.
                            postdata.TransfererNumber = postdata.DestinationNumber;
                            postdata.TransferedNumber = ac.DN.Number;
                            postdata.isTransferred = true;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            // Unlike the first form, this message is addressed to the new
                            // extension, with the connection's external party as updateNumber.
                            message.destinationNumber = ac.DN.Number;
                            message.extensionId = ac.DN.Number;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == ac.DN.Number)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLUPDATE";
                            message.status = "TRANSFER";
                            message.updateNumber = ac.ExternalParty;
                            message.LineNumber = "1462";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} numara {ac.DN.Number} numaralı dahiliye connected oldu (Attended Transfer Inbound TYPE 2 ). Durumu = Connected/Active , Yön = Inbound");
                        }
                        // Call Pickup
                        if (ac.DN != null && ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Connected && ac.InternalParty != null && ac.InternalParty.ToString().Contains("externalline") && ac.ExternalParty == Program.PBXPICKUPNUMBER)
                        {
                            // Pickup: the connection's external party equals
                            // Program.PBXPICKUPNUMBER. This point is reached only if the initial
                            // lookup under ac.ExternalParty found a record with a call ID, so an
                            // entry must exist under that number itself. The record to update is
                            // then found by call ID instead, parsing each stored CallID while
                            // searching.
                            postdata = CustomerDictionary.FirstOrDefault(x => int.Parse(x.Value.CallID) == ac.CallID).Value;
                            // FirstOrDefault on the dictionary yields a default pair whose Value
                            // is null when no record has this call ID, which ends the handler.
                            // LostRace, set just below, limits a pickup report to one per record.
                            if (postdata == null || postdata.LostRace)
                                return;
                            // postdata now points at the picked-up call's record, so the last
                            // check below works on that record, not on the one found under the
                            // pickup number.
                            postdata.IsConnected = true;
                            postdata.LostRace = true;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = ac.DN.Number;
                            message.extensionId = ac.DN.Number;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == ac.DN.Number)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            // ACTIVE_PICKUP tells clients this is a pickup rather than an ordinary
                            // answer; extensionId and the mail address come from the extension
                            // that picked up.
                            message.status = "ACTIVE_PICKUP";
                            message.LineNumber = "1534";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} numara {ac.DN.Number} numaralı dahiliye connected oldu. PICK UP  Durumu = Connected-Transfer , Yön = Inbound");
                        }
                        // LAST BLIND TRANSFER
                        if (ac.Status == ConnectionStatus.Connected && ac.DN != null && ac.InternalParty != null && postdata.RingAllMobileFlags[postdata.DestinationNumber] && ac.ExternalParty == postdata.CallerNumber && ac.InternalParty.Number == postdata.TransfererNumber & ac.DN.Number == postdata.TransferedNumber && !postdata.isTransferred && !postdata.isInboundAttendedTransfer)
                        {
                            // Runs independently of the chain above. It reports a blind transfer
                            // to a destination flagged for mobile ring-all once the connection
                            // joins the caller, the transferer's leg and the target extension.
                            // isTransferred blocks it if the second attended form already fired
                            // for this record; isInboundAttendedTransfer blocks it for attended
                            // transfers.
                            postdata.isTransferred = true;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            // The message is addressed to the transfer target, the extension now
                            // holding the caller, for both destination and extensionId.
                            message.destinationNumber = postdata.TransferedNumber;
                            message.extensionId = postdata.TransferedNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.TransferedNumber)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "ACTIVE";
                            message.LineNumber = "1564";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"MOBILE {ac.CallID} callid {postdata.CallerNumber} numara {postdata.TransferedNumber} numaralı dahiliye connected oldu.(Blind Transfer Connected -- Mobile App Transfer to Other) Durumu = Connected/Active , Yön = Internal");
                        }
                    }
                    else
                    {
                        // Non-ring-group half. The scan mirrors the one above, but decides mobile
                        // answering by the record's isMobile flag, which the public_push_callerid
                        // check may have set for this very notification.
                        foreach (var callids in PhoneSystem.Root.GetActiveConnectionsByCallID())
                        {
                            foreach (var active in callids.Value)
                            {
                                // If two connections on DN 101 for this call are connected, the
                                // first sets IsConnected and the second fails the !IsConnected
                                // test, so exactly one message goes out.
                                if (active.CallID == int.Parse(postdata.CallID) && active.ExternalParty == postdata.CallerNumber && postdata.isMobile && active.InternalParty != null && active.DN != null && active.Status == ConnectionStatus.Connected && active.DN.Number == postdata.DestinationNumber && postdata.CallType == CallType.Inbound && !postdata.IsConnected)
                                {
                                    postdata.IsConnected = true;
                                    var message = new O365Service.Objects.SocketMessage();
                                    message.callerNumber = postdata.CallerNumber;
                                    message.callId = postdata.CallID;
                                    message.destinationNumber = postdata.DestinationNumber;
                                    message.extensionId = postdata.DestinationNumber;
                                    message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x=>x.Number == postdata.DestinationNumber)?.FirstOrDefault()?.EmailAddress;
                                    message.message = "CALLSTATE";
                                    message.status = "ACTIVE";
                                    // The tag matches the ring group scan's, so both halves'
                                    // mobile answers look alike to clients apart from content.
                                    message.LineNumber = "931";
                                    var messageString = JsonConvert.SerializeObject(message);
                                    Serilog.Log.Information(messageString);
                                    _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                                    LogHelper.Log($" MOBILE {ac.CallID} callid {postdata.CallerNumber} numara {postdata.DestinationNumber} numaralı dahiliye connected oldu. Durumu = Connected/Active , Yön = Inbound-Mobile");
                                }
                            }
                        }

                        if (ac.InternalParty != null && postdata.CallerNumber == ac.ExternalParty && ac.Status == ConnectionStatus.Connected && postdata.CallType == CallType.Inbound && ac.OriginatedBy != null && ac.OriginatedBy.ToString().Contains("ringgroup") && !postdata.IsConnected)
                        {
                            if (postdata.RingAllExtensions.Any(x => x == ac.DN.Number))
                            {
                                postdata.DestinationNumber = ac.DN.Number;
                                postdata.IsConnected = true;
                                var message = new O365Service.Objects.SocketMessage();
                                message.callerNumber = postdata.CallerNumber;
                                message.callId = postdata.CallID;
                                message.destinationNumber = ac.DN.Number;
                                message.extensionId = ac.DN.Number;
                                message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == ac.DN.Number)?.FirstOrDefault()?.EmailAddress;
                                message.message = "CALLSTATE";
                                message.status = "ACTIVE";
                                message.LineNumber = "1005";
                                var messageString = JsonConvert.SerializeObject(message);
                                Serilog.Log.Information(messageString);
                                _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                                LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} numara {ac.DN.Number} numaralı dahiliye connected oldu. Durumu = Connected/Active-RingGroup , Yön = Inbound");
                            }
                        }
                        else if (ac.DN.ToString().Contains("externalline") && ac.Status == ConnectionStatus.Connected && ac.CallID == int.Parse(postdata.CallID) && ac.InternalParty != null && ac.InternalParty.ToString().Contains("extension") && ac.InternalParty.Number == postdata.CallerNumber && postdata.CallType == CallType.Outbound && !postdata.IsConnected && string.IsNullOrEmpty(postdata.TransferedNumber))
                        {
                            // Outbound answer, with the same rule and payload as in the ring group
                            // half: reported once, and addressed to the calling extension whose
                            // leg is on the external line.
                            postdata.IsConnected = true;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.DestinationNumber;
                            message.extensionId = postdata.CallerNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x=>x.Number == postdata.CallerNumber)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "ACTIVE";
                            message.LineNumber = "1035";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} numara {ac.InternalParty.Number} numaralı dahiliye connected oldu. Durumu = Connected/Active , Yön = Outbound");
                        }
                        else if (ac.DN != null && ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Connected && ac.InternalParty != null && !string.IsNullOrEmpty(postdata.TransfererNumber) && ac.ExternalParty == postdata.CallerNumber && postdata.CallType == CallType.Inbound && !postdata.isTransferredFromWebClient && !postdata.IsConnected && !postdata.isInboundAttendedTransfer)
                        {
                            // Blind transfer before the call was marked connected; the conditions
                            // and payload are the same as in the ring group half.
                            postdata.isTransferredFromWebClient = true;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.TransferedNumber;
                            message.extensionId = postdata.TransfererNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == ac.DN.Number)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "ACTIVE";
                            message.LineNumber = "1067";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} numara {ac.DN.Number} numaralı dahiliye connected oldu. (BLIND TRANSFER) Durumu = Connected-Transfer , Yön = Inbound");
                        }
                        else if (ac.DN != null && ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Connected && ac.InternalParty != null && !string.IsNullOrEmpty(postdata.TransfererNumber) && ac.ExternalParty == postdata.CallerNumber && postdata.CallType == CallType.Inbound && !postdata.isTransferredFromWebClient && postdata.IsConnected && !postdata.isInboundAttendedTransfer && !postdata.isMobile)
                        {
                            // Blind transfer on an already connected call. Where the ring group
                            // half excludes destinations flagged in RingAllMobileFlags, this one
                            // excludes records marked isMobile.
                            postdata.isTransferredFromWebClient = true;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.TransferedNumber;
                            message.extensionId = postdata.TransfererNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == ac.DN.Number)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "ACTIVE";
                            message.LineNumber = "1099";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} numara {ac.DN.Number} numaralı dahiliye connected oldu. (BLIND TRANSFER safe) Durumu = Connected-Transfer , Yön = Inbound");
                        }
                        else if (ac.DN != null && ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Dialing && ac.AttachedData["prevCall"] != "0" && ac.AttachedData["prevLeg"] != "0" && ac.CallID == int.Parse(postdata.CallID) && ac.InternalParty != null && ac.ExternalParty == postdata.CallerNumber && postdata.CallType == CallType.Internal && !postdata.IsTransferHangup)
                        {
                            // Internal attended transfer, unchanged from the ring group half: the
                            // caller becomes the transferer and the dialling extension the target,
                            // and the caller's side is told its leg ended with reason TRANSFER.
                            postdata.TransfererNumber = postdata.CallerNumber;
                            postdata.TransferedNumber = ac.DN.Number;
                            postdata.isInternalAttendedTransfer = true;
                            postdata.IsTransferHangup = true;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.DestinationNumber;
                            message.extensionId = postdata.CallerNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "HANGUP";
                            message.hangupReason = "TRANSFER";
                            message.updateNumber = postdata.CallerNumber;
                            message.LineNumber = "1136";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} numara1 {ac.DN.Number} numaralı dahiliye connected  (Attended Transfer Internal ). Durumu = Connected/Active , Yön = Internal");
                        }
                        else if (ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Connected && ac.InternalParty != null && postdata.CallType == CallType.Inbound && !postdata.IsConnected && !postdata.isMobile)
                        {
                            // Plain inbound answer for a record not marked mobile. Mobile records
                            // are left to the scan at the top of this half, which reports them and
                            // sets IsConnected.
                            postdata.IsConnected = true;
                            // Same rule as in the other half: null target without a transferer,
                            // the answering extension as target with one.
                            postdata.TransferedNumber = string.IsNullOrEmpty(postdata.TransfererNumber) ? null : ac.DN.Number;
                            LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} numara {ac.DN.Number} numaralı dahiliye connected oldu. Durumu = Connected/Active , Yön = Inbound");
                            // As in the other half, a transferred call returns here after logging,
                            // which also skips the pickup and last blind transfer checks for this
                            // notification.
                            if (!string.IsNullOrEmpty(postdata.TransfererNumber))
                                return;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.DestinationNumber;
                            message.extensionId = postdata.DestinationNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.DestinationNumber)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "ACTIVE";
                            message.LineNumber = "1203";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                        }
                        else if (ac.Status == ConnectionStatus.Connected && !postdata.InternalCallConnected && ac.InternalParty != null && ac.InternalParty.ToString().Contains("extension") && ac.DN.Number == postdata.DestinationNumber && ac.ExternalParty == postdata.CallerNumber && ac.IsInbound && postdata.CallType == CallType.Internal && !postdata.isMobile)
                        {
                            // Internal call answered on the destination extension for a record not
                            // marked mobile; InternalCallConnected keeps it to one report per
                            // call.
                            postdata.InternalCallConnected = true;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.DestinationNumber;
                            message.extensionId = postdata.CallerNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "ACTIVE";
                            message.LineNumber = "1225";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {postdata.CallerNumber} numara {postdata.DestinationNumber} numaralı dahiliye connected oldu. (Internal Normal) Durumu = Connected/Active , Yön = Internal");
                        }
                        else if (ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Connected && ac.AttachedData.ContainsKey("onbehlfof") && ac.AttachedData["onbehlfof"]
                                        == postdata.TransfererNumber && ac.InternalParty != null && ac.InternalParty.ToString().Contains("externalline") && !postdata.IsConnected && postdata.CallType == CallType.Inbound)
                        {
                            // Transfer on behalf of the recorded transferer from an external line:
                            // the record changes and a log line is written, with no broadcast.
                            postdata.IsConnected = true;
                            postdata.DestinationNumber = ac.DN.Number;
                            LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} numara {ac.DN.Number} numaralı dahiliye connected oldu (Incoming Call Transfer). Durumu = Connected/Active , Yön = Inbound");
                        }
                        else if (ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Connected && ac.AttachedData.ContainsKey("onbehlfof") && ac.AttachedData["onbehlfof"]
                                        == postdata.TransfererNumber && ac.InternalParty != null && ac.InternalParty.ToString().Contains("extension") && !postdata.IsConnected && postdata.CallType == CallType.Internal)
                        {
                            // Internal transfer on behalf of the recorded transferer: the new
                            // extension becomes the destination and is broadcast, addressed to the
                            // caller's extension.
                            postdata.IsConnected = true;
                            postdata.DestinationNumber = ac.DN.Number;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.DestinationNumber;
                            message.extensionId = postdata.CallerNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "ACTIVE";
                            message.LineNumber = "1272";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} dahili no  {ac.DN.Number} numaralı dahiliye connected oldu (Internal Transfer). Durumu = Connected/Active , Yön = Internal");
                        }
                        else if (ac.Status == ConnectionStatus.Connected && !string.IsNullOrEmpty(postdata.TransferedNumber) && ac.CallID == int.Parse(postdata.CallID) && postdata.CallType == CallType.Outbound && !postdata.IsConnected && ac.ExternalParty == postdata.DestinationNumber && ac.OnBehalfOf != null && ac.OnBehalfOf.Number == postdata.TransfererNumber && ac.InternalParty.Number == postdata.TransferedNumber)
                        {
                            // First of the three outbound transfer forms, as in the ring group
                            // half; the shared IsConnected flag lets only the first matching form
                            // report.
                            postdata.IsConnected = true;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.DestinationNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.TransferedNumber;
                            message.extensionId = postdata.TransferedNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.TransferedNumber)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "ACTIVE";
                            message.LineNumber = "1301";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {postdata.DestinationNumber} external numara  {postdata.TransferedNumber} numaralı dahiliye connected oldu (Outbound Transfer). Durumu = Connected/Active , Yön = Outbound");
                        }
                        else if (ac.Status == ConnectionStatus.Connected && !string.IsNullOrEmpty(postdata.TransferedNumber) && ac.CallID == int.Parse(postdata.CallID) && postdata.CallType == CallType.Outbound && !postdata.IsConnected && ac.ExternalParty == postdata.DestinationNumber && ac.InternalParty.Number == postdata.TransfererNumber)
                        {
                            // Second outbound form, matched by the internal party being the
                            // transferer; it sends the same payload as the first form under its
                            // own tag.
                            postdata.IsConnected = true;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.DestinationNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.TransferedNumber;
                            message.extensionId = postdata.TransferedNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.TransferedNumber)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "ACTIVE";
                            message.LineNumber = "1328";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {postdata.DestinationNumber} external numara  {postdata.TransferedNumber} numaralı dahiliye connected oldu (Outbound Transfer). Durumu = Connected/Active , Yön = Outbound");
                        }
                        else if (ac.Status == ConnectionStatus.Connected && !string.IsNullOrEmpty(postdata.TransferedNumber) && ac.CallID == int.Parse(postdata.CallID) && postdata.CallType == CallType.Outbound && !postdata.IsConnected && ac.ExternalParty == postdata.DestinationNumber && ac.DN.Number == postdata.TransferedNumber)
                        {
                            // Third outbound form, matched by the connection's DN being the target
                            // extension.
                            postdata.IsConnected = true;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.DestinationNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.TransferedNumber;
                            message.extensionId = postdata.TransferedNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.TransferedNumber)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "ACTIVE";
                            message.LineNumber = "1355";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {postdata.DestinationNumber} external numara  {postdata.TransferedNumber} numaralı dahiliye connected oldu (Outbound BLIND Transfer). Durumu = Connected/Active , Yön = Outbound");
                        }
                        else if (ac.DN != null && ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Connected && ac.AttachedData["prevCall"] != "0" && ac.AttachedData["prevLeg"] != "0" && ac.CallID == int.Parse(postdata.CallID) && ac.InternalParty != null && ac.InternalParty.ToString().Contains("externalline") && postdata.TransferedNumber != ac.DN.Number && postdata.CallType == CallType.Inbound)
                        {
                            // Inbound attended transfer, first form: the recorded destination
                            // becomes the transferer and the new extension the target, reported as
                            // a CALLUPDATE to the transferer's extension.
                            postdata.TransferedNumber = ac.DN.Number;
                            postdata.TransfererNumber = postdata.DestinationNumber;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.TransfererNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.TransferedNumber;
                            message.extensionId = postdata.DestinationNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.DestinationNumber)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLUPDATE";
                            message.status = "TRANSFER";
                            message.updateNumber = postdata.CallerNumber;
                            message.LineNumber = "1429";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} numara {ac.DN.Number} numaralı dahiliye connected oldu (Attended Transfer Inbound TYPE 1). Durumu = Connected/Active , Yön = Inbound");
                        }
                        else if (ac.DN != null && ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Connected && ac.AttachedData["prevCall"] != "0" && ac.AttachedData["prevLeg"] != "0" && ac.CallID == int.Parse(postdata.CallID) && ac.InternalParty != null && ac.InternalParty.Number == postdata.DestinationNumber && postdata.TransferedNumber != ac.DN.Number)
                        {
                            // Second attended form. It sets isTransferred, so the last check of
                            // this half cannot also report for this record.
                            postdata.TransfererNumber = postdata.DestinationNumber;
                            postdata.TransferedNumber = ac.DN.Number;
                            postdata.isTransferred = true;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = ac.DN.Number;
                            message.extensionId = ac.DN.Number;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == ac.DN.Number)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLUPDATE";
                            message.status = "TRANSFER";
                            message.updateNumber = ac.ExternalParty;
                            message.LineNumber = "1462";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} numara {ac.DN.Number} numaralı dahiliye connected oldu (Attended Transfer Inbound TYPE 2 ). Durumu = Connected/Active , Yön = Inbound");
                        }
                        // Call Pickup
                        if (ac.DN != null && ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Connected && ac.InternalParty != null && ac.InternalParty.ToString().Contains("externalline") && ac.ExternalParty == Program.PBXPICKUPNUMBER)
                        {
                            // Pickup handling matches the ring group half: the record is found
                            // again by call ID, and LostRace stops a second report.
                            postdata = CustomerDictionary.FirstOrDefault(x => int.Parse(x.Value.CallID) == ac.CallID).Value;
                            if (postdata == null || postdata.LostRace)
                                return;
                            // As above, postdata is swapped for the picked-up record, so the last
                            // check of this half reads that record's flags and numbers.
                            postdata.IsConnected = true;
                            postdata.LostRace = true;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = ac.DN.Number;
                            message.extensionId = ac.DN.Number;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == ac.DN.Number)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "ACTIVE_PICKUP";
                            message.LineNumber = "1534";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} numara {ac.DN.Number} numaralı dahiliye connected oldu. PICK UP  Durumu = Connected-Transfer , Yön = Inbound");
                        }
                        // LAST BLIND TRANSFER
                        if (ac.Status == ConnectionStatus.Connected && ac.DN != null && ac.InternalParty != null && postdata.isMobile && ac.ExternalParty == postdata.CallerNumber && ac.InternalParty.Number == postdata.TransfererNumber & ac.DN.Number == postdata.TransferedNumber && !postdata.isTransferred && !postdata.isInboundAttendedTransfer)
                        {
                            // Last check of this half: a blind transfer on a record marked
                            // isMobile, reported once and then blocked by isTransferred. It is not
                            // reached after a transferred plain answer, because that branch
                            // returned earlier.
                            postdata.isTransferred = true;
                            var message = new O365Service.Objects.SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.TransferedNumber;
                            message.extensionId = postdata.TransferedNumber;
                            message.extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.TransferedNumber)?.FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "ACTIVE";
                            message.LineNumber = "1564";
                            var messageString = JsonConvert.SerializeObject(message);
                            Serilog.Log.Information(messageString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", messageString);
                            LogHelper.Log($"MOBILE {ac.CallID} callid {postdata.CallerNumber} numara {postdata.TransferedNumber} numaralı dahiliye connected oldu.(Blind Transfer Connected -- Mobile App Transfer to Other) Durumu = Connected/Active , Yön = Internal");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the full exception text, stack trace included, and swallows it, so a
                // failure on one notification does not propagate to the code that raised the
                // event.
                Serilog.Log.Error(ex.ToString());
            }
        }
    }
}
