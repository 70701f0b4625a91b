/*
 * Drives CallChecker through the Pbx fixture. Each test sets legs with Pbx.Leg (connection id,
 * call id, DN, status, external party, ...) or removes them with Pbx.Drop, runs one polling pass
 * with pbx.Check, and compares that pass's messages, each written as its status, its hangup reason
 * when it has one, and its extensionId. pbx.Hub.Sent holds the full SocketMessages of the latest
 * pass only, so Sent[0] is the first message of the pass just run. Calling Leg again with an
 * existing connection id replaces that leg.
 */
namespace O365SyncService.Tests;

/// <summary>Calls seen by polling: CallChecker.Check, as the scheduler runs it every second.</summary>
public class CallCheckTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test starts from an empty PBX and
    /// Dispose releases it afterwards.
    /// </summary>
    private readonly Pbx pbx = new();

    public void Dispose() => pbx.Dispose();

    /// <summary>Call 7 from 05550001122 ringing at 101: leg 70 on the external line, leg 71 at the extension.</summary>
    private static void InboundRinging()
    {
        Pbx.Leg(70, 7, "externalline.10000", "Connected", "05550001122");
        Pbx.Leg(71, 7, "extension.101", "Ringing", "05550001122", "externalline.10000");
    }

    /// <summary>Call 7 rung at 101 and answered there, each step seen by a pass.</summary>
    private async Task InboundAnswered()
    {
        InboundRinging();
        await pbx.Check();
        Pbx.Leg(71, 7, "extension.101", "Connected", "05550001122", "externalline.10000");
        await pbx.Check();
    }

    [Fact]
    public async Task InboundCallRingsIsAnsweredAndHangsUp()
    {
        InboundRinging();
        Assert.Equal(["RINGING 101"], await pbx.Check());
        Assert.Equal("05550001122", pbx.Hub.Sent[0].callerNumber);
        Assert.Equal("a@example.com", pbx.Hub.Sent[0].extensionMailAddress);
        // A pass that sees no change sends nothing; a call already recorded is not announced
        // again.
        Assert.Empty(await pbx.Check());

        Pbx.Leg(71, 7, "extension.101", "Connected", "05550001122", "externalline.10000");
        Assert.Equal(["ACTIVE 101"], await pbx.Check());

        Pbx.DropAll();
        // The leg was answered, so the reason is NORMAL; the next test drops it while ringing and
        // gets NO_ANSWER.
        Assert.Equal(["HANGUP NORMAL 101"], await pbx.Check());
    }

    [Fact]
    public async Task UnansweredCallHangsUpWithNoAnswer()
    {
        InboundRinging();
        await pbx.Check();
        Pbx.DropAll();
        Assert.Equal(["HANGUP NO_ANSWER 101"], await pbx.Check());
    }

    [Theory]
    [InlineData("ivr.900")]
    [InlineData("specialmenu.990")]
    public async Task CallEndingInAnIvrOrSpecialMenuHangsUpTheRungExtension(string menu)
    {
        InboundRinging();
        await pbx.Check();
        Pbx.Drop(71);
        // The rung extension's leg is replaced by a menu leg in the same call, and 101 still gets
        // its hangup with its mail address looked up.
        Pbx.Leg(72, 7, menu, "Connected", "05550001122", "externalline.10000");
        await pbx.Check();
        var hangup = Assert.Single(pbx.Hub.Sent);
        Assert.Equal(("HANGUP", "NO_ANSWER", "101", "a@example.com"), (hangup.status, hangup.hangupReason, hangup.extensionId, hangup.extensionMailAddress));
    }

    [Fact]
    public async Task PickupIsReportedToThePickingExtension()
    {
        InboundRinging();
        await pbx.Check();
        Pbx.Drop(71);
        // The "*20*" external party on 102's new leg marks a pickup. It is reported to 102 alone,
        // and later hangups go to 102 rather than 101.
        Pbx.Leg(72, 7, "extension.102", "Connected", "*20*", "externalline.10000");
        Assert.Equal(["ACTIVE_PICKUP 102"], await pbx.Check());
        Pbx.DropAll();
        Assert.Equal(["HANGUP NORMAL 102"], await pbx.Check());
    }

    [Theory]
    [InlineData("ringgroup.700")]
    [InlineData("queue.800")]
    public async Task GroupMembersRingAndTheOthersHangUpWhenOneAnswers(string group)
    {
        Pbx.Leg(70, 7, "externalline.10000", "Connected", "05550001122");
        // A queue call also has a Connected leg on the queue's DN; a ring group call has none.
        if (group.StartsWith("queue"))
            Pbx.Leg(71, 7, group, "Connected", "05550001122", "externalline.10000");
        Pbx.Leg(72, 7, "extension.101", "Ringing", "05550001122", "externalline.10000", group);
        Pbx.Leg(73, 7, "extension.102", "Ringing", "05550001122", "externalline.10000", group);
        Assert.Equal(["RINGING 101", "RINGING 102"], await pbx.Check());

        Pbx.Leg(72, 7, "extension.101", "Connected", "05550001122", "externalline.10000", group);
        // The unanswered member's hangup comes before the answer in the same pass.
        Assert.Equal(["HANGUP NO_ANSWER 102", "ACTIVE 101"], await pbx.Check());

        Pbx.DropAll();
        Assert.Equal(["HANGUP NORMAL 101"], await pbx.Check());
    }

    [Fact]
    public async Task TwoGroupCallsRingingAtOnceAreNotHungUpWhileTheyRing()
    {
        Pbx.Leg(70, 7, "externalline.10000", "Connected", "05550001122");
        Pbx.Leg(71, 7, "extension.101", "Ringing", "05550001122", "externalline.10000", "ringgroup.700");
        Pbx.Leg(72, 7, "extension.102", "Ringing", "05550001122", "externalline.10000", "ringgroup.700");
        Pbx.Leg(90, 9, "externalline.10000", "Connected", "05553334455");
        Pbx.Leg(91, 9, "extension.103", "Ringing", "05553334455", "externalline.10000", "ringgroup.701");
        Pbx.Leg(92, 9, "extension.104", "Ringing", "05553334455", "externalline.10000", "ringgroup.701");
        // Legs 70 and 90 are Connected but on "externalline.10000", which does not contain
        // "extension". RingGroupHangups therefore finds no answered member in either group, and
        // the repeated passes send nothing.
        Assert.Equal(["RINGING 101", "RINGING 102", "RINGING 103", "RINGING 104"], await pbx.Check());
        Assert.Empty(await pbx.Check());
        Assert.Empty(await pbx.Check());
    }

    [Fact]
    public async Task GroupMemberWhoseLegEndsHangsUpBeforeTheOthers()
    {
        Pbx.Leg(70, 7, "externalline.10000", "Connected", "05550001122");
        Pbx.Leg(71, 7, "extension.101", "Ringing", "05550001122", "externalline.10000", "ringgroup.700");
        Pbx.Leg(72, 7, "extension.102", "Ringing", "05550001122", "externalline.10000", "ringgroup.700");
        await pbx.Check();

        Pbx.Drop(72);
        // Only the member whose leg ended hangs up; 101 keeps ringing until the whole call ends.
        Assert.Equal(["HANGUP NO_ANSWER 102"], await pbx.Check());

        Pbx.DropAll();
        Assert.Equal(["HANGUP NO_ANSWER 101"], await pbx.Check());
        // Once every leg is gone, no entry for call 7 is left in ActiveCalls.
        Assert.Empty(pbx.Checker.ActiveCalls);
    }

    [Fact]
    public async Task HuntBy3sQueueWhoseAgentsAllStopRingingKeepsTheCallForTheAgentWhoAnswersNext()
    {
        Pbx.Leg(70, 7, "externalline.10000", "Connected", "05550001122");
        Pbx.Leg(71, 7, "queue.802", "Connected", "05550001122", "externalline.10000");
        Pbx.Leg(72, 7, "extension.101", "Ringing", "05550001122", "externalline.10000", "queue.802");
        Pbx.Leg(73, 7, "extension.102", "Ringing", "05550001122", "externalline.10000", "queue.802");
        Assert.Equal(["RINGING 101", "RINGING 102"], await pbx.Check());

        Pbx.Drop(72, 73);
        // Both agents stop ringing, but call 7 lives on through legs 70 and 71.
        Assert.Equal(["HANGUP NO_ANSWER 101", "HANGUP NO_ANSWER 102"], await pbx.Check());

        // The queue's next agent answers before the next pass.
        Pbx.Leg(74, 7, "extension.101", "Connected", "05550001122", "externalline.10000", "queue.802");
        // Leg 74 is a new connection for 101 that is already Connected, so it is reported straight
        // as ACTIVE with no RINGING first.
        Assert.Equal(["ACTIVE 101"], await pbx.Check());
    }

    [Fact]
    public async Task QueueWithAnotherStrategyRingsOneAgentAtATime()
    {
        Pbx.Leg(70, 7, "externalline.10000", "Connected", "05550001122");
        Pbx.Leg(71, 7, "queue.801", "Connected", "05550001122", "externalline.10000");
        Pbx.Leg(72, 7, "extension.101", "Ringing", "05550001122", "externalline.10000", "queue.801");
        Assert.Equal(["RINGING 101"], await pbx.Check());

        Pbx.Drop(72);
        Pbx.Leg(73, 7, "extension.102", "Ringing", "05550001122", "externalline.10000", "queue.801");
        // The old agent's hangup is listed before the next agent's ringing in the same pass.
        Assert.Equal(["HANGUP NO_ANSWER 101", "RINGING 102"], await pbx.Check());
    }

    [Fact]
    public async Task BlindTransferHangsUpTheOldExtensionAndRingsTheNewOne()
    {
        await InboundAnswered();

        Pbx.Drop(71);
        Pbx.Leg(72, 7, "extension.102", "Ringing", "05550001122", "externalline.10000");
        // 102 differs from the call's destination 101, which is the case isBlindTransfer picks
        // out, so 101 hangs up with TRANSFER and 102 is rung with its own mail address.
        Assert.Equal(["HANGUP TRANSFER 101", "RINGING 102"], await pbx.Check());
        Assert.Equal("b@example.com", pbx.Hub.Sent[1].extensionMailAddress);

        Pbx.Leg(72, 7, "extension.102", "Connected", "05550001122", "externalline.10000");
        Assert.Equal(["ACTIVE 102"], await pbx.Check());
    }

    [Fact]
    public async Task AttendedTransferUpdatesTheCallAndClosesTheConsultCall()
    {
        await InboundAnswered();

        // 101 consults 102 in a call of its own.
        Pbx.Leg(80, 8, "extension.101", "Dialing", "102", "extension.102");
        Pbx.Leg(81, 8, "extension.102", "Ringing", "101", "extension.101");
        Assert.Equal(["RINGING 101"], await pbx.Check());
        Pbx.Leg(81, 8, "extension.102", "Connected", "101", "extension.101");
        Assert.Equal(["ACTIVE 101"], await pbx.Check());

        // 101 completes the transfer: 102 joins the caller's call.
        Pbx.Drop(80, 81, 71);
        // prevCall "8" is a prevCall other than "0", which isAttendedTransferCall looks for. Call
        // 8's legs are gone, so IsPrevCallExist("8") is false.
        Pbx.Leg(72, 7, "extension.102", "Connected", "05550001122", "externalline.10000", prevCall: "8");
        // The caller's call is updated to destination 102 under 101, and the consult call is
        // closed for 102 with TRANSFER.
        Assert.Equal(["TRANSFER 101", "HANGUP TRANSFER 102"], await pbx.Check());
        Assert.Equal("CALLUPDATE", pbx.Hub.Sent[0].message);
        Assert.Equal("102", pbx.Hub.Sent[0].destinationNumber);

        Pbx.DropAll();
        Assert.Equal(["HANGUP NORMAL 102"], await pbx.Check());
    }

    [Fact]
    public async Task BlindTransferAfterAnUnansweredConsultCallIsReportedAsBlind()
    {
        await InboundAnswered();

        // 101 consults 102, who does not answer.
        Pbx.Leg(80, 8, "extension.101", "Dialing", "102", "extension.102");
        Pbx.Leg(81, 8, "extension.102", "Ringing", "101", "extension.101");
        await pbx.Check();
        Pbx.Drop(80, 81);
        // The unanswered consult call ends with NO_ANSWER under 101, as its ringing was reported.
        Assert.Equal(["HANGUP NO_ANSWER 101"], await pbx.Check());

        // 101 blind-transfers the caller to 102 while call 9 rings 103.
        Pbx.Drop(71);
        Pbx.Leg(72, 7, "extension.102", "Ringing", "05550001122", "externalline.10000");
        Pbx.Leg(90, 9, "externalline.10000", "Connected", "05553334455");
        Pbx.Leg(91, 9, "extension.103", "Ringing", "05553334455", "externalline.10000");
        // Ending the consult call first keeps the later transfer blind, and the unrelated call 9
        // is reported in the same pass after call 7's messages.
        Assert.Equal(["HANGUP TRANSFER 101", "RINGING 102", "RINGING 103"], await pbx.Check());
    }
}
