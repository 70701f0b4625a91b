/*
 * Tracks phone calls from connection-insert notifications and pushes their state to every SignalR
 * client of the message hub. Each CONNECTION event is matched against CustomerDictionary, a shared
 * map of CallData records keyed by the external party's number, which later events read, change
 * and remove. A stale record is dropped first. The connection then falls into one of several
 * cases: no record yet (new outbound calls and blind transfers), a tracked outbound call being
 * transferred, an inbound blind transfer, or the attended-transfer and pickup cases. Each handled
 * case serializes a SocketMessage with Newtonsoft.Json, logs it and sends it as "ServerMessage",
 * and every exception is logged and kept inside the handler.
 */
using Serilog;
using Newtonsoft.Json;
using System.Text.Json;
using O365Service.Objects;
using TCX.Configuration;
using JsonSerializer = System.Text.Json.JsonSerializer;
using O365SyncService.Functions;
using O365SyncService.Objects;
using System.Collections.Concurrent;
using Microsoft.AspNetCore.SignalR;
using static O365SyncService.Program;
using System.Data;
using System;

namespace O365SyncService.Functions
{
    public partial class CallChecker
    {
        /// <summary>
        /// Runs for each insert notification; sender is not used. The ActiveConnection in
        /// e.ConfObject is classified by the text of DN, InternalParty and OriginatedBy, by its
        /// Status and by its AttachedData keys, and the matching case updates CustomerDictionary
        /// and notifies the hub clients.
        /// </summary>
        internal void PhoneSystemInserted(object sender, NotificationEventArgs e)
        {
            // Exceptions from outside the inner block are logged here, so the notification source
            // never receives one from this handler.
            try
            {
                // Only CONNECTION entities are handled; notifications for any other entity type
                // return at once.
                if (e.EntityName != "CONNECTION")
                    return;

                // The pattern both checks the type and binds the connection, so any other
                // ConfObject, including null, ends the handler.
                if (e.ConfObject is not ActiveConnection ac)
                    return;

                if (ac is not null)
                {
                    try
                    {
                        // Outbound records are stored under their destination number and inbound
                        // ones are removed by caller number, so the lookup uses ExternalParty.
                        // When nothing is found, a new CallData is used, so the code below reads
                        // its fields without null checks and routes on its CallID.
                        CallData incomingCostumer = CustomerDictionary.TryGetValue(ac.ExternalParty, out var possibleCostumer) ? possibleCostumer : new CallData();
                       
                        #region Hatalı kayıt silme

                        // Only an existing record with a CallID is checked against this connection
                        // for staleness.
                        if (!string.IsNullOrEmpty(incomingCostumer.CallID))
                        {
                            // The record counts as stale when this connection's call id differs
                            // from the stored CallID, or when the number matches, prevCall names a
                            // nonzero call other than the stored one and onbehlfof is attached.
                            // Example: stored CallID "15" and connection CallID 16 make it a
                            // candidate. int.Parse throws on a non-numeric CallID, and the inner
                            // catch logs that and ends this event.
                            if (((ac.ExternalParty == incomingCostumer.CallerNumber || ac.ExternalParty == incomingCostumer.DestinationNumber)
                                && (ac.AttachedData["prevCall"] != "0" && ac.AttachedData["prevCall"] != incomingCostumer.CallID && (ac.AttachedData.ContainsKey("onbehlfof") && (ac.AttachedData["onbehlfof"] != incomingCostumer.DestinationNumber || ac.AttachedData["onbehlfof"] != incomingCostumer.CallerNumber))))
                                || int.Parse(incomingCostumer.CallID) != ac.CallID)
                            {
                                // The stale record is only removed when the helper reports that
                                // the call named by prevCall does not exist; the marker, the
                                // record and the connection are logged before removal.
                                if (!_callCheckHelperMethods.Value.IsPrevCallExist(ac.AttachedData["prevCall"]))
                                {
                                    LogHelper.Log("Hatalı kayıt bulundu => ");
                                    LogHelper.Log(incomingCostumer.ToString());
                                    LogHelper.Log(ac.ToString());

                                    // A record kept under the caller's number is removed first,
                                    // else the one under the destination's.
                                    if (CustomerDictionary.ContainsKey(incomingCostumer.CallerNumber))
                                    {
                                        CustomerDictionary.Remove(incomingCostumer.CallerNumber);
                                    }
                                    else if (CustomerDictionary.Keys.Any(key => key.Contains(incomingCostumer.DestinationNumber)))
                                    {
                                        CustomerDictionary.Remove(incomingCostumer.DestinationNumber);
                                    }
                                }
                            }
                        }

                        #endregion Hatalı kayıt silme

                        #region outbound blind attended transfer

                        #region subscriber no longer available

                        // A dialing extension on an external line that was originated by a ring
                        // group is ignored when the record has a CallID, so this leg neither
                        // changes nor adds a record.
                        if (ac.DN is not null && ac.InternalParty is not null && ac.OriginatedBy is not null && incomingCostumer.CallID is not null && ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Dialing && ac.InternalParty.ToString().Contains("externalline") && ac.OriginatedBy.ToString().Contains("ringgroup"))
                        {
                            return;
                        }

                        // For the literal external party *20*, the record is searched by call id
                        // instead of by number. A miss yields a default pair whose Value is null,
                        // so ?? supplies a new CallData. int.Parse runs on every stored CallID and
                        // throws on a non-numeric one.
                        if (ac.ExternalParty == "*20*")
                        {
                            incomingCostumer = CustomerDictionary.FirstOrDefault(x => int.Parse(x.Value.CallID) == ac.CallID).Value ?? new CallData();
                        }

                        // Dumps every dictionary entry to the log on each event, before any case
                        // is chosen.
                        foreach (var item in CustomerDictionary)
                        {
                            LogHelper.Log($"{item.Key} Key Values => {item.Value}");
                        }
                        // No record for this connection: this block can start tracking a new
                        // outbound call or a blind transfer, and every other event here returns or
                        // falls through without effect.
                        if (CustomerDictionary.Count == 0 || string.IsNullOrEmpty(incomingCostumer.CallID))
                        {
                            // Ring group legs never get a record of their own.
                            if (ac.OriginatedBy is not null && ac.OriginatedBy.ToString().Contains("ringgroup"))
                            {
                                return;
                            }

                            // Calls already held by call id in ActiveCalls or QueueIdDictionary
                            // are left to them. ActiveCalls is keyed by uint, hence the cast.
                            if (ActiveCalls.ContainsKey((uint)ac.CallID) || QueueIdDictionary.ContainsKey(ac.CallID))
                            {
                                return;
                            }
                            #endregion subscriber no longer available


                            #region ExtensionToExternalParty
                            // An extension dialing through an external line without onbehlfof
                            // returns here. The case below, with DN and InternalParty the other
                            // way round, is the one that creates an outbound record.
                            if (ac.DN is not null && ac.InternalParty is not null && ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Dialing && ac.InternalParty.ToString().Contains("externalline") && !ac.AttachedData.ContainsKey("onbehlfof"))
                            {
                                return;
                            }
                            #region ExternalLineToExtension
                            // DN on an external line dialing with an extension as InternalParty
                            // starts an outbound call: the extension number becomes the caller and
                            // ExternalParty the destination.
                            if (ac.DN is not null && ac.InternalParty is not null && ac.DN.ToString().Contains("externalline") && ac.Status == ConnectionStatus.Dialing && ac.InternalParty.ToString().Contains("extension"))
                            {
                                // The record's start time is the connection's LastChangeStatus
                                // moved forward three hours.
                                CallData newCal = new()
                                {
                                    CallerNumber = ac.InternalParty.Number,
                                    CallID = ac.CallID.ToString(),
                                    CallStartTime = ac.LastChangeStatus.AddHours(3),
                                    DestinationNumber = ac.ExternalParty,
                                    CallType = CallType.Outbound
                                };
                                // callerNumber and extensionId both carry the calling extension.
                                // extensionMailAddress is null when no extension has that number.
                                SocketMessage socketMessage = new()
                                {
                                    callerNumber = newCal.CallerNumber,
                                    callId = newCal.CallID,
                                    destinationNumber = newCal.DestinationNumber,
                                    direction = newCal.CallType.ToString(),
                                    extensionId = newCal.CallerNumber,
                                    extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == newCal.CallerNumber).FirstOrDefault()?
                                    .EmailAddress,
                                    message = "CALLSTATE",
                                    status = "RINGING",
                                    LineNumber = "1178"
                                };
                                var jsonString = JsonConvert.SerializeObject(socketMessage);
                                Log.Information(jsonString);
                                // Sends to all hub clients. The returned task is not awaited, so
                                // the handler goes on without waiting for delivery, and errors
                                // raised after the call returns don't reach the catch blocks.
                                _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                // Stored under the destination number so the ExternalParty lookup
                                // at the top finds it on later events of this call. A previous
                                // entry under that number is removed first so Add gets a free key.
                                if (CustomerDictionary.Keys.Any(key => key.Contains(newCal.DestinationNumber)))
                                {
                                    CustomerDictionary.Remove(newCal.DestinationNumber);
                                }
                                CustomerDictionary.Add(newCal.DestinationNumber, newCal);
                                return;
                            }

                            #endregion ExternalLineToExtension

                            #region ExtensionToExtension
                            // Extension-to-extension dials return unless ExternalParty is the
                            // literal MakeCall, which falls through to the transfer check.
                            if (ac.DN is not null && ac.InternalParty is not null && ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Dialing && ac.InternalParty.ToString().Contains("extension") && ac.ExternalParty != "MakeCall")
                            {
                                return;
                            }

                            #endregion ExtensionToExtension
                            #endregion ExtensionToExternalParty

                            #region blind_xfer transfer

                            #region Unattended transfer (Blind Transfer)

                            // A dial through an external line with onbehlfof attached and no
                            // record creates an outbound record: onbehlfof becomes both
                            // CallerNumber and TransfererNumber, DN's number becomes
                            // TransferedNumber, and IsConnected starts false.
                            if (ac.DN is not null && ac.InternalParty is not null && ac.InternalParty.ToString().Contains("externalline") && ac.Status == ConnectionStatus.Dialing && ac.AttachedData.ContainsKey("onbehlfof"))
                            {
                                LogHelper.Log($"{ac.InternalParty.Number} nolu numara {ac.DN.Number} nolu numaraya outgoing blind normal transfer başlatıyor. (Blind Normal Call transfer). Durumu = Ringing , Yön = Outbound");
                                CallData newCal = new()
                                {
                                    CallerNumber = ac.AttachedData["onbehlfof"],
                                    CallID = ac.CallID.ToString(),
                                    CallStartTime = ac.LastChangeStatus.AddHours(3),
                                    DestinationNumber = ac.ExternalParty,
                                    CallType = CallType.Outbound,
                                    TransfererNumber = ac.AttachedData["onbehlfof"],
                                    TransferedNumber = ac.DN.Number,
                                    IsConnected = false
                                };
                                // The message reports the external destination as caller and the
                                // transfer target as destination, while extensionId stays with the
                                // onbehlfof number.
                                SocketMessage socketMessage = new()
                                {
                                    callerNumber = newCal.DestinationNumber,
                                    callId = newCal.CallID,
                                    destinationNumber = newCal.TransferedNumber,
                                    direction = newCal.CallType.ToString(),

                                    extensionId = newCal.CallerNumber,
                                    extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == newCal.CallerNumber).FirstOrDefault()?.EmailAddress,
                                    message = "CALLSTATE",
                                    status = "RINGING",
                                    LineNumber = "463"
                                };
                                var jsonString = JsonConvert.SerializeObject(socketMessage);
                                Log.Information(jsonString);
                                _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                // Kept under the external number like the other outbound records,
                                // replacing any entry already there.
                                if (CustomerDictionary.Keys.Any(key => key.Contains(newCal.DestinationNumber)))
                                {
                                    CustomerDictionary.Remove(newCal.DestinationNumber);
                                }
                                CustomerDictionary.Add(newCal.DestinationNumber, newCal);
                            }
                            #endregion Unattended transfer (Blind Transfer)

                            #endregion blind_xfer transfer
                        }
                        else if (ac.DN is not null && ac.InternalParty is not null && ac.Status == ConnectionStatus.Dialing && ac.AttachedData.ContainsKey("onbehlfof") && string.IsNullOrEmpty(incomingCostumer.TransfererNumber) && incomingCostumer.CallType == CallType.Outbound)
                        {
                            // A record exists, is Outbound and has no TransfererNumber yet, and
                            // the dial carries onbehlfof. The tracked record is updated in place
                            // rather than replaced, and nothing is removed.
                            LogHelper.Log($"{ac.InternalParty.Number} nolu numara {ac.DN.Number} nolu numaraya outgoing transfer başlatıyor. (Make Call transfer). Durumu = Ringing , Yön = Outbound");
                           
                            // The record is fetched again by DestinationNumber equal to
                            // ExternalParty. With no match, Value is null, so the assignments
                            // below throw and the inner catch logs it.
                            var postdata = CustomerDictionary.FirstOrDefault(x => x.Value.DestinationNumber == ac.ExternalParty).Value;
                            // For later events that read this same record, the non-empty
                            // TransfererNumber makes the condition of this case fail.
                            postdata.TransfererNumber = ac.AttachedData["onbehlfof"];
                            postdata.TransferedNumber = ac.DN.Number;
                            postdata.IsConnected = false;
                            // callId comes from the record found by key, and the other fields come
                            // from postdata.
                            SocketMessage mes = new()
                            {
                                callerNumber = postdata.DestinationNumber,
                                callId = incomingCostumer.CallID,
                                destinationNumber = postdata.TransferedNumber,
                                direction = postdata.CallType.ToString(),
                                extensionId = postdata.CallerNumber,
                                extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress,
                                message = "CALLSTATE",
                                status = "RINGING",
                                LineNumber = "528"
                            };

                            var jsonString = JsonConvert.SerializeObject(mes);
                            Log.Information(jsonString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);

                        }

                        #endregion outbound blind attended transfer

                        #region Inbound blind transfer
                        else if (ac.DN is not null && ac.InternalParty is not null && ac.InternalParty.ToString().Contains("externalline") && ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Dialing && ac.AttachedData.ContainsKey("onbehlfof") && incomingCostumer.CallType == CallType.Inbound)
                        {
                            // Inbound record, with an external line ringing an extension and
                            // onbehlfof attached. This case is tested after the Outbound one, so
                            // only inbound records arrive here. The transfer numbers are written
                            // to the stored record so later events see them, and the record stays
                            // under its key.
                            incomingCostumer.TransfererNumber = ac.AttachedData["onbehlfof"];
                            incomingCostumer.TransferedNumber = ac.DN.Number;
                            // The mail address is looked up for the extension being rung, while
                            // extensionId is the onbehlfof number.
                            SocketMessage mes = new()
                            {
                                callerNumber = ac.ExternalParty,
                                callId = incomingCostumer.CallID,
                                destinationNumber = ac.DN.Number,
                                direction = incomingCostumer.CallType.ToString(),
                                extensionId = incomingCostumer.TransfererNumber,
                                extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == ac.DN.Number).FirstOrDefault()?.EmailAddress,
                                message = "CALLSTATE",
                                status = "RINGING",
                                LineNumber = "563"
                            };
                            var jsonString = JsonConvert.SerializeObject(mes);
                            Log.Information(jsonString);
                            _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                            LogHelper.Log($"{ac.ExternalParty} nolu numara {ac.DN.Number} nolu extensionı arıyor (Incoming Call transfer). Durumu = Ringing , Yön = Inbound");
                        }
                        #endregion Inbound blind transfer

                        #region attended_xfer

                        else
                        {

                            #region Inbound attended transfer // Dış arayan Transfer Et
                            // Inbound attended transfer: the connection is connected, the external
                            // party is the record's caller, prevCall equals the record's CallID,
                            // the helper confirms an inbound attended transfer for this call id,
                            // and the record isn't flagged isMobile. This test runs before the
                            // internal case, which matches the same numbers, so an inbound match
                            // returns first.
                            if (ac.DN is not null && ac.InternalParty is not null && ac.ExternalParty == incomingCostumer.CallerNumber && ac.AttachedData["prevCall"] != "0" && ac.AttachedData["prevCall"] == incomingCostumer.CallID && _callCheckHelperMethods.Value.isAttendedTransferCall(ac.CallID.ToString(), CallType.Inbound) && ac.Status == ConnectionStatus.Connected && !incomingCostumer.isMobile)
                            {
                                // The record is found by the call id that prevCall names, the
                                // tracked call the new connection came from, rather than by number.
                                var postdata = CustomerDictionary.FirstOrDefault(x => x.Value.CallID == ac.AttachedData["prevCall"]).Value;
                                // The found record is flagged, then gets DN's number as
                                // TransferedNumber and the external party as TransfererNumber.
                                postdata.isInboundAttendedTransfer = true;
                                postdata.TransferedNumber = ac.DN.Number;
                                postdata.TransfererNumber = ac.ExternalParty;
                                // CALLUPDATE with status TRANSFER. updateNumber, extensionId and
                                // the mail lookup all use the record's DestinationNumber.
                                SocketMessage mes = new()
                                {
                                    callerNumber = postdata.CallerNumber,
                                    callId = postdata.CallID,
                                    destinationNumber = ac.DN.Number,
                                    extensionId = postdata.DestinationNumber,
                                    extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.DestinationNumber).FirstOrDefault()?.EmailAddress,
                                    message = "CALLUPDATE",
                                    status = "TRANSFER",
                                    updateNumber = postdata.DestinationNumber,
                                    LineNumber = "612"
                                };

                                var jsonString = JsonConvert.SerializeObject(mes);
                                Log.Information(jsonString);
                                _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                // The record is removed only after the message is built from it,
                                // so later lookups under the caller's number miss.
                                CustomerDictionary.Remove(incomingCostumer.CallerNumber);

                                LogHelper.Log($"{ac.ExternalParty} nolu numara {ac.DN.Number} nolu extensionı attended transfer etti. Durumu = Transfer , Yön = Inbound");
                                return;
                            }

                            #endregion Inbound attended transfer


                            #region Internal attended transfer
                               // Dış olan arayan Transfer Et 
                            if (ac.DN is not null 
                                && ac.InternalParty is not null 
                                && ac.InternalParty.ToString().Contains("extension") 
                                && ac.ExternalParty == incomingCostumer.CallerNumber 
                                && _callCheckHelperMethods.Value.isAttendedTransferCall(ac.CallID.ToString(), CallType.Internal) 
                                && ac.AttachedData["prevCall"] != "0" 
                                && ac.AttachedData["prevCall"] == incomingCostumer.CallID 
                                && ac.Status == ConnectionStatus.Connected)
                            {
                                // Same steps as the inbound case, but InternalParty must be an
                                // extension, the helper is asked about an Internal attended
                                // transfer, isMobile is not checked, and the record gets
                                // isInternalAttendedTransfer.
                                var postdata = CustomerDictionary.FirstOrDefault(x => x.Value.CallID == ac.AttachedData["prevCall"]).Value;
                                postdata.isInternalAttendedTransfer = true;
                                postdata.TransferedNumber = ac.DN.Number;
                                postdata.TransfererNumber = ac.ExternalParty;
                                SocketMessage mes = new()
                                {
                                    callerNumber = postdata.CallerNumber,
                                    callId = postdata.CallID,
                                    destinationNumber = ac.DN.Number,
                                    extensionId = postdata.DestinationNumber,
                                    extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.DestinationNumber).FirstOrDefault()?.EmailAddress,
                                    message = "CALLUPDATE",
                                    status = "TRANSFER",
                                    updateNumber = postdata.DestinationNumber,
                                    LineNumber = "656"
                                };
                                var jsonString = JsonConvert.SerializeObject(mes);
                                Log.Information(jsonString);
                                _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                // Removed under the caller's number, as in the inbound case.
                                CustomerDictionary.Remove(incomingCostumer.CallerNumber);
                                LogHelper.Log($"{ac.ExternalParty} nolu numara {ac.DN.Number} nolu extensionı attended transfer etti. Durumu = Transfer , Yön = Internal");
                                return;
                            }
                            #endregion Internal attended transfer


                            #region Outbound attendedtransfer //Dahili olan Transfer Et (Dış numara)

                            // Outbound attended transfer: the external party is the record's
                            // destination rather than its caller, so both the match and the
                            // removal below use DestinationNumber.
                            if (ac.DN is not null && ac.InternalParty is not null && ac.ExternalParty == incomingCostumer.DestinationNumber && ac.AttachedData["prevCall"] != "0" && ac.AttachedData["prevCall"] == incomingCostumer.CallID && _callCheckHelperMethods.Value.isAttendedTransferCall(ac.CallID.ToString(), CallType.Outbound) && ac.Status == ConnectionStatus.Connected)
                            {
                                var postdata = CustomerDictionary.FirstOrDefault(x => x.Value.CallID == ac.AttachedData["prevCall"]).Value;
                                postdata.isOutboundAttendedTransfer = true;
                                postdata.TransferedNumber = ac.DN.Number;
                                postdata.TransfererNumber = ac.ExternalParty;
                                // The flag is set on both the record found by key and the one
                                // found by prevCall, which can be the same object.
                                // IsTransferHangup is reset on the latter.
                                incomingCostumer.isOutboundAttendedTransfer = true;
                                postdata.IsTransferHangup = false;
                                // extensionId and the mail lookup use the record's CallerNumber,
                                // the extension side of an outbound record, while updateNumber
                                // stays the external DestinationNumber.
                                SocketMessage mes = new()
                                {
                                    callerNumber = postdata.CallerNumber,
                                    callId = postdata.CallID,
                                    destinationNumber = ac.DN.Number,
                                    extensionId = postdata.CallerNumber,
                                    extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == postdata.CallerNumber).FirstOrDefault()?.EmailAddress,
                                    message = "CALLUPDATE",
                                    status = "TRANSFER",
                                    updateNumber = postdata.DestinationNumber,
                                    LineNumber = "702"
                                };
                                var jsonString = JsonConvert.SerializeObject(mes);
                                Log.Information(jsonString);
                                _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                // Dropped under its destination key, matching how outbound records
                                // are stored.
                                CustomerDictionary.Remove(incomingCostumer.DestinationNumber);
                                LogHelper.Log($"{ac.ExternalParty} nolu numara {ac.DN.Number} nolu extensionı attended transfer etti. Durumu = Transfer , Yön = Outbound");
                                return;
                            }

                            #endregion Outbound attendedtransfer


                            #endregion attended_xfer

                            #region Outbound unattended xfer(Dahilinin arama sonrası direkt transfer etmesi)

                            // An extension-to-extension dial with onbehlfof, on a record that
                            // isn't Outbound and has no transferrer yet. The record is updated in
                            // place. With no return, evaluation goes on to the pickup check, which
                            // needs Connected, so this Dialing event can't match it too.
                            if (ac.DN is not null && ac.InternalParty is not null && ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Dialing && ac.InternalParty.ToString().Contains("extension") && ac.AttachedData.ContainsKey("onbehlfof") && string.IsNullOrEmpty(incomingCostumer.TransfererNumber) && incomingCostumer.CallType != CallType.Outbound)
                            {
                                LogHelper.Log($"{ac.ExternalParty} nolu numara {ac.DN.Number} nolu extensionı arıyor (Incoming Call transfer). Durumu = Ringing , Yön = Internal");
                                incomingCostumer.TransfererNumber = ac.AttachedData["onbehlfof"];
                                incomingCostumer.TransferedNumber = ac.DN.Number;
                                // extensionId and the mail lookup use the new extension,
                                // TransferedNumber.
                                SocketMessage mes = new()
                                {
                                    callerNumber = ac.ExternalParty,
                                    callId = incomingCostumer.CallID,
                                    destinationNumber = incomingCostumer.TransferedNumber,
                                    direction = incomingCostumer.CallType.ToString(),
                                    extensionId = incomingCostumer.TransferedNumber,
                                    extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == incomingCostumer.TransferedNumber).FirstOrDefault()?.EmailAddress,
                                    message = "CALLSTATE",
                                    status = "RINGING",
                                    LineNumber = "743"
                                };
                                var jsonString = JsonConvert.SerializeObject(mes);
                                Log.Information(jsonString);
                                _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                            }

                            #endregion Outbound unattended xfer(Dahilinin arama sonrası direkt transfer etmesi)

                            #region Incoming unattended xfer

                            // A connected extension on an external line whose ExternalParty equals
                            // Program.PBXPICKUPNUMBER. The record is found again by call id,
                            // replacing the one found by number.
                            if (ac.DN is not null && ac.DN.ToString().Contains("extension") && ac.Status == ConnectionStatus.Connected && ac.InternalParty is not null && ac.InternalParty.ToString().Contains("externalline") && ac.ExternalParty == Program.PBXPICKUPNUMBER)
                            {
                                incomingCostumer = CustomerDictionary.FirstOrDefault(x => int.Parse(x.Value.CallID) == ac.CallID).Value;
                                // LostRace lets this run once per record. Example: for call id 42,
                                // the first matching event sets LostRace and sends ACTIVE_PICKUP,
                                // and any later one for 42 returns here. A missing record also
                                // returns.
                                if (incomingCostumer == null || incomingCostumer.LostRace)
                                    return;
                                incomingCostumer.LostRace = true;
                                incomingCostumer.IsConnected = true;
                                SocketMessage mes = new()

                                {
                                    callerNumber = incomingCostumer.CallerNumber,
                                    callId = incomingCostumer.CallID,
                                    destinationNumber = ac.DN.Number,
                                    extensionId = ac.DN.Number,
                                    extensionMailAddress = PhoneSystem.Root.GetExtensions().Where(x => x.Number == ac.DN.Number).FirstOrDefault()?.EmailAddress,
                                    message = "CALLSTATE",
                                    status = "ACTIVE_PICKUP",
                                    LineNumber = "780"
                                };
                                var jsonString = JsonConvert.SerializeObject(mes);
                                Log.Information(jsonString);
                                _messageHubContext.Clients.All.SendAsync("ServerMessage", jsonString);
                                LogHelper.Log($"{ac.CallID} callid {ac.ExternalParty} numara {ac.DN.Number} numaralı dahiliye connected oldu. (LOST RACE) Durumu = Connected-Transfer , Yön = Inbound");
                            }

                            #endregion Incoming unattended xfer


                        }

                    }
                    catch (Exception ex)
                    {
                        // An error in any case ends this event after logging, and dictionary
                        // changes already made stay in place.
                        Log.Error(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches exceptions from outside the inner block, such as reading the
                // notification itself, and logs them.
                Log.Error(ex.ToString());
            }
        }
    }
}
