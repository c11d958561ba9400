using System.Linq;
using System.Text.RegularExpressions;
using GTA;
using Xunit;

public class JobTests : GameFolder
{
    [Fact]
    public void StartUpWritesTheIniBackNormalisedAndPostsAboutThreeSecondsLater()
    {
        // MaxTime below MinTime, a lower-case language and the unknown unit K are expected back as
        // 50, EN and C, with every listed key written although this INI sets none of them.
        Ini("MinTime = 50", "MaxTime = 10", "Language = en", "TemperatureUnit = K");
        Start();

        var ini = ScriptSettings.Load(IniPath);
        Assert.Equal(50, ini.GetValue("General", "MaxTime", 0));
        Assert.Equal("EN", ini.GetValue("General", "Language", ""));
        Assert.Equal("C", ini.GetValue("General", "TemperatureUnit", ""));
        foreach (var key in new[] { "MinTime", "NoNews", "NoWeatherForecast", "NoTemperature", "NoWantedAlerts", "NoCivilianReports", "MaxNewsLines" })
            Assert.NotNull(ini.GetValue<string>("General", key, null));

        // No pack is written here, yet exactly one post is expected between 2.9 s and 3.4 s after
        // start.
        Run(2.9);
        Assert.Empty(Feed);
        Run(0.5);
        Assert.Single(Feed);
    }

    [Fact]
    public void NewsBulletinShowsAtMostMaxNewsLinesOfACategoryWithinTheCap()
    {
        Ini("NoWeatherForecast = true", "NoTemperature = true", "MaxNewsLines = 2", "Language = EN");
        Pack("News_EN.xml", NewsPack);
        Start();
        Run(3.5);

        var post = Assert.Single(Feed);
        Assert.Equal(("City", "nnw_icons", "news_city"), (post.Title, post.IconDict, post.IconName));
        Assert.True(post.Text.Length <= 96, post.Text);
        var lines = post.Text.Split('\n');
        Assert.InRange(lines.Length, 1, 2);
        // Lines are compared without trailing dots, so a shown line only has to match pack text up
        // to its final full stop.
        Assert.All(lines, l => Assert.Contains(l.TrimEnd('.'), NewsPack));
    }

    [Fact]
    public void WeatherBulletinShowsNowLineAndTheNextLineOfTheTransition()
    {
        Ini("NoNews = true", "NoTemperature = true", "Language = EN");
        Pack("Weather_EN.xml", @"<WeatherText>
  <Now><Line weather='Clear'>Sunny now.</Line><Line weather='Raining'>Wet now.</Line></Now>
  <Next><Line weather='Clear'>Clear later.</Line><Line weather='Raining'>Rain later.</Line></Next>
</WeatherText>");
        // The only transition out of Clear, the weather Game.Reset sets, goes to Raining, so the
        // Next line is fixed.
        Pack("NNW_Weights.xml", "<Weights><Transitions from='Clear'><To weather='Raining' weight='1'/></Transitions></Weights>");
        Start();
        Run(3.5);

        var post = Assert.Single(Feed);
        Assert.Equal("Current weather: Clear\nSunny now.\n\nRain later.", post.Text);
        Assert.Equal(("Weather Update", "weather"), (post.Title, post.IconName));
    }

    [Fact]
    public void TemperatureBulletinInFahrenheitUsesTheRangeOfTheCelsiusValue()
    {
        Ini("NoNews = true", "NoWeatherForecast = true", "TemperatureUnit = F", "MinTime = 1", "MaxTime = 1", "Language = EN");
        Pack("Temperature_EN.xml", TemperaturePack);
        // 29 to 33 °C give 84.2 to 91.4 °F, shown as 84 to 91. The hot range (25 to 60) matches
        // the Celsius value, while 84 would match no range.
        World.Weather = Weather.ExtraSunny; // 30 °C, +1 downtown, +-2 at random, at noon: 84 to 91 °F
        Start();
        Run(3.5);

        var post = Assert.Single(Feed);
        var m = Regex.Match(post.Text, "^Temperature: (\\d+)°F\nHot day\\.$");
        Assert.True(m.Success, post.Text);
        Assert.InRange(int.Parse(m.Groups[1].Value), 84, 91);
        Assert.Equal("temp_hot", post.IconName);

        // -3 °C is 26.6 °F and 1 °C is 33.8 °F, so the bounds 27 and 34 expect rounding to the
        // nearest degree.
        World.Weather = Weather.Snowing; // -2 °C, +1 downtown, +-2 at random: 27 to 34 °F
        Run(1);
        m = Regex.Match(Feed.Last().Text, "^Temperature: (\\d+)°F\nCold day\\.$");
        Assert.True(m.Success, Feed.Last().Text);
        Assert.InRange(int.Parse(m.Groups[1].Value), 27, 34);
    }

    [Fact]
    public void TimedBulletinsComeEveryIntervalAndWithForecastsOffMixNewsAndTemperature()
    {
        Ini("NoWeatherForecast = true", "MinTime = 1", "MaxTime = 1", "Language = EN");
        Pack("News_EN.xml", NewsPack);
        Pack("Temperature_EN.xml", TemperaturePack);
        Start();
        Run(40);

        // Posts fall at 3, 4, ... 39 s. The last frame runs at 39.9 s, so 40 s is never reached:
        // 37 posts.
        Assert.Equal(37, Feed.Count); // at 3 s, then every second
        Assert.Contains(Feed, p => p.Title == "City");
        Assert.Contains(Feed, p => p.Title == "Temperature Update");
    }

    [Fact]
    public void WantedLevelHeldTenSecondsPostsOnceThenWaitsOutTheCooldownAndResetsWhenCleared()
    {
        StartPastTheFirstTimedBulletin();

        Game.Player.Wanted.WantedLevel = 2;
        Run(9.5);
        Assert.Empty(Feed);
        Run(1);
        Assert.Equal(("Wanted 2", "CHAR_LIFEINVADER"), (Assert.Single(Feed).Title, Feed[0].IconName)); // a category without icon

        Game.Player.Wanted.WantedLevel = 3; // seen once the 15 s cooldown ends, then held 10 s
        // The first post came at about 10 s, so the cooldown ends near 25 s and the hold near 35
        // s. The runs to 34.5 s and 35.5 s bracket that moment.
        Run(24);
        Assert.Single(Feed);
        Run(1);
        Assert.Equal("Wanted 3", Feed.Last().Title);

        Game.Player.Wanted.WantedLevel = 0;
        // Sixteen clear seconds outlast the cooldown, and the third post shows that level 3 is
        // reported again after a clear.
        Run(16);
        Game.Player.Wanted.WantedLevel = 3;
        Run(10.5);
        Assert.Equal(3, Feed.Count);
    }

    [Fact]
    public void CivilianKillsPostAnIncidentWithItsLocationAndTenKillsARampage()
    {
        StartPastTheFirstTimedBulletin();

        Ped player = Game.Player.Character;
        Kill(1, player);
        Run(4.5);
        Assert.Empty(Feed);
        Run(1);
        var post = Assert.Single(Feed);
        // The player starts at (0, -750), inside the Downtown box, whose street is Central Avenue.
        // The prefix is the category's locationPrefix.
        Assert.Equal(("Incident", "Near: Central Avenue, Downtown\nA civilian was killed."), (post.Title, post.Text));

        Run(20);
        var car = World.CreateVehicle(player.Position);
        car.Driver = player;
        // Deaths caused by a car the player drives count as the player's, and ten of them pick the
        // multiple-kill category.
        Kill(10, car);
        Run(5.5);
        Assert.Equal("Rampage", Feed.Last().Title);
    }
}
