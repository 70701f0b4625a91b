/*
 * Builds the call checker from Startup's service registrations, with a hub context that records
 * broadcast messages, and feeds it connection changes as JSON through PhoneSystem.Root.Handle. The
 * constructor loads a fixed configuration and calls CheckCallsBeforeCallCheck before subscribing
 * the checker to Inserted, Updated and Deleted, so legs fed before construction reach it only
 * through that call. Dispose unsubscribes first and then drops every live connection. Because
 * PhoneSystem.Root and Program's fields are static, the assembly runs its tests one at a time.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using O365Service.Hubs;
using O365Service.Objects;
using O365SyncService;
using O365SyncService.Functions;
using TCX.Configuration;

// The PBX stand-in and Program's statics are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace O365SyncService.Tests;

/// <summary>
/// CallChecker as Startup registers it and Program joins it to the PBX, fed through the PBX stand-in's feed,
/// with a hub context that records what is sent.
/// </summary>
public sealed class Pbx : IDisposable
{
    /// <summary>
    /// Two extensions, three queues with different strategies, one external line and the
    /// PBXPUBLICIP and PICKUP parameters; ProgramTests swaps the public IP text to see a new
    /// configuration arrive.
    /// </summary>
    public const string Config = """{"config":{"extensions":[{"number":"101","email":"a@example.com"},{"number":"102","email":"b@example.com"}],"queues":[{"number":"800","strategy":"RingAll"},{"number":"801","strategy":"Hunt"},{"number":"802","strategy":"HuntBy3s"}],"externalLines":["10000"],"parameters":{"PBXPUBLICIP":"pbx.example.com","PICKUP":"*20*"}}}""";

    public readonly RecordingHubContext Hub = new();
    public readonly CallChecker Checker;

    public Pbx()
    {
        PhoneSystem.Root.Handle(Config);
        // Program's pickup number is static and is taken from the PICKUP parameter, so it is set
        // before the checker is built.
        Program.PBXPICKUPNUMBER = PhoneSystem.Root.GetParameterByName("PICKUP").Value;
        var services = new ServiceCollection();
        // An empty configuration: Startup contributes only its registrations.
        new Startup(new ConfigurationBuilder().Build()).ConfigureServices(services);
        // Added after Startup's registrations, so this later singleton is the one resolved for
        // IHubContext<MessageHub>.
        services.AddSingleton<IHubContext<MessageHub>>(Hub);
        var provider = services.BuildServiceProvider();
        Checker = provider.GetRequiredService<CallChecker>();
        provider.GetRequiredService<CallCheckHelperMethods>().CheckCallsBeforeCallCheck();
        // Subscribing only now keeps events from earlier Handle calls away from this checker.
        PhoneSystem.Root.Inserted += Checker.PhoneSystemInserted;
        PhoneSystem.Root.Updated += Checker.PhoneSystemUpdated;
        PhoneSystem.Root.Deleted += Checker.PhoneSystemDeleted;
    }

    /// <summary>Feeds the whole connection, as an insert when it is new, else as an update; a null prevCall leaves it out.</summary>
    public static void Leg(int id, int callId, string dn, string status, string externalParty, string internalParty = null,
        string originatedBy = null, string prevCall = "0", string dialedNumber = null, string onBehalfOf = null)
    {
        // A connection ID that is already live makes this an update, and a first sighting makes it
        // an insert, so feeding the same id again moves a leg through its states.
        bool known = PhoneSystem.Root.GetActiveConnectionsByCallID().Values.SelectMany(x => x).Any(x => x.ID == id);
        var attachedData = new Dictionary<string, string>();
        if (prevCall is not null)
            attachedData["prevCall"] = prevCall;
        if (onBehalfOf is not null)
            attachedData["onbehlfof"] = onBehalfOf;
        // The anonymous property names become the JSON field names, e.g.
        // {"insert":{"id":90,"callId":9,"dn":"extension.101",...}}, with null parties written as
        // null.
        var connection = new { id, callId, dn, status, externalParty, internalParty, originatedBy, dialedNumber, attachedData };
        PhoneSystem.Root.Handle(JsonConvert.SerializeObject(new Dictionary<string, object> { [known ? "update" : "insert"] = connection }));
    }

    public static void Drop(params int[] ids)
    {
        // Each id goes as its own delete message, so the checker sees one deletion per leg in the
        // order given.
        foreach (int id in ids)
            PhoneSystem.Root.Handle(JsonConvert.SerializeObject(new { delete = new { id } }));
    }

    /// <summary>One polling pass; returns what it sent, each as "STATUS reason extension".</summary>
    public async Task<string[]> Check()
    {
        // Discards messages raised by earlier events, so only this pass's messages are returned.
        Hub.Sent.Clear();
        await Checker.Check();
        return Sent();
    }

    /// <summary>
    /// Joins status, hangupReason and extensionId and skips the nulls, giving e.g. "HANGUP NORMAL
    /// 101" or "RINGING 101".
    /// </summary>
    public string[] Sent() => Hub.Sent.Select(x => string.Join(" ", new[] { x.status, x.hangupReason, x.extensionId }.Where(y => y is not null))).ToArray();

    public void Dispose()
    {
        PhoneSystem.Root.Inserted -= Checker.PhoneSystemInserted;
        PhoneSystem.Root.Updated -= Checker.PhoneSystemUpdated;
        PhoneSystem.Root.Deleted -= Checker.PhoneSystemDeleted;
        // Dropping after unsubscribing keeps these deletes from reaching this checker, and the
        // next test starts with no live connections.
        DropAll();
    }

    /// <summary>Ends every live call.</summary>
    public static void DropAll() => Drop(PhoneSystem.Root.GetActiveConnectionsByCallID().Values.SelectMany(x => x).Select(x => x.ID).ToArray());
}

/// <summary>Records every "ServerMessage" sent to all clients.</summary>
public class RecordingHubContext : IHubContext<MessageHub>, IHubClients, IClientProxy
{
    public List<SocketMessage> Sent { get; } = new();

    /// <summary>
    /// Clients returns this object, so a send through Clients.All arrives at SendCoreAsync below.
    /// </summary>
    IHubClients IHubContext<MessageHub>.Clients => this;
    IGroupManager IHubContext<MessageHub>.Groups => throw new NotSupportedException();
    public IClientProxy All => this;

    /// <summary>
    /// SignalR's SendAsync extensions on IClientProxy end in SendCoreAsync, so every send to All
    /// arrives here.
    /// </summary>
    public Task SendCoreAsync(string method, object[] args, CancellationToken cancellationToken = default)
    {
        // The first argument is a JSON string that is turned back into a SocketMessage; calls to
        // other client methods are not recorded.
        if (method == "ServerMessage")
            Sent.Add(JsonConvert.DeserializeObject<SocketMessage>((string)args[0]));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Every other target throws, so a send to anything but All fails the test.
    /// </summary>
    public IClientProxy AllExcept(IReadOnlyList<string> excludedConnectionIds) => throw new NotSupportedException();
    public IClientProxy Client(string connectionId) => throw new NotSupportedException();
    public IClientProxy Clients(IReadOnlyList<string> connectionIds) => throw new NotSupportedException();
    public IClientProxy Group(string groupName) => throw new NotSupportedException();
    public IClientProxy Groups(IReadOnlyList<string> groupNames) => throw new NotSupportedException();
    public IClientProxy GroupExcept(string groupName, IReadOnlyList<string> excludedConnectionIds) => throw new NotSupportedException();
    public IClientProxy User(string userId) => throw new NotSupportedException();
    public IClientProxy Users(IReadOnlyList<string> userIds) => throw new NotSupportedException();
}
