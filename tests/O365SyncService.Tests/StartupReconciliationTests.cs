/*
 * Feeds legs into PhoneSystem before a Pbx is built, so they reach the checker only through its
 * startup call, and checks that these calls bring no messages while their later legs are reported
 * as usual. Each Pbx is disposed by its using statement, which drops what remains.
 */
namespace O365SyncService.Tests;

public class StartupReconciliationTests
{
    [Fact]
    public async Task CallsBegunBeforeTheStartAreNeitherAnnouncedNorHungUp()
    {
        Pbx.Leg(70, 7, "externalline.10000", "Connected", "05550001122");
        Pbx.Leg(71, 7, "extension.101", "Ringing", "05550001122", "externalline.10000");
        using var pbx = new Pbx();

        // Neither the ringing leg nor the drop below may produce a message.
        Assert.Empty(await pbx.Check());
        Pbx.DropAll();
        Assert.Empty(await pbx.Check());
        // Nothing may be left tracked once the call has ended.
        Assert.Empty(pbx.Checker.ActiveCalls);
    }

    [Fact]
    public async Task ACallBegunBeforeTheStartThatRingsARingGroupIsReportedAsOne()
    {
        Pbx.Leg(70, 7, "externalline.10000", "Connected", "05550001122");
        Pbx.Leg(71, 7, "ivr.900", "Connected", "05550001122", "externalline.10000");
        using var pbx = new Pbx();

        // The IVR leg goes, and call 7 moves on to ring-group legs that are new inserts.
        Pbx.Drop(71);
        Pbx.Leg(72, 7, "extension.101", "Ringing", "05550001122", "externalline.10000", "ringgroup.700");
        Pbx.Leg(73, 7, "extension.102", "Ringing", "05550001122", "externalline.10000", "ringgroup.700");
        Pbx.Leg(90, 9, "externalline.10000", "Connected", "05553334455");
        Pbx.Leg(91, 9, "extension.103", "Ringing", "05553334455", "externalline.10000");
        // Call 9 begins after the start; its single ring is reported beside both ring-group legs
        // of call 7.
        Assert.Equal(["RINGING 101", "RINGING 102", "RINGING 103"], await pbx.Check());

        Pbx.Leg(73, 7, "extension.102", "Connected", "05550001122", "externalline.10000", "ringgroup.700");
        Pbx.Drop(72);
        // 102 answers and 101's leg is dropped, expected as HANGUP NO_ANSWER for 101 and ACTIVE
        // for 102.
        Assert.Equal(["HANGUP NO_ANSWER 101", "ACTIVE 102"], await pbx.Check());
    }
}
