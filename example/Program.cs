// Plays the game's part: creates the script as the game does in the folder it is run in (whose
// scripts/ it reads), runs frames, and changes the stand-in world through typed commands.
using System;
using GTA;
using GTA.Math;

static class Program
{
    const int FrameMs = 100;

    static void Main()
    {
        var script = new NotificationNewsWeather();
        Console.WriteLine("Commands: wait <s>, weather <name>, wanted <level>, kill <count> [car], hour <h>, goto <x> <y> <z>, pause on|off, quit");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) continue;
            try
            {
                switch (w[0])
                {
                    case "wait":
                        for (int end = Game.GameTime + (int)(double.Parse(w[1]) * 1000); Game.GameTime < end; Game.GameTime += FrameMs)
                            script.RaiseTick();
                        break;
                    case "weather": World.Weather = (Weather)Enum.Parse(typeof(Weather), w[1], true); break;
                    case "wanted": Game.Player.Wanted.WantedLevel = int.Parse(w[1]); break;
                    case "kill": Kill(int.Parse(w[1]), w.Length > 2 && w[2] == "car"); break;
                    case "hour": World.ClockHours = int.Parse(w[1]); break;
                    case "goto": Game.Player.Character.Position = new Vector3(float.Parse(w[1]), float.Parse(w[2]), float.Parse(w[3])); break;
                    case "pause": Game.IsPaused = w[1] == "on"; break;
                    case "quit": return;
                    default: Console.WriteLine("Unknown command: " + w[0]); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("Bad command: " + line);
            }
        }
    }

    // That many humans a few metres from the player die by the player's hand, or by a car the player drives.
    static void Kill(int count, bool byCar)
    {
        Ped player = Game.Player.Character;
        Entity killer = player;
        if (byCar)
        {
            var car = World.CreateVehicle(player.Position);
            car.Driver = player;
            killer = car;
        }
        for (int i = 0; i < count; i++)
            World.CreatePed(new Vector3(player.Position.X + 3f + i, player.Position.Y, player.Position.Z)).Kill(killer);
    }
}
