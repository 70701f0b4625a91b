namespace O365SyncService.Tests;

/// <summary>Outbound calls, reported from the PBX's Inserted, Updated and Deleted notifications.</summary>
public class NotificationTests : IDisposable
{
    private readonly Pbx pbx = new();

    public void Dispose() => pbx.Dispose();

    private static void OutboundCallAnswered()
    {
        Pbx.Leg(90, 9, "extension.101", "Dialing", "05559998877", "externalline.10000");
        Pbx.Leg(91, 9, "externalline.10000", "Dialing", "05559998877", "extension.101", dialedNumber: "05559998877");
        Pbx.Leg(91, 9, "externalline.10000", "Connected", "05559998877", "extension.101", dialedNumber: "05559998877");
        Pbx.Leg(90, 9, "extension.101", "Connected", "05559998877", "externalline.10000");
    }

    [Fact]
    public async Task OutboundCallRingsIsAnsweredAndHangsUp()
    {
        OutboundCallAnswered();
        Pbx.DropAll();
        Assert.Equal(["RINGING 101", "ACTIVE 101", "HANGUP NORMAL 101"], pbx.Sent());
        Assert.Equal("05559998877", pbx.Hub.Sent[0].destinationNumber);
        Assert.Empty(await pbx.Check());
    }

    [Fact]
    public void BlindTransferOfAnOutboundCall()
    {
        OutboundCallAnswered();
        pbx.Hub.Sent.Clear();

        Pbx.Leg(92, 9, "extension.102", "Dialing", "05559998877", "externalline.10000", onBehalfOf: "101");
        Pbx.Drop(90);
        Pbx.Leg(92, 9, "extension.102", "Connected", "05559998877", "externalline.10000", onBehalfOf: "101");
        Assert.Equal(["RINGING 101", "HANGUP TRANSFER 101", "ACTIVE 102"], pbx.Sent());
        Assert.All(pbx.Hub.Sent, x => Assert.Equal("102", x.destinationNumber));
    }
}
