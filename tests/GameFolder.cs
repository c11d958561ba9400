using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GTA;
using GTA.Math;
using GTA.UI;
using Xunit;

// The game's state and the working folder are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A new game in a temporary game folder, whose scripts/ the script reads, as the host runs it.</summary>
public abstract class GameFolder : IDisposable
{
    protected const string NewsPack = @"<NewsPack>
  <Category id='city' weight='1' title='City' subtitle='Feed' iconDict='nnw_icons' iconName='news_city'>
    <Item>
      <Entry>Roadworks close two lanes on the main avenue all week long.</Entry>
      <Entry>Drivers are asked to plan longer trips across the centre.</Entry>
      <Entry>The council promises that the work ends before the weekend.</Entry>
    </Item>
  </Category>
  <Category id='wanted2' weight='0' title='Wanted 2'><Item><Entry>Police chase a suspect.</Entry></Item></Category>
  <Category id='wanted3' weight='0' title='Wanted 3'><Item><Entry>Roadblocks are up.</Entry></Item></Category>
  <Category id='civilian_incident' weight='0' title='Incident' locationPrefix='Near'>
    <Item><Entry>A civilian was killed.</Entry></Item>
  </Category>
  <Category id='civilian_multiple' weight='0' title='Rampage' locationPrefix='Near'>
    <Item><Entry>Many civilians were killed.</Entry></Item>
  </Category>
</NewsPack>";

    protected const string TemperaturePack = @"<TemperaturePack>
  <Range id='cold' min='-50' max='24' icon='temp_cold'><Line>Cold day.</Line></Range>
  <Range id='hot' min='25' max='60' icon='temp_hot'><Line>Hot day.</Line></Range>
</TemperaturePack>";

    readonly string folder = Path.Combine(Path.GetTempPath(), "nnw-" + Guid.NewGuid().ToString("N"));
    readonly string previous = Directory.GetCurrentDirectory();
    NotificationNewsWeather script;

    protected GameFolder()
    {
        Directory.CreateDirectory(Path.Combine(folder, "scripts", "NNW_Data"));
        Directory.SetCurrentDirectory(folder);
        Game.Reset();
    }

    protected static string IniPath => Path.Combine("scripts", "NotificationNewsWeather.ini");
    protected static List<FeedPost> Feed => Notification.Feed;

    /// <summary>Writes the INI's [General] keys, one "Key = value" a line.</summary>
    protected static void Ini(params string[] lines) => File.WriteAllLines(IniPath, new[] { "[General]" }.Concat(lines));

    protected static void Pack(string name, string xml) => File.WriteAllText(Path.Combine("scripts", "NNW_Data", name), xml);

    protected void Start() => script = new NotificationNewsWeather();

    /// <summary>Starts with the news pack and timed news only, runs past the first timed bulletin (at 3 s;
    /// the next is 1000 s away) and empties the feed, so that the wanted and civilian bulletins stand alone.</summary>
    protected void StartPastTheFirstTimedBulletin(params string[] ini)
    {
        Ini(new[] { "NoWeatherForecast = true", "NoTemperature = true", "MinTime = 1000", "Language = EN" }.Concat(ini).ToArray());
        Pack("News_EN.xml", NewsPack);
        Start();
        Run(4);
        Feed.Clear();
    }

    /// <summary>Runs the game for that many seconds in frames of 100 ms.</summary>
    protected void Run(double seconds)
    {
        for (int end = Game.GameTime + (int)(seconds * 1000); Game.GameTime < end; Game.GameTime += 100)
            script.RaiseTick();
    }

    /// <summary>That many humans die a few metres from the player, killed by killer.</summary>
    protected static void Kill(int count, Entity killer)
    {
        Vector3 at = Game.Player.Character.Position;
        for (int i = 0; i < count; i++)
            World.CreatePed(new Vector3(at.X + 3f + i, at.Y, at.Z)).Kill(killer);
    }

    public void Dispose()
    {
        Directory.SetCurrentDirectory(previous);
        Directory.Delete(folder, true);
    }
}
