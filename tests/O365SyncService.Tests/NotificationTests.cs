/*
 * Drives outbound calls through PBX connection inserts, updates and deletes, and checks the status
 * messages that the call checker sends to hub clients. Each test gets a fresh Pbx, whose Dispose
 * unhooks the checker and drops the live legs, so one test's calls do not carry into the next.
 */
namespace O365SyncService.Tests;

/// <summary>Outbound calls, reported from the PBX's Inserted, Updated and Deleted notifications.</summary>
public class NotificationTests : IDisposable
{
    private readonly Pbx pbx = new();

    public void Dispose() => pbx.Dispose();

    private static void OutboundCallAnswered(string prevCall = "0")
    {
        Pbx.Leg(90, 9, "extension.101", "Dialing", "05559998877", "externalline.10000", prevCall: prevCall);
        Pbx.Leg(91, 9, "externalline.10000", "Dialing", "05559998877", "extension.101", prevCall: prevCall, dialedNumber: "05559998877");
        Pbx.Leg(91, 9, "externalline.10000", "Connected", "05559998877", "extension.101", prevCall: prevCall, dialedNumber: "05559998877");
        Pbx.Leg(90, 9, "extension.101", "Connected", "05559998877", "externalline.10000", prevCall: prevCall);
    }

    [Theory]
    [InlineData("0")]
    [InlineData(null)]
    public async Task OutboundCallRingsIsAnsweredAndHangsUp(string prevCall)
    {
        OutboundCallAnswered(prevCall);
        Pbx.DropAll();
        Assert.Equal(["RINGING 101", "ACTIVE 101", "HANGUP NORMAL 101"], pbx.Sent());
        Assert.Equal("05559998877", pbx.Hub.Sent[0].destinationNumber);
        Assert.Empty(await pbx.Check());
    }

    [Fact]
    public void BlindTransferOfAnOutboundCall()
    {
        OutboundCallAnswered();
        // Clears the answer's messages so that only the transfer's are compared.
        pbx.Hub.Sent.Clear();

        // 102 is dialed on behalf of 101 before 101's leg 90 is dropped, and that drop is expected
        // as HANGUP TRANSFER rather than NORMAL.
        Pbx.Leg(92, 9, "extension.102", "Dialing", "05559998877", "externalline.10000", onBehalfOf: "101");
        Pbx.Drop(90);
        Pbx.Leg(92, 9, "extension.102", "Connected", "05559998877", "externalline.10000", onBehalfOf: "101");
        Assert.Equal(["RINGING 101", "HANGUP TRANSFER 101", "ACTIVE 102"], pbx.Sent());
        // Every message after the clear must carry 102 as its destination.
        Assert.All(pbx.Hub.Sent, x => Assert.Equal("102", x.destinationNumber));
    }

    [Fact]
    public void AttendedTransferOfAnOutboundCall()
    {
        OutboundCallAnswered();
        // 101 consults 102 in call 10.
        Pbx.Leg(100, 10, "extension.101", "Dialing", "102", "extension.102");
        Pbx.Leg(101, 10, "extension.102", "Ringing", "101", "extension.101");
        Pbx.Leg(101, 10, "extension.102", "Connected", "101", "extension.101");
        pbx.Hub.Sent.Clear();

        // 101 completes the transfer: the outside party joins call 10.
        Pbx.Leg(102, 10, "externalline.10000", "Connected", "05559998877", "extension.102", prevCall: "9", dialedNumber: "05559998877");
        Assert.Equal(["TRANSFER 101"], pbx.Sent());
        Assert.Equal("CALLUPDATE", pbx.Hub.Sent[0].message);
    }
}
