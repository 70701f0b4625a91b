namespace O365SyncService.Tests;

public class StartupReconciliationTests
{
    [Fact]
    public async Task CallsBegunBeforeTheStartAreNeitherAnnouncedNorHungUp()
    {
        Pbx.Leg(70, 7, "externalline.10000", "Connected", "05550001122");
        Pbx.Leg(71, 7, "extension.101", "Ringing", "05550001122", "externalline.10000");
        using var pbx = new Pbx();

        Assert.Empty(await pbx.Check());
        Pbx.DropAll();
        Assert.Empty(await pbx.Check());
        Assert.Empty(pbx.Checker.ActiveCalls);
    }
}
