/*
 * Holds the call-tracking dictionaries shared by the rest of this partial class, keeps the SignalR
 * hub context and helper methods, and fills queue polling strategies once at construction.
 */
using Microsoft.AspNetCore.SignalR;

using O365Service.Hubs;
using O365Service.Objects;

using O365SyncService.Objects;

namespace O365SyncService.Functions;

public partial class CallChecker {
  public Dictionary<uint, ActiveCallsData> ActiveCalls = new();

  public List<int> callIDsinCallcheck = new();

  public Dictionary<string, CallData> CustomerDictionary = new();

  public Dictionary<uint, Dictionary<string, ActiveCallsData>> RingGroup = new();

  public Dictionary<string, string> QueueGroupStrats = new();

  public Dictionary<int, string> QueueIdDictionary = new();

  /// <summary>
  /// The helper instance is only created when Value is first read, not when this constructor runs.
  /// </summary>
  internal readonly Lazy<CallCheckHelperMethods> _callCheckHelperMethods;
  internal readonly IHubContext<MessageHub> _messageHubContext;

  public CallChecker(
    IHubContext<MessageHub> messageHubContext,
    Lazy<CallCheckHelperMethods> callCheckHelperMethods
  ) {
    _messageHubContext = messageHubContext;
    _callCheckHelperMethods = callCheckHelperMethods;

    // Keyed by queue number with the strategy's name; Add throws if two queues share a number.
    foreach (TCX.Configuration.Queue? x in TCX.Configuration.PhoneSystem.Root.GetQueues())
      QueueGroupStrats.Add(x.Number, x.PollingStrategy.ToString());
  }
}
