/*
 * Checks the cases where the script must stay silent or fall back. These are a paused game, a
 * language with no packs of its own, deaths not caused by the player, and the INI switches that
 * turn off wanted and civilian bulletins.
 */
using GTA;
using Xunit;

public class RuleTests : GameFolder
{
    [Fact]
    public void NothingPostsWhileThePauseMenuIsOpen()
    {
        Ini("MinTime = 1", "MaxTime = 1", "Language = EN");
        Pack("News_EN.xml", NewsPack);
        Pack("Temperature_EN.xml", TemperaturePack);
        Start();
        // Pause is set before the first frame, so even the bulletin due at 3 s never appears in 60
        // s of one-second intervals.
        Game.IsPaused = true;
        Run(60);

        Assert.Empty(Feed);
    }

    [Fact]
    public void ALanguageWithoutPacksFallsBackToTheEnglishPacks()
    {
        Ini("NoWeatherForecast = true", "NoTemperature = true", "Language = FR");
        Pack("News_EN.xml", NewsPack);
        Start();
        Run(3.5);

        Assert.Equal("City", Assert.Single(Feed).Title);
    }

    [Fact]
    public void DeathsThePlayerDidNotCauseAndSwitchedOffAlertsPostNothing()
    {
        StartPastTheFirstTimedBulletin();

        var stranger = World.CreatePed(Game.Player.Character.Position);
        var car = World.CreateVehicle(stranger.Position);
        car.Driver = stranger;
        Kill(1, stranger);
        Kill(1, car);
        Run(10);
        Assert.Empty(Feed);
    }

    [Fact]
    public void NoWantedAlertsAndNoCivilianReportsSilenceTheirBulletins()
    {
        StartPastTheFirstTimedBulletin("NoWantedAlerts = true", "NoCivilianReports = true");

        Game.Player.Wanted.WantedLevel = 2;
        Kill(1, Game.Player.Character);
        Run(12);
        Assert.Empty(Feed);
    }
}
