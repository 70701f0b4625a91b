/*
 * Reconciles the PBX's live connections with the service's own call records and pushes every state
 * change to all SignalR clients as JSON CALLSTATE or CALLUPDATE messages, which are also logged.
 * One pass walks every connection, grouped by call id, and updates ActiveCalls, RingGroup and
 * QueueIdDictionary. Tracked calls are checked for answer, pickup, IVR or menu exits, forwarding
 * and transfers, and untracked ringing connections become new records. A trim block then ends
 * ring-group members that stopped ringing since the previous pass, using destCopy as that pass's
 * snapshot. A final sweep sends hangups for recorded calls the PBX no longer lists. State stays in
 * the class's dictionaries between passes, so each pass builds on what earlier passes recorded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using O365Service.Objects;
using O365SyncService.Objects;
using Serilog;
using TCX.Configuration;

namespace O365SyncService.Functions
{
    public partial class CallChecker
    {
        // The destination numbers seen ringing for ring-group or queue calls in the previous pass.
        // The trim block below compares its count with this pass's.
        List<string> destCopy = new List<string>();

        /// <summary>
        /// Runs one reconciliation pass and is meant to be called repeatedly, because the
        /// ring-group trim compares against destCopy from the pass before. The loop body uses
        /// continue to stop handling a connection as soon as one branch has dealt with it, so the
        /// order of the branches decides which rule wins. The dictionaries are changed in place and
        /// this method takes no lock.
        /// </summary>
        public async Task Check()
        {
            // Any exception ends the whole pass in the catch below. Changes and messages made
            // before it stay in effect, and the trim, snapshot and cleanup steps after the failing
            // point are skipped for that pass.
            try
            {
                // Collects the destination numbers seen ringing for ring-group or queue calls
                // during this pass. The list is pooled over every call id rather than kept per
                // group, and it becomes destCopy at the end of the pass.
                List<string> destinationNumbersRingAll = new List<string>();
                #region for loop
                // Each entry is one PBX call id with all of its legs. A call can show several
                // connections at once, such as one ringing leg per ring-group member, so the same
                // ActiveCalls record may be visited several times in one pass.
                foreach (KeyValuePair<uint, List<ActiveConnection>> x in PhoneSystem.Root.GetActiveConnectionsByCallID())
                {
                    foreach (var activeConnection in x.Value)
                    {
                        // A tracked queue call whose internal party is now an IVR is dropped from
                        // every record without a message. Handling of this connection goes on, and
                        // because the ActiveCalls lookup below now fails, the connection is
                        // treated as untracked. QueueIdDictionary is keyed by the raw CallID,
                        // while ActiveCalls and RingGroup use its uint cast.
                        if (activeConnection.InternalParty is not null && activeConnection.InternalParty.ToString().Contains("ivr") && activeConnection.DN is not null && activeConnection.DN.ToString().Contains("queue") && ActiveCalls.ContainsKey((uint)activeConnection.CallID) && QueueIdDictionary.ContainsKey(activeConnection.CallID))
                        {
                            // Only the RingGroup removal needs a guard, because the condition
                            // above already proved the other two keys exist.
                            if(RingGroup.ContainsKey((uint)activeConnection.CallID)) RingGroup.Remove((uint)activeConnection.CallID);
                            ActiveCalls.Remove((uint)activeConnection.CallID);
                            QueueIdDictionary.Remove(activeConnection.CallID);
                        }
                        // The stored value may be null, because the specialmenu branch and the
                        // trim block write null to keep an id known without a record. TryGetValue
                        // still returns true for such a key.
                        if (ActiveCalls.TryGetValue((uint)activeConnection.CallID, out ActiveCallsData call_AC))
                        {
                            // This block is entered for a non-null record that is not a ring-group
                            // call, or for any connected leg. A ringing leg of a ring-group call
                            // skips it and goes to the member bookkeeping below. A ringing leg
                            // with a null record skips both and reaches the new-call path.
                            if (((call_AC is not null && !call_AC.ringGroup) || activeConnection.Status == ConnectionStatus.Connected))
                            {
                                // A connected leg of a null record, or an inbound call's leg on an
                                // external line, produces no message here.
                                if (call_AC is null || (call_AC.direction.Equals("Inbound") && _callCheckHelperMethods.Value.checkExternalLines(activeConnection.DN.Number)))//IVR ÜZERİNDE BİTİĞİ ÇAĞRILARIN STATE'İ BURDA AYARLANMAKTA 
                                {
                                    continue;
                                }
                                else if (activeConnection.DN is not null && activeConnection.DN.ToString().Contains("ivr") && activeConnection.Status == ConnectionStatus.Connected && call_AC.status == ConnectionStatus.Ringing)
                                {
                                    // Either operand of the OR passes whenever ringGroup is set.
                                    // Every ring-group call, including one the trim block marked
                                    // ivr_pass, is therefore left alone here, and only
                                    // single-destination calls get the hangup below.
                                    if (call_AC.ringGroup && call_AC.destinationNumber.Equals("ivr_pass") || call_AC.ringGroup)
                                    {
                                        continue;
                                    }
                                    // A non-group call still ringing in the record but now
                                    // connected to an IVR DN ended unanswered at its destination,
                                    // so that destination gets HANGUP NO_ANSWER. For internal
                                    // calls the message is addressed to the caller's extension,
                                    // otherwise to the destination. The mail address comes from
                                    // the PBX extension with that number and is null if none
                                    // matches.
                                    SocketMessage message = new SocketMessage
                                    {
                                        callerNumber = call_AC.callerNumber,
                                        callId = call_AC.callId.ToString(),
                                        destinationNumber = call_AC.destinationNumber,
                                        direction = call_AC.direction,
                                        extensionId = call_AC.direction.Equals("Internal") ? call_AC.callerNumber : call_AC.destinationNumber,
                                        extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == (call_AC.direction.Equals("Internal") ? call_AC.callerNumber : call_AC.destinationNumber)).FirstOrDefault()?.EmailAddress,
                                        message = "CALLSTATE",
                                        status = "HANGUP",
                                        hangupReason = "NO_ANSWER",
                                        LineNumber = "347"
                                    };
                                    // Each message is serialized with Newtonsoft.Json, logged, and
                                    // broadcast to every connected SignalR client under the method
                                    // name ServerMessage. Because each send is awaited, clients
                                    // receive messages in the order the branches produce them.
                                    string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(message);
                                    Log.Information(jsonString);
                                    await _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                    // The record stays in ActiveCalls with status Ringing. Its
                                    // destination no longer equals any real DN number, and when
                                    // the PBX later ends the call, the final sweep reports it as
                                    // NO_ANSWER with this value.
                                    call_AC.destinationNumber = "skip";
                                    continue;
                                }
                                else if (activeConnection.DN.ToString().Contains("specialmenu"))
                                {
                                    SocketMessage message = new SocketMessage
                                    {
                                        callerNumber = call_AC.callerNumber,
                                        callId = call_AC.callId.ToString(),
                                        destinationNumber = call_AC.destinationNumber,
                                        direction = call_AC.direction,
                                        extensionId = call_AC.direction.Equals("Internal") ? call_AC.callerNumber : call_AC.destinationNumber,
                                        extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == (call_AC.direction.Equals("Internal") ? call_AC.callerNumber : call_AC.destinationNumber)).FirstOrDefault()?.EmailAddress,
                                        message = "CALLSTATE",
                                        status = "HANGUP",
                                        hangupReason = "NO_ANSWER",
                                        LineNumber = "327"
                                    };
                                    string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(message);
                                    Log.Information(jsonString);
                                    await _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                    // Setting the slot to null instead of removing it keeps the id
                                    // known. The null-entry guard above then skips it, and the final
                                    // cleanup removes it silently once the PBX ends the call.
                                    ActiveCalls[(uint)activeConnection.CallID] = null;
                                    continue;
                                }
                                else if (call_AC.status == ConnectionStatus.Ringing && activeConnection.Status == ConnectionStatus.Connected)
                                {
                                    // A ringing record answered from the pickup number means
                                    // another extension picked the call up. The record's
                                    // destination moves to the answering DN before the message is
                                    // built, so ACTIVE_PICKUP and any later hangup name that
                                    // extension. Setting the status to Connected stops later
                                    // passes from treating the call as ringing.
                                    if (activeConnection.ExternalParty == Program.PBXPICKUPNUMBER)
                                    {
                                        call_AC.destinationNumber = activeConnection.DN.Number;
                                        SocketMessage message = new SocketMessage
                                        {
                                            callerNumber = call_AC.callerNumber,
                                            callId = activeConnection.CallID.ToString(),
                                            destinationNumber = activeConnection.DN.Number,
                                            extensionId = activeConnection.DN.Number,
                                            extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == activeConnection.DN.Number).FirstOrDefault()?.EmailAddress,
                                            message = "CALLSTATE",
                                            status = "ACTIVE_PICKUP",
                                            LineNumber = "780"
                                        };
                                        string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(message);
                                        Log.Information(jsonString);
                                        await _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                        call_AC.status = ConnectionStatus.Connected;
                                        continue;
                                    }
                                    else if (!call_AC.ringGroup && call_AC.destinationNumber != activeConnection.DN.Number)
                                    {
                                        continue;
                                    }
                                    else if (call_AC.ringGroup)
                                    {
                                        // Legs on external lines or on a queue's own number are
                                        // not agent answers and are ignored. For internal calls,
                                        // the same applies when the external party is a queue
                                        // number.
                                        if (_callCheckHelperMethods.Value.checkExternalLines(activeConnection.DN.Number) || (call_AC.direction.Equals("Internal") && QueueGroupStrats.ContainsKey(activeConnection.ExternalParty)) || QueueGroupStrats.ContainsKey(activeConnection.DN.Number)) //Queue içersinde queue numarası wait state'e düştüğü için bu durumu engellemek için.
                                        {
                                            continue;
                                        }
                                        // The answering member is taken out before
                                        // RingGroupHangups runs, so the helper sees the group
                                        // without it, and the list the helper returns replaces the
                                        // pooled ring list. Removing the group afterwards means
                                        // the trim block and the final sweep no longer handle this
                                        // call as a ring group.
                                        RingGroup[call_AC.callId].Remove(activeConnection.DN.Number);
                                        destinationNumbersRingAll = _callCheckHelperMethods.Value.RingGroupHangups(destinationNumbersRingAll, RingGroup);
                                        RingGroup.Remove(call_AC.callId);
                                        SocketMessage message = new SocketMessage
                                        {
                                            callerNumber = call_AC.callerNumber,
                                            callId = call_AC.callId.ToString(),
                                            destinationNumber = activeConnection.DN.Number,
                                            direction = call_AC.direction,
                                            extensionId = call_AC.direction.Equals("Internal") ? call_AC.callerNumber : activeConnection.DN.Number,
                                            extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == (call_AC.direction.Equals("Internal") ? call_AC.callerNumber : activeConnection.DN.Number)).FirstOrDefault()?.EmailAddress,
                                            message = "CALLSTATE",
                                            status = "ACTIVE",
                                            LineNumber = "386"
                                        };
                                        string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(message);
                                        Log.Information(jsonString);
                                        await _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                        call_AC.destinationNumber = activeConnection.DN.Number;
                                        // The call id is recorded in callIDsinCallcheck. The
                                        // record keeps ringGroup set, and its status becomes
                                        // Connected just after this branch.
                                        callIDsinCallcheck.Add(activeConnection.CallID);
                                    }
                                    else
                                    {
                                        SocketMessage message = new SocketMessage
                                        {
                                            callerNumber = call_AC.callerNumber,
                                            callId = call_AC.callId.ToString(),
                                            destinationNumber = activeConnection.DN.Number,
                                            direction = call_AC.direction,
                                            extensionId = call_AC.direction.Equals("Internal") ? call_AC.callerNumber : activeConnection.DN.Number,
                                            extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == (call_AC.direction.Equals("Internal") ? call_AC.callerNumber : activeConnection.DN.Number)).FirstOrDefault()?.EmailAddress,
                                            message = "CALLSTATE",
                                            status = "ACTIVE",
                                            LineNumber = "408"
                                        };
                                        string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(message);
                                        Log.Information(jsonString);
                                        await _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                    }
                                    // Marks the record as answered for both branches that fall
                                    // through to here. Later passes then take the transfer path
                                    // instead of the ringing ones, and the final sweep reports
                                    // NORMAL rather than NO_ANSWER.
                                    call_AC.status = activeConnection.Status;
                                    continue;
                                }
                                else if (call_AC.callId == activeConnection.CallID && call_AC.destinationNumber != activeConnection.DN.Number && activeConnection.Status == ConnectionStatus.Ringing && call_AC.status == ConnectionStatus.Ringing && call_AC.direction != "Outbound")//bu if callback tarafından kuyruklara düşebiliyor bu yüzden callback yoksa andle 
                                {
                                    SocketMessage message = new SocketMessage
                                    {
                                        callerNumber = call_AC.callerNumber,
                                        callId = call_AC.callId.ToString(),
                                        destinationNumber = call_AC.destinationNumber,
                                        direction = call_AC.direction,
                                        extensionId = call_AC.direction.Equals("Internal") ? call_AC.callerNumber : call_AC.destinationNumber,
                                        extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == (call_AC.direction.Equals("Internal") ? call_AC.callerNumber : call_AC.destinationNumber)).FirstOrDefault()?.EmailAddress,
                                        message = "CALLSTATE",
                                        status = "HANGUP",
                                        hangupReason = "NO_ANSWER",
                                        LineNumber = "476"
                                    };
                                    string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(message);
                                    Log.Information(jsonString);
                                    await _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                    // The second message is built from the updated record, so it
                                    // names the new destination.
                                    call_AC.destinationNumber = activeConnection.DN.Number;

                                    SocketMessage _message = new SocketMessage
                                    {
                                        callerNumber = call_AC.callerNumber,
                                        callId = call_AC.callId.ToString(),
                                        destinationNumber = call_AC.destinationNumber,
                                        extensionId = call_AC.direction.Equals("Internal") ? call_AC.callerNumber : call_AC.destinationNumber,
                                        extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == (call_AC.direction.Equals("Internal") ? call_AC.callerNumber : call_AC.destinationNumber)).FirstOrDefault()?.EmailAddress,
                                        message = "CALLSTATE",
                                        status = "RINGING",
                                        updateNumber = call_AC.callerNumber,
                                        LineNumber = "507"
                                    };
                                    jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(_message);
                                    Log.Information(jsonString);
                                    await _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                }
                                #region Transfer CallState

                                // The helper's result is acted on only when it is a plausible new
                                // target: not null, not an external line, not the current
                                // destination, caller or pickup number, on a leg with no
                                // OriginatedBy, for an answered call, and not on an IVR DN.
                                string changedNumber = _callCheckHelperMethods.Value.isBlindTransfer(call_AC, activeConnection);  //Transfer var mı diye kontrol ediliyor.
                                if (changedNumber is not null && !_callCheckHelperMethods.Value.checkExternalLines(changedNumber) && changedNumber != call_AC.destinationNumber &&
                                    changedNumber != call_AC.callerNumber && changedNumber != Program.PBXPICKUPNUMBER && activeConnection.OriginatedBy is null
                                    && call_AC.status == ConnectionStatus.Connected && !activeConnection.DN.ToString().Contains("ivr"))
                                {
                                    // The transfer leg is written to the text log before any
                                    // message is sent.
                                    LogHelper.Log("Transfer acsi aşağıda");
                                    LogHelper.Log(activeConnection.ToString());
                                    #region Actions
                                    // An attended transfer was flagged when the consult call was
                                    // created, in the new-call branch below. That consult call's record supplies
                                    // the transferring extension and is then closed with a
                                    // TRANSFER hangup. A flag whose consult call has already
                                    // ended is a blind transfer.
                                    if (call_AC.AttendedCallFlag && ActiveCalls.ContainsKey(call_AC.AttendedCallId))
                                    {
                                        // The CALLUPDATE goes to the extension that started the
                                        // consult call, which is the consult record's
                                        // callerNumber. The consult record is then hung up as
                                        // TRANSFER for its own destination and removed, so the
                                        // final sweep does not report it again.
                                        SocketMessage _message = new SocketMessage
                                        {
                                            callerNumber = call_AC.callerNumber,
                                            callId = call_AC.callId.ToString(),
                                            destinationNumber = changedNumber,
                                            direction = call_AC.direction,
                                            extensionId = ActiveCalls[call_AC.AttendedCallId].callerNumber,
                                            extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == ActiveCalls[call_AC.AttendedCallId].callerNumber).FirstOrDefault()?.EmailAddress,
                                            message = "CALLUPDATE",
                                            status = "TRANSFER",
                                            updateNumber = call_AC.callerNumber,
                                            LineNumber = "490"
                                        };
                                        string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(_message);
                                        Log.Information(jsonString);
                                        await _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                        _message = new SocketMessage
                                        {
                                            callerNumber = ActiveCalls[call_AC.AttendedCallId].callerNumber,
                                            callId = ActiveCalls[call_AC.AttendedCallId].callId.ToString(),
                                            destinationNumber = ActiveCalls[call_AC.AttendedCallId].destinationNumber,
                                            direction = ActiveCalls[call_AC.AttendedCallId].direction,
                                            extensionId = ActiveCalls[call_AC.AttendedCallId].destinationNumber,
                                            extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == ActiveCalls[call_AC.AttendedCallId].destinationNumber).FirstOrDefault()?.EmailAddress,
                                            message = "CALLSTATE",
                                            status = "HANGUP",
                                            hangupReason = "TRANSFER",
                                            LineNumber = "592"
                                        };
                                        jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(_message);
                                        Log.Information(jsonString);
                                        await _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                        ActiveCalls.Remove(call_AC.AttendedCallId);
                                    }
                                    else
                                    {
                                        // With no live consult record, the transfer is treated as
                                        // blind. The current destination gets HANGUP TRANSFER and
                                        // the new number gets RINGING. The record goes back to
                                        // Ringing, so the new number's connected leg takes the
                                        // answer branch on a later pass.
                                        SocketMessage _message = new SocketMessage
                                        {
                                            callerNumber = call_AC.callerNumber,
                                            callId = call_AC.callId.ToString(),
                                            destinationNumber = call_AC.destinationNumber,
                                            direction = call_AC.direction,
                                            extensionId = call_AC.destinationNumber,
                                            extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == call_AC.destinationNumber).FirstOrDefault()?.EmailAddress,
                                            message = "CALLSTATE",
                                            status = "HANGUP",
                                            hangupReason = "TRANSFER",
                                            LineNumber = "614"
                                        };
                                        string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(_message);
                                        Log.Information(jsonString);
                                        await _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                        _message = new SocketMessage
                                        {
                                            callerNumber = call_AC.callerNumber,
                                            callId = call_AC.callId.ToString(),
                                            destinationNumber = changedNumber,
                                            extensionId = changedNumber,
                                            extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == changedNumber).FirstOrDefault()?.EmailAddress,
                                            message = "CALLSTATE",
                                            status = "RINGING",
                                            updateNumber = call_AC.callerNumber,
                                            LineNumber = "507"
                                        };
                                        jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(_message);
                                        Log.Information(jsonString);
                                        await _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                        call_AC.status = ConnectionStatus.Ringing;
                                    }
                                    // Both paths end with the new number as the destination. The
                                    // record is re-added only when its key is missing from
                                    // ActiveCalls; normally the key is still there and the Add is
                                    // skipped.
                                    call_AC.destinationNumber = changedNumber;
                                    if (!ActiveCalls.ContainsKey(call_AC.callId)) ActiveCalls.Add(call_AC.callId, call_AC);
                                }
                                #endregion  
                                #endregion
                            }
                        }
                        // Ring-group member bookkeeping is reached by ring-group legs that no
                        // branch above ended, mostly ringing ones. Each such leg is rebuilt into a
                        // fresh leg-level record, in the same way as a new call, and the group's
                        // entry for that member is added or refreshed.
                        if (call_AC is not null && call_AC.ringGroup)
                        {
                            if (call_AC.direction == "Inbound" && _callCheckHelperMethods.Value.checkExternalLines(activeConnection.DN.Number))
                            {
                                continue;
                            }
                            else
                            {
                                ActiveCallsData baseCallData = new ActiveCallsData();

                                baseCallData.status = activeConnection.Status;
                                baseCallData.callId = (uint)activeConnection.CallID;
                                baseCallData.direction = _callCheckHelperMethods.Value.CallDirection(activeConnection);
                                // For inbound and internal calls the external party is the caller
                                // and the DN is the callee. For outbound calls it is the reverse.
                                // The same split is used for newCall below and must stay in step.
                                baseCallData.callerNumber = baseCallData.direction.Equals("Inbound") || baseCallData.direction.Equals("Internal") ? activeConnection.ExternalParty : activeConnection.DN.Number;
                                baseCallData.destinationNumber = baseCallData.direction.Equals("Inbound") || baseCallData.direction.Equals("Internal") ? activeConnection.DN.Number : activeConnection.ExternalParty;
                                // The attended-transfer id is stored on the member's record, but
                                // this branch does not flag the matched call the way the new-call
                                // path does.
                                baseCallData.AttendedCallId = _callCheckHelperMethods.Value.AttendedTransferID(baseCallData.callerNumber, baseCallData.destinationNumber, baseCallData.callId);

                                // Outbound legs of a group call are not members and are skipped.
                                if (baseCallData.direction == "Outbound")
                                {
                                    continue;
                                }
                                else
                                {
                                    // This handles a member that starts ringing after the group
                                    // was first recorded, as with hunt or overflow strategies. It
                                    // is added and announced once. Members already known are only
                                    // refreshed, in the else branch below.
                                    if (RingGroup.ContainsKey(baseCallData.callId) && !RingGroup[baseCallData.callId].ContainsKey(baseCallData.destinationNumber))  //Ring Group Call Support
                                    {
                                        destinationNumbersRingAll.Add(activeConnection.DN.Number);
                                        // The member's stored record is this leg-level record,
                                        // while the announcement takes caller and direction from
                                        // the group's own record.
                                        RingGroup[baseCallData.callId].Add(baseCallData.destinationNumber, baseCallData);
                                        SocketMessage message = new SocketMessage
                                        {
                                            callerNumber = call_AC.callerNumber,
                                            callId = call_AC.callId.ToString(),
                                            destinationNumber = activeConnection.DN.Number,
                                            direction = call_AC.direction,
                                            extensionId = activeConnection.DN.Number,
                                            extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == activeConnection.DN.Number).FirstOrDefault()?.EmailAddress,
                                            message = "CALLSTATE",
                                            status = "RINGING",
                                            LineNumber = "374"
                                        };
                                        string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(message);
                                        Log.Information(jsonString);
                                        await _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                    }
                                    else
                                    {
                                        // A known member that is still ringing is added to the
                                        // pooled list once, so the trim block counts it as
                                        // ringing, and its stored record is replaced with this
                                        // pass's data. A leg whose call has no group entry, such
                                        // as after the group was removed on answer, only adds to
                                        // the list.
                                        if (!destinationNumbersRingAll.Contains(baseCallData.destinationNumber))
                                        {
                                            destinationNumbersRingAll.Add(baseCallData.destinationNumber);
                                        }
                                        if (RingGroup.ContainsKey(baseCallData.callId) && RingGroup[baseCallData.callId].ContainsKey(baseCallData.destinationNumber))
                                        {
                                            RingGroup[baseCallData.callId][baseCallData.destinationNumber] = baseCallData;
                                        }
                                    }
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            // Set when the call is a queue call with a multi-agent strategy, so
                            // that it is tracked like a ring group below even though no ring group
                            // originated its leg.
                            bool ringAllHolder = false;
                            // Legs on external lines are never recorded as calls.
                            if (_callCheckHelperMethods.Value.checkExternalLines(activeConnection.DN.Number))//External checkleme son bloğa koyulmalı //yardımcı onEXTERNALLiNE methodu?
                            {
                                continue;
                            }
                            else if (activeConnection.Status != ConnectionStatus.Ringing)
                            {
                                // A connected leg on a queue DN marks the call as a queue call by
                                // mapping its id to the queue's number, which later selects the
                                // strategy from QueueGroupStrats. Only the first queue seen for a
                                // call is stored. Every non-ringing leg ends here, so only ringing
                                // legs create records.
                                if (activeConnection.Status == ConnectionStatus.Connected && activeConnection.DN.ToString().Contains("queue") && !QueueIdDictionary.ContainsKey(activeConnection.CallID))
                                {
                                    QueueIdDictionary.Add(activeConnection.CallID, activeConnection.DN.Number);
                                    continue;
                                }
                                else continue;
                            }
                            // Caller and destination are split the same way as for group members
                            // above. Example: an inbound leg with ExternalParty 900 and DN 201
                            // gives caller 900 and destination 201; for an outbound leg the two
                            // are swapped.
                            ActiveCallsData newCall = new ActiveCallsData();
                            newCall.status = activeConnection.Status;
                            newCall.callId = (uint)activeConnection.CallID;
                            newCall.direction = _callCheckHelperMethods.Value.CallDirection(activeConnection);
                            newCall.callerNumber = newCall.direction.Equals("Inbound") || newCall.direction.Equals("Internal") ? activeConnection.ExternalParty : activeConnection.DN.Number;
                            newCall.destinationNumber = newCall.direction.Equals("Inbound") || newCall.direction.Equals("Internal") ? activeConnection.DN.Number : activeConnection.ExternalParty;
                            newCall.AttendedCallId = _callCheckHelperMethods.Value.AttendedTransferID(newCall.callerNumber, newCall.destinationNumber, newCall.callId);

                            // Outbound calls, and legs whose caller reads MakeCall, are not
                            // tracked by this path.
                            if (newCall.direction.Equals("Outbound") || newCall.callerNumber.Equals("MakeCall"))//Outbound call handling
                            {
                                continue;
                            }
                            else
                            {
                                // A positive id means AttendedTransferID matched an existing call.
                                // That call is flagged and pointed back to this new call, which
                                // the transfer branch later uses to treat the transfer as
                                // attended. The matched id must be a key of ActiveCalls with a
                                // non-null record, or the indexer throws and the pass ends in the
                                // catch.
                                if (newCall.AttendedCallId > 0)
                                {
                                    ActiveCalls[newCall.AttendedCallId].AttendedCallId = newCall.callId;
                                    ActiveCalls[newCall.AttendedCallId].AttendedCallFlag = true;
                                }
                                // For queue calls, the queue's strategy decides the path. RingAll,
                                // HuntBy3s and First3Available queues go through the ring-group
                                // path, and any other strategy is treated as one agent at a time.
                                // The queue number must be a key of QueueGroupStrats.
                                if (QueueIdDictionary.ContainsKey(activeConnection.CallID))
                                {
                                    if (!(QueueGroupStrats[QueueIdDictionary[activeConnection.CallID]].Contains("RingAll") || QueueGroupStrats[QueueIdDictionary[activeConnection.CallID]].Contains("HuntBy3s") || QueueGroupStrats[QueueIdDictionary[activeConnection.CallID]].Contains("First3Available"))) //İlerleyen zamanlarda yeni kuyruk stratejileri eklendiğinden dolayı default olarak bu şekilde devam edildi.
                                    {
                                        // A single-agent queue call is announced only once. Later
                                        // agents the queue tries are handled by the forward branch
                                        // above.
                                        if (ActiveCalls.TryGetValue(newCall.callId, out _)) { continue; }

                                        SocketMessage message = new SocketMessage
                                        {
                                            callerNumber = newCall.callerNumber,
                                            callId = newCall.callId.ToString(),
                                            destinationNumber = newCall.destinationNumber,
                                            direction = newCall.direction,
                                            extensionId = newCall.destinationNumber,
                                            extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == newCall.destinationNumber).FirstOrDefault()?.EmailAddress,
                                            message = "CALLSTATE",
                                            status = "RINGING",
                                            LineNumber = "573"
                                        };
                                        string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(message);
                                        Log.Information(jsonString);
                                        await _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                        // TryAdd never overwrites, and the guard above has already
                                        // returned for a known id, so this adds the record once.
                                        ActiveCalls.TryAdd(newCall.callId, newCall);
                                        continue;
                                    }
                                    ringAllHolder = true;
                                }
                                // Ring groups are recognised by the leg's OriginatedBy text
                                // containing ringgroup, and multi-agent queues by ringAllHolder.
                                // Marking the record ringGroup sends its later ringing legs to the
                                // member bookkeeping instead of this path. The new map is used
                                // only when the call has no group yet.
                                if ((activeConnection.OriginatedBy is not null && activeConnection.OriginatedBy.ToString().Contains("ringgroup")) || ringAllHolder)//Ring Group Support
                                {
                                    newCall.ringGroup = true;
                                    Dictionary<string, ActiveCallsData> ringGroups = new Dictionary<string, ActiveCallsData>();

                                    // An existing group means another member rang first, in this
                                    // pass or an earlier one. A new member is added and announced,
                                    // while a known member only has its entry replaced.
                                    if (RingGroup.ContainsKey(newCall.callId))
                                    {
                                        if (!RingGroup[newCall.callId].ContainsKey(newCall.destinationNumber))
                                        {
                                            // call_AC is the out-value of the failed ActiveCalls
                                            // lookup above, so it is null here. The member is stored
                                            // with a null value, which the final cleanup skips
                                            // when it sends hangups.
                                            RingGroup[newCall.callId].Add(newCall.destinationNumber, call_AC);
                                            SocketMessage message = new SocketMessage
                                            {
                                                callerNumber = newCall.callerNumber,
                                                callId = newCall.callId.ToString(),
                                                destinationNumber = activeConnection.DN.Number,
                                                direction = newCall.direction,
                                                extensionId = activeConnection.DN.Number,
                                                extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == activeConnection.DN.Number).FirstOrDefault()?.EmailAddress,
                                                message = "CALLSTATE",
                                                status = "RINGING",
                                                LineNumber = "433"
                                            };
                                            string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(message);
                                            Log.Information(jsonString);
                                            await _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                        }
                                        else
                                        {
                                            // The known member's entry is replaced with the
                                            // looked-up record, which may be null.
                                            RingGroup[newCall.callId][newCall.destinationNumber] = call_AC;
                                        }
                                    }
                                    else
                                    {
                                        // For the group's first leg, a new member map is created
                                        // with this record as its only entry, and RINGING is sent
                                        // for that member.
                                        ringGroups.Add(newCall.destinationNumber, newCall);
                                        RingGroup.Add(newCall.callId, ringGroups);

                                        SocketMessage message = new SocketMessage
                                        {
                                            callerNumber = newCall.callerNumber,
                                            callId = newCall.callId.ToString(),
                                            destinationNumber = activeConnection.DN.Number,
                                            direction = newCall.direction,
                                            extensionId = activeConnection.DN.Number,
                                            extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == activeConnection.DN.Number).FirstOrDefault()?.EmailAddress,
                                            message = "CALLSTATE",
                                            status = "RINGING",
                                            LineNumber = "670"
                                        };
                                        string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(message);
                                        Log.Information(jsonString);
                                        await _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                    }
                                    // The indexer also replaces the null slot of a call that was
                                    // live before the start, so it is tracked as the ring-group
                                    // call it now is.
                                    destinationNumbersRingAll.Add(newCall.destinationNumber);
                                    ActiveCalls[(uint)activeConnection.CallID] = newCall;
                                }
                                else if (!ActiveCalls.TryGetValue((uint)activeConnection.CallID, out _)) //Eger callcheck'in dödürdügü callid activecallsda yoksa
                                {
                                    SocketMessage message = new SocketMessage
                                    {
                                        callerNumber = newCall.callerNumber,
                                        callId = newCall.callId.ToString(),
                                        destinationNumber = activeConnection.DN.Number,
                                        direction = newCall.direction,
                                        extensionId = newCall.direction.Equals("Internal") ? newCall.callerNumber : activeConnection.DN.Number,
                                        extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == (newCall.direction.Equals("Internal") ? newCall.callerNumber : activeConnection.DN.Number)).FirstOrDefault()?.EmailAddress,
                                        message = "CALLSTATE",
                                        status = "RINGING",
                                        LineNumber = "693"
                                    };
                                    string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(message);
                                    Log.Information(jsonString);
                                    await _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                    // Add throws if the key already exists, but the TryGetValue
                                    // guard above prevents that. The same guard also stops a null
                                    // slot from being announced again through this branch.
                                    ActiveCalls.Add((uint)activeConnection.CallID, newCall); //ActiveCallse ekleniyor
                                }
                            }
                        }
                    }
                }
                #endregion
                #region RingGroup Eksiltme işlemi, RingGroup içerisindeki destinationNumber a sahip callidli bir call'un hangup olmasını engellemek için 
                // Every ring group is compared with all the members seen ringing in this pass.
                foreach (var item in RingGroup) //Hangi call'a düşen bir arama olmuş ise RingGroup dictionarynin callid'sine göre seçtik
                {                              //seçtiğimiz callid için o an ringgroup'daki ögelerin hangisinin hangup olduğunu belirlemek için kullanılan if blogu.
                    // The trim runs only when the number of ringing members changed since the
                    // previous pass and that pass saw at least one. Example: 201, 202, 203 before
                    // and 201, 203 now gives counts 3 and 2, so the trim runs. If 202 stopped and
                    // 204 started, both counts are 3 and nothing is trimmed in that pass. The
                    // counts come from the pooled lists, so the test gives the same answer for
                    // every group.
                    if (destinationNumbersRingAll.Count != destCopy.Count && destCopy.Count > 0)
                    {
                        // Example: group members {201, 202, 203} with 201 and 203 seen ringing
                        // give membersNotRinging {202}, and 202 gets a NO_ANSWER hangup.
                        List<string> membersNotRinging = RingGroup[item.Key].Keys.ToList<string>().Except(destinationNumbersRingAll).ToList<string>();
                        foreach (string a in membersNotRinging)
                        {
                            // The member's call id is read before any removal because it is the
                            // key into QueueIdDictionary for the strategy check below.
                            uint destinationNumberCallId = RingGroup[item.Key][a].callId;
                            SocketMessage message = new SocketMessage
                            {
                                callerNumber = RingGroup[item.Key][a].callerNumber,
                                callId = RingGroup[item.Key][a].callId.ToString(),
                                destinationNumber = RingGroup[item.Key][a].destinationNumber,
                                direction = RingGroup[item.Key][a].direction,
                                extensionId = RingGroup[item.Key][a].destinationNumber,
                                extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == RingGroup[item.Key][a].destinationNumber).FirstOrDefault()?.EmailAddress,
                                message = "CALLSTATE",
                                status = "HANGUP",
                                hangupReason = "NO_ANSWER",
                                LineNumber = "253"
                            };
                            string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(message);
                            Log.Information(jsonString);
                            await _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                            destinationNumbersRingAll.Remove(a);
                            // The remaining pooled list is written to the text log after each
                            // trimmed member.
                            LogHelper.Log(String.Join(",", destinationNumbersRingAll));
                            // RingGroup[item.Key] is changed while the outer foreach runs over
                            // RingGroup. Removing a whole group below changes the collection
                            // being enumerated, and the next MoveNext then throws into the catch.
                            if (RingGroup.ContainsKey(item.Key)) RingGroup[item.Key].Remove(a);
                            // Reached when the last remaining member of a group has just been
                            // trimmed.
                            if (RingGroup.ContainsKey(item.Key) && RingGroup[item.Key].Count == 0)
                            {
                                // The strategy tests apply only to queue calls. A plain ring
                                // group, and a HuntBy3s or First3Available queue, keeps its
                                // empty entry, and the call, for the agents rung next.
                                if (QueueIdDictionary.ContainsKey((int)destinationNumberCallId) && (!QueueGroupStrats[QueueIdDictionary[(int)destinationNumberCallId]].Equals("HuntBy3s") && !QueueGroupStrats[QueueIdDictionary[(int)destinationNumberCallId]].Equals("First3Available")))
                                {
                                    // For a RingAll queue, the emptied group is kept and the
                                    // record is marked ivr_pass, which the IVR branch treats as a
                                    // ring-group call. For other queue strategies, the group is
                                    // dropped and the ActiveCalls slot is set to null, so the
                                    // final sweep later removes it without another message.
                                    if (QueueGroupStrats[QueueIdDictionary[(int)destinationNumberCallId]].Equals("RingAll"))
                                    {
                                        ActiveCalls[item.Key].destinationNumber = "ivr_pass";
                                        LogHelper.Log("IFe girdi");
                                    }
                                    else
                                    {
                                        RingGroup.Remove(item.Key);
                                        ActiveCalls[item.Key] = null;
                                    }
                                }
                            }
                        }
                    }
                }
                // This pass's snapshot is the earlier one that the next pass compares with.
                destCopy = destinationNumbersRingAll.ToList<string>();
                #endregion
                #region ActiveCallsdaki hangup eksiklemek için kullanılan if blogu 
                // The keys are copied so that ActiveCalls can be changed inside the loop below.
                List<uint> callIDs = new List<uint>(ActiveCalls.Keys);
                // The sweep runs only when the number of recorded calls differs from the PBX's
                // live count, which is queried again here. Example: records {10, 11} and live
                // calls {11, 12} have equal counts, so 10 is not reported until the counts differ
                // on a later pass.
                if (callIDs.Count != PhoneSystem.Root.GetActiveConnectionsByCallID().Count)
                {
                    // Except yields recorded ids that are missing from the live map. Live calls
                    // with no record are ignored here, and each ended id is handled once because
                    // it is removed below.
                    List<uint> localKeys = new List<uint>(PhoneSystem.Root.GetActiveConnectionsByCallID().Keys);
                    List<uint> notIncludedKeys = callIDs.Except(localKeys).ToList();
                    foreach (uint id in notIncludedKeys)
                    {
                        Console.WriteLine(id);
                        // A call still held as a ring group ended before any member answered, so
                        // each stored member with a real record gets HANGUP NO_ANSWER. Null
                        // members and records with callId 0 are skipped. The id is then removed
                        // from both maps, and the results of those removals are written to the
                        // console.
                        if (RingGroup.ContainsKey(id))
                        {
                            Console.WriteLine("RingGroup içinde var");
                            foreach (var call_info in RingGroup[id].Values)
                            {
                                if (call_info is not null && call_info.callId != 0)
                                {
                                    SocketMessage message = new SocketMessage
                                    {
                                        callerNumber = call_info.callerNumber,
                                        callId = call_info.callId.ToString(),
                                        destinationNumber = call_info.destinationNumber,
                                        direction = call_info.direction,
                                        extensionId = call_info.direction.Equals("Internal") ? call_info.callerNumber : call_info.destinationNumber,
                                        extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == (call_info.direction.Equals("Internal") ? call_info.callerNumber : call_info.destinationNumber)).FirstOrDefault()?.EmailAddress,
                                        message = "CALLSTATE",
                                        status = "HANGUP",
                                        hangupReason = "NO_ANSWER",
                                        LineNumber = "1011"
                                    };
                                    string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(message);
                                    Log.Information(jsonString);
                                    await _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                }
                            }
                            if (ActiveCalls.ContainsKey(id)) Console.WriteLine(ActiveCalls.Remove(id));
                            if (RingGroup.ContainsKey(id)) Console.WriteLine(RingGroup.Remove(id));
                        }
                        else if (ActiveCalls[id] is null)
                        {
                            ActiveCalls.Remove(id);
                        }
                        else
                        {
                            // The record is removed before the message is sent. A call still
                            // Ringing in the record ended unanswered and is reported as NO_ANSWER;
                            // any other status is reported as NORMAL.
                            ActiveCallsData hangupCall = ActiveCalls[id];
                            ActiveCalls.Remove(id);
                            SocketMessage message = new SocketMessage
                            {
                                callerNumber = hangupCall.callerNumber,
                                callId = hangupCall.callId.ToString(),
                                destinationNumber = hangupCall.destinationNumber,
                                direction = hangupCall.direction,
                                extensionId = hangupCall.direction.Equals("Internal") ? hangupCall.callerNumber : hangupCall.destinationNumber,
                                extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == (hangupCall.direction.Equals("Internal") ? hangupCall.callerNumber : hangupCall.destinationNumber)).FirstOrDefault()?.EmailAddress,
                                message = "CALLSTATE",
                                status = "HANGUP",
                                hangupReason = hangupCall.status == ConnectionStatus.Ringing ? "NO_ANSWER" : "NORMAL",
                                LineNumber = "1053"
                            };
                            string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(message);
                            Log.Information(jsonString);
                            await _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // The full exception is logged and the pass ends. The next call to Check starts
                // from the stored dictionaries, and destCopy keeps its older value if the
                // exception came before the snapshot was taken.
                Log.Error(ex.ToString());
            }
        }
    }
}
