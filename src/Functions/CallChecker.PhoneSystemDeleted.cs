/*
 * Turns PBX notices that a CONNECTION object was deleted into call-state messages for SignalR
 * clients. Calls listed in ActiveCalls or QueueIdDictionary are skipped. For the rest, the handler
 * finds the matching CallData record in CustomerDictionary by number or call ID, then tests an
 * ordered chain of conditions on the deleted connection's status, parties and attached data and on
 * the record's flags. Each matched case builds a SocketMessage (mostly HANGUP with a reason,
 * sometimes ACTIVE or CALLUPDATE), logs it and broadcasts it as "ServerMessage" to every hub
 * client. Many cases also remove the record or set flags such as isTransferred, IsConnected or
 * isMakeCall, which later deletion notices for the same call test. After the main chain, separate
 * mobile checks can fire as well, followed by one last chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TCX.Configuration;
using Serilog;
using System.Net.Http;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using O365Service;
using O365Service.Objects;
using O365SyncService.Objects;
using System.Security;
using System.Collections.Concurrent;


namespace O365SyncService.Functions
{
    public partial class CallChecker
    {

        //Phone System Deleted
        internal void PhoneSystemDeleted(object sender, NotificationEventArgs e)
        {
            // Only deletions of CONNECTION entities are handled. Any other entity name returns at
            // once, with no message, no log entry and no change to the dictionaries.
            if (e.EntityName != "CONNECTION")
            {
                return;
            }

            // The as-cast gives null when ConfObject is not an ActiveConnection, and the next line
            // returns in that case. Everything after it can therefore dereference acon itself,
            // though not necessarily acon.DN or acon.InternalParty.
            ActiveConnection acon = e.ConfObject as ActiveConnection;
            if (acon == null) { return; }
            // A call found in ActiveCalls (looked up by the call ID cast to uint) or in
            // QueueIdDictionary (looked up by the int call ID) is not reported from here at all.
            // No message is sent and the CallData record is left in place.
            if (ActiveCalls.ContainsKey((uint)acon.CallID) || QueueIdDictionary.ContainsKey(acon.CallID))
            {
                return;
            }

            if (acon != null)
            {
                // postdata holds the CallData record that the rest of the method reads and
                // updates. It stays null until one of the lookups below assigns it, and every
                // later assignment replaces the earlier one.
                CallData postdata = null;
                // Each entry is tested in turn, and a match on a later entry overwrites a match on
                // an earlier one, so the last matching entry wins. Example: acon with DN.Number
                // "200", ExternalParty "555" and CallID 57. An entry keyed "555" is picked by the
                // second test. An entry with another key but CallID "57" is picked by the third
                // test, and whichever of the two comes later in enumeration order is kept.
                foreach (var item in CustomerDictionary)
                {
                    // Matching the key against the deleted connection's own DN number comes first,
                    // so it takes precedence over the external-party and call-ID tests for the
                    // same entry.
                    if (item.Key == acon.DN.Number)
                    {
                        postdata = CustomerDictionary[acon.DN.Number];
                    }
                    else if (item.Key == acon.ExternalParty)
                    {
                        postdata = CustomerDictionary[acon.ExternalParty];
                    }
                    else if (int.Parse(item.Value.CallID) == acon.CallID)
                    {
                        // An outbound record that is not an outbound attended transfer is fetched
                        // again under its DestinationNumber; every other record is fetched under
                        // its CallerNumber. This matches the removal calls below, which mostly
                        // drop outbound records by DestinationNumber and inbound or internal ones
                        // by CallerNumber.
                        if (item.Value.CallType == Objects.CallType.Outbound && !item.Value.isOutboundAttendedTransfer)
                        {
                            postdata = CustomerDictionary[item.Value.DestinationNumber];
                        }
                        else
                        {
                            postdata = CustomerDictionary[item.Value.CallerNumber];
                        }
                    }
                }

                // This second pass does work only for connections whose ExternalParty is the
                // literal "MakeCall" and only while the first pass found nothing. Once postdata is
                // set, the outer test fails for every later entry, so no later entry can replace
                // the match.
                foreach (var item in CustomerDictionary)
                {
                    if (acon.ExternalParty == "MakeCall" && postdata == null)
                    {
                        // These three log lines are written for every entry visited while postdata
                        // is still unresolved, so a large dictionary produces many log lines for a
                        // single deletion.
                        LogHelper.Log("Makecall datası geldi postdata aranıyor... ac datası aşağıda", nameof(CallChecker), 3147);
                        LogHelper.Log(acon.ToString(), nameof(CallChecker), 3148);
                        LogHelper.Log(item.Value.CallerNumber + " " + item.Value.DestinationNumber + " key " + item.Key, nameof(CallChecker), 3149);
                        // Within the MakeCall pass, an entry is considered only when its parsed
                        // CallID equals the deleted connection's CallID. The same FormatException
                        // applies as in the first pass.
                        if (acon.CallID == int.Parse(item.Value.CallID))
                        {
                            if (acon.InternalParty != null)
                            {
                                // When the record's caller is the connection's internal party, the
                                // record is looked up under its DestinationNumber, the outbound
                                // keying convention. The CallerNumber key is tried only if that
                                // first lookup yields null.
                                if (item.Value.CallerNumber == acon.InternalParty.Number)
                                {
                                    postdata = CustomerDictionary[item.Value.DestinationNumber];
                                    // This fallback works only if the dictionary indexer returns
                                    // null for a missing key. If the indexer throws instead, the
                                    // second lookup is never reached.
                                    if (postdata == null)
                                    {
                                        postdata = CustomerDictionary[item.Value.CallerNumber];
                                    }
                                }
                                if (postdata != null)
                                {
                                    LogHelper.Log("Makecall datası internal party numberda bulundu...", nameof(CallChecker), 3168);
                                    LogHelper.Log(acon.ToString(), nameof(CallChecker), 3169);
                                    LogHelper.Log(postdata.ToString(), nameof(CallChecker), 3170);
                                }

                            }

                            // The DN test runs after the InternalParty test for the same entry. If
                            // both match, the DN result replaces the InternalParty result, and a
                            // null DN skips this block.
                            if (acon.DN != null)
                            {
                                if (item.Value.CallerNumber == acon.DN.Number)
                                {
                                    postdata = CustomerDictionary[item.Value.DestinationNumber];
                                    if (postdata == null)
                                    {
                                        postdata = CustomerDictionary[item.Value.CallerNumber];
                                    }
                                }
                                if (postdata != null)
                                {
                                    LogHelper.Log("Makecall datası DN  numberda bulundu...", nameof(CallChecker), 3186);
                                    LogHelper.Log(acon.ToString(), nameof(CallChecker), 3187);
                                    LogHelper.Log(postdata.ToString(), nameof(CallChecker), 3188);
                                }

                            }
                        }
                        // Logged once per entry visited while still unresolved, so one MakeCall
                        // deletion with no record can write this pair of lines many times.
                        if (postdata == null)
                        {
                            LogHelper.Log("Makecall için postdata bulunamadı detay ac aşağıda", nameof(CallChecker), 3195);
                            LogHelper.Log(acon.ToString(), nameof(CallChecker), 3196);
                        }
                    }
                }

                // Without a record nothing can be reported, so the handler logs the external party
                // and DN number and returns. No message is broadcast and no dictionary changes.
                if (postdata == null)
                {
                    LogHelper.Log("Postdata null" + acon.ExternalParty + " " + acon.DN.Number, nameof(CallChecker), 3201);
                    return;
                }

                // Lost-race check: another party on the same call whose ExternalParty contains the
                // pickup number, while the record is flagged LostRace, means the call was taken by
                // the pickup number. In that case a LOST RACE hangup is sent for the destination
                // extension.
                foreach (var connection in acon.OtherCallParties)
                {
                    // ExternalParty.Contains treats the pickup number as a substring here, while
                    // the pickup-group branch further down requires exact equality with
                    // Program.PBXPICKUPNUMBER.
                    if (connection.CallID == int.Parse(postdata.CallID) && connection.ExternalParty.Contains(Program.PBXPICKUPNUMBER) && postdata.LostRace)
                    {
                        LogHelper.Log("Lost Race oluştu", nameof(CallChecker), 3238);
                        LogHelper.Log(connection.ToString(), nameof(CallChecker), 3239);
                        // Clearing LostRace before the message goes out stops a second lost-race
                        // message for the same record. It also makes the later branches that
                        // require !LostRace eligible during this very event, since the chain below
                        // runs after this loop.
                        postdata.LostRace = false;
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = postdata.DestinationNumber;
                        // Both destinationNumber and extensionId are the record's
                        // DestinationNumber, so the message is addressed to the extension that was
                        // ringing when the race was lost.
                        message.extensionId = postdata.DestinationNumber;
                        // Every message in this method looks up the address the same way: it
                        // enumerates all extensions, keeps those whose Number equals the given
                        // number and takes the first one's EmailAddress. An external number or
                        // unknown extension gives null through the ?. operator instead of
                        // throwing.
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.DestinationNumber).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.hangupReason = "LOST RACE";
                        message.LineNumber = "1791";
                        // The message is serialised with Newtonsoft.Json into a string, written to
                        // the Serilog log, and then sent as the single argument of the hub call.
                        // Clients therefore receive JSON text and must parse it themselves.
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        // Clients.All broadcasts to every connected hub client, not only the
                        // extension owner. The task returned by SendAsync is not awaited, so the
                        // handler continues without waiting for delivery.
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                    }
                }

                // Everything from here to the end is inside one try block. An exception in any
                // condition or message below is logged by the final catch, and the handler returns
                // without running the remaining checks.
                try
                {
                    // This check stands on its own and is not part of the else-if chain that
                    // follows. When it matches, the chain below still runs against the record it
                    // selects. It targets a connected connection whose DN text contains
                    // "externalline" and that was placed on behalf of another party.
                    if (acon.Status == ConnectionStatus.Connected && acon.DN != null && acon.DN.ToString().Contains("externalline") && acon.OnBehalfOf != null)
                    {
                        // postdata is replaced by the record keyed under the connection's
                        // ExternalParty. The record found by the lookups above is dropped for the
                        // rest of this event.
                        postdata = CustomerDictionary[acon.ExternalParty];
                        if (postdata == null)
                        {
                            // With no record under the external party, the handler stops here, and
                            // none of the later checks run for this deletion.
                            return;
                        }
                        LogHelper.Log(acon.ExternalParty + " numara " + postdata.CallerNumber + " numaralı dahiliye ile görüşerek CALLER NUMBER (Makecaller) kapattı. Durumu = Hangup-Normal , Yön = Outbound", nameof(CallChecker), 3258);
                        // Setting isMakeCall before the chain runs makes the chain's outbound
                        // branches that require !isMakeCall skip this record. One is the
                        // DN-external-line hangup and the other is the ringing outbound reject
                        // near the end, so they do not send a second hangup for this call.
                        postdata.isMakeCall = true;
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = postdata.DestinationNumber;
                        message.extensionId = postdata.CallerNumber;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.hangupReason = "NORMAL";
                        message.LineNumber = "1847";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        // The entry is removed while postdata still refers to the same object, so
                        // the chain below keeps reading and changing it even though it is no
                        // longer in the dictionary.
                        bool result = CustomerDictionary.Remove(acon.ExternalParty);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3289);
                    }

                    // Start of the main else-if chain: only the first branch whose condition holds
                    // runs, so the order of branches is part of the logic. This one needs a
                    // connected outbound call whose DN is the record's transferer, which means the
                    // transferring extension's leg was deleted after a blind transfer.
                    if (acon.Status == ConnectionStatus.Connected && acon.CallID == int.Parse(postdata.CallID) && postdata.CallType == Objects.CallType.Outbound && acon.DN.Number == postdata.TransfererNumber && !postdata.isOutboundAttendedTransfer)
                    {
                        LogHelper.Log("blind transfer normal", nameof(CallChecker), 3299);
                        // postdata is resolved again: every entry whose caller is the transferer's
                        // DN replaces it with the record stored under that entry's
                        // DestinationNumber, and the last such entry wins. If no entry matches,
                        // the record chosen earlier is kept.
                        foreach (var itr in CustomerDictionary)
                        {
                            if (itr.Value.CallerNumber == acon.DN.Number)
                            {
                                postdata = CustomerDictionary[itr.Value.DestinationNumber];
                            }
                        }
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        // For a transfer hangup the destination reported is TransferedNumber
                        // rather than DestinationNumber, while the extension is still the original
                        // caller.
                        message.destinationNumber = postdata.TransferedNumber;
                        message.extensionId = postdata.CallerNumber;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.hangupReason = "TRANSFER";
                        message.LineNumber = "1895";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        LogHelper.Log($"{postdata.CallerNumber} numarası {postdata.TransfererNumber} numarasını aradı ancak çağrı daha sonra {postdata.TransferedNumber} a internal transfer edildi.Durumu = Hangup-Transfer, Yön = Outbound", nameof(CallChecker), 3324);
                    }
                    else if (acon.Status == ConnectionStatus.Ringing && acon.ExternalParty != null && acon.ExternalParty == postdata.CallerNumber && acon.DN.Number != null && acon.InternalParty == null && postdata.CallType == Objects.CallType.Inbound && acon.OriginatedBy != null && acon.OriginatedBy.ToString().Contains("ringgroup")) //inbound ring all hangup
                    {
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        // The message is addressed to the deleted connection's own DN, because for
                        // a ring group the record's DestinationNumber need not be the member whose
                        // leg ended.
                        message.destinationNumber = acon.DN.Number;
                        message.extensionId = acon.DN.Number;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == acon.DN.Number).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.hangupReason = "NO_ANSWER_OR_BUSY";
                        message.LineNumber = "2298";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        // Inbound records are kept under the caller number.
                        bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3441);
                    }
                    else if (acon.Status == ConnectionStatus.Connected && acon.InternalParty != null && acon.DN != null && acon.AttachedData.GetValueOrDefault("prevCall", "0") != "0" && acon.InternalParty.ToString().Contains("externalline") && acon.CallID == int.Parse(postdata.CallID) && postdata.CallType == Objects.CallType.Outbound)
                    {
                        LogHelper.Log($"{acon.ExternalParty} numara {postdata.CallerNumber} numaralı dahiliye ile görüşerek CALLER NUMBER kapattı. Durumu = Hangup-AttTransfer , Yön = Outbound", nameof(CallChecker), 3452);
                        SocketMessage message = new SocketMessage();
                        // The caller in this message is the TransferedNumber, while extensionId
                        // stays the record's CallerNumber and the address is looked up for
                        // TransferedNumber.
                        message.callerNumber = postdata.TransferedNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = postdata.DestinationNumber;
                        message.extensionId = postdata.CallerNumber;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.TransferedNumber).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.hangupReason = "NORMAL";
                        message.LineNumber = "1958";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        // Outbound records are stored under the destination number, so that key is
                        // removed here, unlike the inbound branches that remove CallerNumber.
                        bool result = CustomerDictionary.Remove(postdata.DestinationNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3504);
                    }
                    else if ((acon.OriginatedBy == null || !acon.OriginatedBy.ToString().Contains("ringgroup")) && acon.ExternalParty != null && acon.ExternalParty == postdata.CallerNumber && acon.DN.Number != null && acon.DN.Number == postdata.DestinationNumber && acon.InternalParty != null && acon.InternalParty.ToString().Contains("externalline") && postdata.CallType == Objects.CallType.Inbound && !postdata.IsConnected)
                    {
                        LogHelper.Log($"{acon.ExternalParty} numara {postdata.CallerNumber} numaralı dahiliye ile görüşerek CALLER NUMBER kapattı. Durumu = Hangup-AttTransfer , Yön = Outbound", nameof(CallChecker), 3507);
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = postdata.DestinationNumber;
                        message.extensionId = postdata.DestinationNumber;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.DestinationNumber).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        // Reported as NO_ANSWER_OR_BUSY because the record was never marked
                        // connected; the record is then removed under its caller number.
                        message.hangupReason = "NO_ANSWER_OR_BUSY";
                        message.LineNumber = "2298";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3531);
                    }
                    else if (acon.Status == ConnectionStatus.Connected && acon.InternalParty != null && acon.DN != null && acon.InternalParty.ToString().Contains("externalline") && acon.CallID == int.Parse(postdata.CallID) && postdata.CallType == Objects.CallType.Outbound)
                    {
                        // Outbound attended-transfer case: the dialed number and external party
                        // are the original destination and the internal party is the transfer
                        // target. The message runs from destination to target, and the record is
                        // kept.
                        if (postdata.isOutboundAttendedTransfer && acon.DialedNumber == postdata.DestinationNumber && acon.ExternalParty == postdata.DestinationNumber && acon.InternalParty.Number == postdata.TransferedNumber)
                        {
                            LogHelper.Log($"{acon.ExternalParty} numara {postdata.TransferedNumber} numaralı dahiliye ile görüşerek kapattı. Durumu = Hangup-Normal-isOutboundAttendedTransfer , Yön = Outbound", nameof(CallChecker), 3546);
                            SocketMessage message = new SocketMessage();
                            message.callerNumber = postdata.DestinationNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.TransferedNumber;
                            message.extensionId = postdata.TransferedNumber;
                            message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.TransferedNumber).FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "HANGUP";
                            message.hangupReason = "NORMAL";
                            message.LineNumber = "1996";
                            var send = JsonConvert.SerializeObject(message);
                            Log.Information(send);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        }
                        else
                        {
                            // The key tested is literally "onbehlfof". When it is attached, a
                            // NORMAL hangup is sent with the TransferedNumber as caller and
                            // extension, and the record is not removed.
                            if (acon.AttachedData.ContainsKey("onbehlfof"))
                            {
                                LogHelper.Log($"{acon.ExternalParty} numara {postdata.CallerNumber} numaralı dahiliye ile görüşerek CALLER NUMBER kapattı. Durumu = Hangup-Normal-Transfer , Yön = Outbound", nameof(CallChecker), 3583);
                                SocketMessage message = new SocketMessage();
                                message.callerNumber = postdata.TransferedNumber;
                                message.callId = postdata.CallID;
                                message.destinationNumber = postdata.DestinationNumber;
                                message.extensionId = postdata.TransferedNumber;
                                message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.TransferedNumber).FirstOrDefault()?.EmailAddress;
                                message.message = "CALLSTATE";
                                message.status = "HANGUP";
                                message.hangupReason = "NORMAL";
                                message.LineNumber = "2022";
                                var send = JsonConvert.SerializeObject(message);
                                Log.Information(send);
                                _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                            }
                            else if (!postdata.isOutboundAttendedTransfer)
                            {
                                LogHelper.Log($"{acon.ExternalParty} numara {postdata.CallerNumber} numaralı dahiliye ile görüşerek CALLER NUMBER kapattı. Durumu = Hangup-Normal , Yön = Outbound", nameof(CallChecker), 3612);
                                SocketMessage message = new SocketMessage();
                                message.callerNumber = postdata.CallerNumber;
                                message.callId = postdata.CallID;
                                message.destinationNumber = postdata.DestinationNumber;
                                message.extensionId = postdata.CallerNumber;
                                message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress;
                                message.message = "CALLSTATE";
                                message.status = "HANGUP";
                                message.hangupReason = "NORMAL";
                                message.LineNumber = "2049";
                                var send = JsonConvert.SerializeObject(message);
                                Log.Information(send);
                                _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                                bool result = CustomerDictionary.Remove(postdata.DestinationNumber);
                                LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3641);
                            }
                        }
                    }

                    else if (acon.Status == ConnectionStatus.Connected && acon.InternalParty != null && acon.DN != null && acon.DN.ToString().Contains("externalline") && acon.CallID == int.Parse(postdata.CallID) && postdata.CallType == Objects.CallType.Outbound && !postdata.isMakeCall)
                    {
                        // For an attended transfer the message comes from the TransferedNumber,
                        // which is the extension still on the call. Otherwise it comes from the
                        // original caller.
                        if (postdata.isOutboundAttendedTransfer)
                        {
                            LogHelper.Log($"{acon.ExternalParty} numara {postdata.CallerNumber} numaralı dahiliye ile görüşerek DEST NUMBER kapattı. Durumu = Hangup-Normal-Transfer , Yön = Outbound", nameof(CallChecker), 3656);
                            var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.TransferedNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.TransferedNumber , extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.TransferedNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "NORMAL", LineNumber = "2085" });
                            Log.Information(send);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        }
                        else
                        {
                            LogHelper.Log($"{acon.ExternalParty} numara {postdata.CallerNumber} numaralı dahiliye ile görüşerek DEST NUMBER kapattı. Durumu = Hangup-Normal , Yön = Outbound", nameof(CallChecker), 3653);
                            var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.CallerNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "NORMAL", LineNumber = "2109" });
                            Log.Information(send);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        }

                        // Both sub-cases remove the record under its DestinationNumber, following
                        // the outbound keying convention.
                        bool result = CustomerDictionary.Remove(postdata.DestinationNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3689);
                    }
                    else if (acon.Status == ConnectionStatus.Connected && acon.InternalParty != null && acon.OnBehalfOf != null && acon.DN.ToString().Contains("externalline") && acon.OnBehalfOf.Number == postdata.TransfererNumber && acon.InternalParty.ToString().Contains("externalline"))
                    {
                        LogHelper.Log($"{postdata.CallerNumber} numara {acon.ExternalParty} ile görüşerek kapattı. Durumu = Hangup-OutgoingCallTransfer , Yön = Outbound", nameof(CallChecker), 3694);
                        bool result = CustomerDictionary.Remove(acon.ExternalParty);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3696);
                    }
                    else if (acon.Status == ConnectionStatus.Connected && acon.InternalParty == null && acon.OnBehalfOf != null && acon.OnBehalfOf.Number == postdata.TransfererNumber && acon.DN.ToString().Contains("externalline"))
                    {
                        LogHelper.Log($"{postdata.CallerNumber} numara {acon.ExternalParty} ile görüşerek kapattı. Durumu = Hangup-OutgoingCallTransfer , Yön = Outbound", nameof(CallChecker), 3697);
                        bool result = CustomerDictionary.Remove(acon.ExternalParty);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3699);
                    }
                    else if (acon.Status == ConnectionStatus.Connected && acon.InternalParty != null && acon.InternalParty.ToString().Contains("externalline") && acon.ExternalParty == postdata.CallerNumber && !postdata.isMobile && acon.DN.Number == postdata.DestinationNumber && postdata.IsConnected && !postdata.isTransferred && acon.CallID == int.Parse(postdata.CallID))
                    {
                        //inbound transfer yapmadan kapatıldıysa
                        if (string.IsNullOrEmpty(postdata.TransfererNumber) && !postdata.isInboundAttendedTransfer)
                        {
                            LogHelper.Log($"{acon.ExternalParty} numara {postdata.DestinationNumber} numaralı dahiliye ile görüşerek DEST NUMBER kapattı. Durumu = Hangup-Normal , Yön = Inbound", nameof(CallChecker), 3705);
                            var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.DestinationNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.DestinationNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "NORMAL", LineNumber = "2181" });
                            Log.Information(send);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                            // No transferer and no inbound attended transfer means the call simply
                            // ended, so the record is removed under the caller number.
                            bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                            LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3719);
                        }
                        else if (!string.IsNullOrEmpty(postdata.TransfererNumber) && postdata.isInboundAttendedTransfer)
                        {
                            var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.TransfererNumber, callId = postdata.CallID, destinationNumber = postdata.TransferedNumber, extensionId = postdata.TransfererNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.TransfererNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "TRANSFER", updateNumber = postdata.TransfererNumber, LineNumber = "2209" });
                            Log.Information(send);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                            // The record is kept but marked transferred and not connected. Both
                            // this branch and the next one require !isTransferred, so a later
                            // deletion for the same record cannot match them again.
                            postdata.isTransferred = true;
                            postdata.IsConnected = false;
                            LogHelper.Log($"{acon.ExternalParty} numara2 {postdata.DestinationNumber} (DEST NUMBER KAPATTI) numaralı dahiliye ile transfer edildi. Durumu = Transfer, Yön = Inbound", nameof(CallChecker), 3760);
                        }
                        else
                        {
                            // Any other combination (for example a transferer without the attended
                            // flag) is a TRANSFER hangup addressed to the destination, with
                            // updateNumber set to the original caller.
                            var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.DestinationNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.DestinationNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "TRANSFER", updateNumber = postdata.CallerNumber, LineNumber = "2247" });
                            Log.Information(send);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                            postdata.isTransferred = true;
                            postdata.IsConnected = false;
                            LogHelper.Log($"{acon.ExternalParty} numara3 {postdata.DestinationNumber} (DEST NUMBER KAPATTI) numaralı dahiliye ile transfer edildi. Durumu = Transfer, Yön = Inbound", nameof(CallChecker), 3760);

                        }
                    }
                    else if (acon.Status == ConnectionStatus.Connected && acon.DN.ToString().Contains("externalline") && acon.ExternalParty == postdata.CallerNumber && acon.InternalParty != null && postdata.IsConnected && acon.InternalParty.Number == postdata.DestinationNumber && !postdata.isTransferred)
                    {
                        // An empty TransfererNumber means no transfer took place, so the hangup is
                        // NORMAL and the record is removed. Otherwise it is a TRANSFER hangup and
                        // the record is kept with the flags set.
                        if (string.IsNullOrEmpty(postdata.TransfererNumber))
                        {
                            LogHelper.Log($"{acon.ExternalParty} numara {postdata.DestinationNumber} numaralı dahiliye ile görüşerek CALLER NUMBER kapattı. Durumu = Hangup-Normal , Yön = Inbound", nameof(CallChecker), 3786);
                            var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.DestinationNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.DestinationNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "NORMAL", LineNumber = "2284" });
                            Log.Information(send);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                            bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                            LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3810);
                        }
                        else
                        {
                            var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.DestinationNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.DestinationNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "TRANSFER", LineNumber = "2320" });
                            Log.Information(send);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                            // As in the previous branch, isTransferred and IsConnected=false keep
                            // the record for later events while excluding it from both caller-side
                            // and destination-side inbound hangup branches.
                            postdata.isTransferred = true;
                            postdata.IsConnected = false;
                            LogHelper.Log($"{acon.ExternalParty} numara4 {postdata.DestinationNumber} (CALLER NUMBER KAPATTI) numaralı dahiliye ile transfer edildi. Durumu = Transfer, Yön = Inbound", nameof(CallChecker), 3810);
                        }
                    }

                    //PickupGrpup
                    else if (acon.Status == ConnectionStatus.Connected && acon.ExternalParty == Program.PBXPICKUPNUMBER && postdata.CallType == Objects.CallType.Inbound && int.Parse(postdata.CallID) == acon.CallID)
                    {
                        LogHelper.Log($"{acon.ExternalParty} numara {postdata.DestinationNumber} numaralı dahiliye ile görüşerek LOST RACE olarak kapattı. Durumu = Hangup-Normal , Yön = Inbound", nameof(CallChecker), 3802);
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = acon.DN.Number;
                        message.extensionId = acon.DN.Number;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == acon.DN.Number).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.hangupReason = "NORMAL";
                        message.LineNumber = "2352";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3845);
                    }
                    else if (acon.Status == ConnectionStatus.Connected && postdata.CallType == Objects.CallType.Internal && acon.InternalParty != null && !acon.AttachedData.ContainsKey("public_push_callerid") && !postdata.isMobile && acon.InternalParty.ToString().Contains("extension") && acon.InternalParty.Number == postdata.CallerNumber && acon.DN.Number == postdata.DestinationNumber)
                    {
                        // Sub-cases are tested in this order, and the first true one decides the
                        // outcome. This first one covers a blind-style transfer: a transferer
                        // exists, no attended or web-client transfer is flagged, and the record
                        // was never connected.
                        if (!string.IsNullOrEmpty(postdata.TransfererNumber) && !postdata.isInboundAttendedTransfer && !postdata.isTransferredFromWebClient && postdata.CallType == Objects.CallType.Internal && !postdata.IsConnected)
                        {
                            postdata.isTransferred = true;
                            // IsTransferHangup set here makes the later mobile outbound
                            // attended-transfer check skip this record, because that check
                            // requires !IsTransferHangup.
                            postdata.IsTransferHangup = true;
                            var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.CallerNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "TRANSFER", updateNumber = postdata.CallerNumber, LineNumber = "2402" });
                            Log.Information(send);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                            LogHelper.Log($"{postdata.DestinationNumber} numara5 {postdata.CallerNumber} numarasını {postdata.TransferedNumber} dahilisine (Attended Transfer) aktarıldı. Durumu = Hangup-Transfer , Yön = Internal", nameof(CallChecker), 3882);
                            // Unlike most internal branches, this one removes the entry under
                            // DestinationNumber, not CallerNumber.
                            bool result = CustomerDictionary.Remove(postdata.DestinationNumber);
                            LogHelper.Log("Attended Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 4005);

                        }
                        else if (postdata.isTransferredFromWebClient)
                        {
                            // A transfer started from the web client only logs here, with no
                            // message and no removal. Because this test comes before the
                            // attended-transfer flags, a record that also has one of those flags
                            // still only logs.
                            LogHelper.Log($"{postdata.DestinationNumber} numara {postdata.CallerNumber} numarasını {postdata.TransferedNumber} dahilisine DELETED TA (Attended Transfer) aktarıldı. Durumu = TRANSFER-Normal , Yön = Internal", nameof(CallChecker), 3885);
                        }
                        else if (postdata.isInboundAttendedTransfer)
                        {
                            // Inbound attended transfer: a TRANSFER hangup is sent and the record
                            // is kept for the rest of the transfer.
                            var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.CallerNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "TRANSFER", LineNumber = "2440" });
                            Log.Information(send);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                            LogHelper.Log($"{postdata.CallerNumber} numara6 {postdata.DestinationNumber} numaralı dahiliye ile görüşerek DESTINATION NUMBER kapattı. Durumu = Hangup-Normal , Yön = Internal-InboundTransfer", nameof(CallChecker), 3889);
                            LogHelper.Log("Inbound Attended Transfer İşlemi tamamlandı.(Dest Number Kapattı)", nameof(CallChecker), 3890);
                        }
                        else if (postdata.isInternalAttendedTransfer)
                        {
                            // Internal attended transfer: also a TRANSFER hangup with the record
                            // kept.
                            var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.CallerNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "TRANSFER", LineNumber = "2465" });
                            Log.Information(send);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                            LogHelper.Log($"{postdata.CallerNumber} numara7 {postdata.DestinationNumber} numaralı dahiliye ile görüşerek DESTINATION NUMBER kapattı. Durumu = Hangup-Normal , Yön = Internal-Internal-Transfer", nameof(CallChecker), 3897);
                            LogHelper.Log("Internal Attended Transfer İşlemi tamamlandı.(Dest Number Kapattı)", nameof(CallChecker), 3890);
                        }
                        else if (postdata.isOutboundAttendedTransfer)
                        {
                            // Outbound attended transfer: the TRANSFER hangup is followed by
                            // removal under the caller number.
                            var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.CallerNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "TRANSFER", LineNumber = "2490" });
                            Log.Information(send);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                            LogHelper.Log($"{postdata.CallerNumber} numara8 {postdata.DestinationNumber} numaralı dahiliye ile görüşerek transfer dolayısıyla kapattı. Durumu = Hangup-Normal , Yön = Outbound-Internal-Transfer", nameof(CallChecker), 3905);
                            bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                            LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3908);
                        }
                        else
                        {
                            // No transfer flag at all: a NORMAL hangup, and the record is removed
                            // under the caller number.
                            var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.CallerNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "NORMAL", LineNumber = "2519" });
                            Log.Information(send);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                            LogHelper.Log("isYealink setted", nameof(CallChecker), 3915);
                            bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                            LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3918);
                        }
                    }
                    else if (acon.Status == ConnectionStatus.Connected && acon.InternalParty != null && acon.InternalParty.ToString().Contains("extension") && acon.InternalParty.Number == postdata.DestinationNumber && acon.DN.Number == postdata.CallerNumber && !acon.AttachedData.ContainsKey("public_push_callerid") && !postdata.isMobile)
                    {
                        if (!string.IsNullOrEmpty(postdata.TransfererNumber) && !postdata.isTransferredFromWebClient && !postdata.isInboundAttendedTransfer && postdata.CallType == Objects.CallType.Internal && !postdata.IsConnected)
                        {
                            // isTransferred is set and a TRANSFER hangup sent, but the record
                            // stays in the dictionary, unlike the destination-side version that
                            // removes it.
                            postdata.isTransferred = true;
                            SocketMessage message = new SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.DestinationNumber;
                            message.extensionId = postdata.CallerNumber;
                            message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "HANGUP";
                            message.hangupReason = "TRANSFER";
                            message.updateNumber = postdata.CallerNumber;
                            message.LineNumber = "2625";
                            var send = JsonConvert.SerializeObject(message);
                            Log.Information(send);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                            LogHelper.Log($"{postdata.DestinationNumber} numara9 {postdata.CallerNumber} numarasını {postdata.TransferedNumber} dahilisine (Attended Transfer) aktardır. (Internal call başarılı kapatma (Caller number kapattı)) Durumu = Hangup-Normal , Yön = Internal", nameof(CallChecker), 4004);
                        }
                        else if (postdata.isInboundAttendedTransfer)
                        {
                            // Inbound attended transfer seen from the caller side: a TRANSFER
                            // hangup with the record kept.
                            var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.CallerNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "TRANSFER", LineNumber = "2651" });
                            Log.Information(send);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                            LogHelper.Log($"{postdata.CallerNumber} numara10 {postdata.DestinationNumber} numaralı dahiliye ile görüşerek CALLER NUMBER kapattı. Durumu = Hangup-Normal , Yön = Internal", nameof(CallChecker), 4030);
                            LogHelper.Log("Inbound Attended Transfer İşlemi tamamlandı (Caller Number Kapattı).", nameof(CallChecker), 4040);
                        }
                        else if (postdata.isTransferredFromWebClient)
                        {
                            // Web-client transfer: only a log line, because the attended-transfer
                            // check above already took records with that flag.
                            LogHelper.Log($"{postdata.DestinationNumber} numara {postdata.CallerNumber} numarasını {postdata.TransferedNumber} dahilisine UPDATEDTA (Attended Transfer) aktarıldı. Durumu = TRANSFER-Normal , Yön = Internal", nameof(CallChecker), 4045);
                        }
                        else //Internal başarılı
                        {
                            // Plain internal call ended by the caller: a NORMAL hangup and removal
                            // under the caller number.
                            var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.CallerNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "NORMAL", LineNumber = "2690" });
                            Log.Information(send);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                            LogHelper.Log($"{postdata.CallerNumber} numara {postdata.DestinationNumber} numaralı dahiliye ile görüşerek CALLER NUMBER kapattı. Durumu = Hangup-Normal , Yön = Internal", nameof(CallChecker), 3927);
                            bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                            LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3930);
                        }
                    }
                    else if (postdata.isMobile && postdata.DestinationNumber == acon.DN.Number && postdata.CallerNumber == acon.ExternalParty && acon.Status == ConnectionStatus.Connected && postdata.RingAllExtensions.Count <= 1)
                    {
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = postdata.DestinationNumber;
                        message.extensionId = postdata.CallerNumber;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.hangupReason = "NORMAL";
                        message.LineNumber = "3029";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        LogHelper.Log($"{postdata.CallerNumber} numara {postdata.DestinationNumber} numaralı dahiliye ile görüşerek CALLER NUMBER kapattı. Durumu = Hangup-Normal , Yön = Internal", nameof(CallChecker), 4786);
                        bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 4789);
                        // Returning here skips the separate mobile checks after the chain, so the
                        // NORMAL hangup sent here is the only message for this event.
                        return;
                    }
                    else if (acon.Status == ConnectionStatus.Connected && acon.DN != null && acon.InternalParty == null && acon.DN.ToString().Contains("extension") && acon.DN.Number == postdata.CallerNumber && !string.IsNullOrEmpty(postdata.TransferedNumber) && acon.ExternalParty == postdata.DestinationNumber && acon.CallID == int.Parse(postdata.CallID) && !postdata.isInboundAttendedTransfer && !postdata.isMobile && !postdata.isTransferred)
                    {
                        // The entry is removed before the message is built. The message still uses
                        // values from postdata, which remains referenced locally.
                        bool result = CustomerDictionary.Remove(postdata.DestinationNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3755);
                        // This sends a CALLUPDATE with status TRANSFER rather than a HANGUP, with
                        // updateNumber set to the caller, so clients receive an update about the
                        // transfer instead of a call end.
                        var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.CallerNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress, message = "CALLUPDATE", status = "TRANSFER", updateNumber = postdata.CallerNumber, LineNumber = "2727" });
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        LogHelper.Log($"{postdata.DestinationNumber} numara {postdata.CallerNumber} numarasını {postdata.TransferedNumber} dahilisine (Attended Transfer) aktardır. (Internal call başarılı ATTENDED TRANSFER işleminden sonra kapatma) Durumu = Hangup-Normal , Yön = Internal", nameof(CallChecker), 3790);
                    }
                    else if (acon.Status == ConnectionStatus.Connected && acon.CallID == int.Parse(postdata.CallID) && acon.DN.Number == postdata.TransfererNumber && acon.ExternalParty == postdata.CallerNumber && acon.InternalParty != null && acon.InternalParty.ToString().Contains("extension"))
                    {
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = postdata.TransfererNumber;
                        message.extensionId = postdata.TransfererNumber;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.TransfererNumber).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.LineNumber = "2765";
                        // The reason is derived from the record's flags. Example: IsConnected
                        // false and InternalCallConnected false give CANCELLED. If isMobile is
                        // true, the check below turns it into TRANSFER anyway.
                        if (postdata.IsConnected || postdata.InternalCallConnected)
                        {
                            message.hangupReason = "TRANSFER";
                        }
                        else
                        {
                            message.hangupReason = "CANCELLED";
                        }

                        // A mobile record always reports TRANSFER here, whatever the connected
                        // flags said.
                        if (postdata.isMobile)
                        {
                            message.hangupReason = "TRANSFER";
                        }
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        LogHelper.Log($"{postdata.CallerNumber} numarası {postdata.TransfererNumber} numarasını aradı ancak çağrı daha sonra {postdata.TransferedNumber} a internal transfer edildi.Durumu = Hangup-Transfer, Yön = Internal", nameof(CallChecker), 3829);
                    }
                    else if (acon.Status == ConnectionStatus.Connected && acon.InternalParty != null && acon.InternalParty.ToString().Contains("extension") && acon.AttachedData.GetValueOrDefault("prevCall", "0") != "0" && acon.ExternalParty == postdata.CallerNumber && acon.DN.Number == postdata.TransferedNumber)
                    {
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = postdata.TransferedNumber;
                        message.extensionId = postdata.CallerNumber;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.hangupReason = "NORMAL";
                        message.LineNumber = "2807";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        LogHelper.Log($"{acon.CallID} ac.call id ile {postdata.CallerNumber} numarası {postdata.TransferedNumber} a attended transfer edildi. Çağrı başarı ile tamamlandı. Durumu = Hangup-Normal, Yön = Internal", nameof(CallChecker), 3840);
                        bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3843);
                    }
                    else if (acon.Status == ConnectionStatus.Connected && acon.AttachedData.ContainsKey("onbehlfof") && acon.AttachedData["onbehlfof"] == postdata.TransfererNumber && acon.ExternalParty == postdata.CallerNumber && postdata.CallType == Objects.CallType.Inbound && acon.InternalParty != null && acon.InternalParty.ToString().Contains("externalline"))
                    {
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = postdata.TransferedNumber;
                        // Reported to the transfer target, both as destination and extension,
                        // since that extension finished the call.
                        message.extensionId = postdata.TransferedNumber;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.TransferedNumber).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.hangupReason = "NORMAL";
                        message.LineNumber = "2840";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        LogHelper.Log($"{postdata.CallerNumber} numarası {postdata.DestinationNumber} numarasını aradı ancak çağrı daha sonra {acon.DN.Number} a transfer edildi. Çağrı başarı ile tamamlandı. Durumu = Hangup-Normal, Yön = Inbound", nameof(CallChecker), 3879);
                        bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3882);
                    }
                    else if (acon.Status == ConnectionStatus.Connected && acon.AttachedData.ContainsKey("onbehlfof") && acon.AttachedData["onbehlfof"] == postdata.TransfererNumber && acon.ExternalParty == postdata.CallerNumber && postdata.CallType == Objects.CallType.Inbound && acon.DN.Number == postdata.TransferedNumber)
                    {
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = postdata.TransferedNumber;
                        message.extensionId = postdata.TransferedNumber;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.TransferedNumber).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.hangupReason = "NORMAL";
                        message.LineNumber = "2877";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        LogHelper.Log($"{postdata.CallerNumber} numarası {postdata.DestinationNumber} numarasını aradı ancak çağrı daha sonra {postdata.TransferedNumber} a transfer edildi. Çağrı başarı ile tamamlandı. Durumu = Hangup-Normal, Yön = Inbound", nameof(CallChecker), 3898);
                        bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3901);
                    }
                    else if (acon.Status == ConnectionStatus.Connected && acon.InternalParty != null && acon.AttachedData.GetValueOrDefault("prevCall", "0") != "0" && acon.ExternalParty == postdata.CallerNumber && acon.InternalParty.Number == postdata.TransferedNumber)
                    {
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = postdata.TransferedNumber;
                        message.extensionId = postdata.CallerNumber;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.hangupReason = "NORMAL";
                        message.LineNumber = "2909";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        LogHelper.Log($"{acon.CallID} ac.call id ile {postdata.CallerNumber} numarası {postdata.TransferedNumber} a attended transfer edildi. (--Closed by Caller Number ) Çağrı başarı ile tamamlandı. Durumu = Hangup-Normal, Yön = Inbound", nameof(CallChecker), 3916);
                        bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3919);
                    }
                    else if (acon.Status == ConnectionStatus.Connected && acon.InternalParty != null && acon.InternalParty.ToString().Contains("externalline") && acon.AttachedData.GetValueOrDefault("prevCall", "0") != "0" && acon.ExternalParty == postdata.CallerNumber && acon.DN.Number == postdata.TransferedNumber)
                    {
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = postdata.TransferedNumber;
                        message.extensionId = postdata.DestinationNumber;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.DestinationNumber).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.hangupReason = "NORMAL";
                        message.LineNumber = "2941";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        LogHelper.Log($"{acon.CallID} ac.call id ile {postdata.CallerNumber} numarası {postdata.TransferedNumber} a attended transfer edildi. (--Closed by Dest Number ) Çağrı başarı ile tamamlandı. Durumu = Hangup-Normal, Yön = Inbound", nameof(CallChecker), 3935);
                        bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3938);
                    }
                    else if (acon.Status == ConnectionStatus.Connected && acon.InternalParty == null && acon.AttachedData.GetValueOrDefault("prevCall", "0") != "0" && acon.ExternalParty == postdata.CallerNumber && acon.DN.Number == postdata.TransferedNumber)
                    {
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = postdata.TransferedNumber;
                        message.extensionId = postdata.TransferedNumber;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.TransferedNumber).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.hangupReason = "NORMAL";
                        message.LineNumber = "2973";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        LogHelper.Log($"{acon.CallID} ac.call id ile {postdata.CallerNumber} numarası {postdata.TransferedNumber} a attended transfer edildi. (Type 2 Softphone için olan) Çağrı başarı ile tamamlandı. Durumu = Hangup-Normal, Yön = Inbound", nameof(CallChecker), 3956);
                        bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3959);
                    }
                    else if (acon.Status == ConnectionStatus.Ringing && acon.InternalParty != null && acon.ExternalParty == postdata.CallerNumber && !postdata.LostRace && acon.OriginatedBy != null && acon.InternalParty.ToString().Contains("externalline") && acon.OriginatedBy.ToString().Contains("ringgroup") && postdata.CallType == Objects.CallType.Inbound && !postdata.IsConnected)
                    {
                        LogHelper.Log($"{postdata.CallerNumber} numara {acon.DN.Number} numarasını aradı ancak telefon cevap vermedi. Durumu = CallTimeOutNotAnswered-RingAll, Yön = Inbound", nameof(CallChecker), 5143);
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = acon.DN.Number;
                        message.extensionId = acon.DN.Number;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == acon.DN.Number).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.hangupReason = "NO_ANSWER";
                        message.LineNumber = "3016";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                    }
                    else if (acon.Status == ConnectionStatus.Ringing && acon.OnBehalfOf != null && acon.OnBehalfOf.Number == postdata.CallerNumber && postdata.CallType == Objects.CallType.Outbound && !postdata.LostRace)
                    {
                        LogHelper.Log($"{postdata.CallerNumber} numara {postdata.DestinationNumber} numarasını aradı ancak çağrı iptal edildi. Durumu = Cancelled-MakeCall, Yön = Outbound", nameof(CallChecker), 5177);
                        postdata.isMakeCall = true;
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = postdata.DestinationNumber;
                        message.extensionId = postdata.CallerNumber;
                        // The address is looked up for the OnBehalfOf number, which this branch's
                        // condition makes equal to the record's caller.
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == acon.OnBehalfOf.Number).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.hangupReason = "CANCELLED";
                        message.LineNumber = "3049";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        // message.destinationNumber was set from postdata.DestinationNumber, so
                        // this removes the outbound record under its destination key.
                        bool result = CustomerDictionary.Remove(message.destinationNumber);
                        LogHelper.Log(message.destinationNumber + " listeden silindi mi =>" + result.ToString(), nameof(CallChecker), 5200);
                    }
                    else if (acon.DN.ToString().Contains("extension") && acon.DN.Number == postdata.TransferedNumber && acon.Status == ConnectionStatus.Ringing && acon.AttachedData.ContainsKey("onbehlfof") && acon.AttachedData["onbehlfof"] == postdata.TransfererNumber && acon.InternalParty != null && acon.InternalParty.ToString().Contains("externalline") && postdata.CallType == Objects.CallType.Outbound)
                    {
                        LogHelper.Log($"{postdata.CallerNumber} numara {postdata.DestinationNumber} numarasını arada ancak çağrıyı karşı taraf REJECT etti. (MakeCall Blind Call transfer Failed) Durumu = Rejected by Destination, Yön = Outbound", nameof(CallChecker), 5221);
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = postdata.TransferedNumber;
                        message.extensionId = postdata.DestinationNumber;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.DestinationNumber).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.hangupReason = "NO_ANSWER_OR_BUSY";
                        message.LineNumber = "3088";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        bool result = CustomerDictionary.Remove(postdata.DestinationNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 5251);
                    }
                    else if (acon.Status == ConnectionStatus.Ringing && acon.InternalParty != null && acon.DN != null && acon.ExternalParty == postdata.DestinationNumber && acon.DN.Number == postdata.TransferedNumber && acon.InternalParty.Number == postdata.CallerNumber && !postdata.isMobile && !postdata.LostRace && postdata.CallType == Objects.CallType.Outbound)
                    {
                        LogHelper.Log($"{postdata.CallerNumber} numara {postdata.TransferedNumber} numarasını aradı ancak telefon cevap vermedi. Durumu = CallTimeOutNotAnswered-Blind-Safe, Yön = Outbound", nameof(CallChecker), 5265);
                        // Both transfer numbers are cleared before the message is built. The
                        // destination below is therefore taken from acon.DN.Number, which still
                        // holds the former target, and the record stays in the dictionary.
                        postdata.TransferedNumber = null;
                        postdata.TransfererNumber = null;
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = acon.DN.Number;
                        message.extensionId = postdata.CallerNumber;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.hangupReason = "NO_ANSWER";
                        message.LineNumber = "3133";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                    }
                    else if (acon.DN.ToString().Contains("extension") && acon.DN.Number == postdata.TransferedNumber && acon.Status == ConnectionStatus.Ringing && acon.AttachedData.ContainsKey("onbehlfof") && acon.AttachedData["onbehlfof"] == postdata.TransfererNumber && acon.InternalParty != null && acon.InternalParty.ToString().Contains("externalline") && postdata.CallType == Objects.CallType.Inbound && !postdata.IsConnected)
                    {
                        LogHelper.Log($"{postdata.CallerNumber} numara {postdata.DestinationNumber} numarasını arada ancak çağrıyı karşı taraf REJECT etti. (Incoming Blind Call transfer Failed) Durumu = Rejected by Destination, Yön = Inbound", nameof(CallChecker), 5308);
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = postdata.TransferedNumber;
                        message.extensionId = postdata.DestinationNumber;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.DestinationNumber).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.hangupReason = "NO_ANSWER_OR_BUSY";
                        message.LineNumber = "3167";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 5338);
                    }
                    else if (acon.DN.ToString().Contains("extension") && acon.DN.Number == postdata.TransferedNumber && acon.Status == ConnectionStatus.Ringing && acon.AttachedData.ContainsKey("onbehlfof") && acon.AttachedData["onbehlfof"] == postdata.TransfererNumber && acon.InternalParty != null && acon.InternalParty.ToString().Contains("extension") && !postdata.isMobile)
                    {
                        // Inbound: the transfer numbers are cleared and only a log is written. No
                        // message is sent and the record is kept for the original call.
                        if (postdata.CallType == Objects.CallType.Inbound)
                        {
                            postdata.TransferedNumber = null;
                            postdata.TransfererNumber = null;
                            LogHelper.Log($"{postdata.CallerNumber} numara {postdata.DestinationNumber} numarasını arada ancak çağrıyı karşı taraf cevaplamadı. (Incoming Blind Call transfer Failed) Durumu = No Answer by Destination, Yön = Inbound", nameof(CallChecker), 5362);
                        }
                        else if (postdata.CallType == Objects.CallType.Internal && postdata.CallerNumber == acon.InternalParty.Number && !postdata.IsConnected)
                        {
                            // Internal call where the original caller is the internal party:
                            // NO_ANSWER_OR_BUSY is sent to the original destination and the record
                            // is removed.
                            LogHelper.Log("Kapatınca", nameof(CallChecker), 5370);
                            SocketMessage message = new SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.TransferedNumber;
                            message.extensionId = postdata.DestinationNumber;
                            message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.DestinationNumber).FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "HANGUP";
                            message.hangupReason = "NO_ANSWER_OR_BUSY";
                            message.LineNumber = "3217";
                            var send = JsonConvert.SerializeObject(message);
                            Log.Information(send);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                            bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                            LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 5389);
                            LogHelper.Log($"{postdata.CallerNumber} numara {postdata.DestinationNumber} numarasını arada ancak çağrıyı karşı taraf cevaplamadı. (Internal Blind Call transfer Failed) Durumu = No Answer by Destination, Yön = Internal", nameof(CallChecker), 5399);
                        }
                        else if (postdata.CallType == Objects.CallType.Internal && postdata.TransfererNumber == acon.InternalParty.Number && !postdata.IsConnected)
                        {
                            // Internal call where the transferer is the internal party: the
                            // transfer numbers are cleared and the record kept, as in the inbound
                            // case. A record matching neither internal sub-case changes nothing.
                            LogHelper.Log("Kapatmayınca", nameof(CallChecker), 5407);
                            postdata.TransferedNumber = null;
                            postdata.TransfererNumber = null;
                            LogHelper.Log($"{postdata.CallerNumber} numara {postdata.DestinationNumber} numarasını arada ancak çağrıyı karşı taraf cevaplamadı. (Internal Blind Call transfer Failed) Durumu = No Answer by Destination, Yön = Internal", nameof(CallChecker), 5417);
                        }
                    }
                    else if (postdata.CallType == Objects.CallType.Inbound && postdata.TransferedNumber == acon.DN.Number && !postdata.IsConnected && acon.Status == ConnectionStatus.Ringing)
                    {
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = postdata.TransferedNumber;
                        message.extensionId = postdata.TransferedNumber;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.TransferedNumber).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.hangupReason = "CANCELLED";
                        message.LineNumber = "3265";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        LogHelper.Log($"{postdata.CallerNumber} numara {postdata.TransferedNumber} numarasına transfer edildi ancak karşı taraf açmadan kapattı. Yön = Inbound HangupReason = Cancelled-TransferFailed", nameof(CallChecker), 5453);
                    }
                    else if (acon.Status == ConnectionStatus.Ringing && acon.DN.Number == postdata.DestinationNumber && acon.ExternalParty == postdata.CallerNumber && acon.InternalParty == null)
                    {
                        LogHelper.Log($"{postdata.CallerNumber} numara {postdata.DestinationNumber} numarasını arada ancak çağrıyı karşı taraf açmadan kapattı. Durumu = Cancelled by Caller, Yön = Inbound", nameof(CallChecker), 5463);
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = postdata.DestinationNumber;
                        message.extensionId = postdata.DestinationNumber;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.DestinationNumber).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        // Example: with three ring-all extensions (Count 3) the reason is
                        // NO_ANSWER; with an empty list it is CANCELLED.
                        message.hangupReason = postdata.RingAllExtensions.Count > 0 ? "NO_ANSWER" : "CANCELLED";
                        message.LineNumber = "3298";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 5492);
                    }
                    else if (acon.Status == ConnectionStatus.Ringing && acon.InternalParty != null && acon.InternalParty.ToString().Contains("externalline") && acon.DN.Number == postdata.DestinationNumber && acon.ExternalParty == postdata.CallerNumber && postdata.CallType == Objects.CallType.Inbound && !postdata.IsConnected && !postdata.isMobile)
                    {
                        if (postdata.VoiceMail)
                        {
                            LogHelper.Log($"{postdata.CallerNumber} numara {postdata.DestinationNumber} numarasını arada ancak VoiceMail'e düştü. Durumu = VoiceMail, Yön = Inbound", nameof(CallChecker), 5507);
                            SocketMessage message = new SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.DestinationNumber;
                            message.extensionId = postdata.DestinationNumber;
                            message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.DestinationNumber).FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "HANGUP";
                            message.hangupReason = "VOICEMAIL";
                            message.LineNumber = "3337";
                            var send = JsonConvert.SerializeObject(message);
                            Log.Information(send);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        }
                        else
                        {
                            LogHelper.Log($"{postdata.CallerNumber} numara {postdata.DestinationNumber} numarasını arada ancak DEST reject etti. Durumu = CallRejected, Yön = Inbound", nameof(CallChecker), 5537);
                            SocketMessage message = new SocketMessage();
                            message.callerNumber = postdata.CallerNumber;
                            message.callId = postdata.CallID;
                            message.destinationNumber = postdata.DestinationNumber;
                            message.extensionId = postdata.DestinationNumber;
                            message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.DestinationNumber).FirstOrDefault()?.EmailAddress;
                            message.message = "CALLSTATE";
                            message.status = "HANGUP";
                            message.hangupReason = "BUSY";
                            message.LineNumber = "3362";
                            var send = JsonConvert.SerializeObject(message);
                            Log.Information(send);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        }
                        // Placed after the if/else so that both the voicemail and the busy outcome
                        // remove the inbound record under its caller number.
                        bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 5567);
                    }
                    else if (acon.Status == ConnectionStatus.Ringing && acon.InternalParty != null && !acon.InternalParty.ToString().Contains("externalline") && !acon.InternalParty.ToString().Contains("extension") && acon.DN.Number == postdata.DestinationNumber && acon.ExternalParty == postdata.CallerNumber && !postdata.IsConnected && !postdata.isMobile && !postdata.LostRace && (acon.OriginatedBy == null || acon.InternalParty == null && acon.OriginatedBy != null && acon.OriginatedBy.ToString().Contains("ringgroup")))
                    {
                        LogHelper.Log($"{postdata.CallerNumber} numara {postdata.DestinationNumber} numarasını aradı ancak telefon cevap vermedi. Durumu = CallTimeOutNotAnswered, Yön = Inbound", nameof(CallChecker), 4014);
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = postdata.DestinationNumber;
                        message.extensionId = postdata.DestinationNumber;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.DestinationNumber).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.hangupReason = "NO_ANSWER";
                        message.LineNumber = "3400";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3887);
                    }
                    else if (acon.Status == ConnectionStatus.Ringing && acon.InternalParty != null && acon.InternalParty.ToString().Contains("extension") && acon.DN.Number == postdata.DestinationNumber && acon.ExternalParty == postdata.CallerNumber && !postdata.InternalCallConnected && !postdata.isMobile && !postdata.LostRace)
                    {
                        LogHelper.Log($"{postdata.CallerNumber} numara {postdata.DestinationNumber} numarasını aradı ancak çağrı başarısız oldu. Durumu = CallRejectedOrNotAnswered t, Yön = Internal", nameof(CallChecker), 4040);
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = postdata.DestinationNumber;
                        message.extensionId = postdata.CallerNumber;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.hangupReason = "NO_ANSWER_OR_BUSY";
                        message.LineNumber = "3437";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3912);
                    }
                    else if (acon.Status == ConnectionStatus.Ringing && acon.DN != null && acon.InternalParty != null && postdata.isMobile && acon.ExternalParty == postdata.CallerNumber && acon.InternalParty.ToString().Contains("extension") && !postdata.IsConnected && !postdata.isMobileRingAll)
                    {
                        postdata.IsConnected = true;
                        var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.DestinationNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.DestinationNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "ACTIVE", LineNumber = "3470" });
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        LogHelper.Log($" MOBILE {acon.CallID} callid {postdata.CallerNumber} numara {postdata.DestinationNumber} numaralı dahiliye connected oldu. Durumu = Connected/Active , Yön = Inbound", nameof(CallChecker), 3950);
                    }
                    else if (acon.Status == ConnectionStatus.Connected && postdata.isMobile && acon.DN != null && (acon.InternalParty == null && !string.IsNullOrEmpty(postdata.TransferedNumber) && acon.DN.ToString().Contains("extension") && acon.DN.Number == postdata.TransferedNumber && acon.ExternalParty == postdata.CallerNumber && postdata.isMobile || acon.DN.Number == postdata.CallerNumber && acon.ExternalParty == postdata.TransfererNumber))
                    {
                        // Mobile outbound attended transfers leave the handler here. The separate
                        // mobile checks after the chain do not run for this event.
                        if (postdata.isOutboundAttendedTransfer)
                        {
                            return;
                        }
                        LogHelper.Log($"{postdata.CallerNumber} numara {postdata.TransferedNumber} numarasını transfer edildi ve   çağrı başarılı oldu. Durumu = CallTransfered_Mobile, Yön = Internal", nameof(CallChecker), 3717);
                        // The reason depends on IsConnected: a connected record reports NORMAL, an
                        // unconnected one CANCELLED. The reported destination is the
                        // TransferedNumber.
                        var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.TransferedNumber, extensionId = postdata.CallerNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", LineNumber = "3499", hangupReason = postdata.IsConnected ? "NORMAL" : "CANCELLED" });
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3969);
                    }
                    else if (acon.Status == ConnectionStatus.Connected && postdata.isMobile && acon.DN != null && acon.InternalParty != null && acon.InternalParty.ToString().Contains("externalline") && !string.IsNullOrEmpty(postdata.TransferedNumber) && acon.DN.ToString().Contains("extension") && acon.DN.Number == postdata.TransferedNumber && acon.ExternalParty == postdata.CallerNumber && postdata.isMobile)
                    {
                        LogHelper.Log($"{postdata.CallerNumber} numara {postdata.TransferedNumber} numarasını transfer edildi ve   çağrı başarılı oldu. Durumu = CallTransfered_Mobile, Yön = Inbound", nameof(CallChecker), 5750);
                        SocketMessage message = new SocketMessage();
                        message.callerNumber = postdata.CallerNumber;
                        message.callId = postdata.CallID;
                        message.destinationNumber = postdata.DestinationNumber;
                        // For inbound calls the extension concerned is the destination, and for
                        // other calls it is the caller. The same choice drives the address lookup
                        // on the next line.
                        message.extensionId = postdata.CallType == Objects.CallType.Inbound ? postdata.DestinationNumber : postdata.CallerNumber;
                        message.extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == (postdata.CallType == Objects.CallType.Inbound ? postdata.DestinationNumber : postdata.CallerNumber)).FirstOrDefault()?.EmailAddress;
                        message.message = "CALLSTATE";
                        message.status = "HANGUP";
                        message.hangupReason = "NORMAL";
                        message.LineNumber = "3536";
                        var send = JsonConvert.SerializeObject(message);
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 5784);
                    }

                    // First of the separate mobile checks after the chain; each can run even when
                    // a chain branch already sent a message. This one ends a connected mobile call
                    // with no transfer target when the helper's isAttendedTransferCall, given the
                    // call ID and type, says it is not an attended transfer.
                    if (acon.Status == ConnectionStatus.Connected && acon.DN != null && postdata.isMobile && (acon.ExternalParty == postdata.CallerNumber || acon.ExternalParty == postdata.DestinationNumber) && (acon.DN.Number == postdata.DestinationNumber || acon.DN.Number == postdata.CallerNumber) && postdata.IsConnected && string.IsNullOrEmpty(postdata.TransferedNumber) && !_callCheckHelperMethods.Value.isAttendedTransferCall(postdata.CallID, postdata.CallType))
                    {
                        // IsConnected is cleared before sending. If the removal below fails and
                        // the method continues, the next check cannot also fire, since it needs
                        // IsConnected true and the opposite helper result.
                        postdata.IsConnected = false;
                        var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.CallerNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "NORMAL", LineNumber = "3570" });
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 4010);
                        LogHelper.Log($"MOBILE {acon.CallID} callid {postdata.CallerNumber} numara {postdata.DestinationNumber} numaralı dahiliye ile görüştü. Telefon mobile istemci tarafından kapatıldı.Durumu = HANGUP-Normal , Yön = Internal", nameof(CallChecker), 4011);
                        // The handler returns only when the entry under CallerNumber was actually
                        // removed. Otherwise the following mobile checks are still evaluated.
                        if (result)
                        {
                            return;
                        }
                    }
                    // Outbound counterpart of the previous check, for a call the helper reports as
                    // an attended transfer: a TRANSFER hangup, skipped when IsTransferHangup was
                    // set by the internal destination-side branch.
                    if (acon.Status == ConnectionStatus.Connected && acon.DN != null && postdata.isMobile && postdata.CallType == Objects.CallType.Outbound && (acon.ExternalParty == postdata.CallerNumber || acon.ExternalParty == postdata.DestinationNumber) && (acon.DN.Number == postdata.DestinationNumber || acon.DN.Number == postdata.CallerNumber) && postdata.IsConnected && string.IsNullOrEmpty(postdata.TransferedNumber) && _callCheckHelperMethods.Value.isAttendedTransferCall(postdata.CallID, postdata.CallType) && !postdata.IsTransferHangup)
                    {
                        postdata.IsConnected = false;
                        var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.CallerNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "TRANSFER", LineNumber = "3634" });
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 4047);
                        LogHelper.Log($"MOBILE {acon.CallID} callid {postdata.CallerNumber} numara {postdata.DestinationNumber} numaralı dahiliye ile görüştü. Telefon mobile istemci tarafından kapatıldı.Durumu = HANGUP-Normal , Yön = Internal", nameof(CallChecker), 4048);
                        if (result)
                        {
                            return;
                        }
                    }
                    // A ringing mobile leg where the destination is both DN and internal party
                    // marks the call active. The ACTIVE message is addressed to the caller, and
                    // the record is not removed.
                    if (acon.Status == ConnectionStatus.Ringing && acon.DN != null && acon.InternalParty != null && postdata.isMobile && acon.ExternalParty == postdata.CallerNumber && acon.InternalParty.Number == postdata.DestinationNumber && acon.DN.Number == postdata.DestinationNumber && !postdata.IsConnected)
                    {
                        postdata.IsConnected = true;
                        // isMobile is already true by this check's own condition, so this
                        // assignment leaves the flag unchanged.
                        postdata.isMobile = true;
                        var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.CallerNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "ACTIVE", LineNumber = "3605" });
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        LogHelper.Log($"MOBILE {acon.CallID} callid {postdata.CallerNumber} numara {postdata.DestinationNumber} numaralı dahiliye connected oldu. (Mobile Internal) Durumu = Connected/Active , Yön = Internal", nameof(CallChecker), 4099);
                    }
                    // Connected mobile leg where the transfer target is the internal party: the
                    // record is marked transferred and an ACTIVE message reports the
                    // TransferedNumber as destination.
                    if (acon.Status == ConnectionStatus.Connected && acon.DN != null && acon.InternalParty != null && postdata.isMobile && acon.ExternalParty == postdata.CallerNumber && acon.InternalParty.Number == postdata.TransferedNumber && acon.DN.Number == postdata.DestinationNumber && !postdata.isInboundAttendedTransfer)
                    {
                        postdata.isTransferred = true;
                        var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.TransferedNumber, extensionId = postdata.CallType == Objects.CallType.Inbound ? postdata.DestinationNumber : postdata.CallerNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == (postdata.CallType == Objects.CallType.Inbound ? postdata.DestinationNumber : postdata.CallerNumber)).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "ACTIVE", LineNumber = "3984" });
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        LogHelper.Log($"MOBILE {acon.CallID} callid {postdata.CallerNumber} numara {postdata.TransferedNumber} numaralı dahiliye connected oldu.(Blind Transfer Connected -- Mobile App Transfer to Other) Durumu = Connected/Active , Yön = Internal", nameof(CallChecker), 4098);
                    }
                    // Mobile blind transfer completed: the transferer is the external party, the
                    // target is the internal party and the DN is the original destination. A
                    // TRANSFER hangup with updateNumber set to the caller is sent, and the record
                    // is kept.
                    if (acon.Status == ConnectionStatus.Connected && acon.DN != null && acon.InternalParty != null && postdata.isMobile && acon.ExternalParty == postdata.TransfererNumber && acon.InternalParty.Number == postdata.TransferedNumber && acon.DN.Number == postdata.DestinationNumber)
                    {
                        var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.CallerNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "TRANSFER", updateNumber = postdata.CallerNumber, LineNumber = "3666" });
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        LogHelper.Log($"{postdata.DestinationNumber} numara {postdata.CallerNumber} numarasını {postdata.TransferedNumber} dahilisine (Attended Transfer) aktardır. ( MOBİLE INTERNAL BLIND TRANSFER COMPLETED (HANGUP-TRANSFER) ) Durumu = Hangup-Normal , Yön = Internal", nameof(CallChecker), 4190);
                    }
                    // Mobile internal attended transfer completed on the transferer's DN with the
                    // destination as external party and no internal party. Again a TRANSFER
                    // hangup, with no removal.
                    if (acon.Status == ConnectionStatus.Connected && acon.DN != null && acon.InternalParty == null && postdata.isMobile && acon.ExternalParty == postdata.DestinationNumber && postdata.isInternalAttendedTransfer && acon.DN.Number == postdata.TransfererNumber)
                    {
                        var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.CallerNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "TRANSFER", updateNumber = postdata.CallerNumber, LineNumber = "3703" });
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        LogHelper.Log($"{postdata.DestinationNumber} numara {postdata.CallerNumber} numarasını {postdata.TransferedNumber} dahilisine (Attended Transfer) aktardır. MOBİLE INTERNAL attended TRANSFER COMPLETED (HANGUP-TRANSFER)  Durumu = Hangup-Normal , Yön = Internal", nameof(CallChecker), 4190);
                    }
                    // A connected mobile transfer leg between transferer and target ended. The
                    // message is sent from the transferer to the target, IsConnected is cleared
                    // and the record removed under CallerNumber.
                    if (acon.Status == ConnectionStatus.Connected && acon.DN != null && acon.InternalParty != null && postdata.isMobile && acon.ExternalParty == postdata.TransfererNumber && acon.InternalParty.Number == postdata.TransfererNumber && acon.DN.Number == postdata.TransferedNumber && postdata.IsConnected && !postdata.isInternalAttendedTransfer && !postdata.isInboundAttendedTransfer)
                    {
                        postdata.IsConnected = false;
                        var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.TransfererNumber, callId = postdata.CallID, destinationNumber = postdata.TransferedNumber, extensionId = postdata.TransfererNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.TransfererNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "NORMAL",  LineNumber = "3741" });
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 4240);
                        LogHelper.Log($"MOBILE {acon.CallID} callid {postdata.CallerNumber} numara {postdata.DestinationNumber} (MOBİLE INTERNAL BLIND TRANSFER CALL FINISHED) numaralı dahiliye ile görüştü. Telefon mobile istemci tarafından kapatıldı.Durumu = HANGUP-Normal , Yön = Internal", nameof(CallChecker), 4241);
                    }
                    // The transfer target's DN ended while the caller was both external and
                    // internal party. A NORMAL hangup is sent with the TransferedNumber as
                    // destination, and the record is removed.
                    if (acon.Status == ConnectionStatus.Connected && acon.DN != null && acon.InternalParty != null && postdata.isMobile && !string.IsNullOrEmpty(postdata.TransferedNumber) && acon.ExternalParty == postdata.CallerNumber && acon.InternalParty.Number == postdata.CallerNumber && acon.DN.Number == postdata.TransferedNumber && !postdata.isInternalAttendedTransfer && !postdata.isInboundAttendedTransfer)
                    {
                        var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.TransferedNumber, extensionId = postdata.TransfererNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "NORMAL", LineNumber = "3777" });
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 4253);
                        LogHelper.Log($"MOBILE {acon.CallID} callid {postdata.CallerNumber} numara {postdata.DestinationNumber} numaralı dahiliye ile görüştü. (MOBİLE INTERNAL BLIND TRANSFER CALL FINISHED (Transfer edilen Kapattı ve Aktarmayı Yapan Mobile Client)) Telefon mobile istemci tarafından kapatıldı.Durumu = HANGUP-Normal , Yön = Internal", nameof(CallChecker), 4254);
                    }
                    // A ringing mobile leg to the transfer target, with the transferer as external
                    // party, marks the record connected and sends ACTIVE.
                    if (acon.Status == ConnectionStatus.Ringing && acon.DN != null && acon.InternalParty != null && postdata.isMobile && acon.ExternalParty == postdata.TransfererNumber && acon.InternalParty.Number == postdata.TransferedNumber && acon.DN.Number == postdata.TransferedNumber && !postdata.IsConnected)
                    {
                        postdata.IsConnected = true;
                        var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.CallerNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "ACTIVE", LineNumber = "3811" });
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        LogHelper.Log($"MOBILE {acon.CallID} callid {postdata.CallerNumber} numara {postdata.DestinationNumber} numaralı dahiliye connected oldu. (Mobile Internal Transfer) Durumu = Connected/Active , Yön = Internal", nameof(CallChecker), 4293);
                    }

                    // Final else-if chain, evaluated whatever the separate checks above did. A
                    // connected inbound mobile call over an external line to the destination ends
                    // here, and the record is not removed.
                    if (acon.Status == ConnectionStatus.Connected && acon.DN != null && acon.InternalParty != null && postdata.isMobile && postdata.CallType == Objects.CallType.Inbound && acon.ExternalParty == postdata.CallerNumber && acon.InternalParty.ToString().Contains("externalline") && acon.DN.Number == postdata.DestinationNumber)
                    {
                        // Example: a record with isTransferred true gives hangupReason TRANSFER
                        // and updateNumber equal to the caller; with isTransferred false it gives
                        // NORMAL and updateNumber null.
                        var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.DestinationNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.DestinationNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = postdata.isTransferred ? "TRANSFER" : "NORMAL", updateNumber = postdata.isTransferred ? postdata.CallerNumber : null, LineNumber = "3843" });
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        LogHelper.Log($"{postdata.DestinationNumber} numara {postdata.CallerNumber} numarasını {postdata.TransferedNumber} dahilisine (Blind Transfer) aktardır. ( MOBİLE INTERNAL BLIND TRANSFER COMPLETED (HANGUP-TRANSFER) ) Durumu = Hangup-Normal , Yön = Inbound", nameof(CallChecker), 4352);
                    }
                    else if (acon.Status == ConnectionStatus.Ringing && acon.DN != null && acon.InternalParty != null && postdata.isMobile && acon.ExternalParty == postdata.CallerNumber && acon.InternalParty.Number == postdata.CallerNumber && acon.DN.Number == postdata.DestinationNumber && !postdata.IsConnected)
                    {
                        var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.CallerNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "NO_ANSWER_OR_BUSY_MOBILE", LineNumber = "3880" });
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        bool result = CustomerDictionary.Remove(postdata.CallerNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 4383);
                        LogHelper.Log($"{acon.CallID} callid {postdata.CallerNumber} numara {postdata.DestinationNumber} numaralı dahiliyeye bağlanamadı. Durumu = FAIL , Yön = Internal", nameof(CallChecker), 4260);
                    }
                    else if (acon.Status == ConnectionStatus.Ringing && acon.InternalParty != null && acon.InternalParty.ToString().Contains("extension") && acon.InternalParty.Number == postdata.CallerNumber && acon.DialedNumber == postdata.DestinationNumber && acon.DN.ToString().Contains("externalline") && !postdata.isMakeCall)
                    {
                        LogHelper.Log(postdata.ToString(), nameof(CallChecker), 4358);
                        // Writes one line per entry in CustomerDictionary, so the log size for
                        // this case grows with the number of tracked calls.
                        foreach (var item in CustomerDictionary)
                        {
                            LogHelper.Log(item.Key + " " + item.Value.CallerNumber + " " + item.Value.DestinationNumber, nameof(CallChecker), 4360);
                        }
                        LogHelper.Log($"{postdata.CallerNumber} numara {postdata.DestinationNumber} numarasını arada ancak cevap vermedi. Durumu = CallRejected, Yön = Outbound", nameof(CallChecker), 4362);
                        var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.CallerNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "BUSY_OR_NO_ANSWER", LineNumber = "3972" });
                        Log.Information(send);
                        _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                        // Outbound keying again: the record is removed under its destination
                        // number.
                        bool result = CustomerDictionary.Remove(postdata.DestinationNumber);
                        LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 4387);
                    }
                    else if (acon.Status == ConnectionStatus.Ringing && acon.DN != null && acon.DN.ToString().Contains("externalline") && acon.DialedNumber == postdata.DestinationNumber && acon.ExternalParty == postdata.DestinationNumber && int.Parse(postdata.CallID) == acon.CallID && postdata.CallType == Objects.CallType.Outbound)
                    {
                        try
                        {
                            LogHelper.Log($"{postdata.CallerNumber} numara {postdata.DestinationNumber} numarasını arada ancak çağrıyı karşı taraf açmadan kapattı. Durumu = Cancelled by Caller, Yön = Outbound", nameof(CallChecker), 3247);
                            var send = JsonConvert.SerializeObject(new SocketMessage { callerNumber = postdata.CallerNumber, callId = postdata.CallID, destinationNumber = postdata.DestinationNumber, extensionId = postdata.CallerNumber, extensionMailAddress = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress, message = "CALLSTATE", status = "HANGUP", hangupReason = "CANCELLED", LineNumber = "4013" });
                            Log.Information(send);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", send);
                            bool result = CustomerDictionary.Remove(postdata.DestinationNumber);
                            LogHelper.Log("Kayıt silindi mi => " + result.ToString(), nameof(CallChecker), 3305);
                        }
                        catch (Exception c)
                        {
                            Log.Error(c.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches anything thrown in the outer try, including an int.Parse failure on
                    // a non-numeric record CallID. It logs the exception and the handler returns
                    // with no further messages for this event.
                    Log.Error(ex.ToString());
                }
            }
        }
    }
}
