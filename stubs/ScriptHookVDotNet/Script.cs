// Stand-in for the game and its script host (ScriptHookVDotNet v3), not the real one: only what the
// script calls, plus the few values and calls that a host (the example, the tests) needs to run frames.
using System;
using System.Windows.Forms;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;

        /// <summary>The host raises Tick once a frame.</summary>
        public void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);
    }

    public static class Game
    {
        /// <summary>Milliseconds of game time; the host advances it.</summary>
        public static int GameTime { get; set; }
        public static bool IsPaused { get; set; }
        public static Player Player { get; private set; }

        static Game() => Reset();

        /// <summary>Starts a new game: a player in Downtown at noon, clear weather, an empty feed.
        /// The clock starts at one minute, as the game has run its loading screens before scripts load.</summary>
        public static void Reset()
        {
            World.Clear();
            Native.Function.Clear();
            UI.Notification.Feed.Clear();
            GameTime = 60000;
            IsPaused = false;
            Player = new Player(World.CreatePed(new Math.Vector3(0f, -750f, 30f)));
        }

        public static string GetLocalizedString(string key) => World.ZoneLabel(key);
    }

    public sealed class Player
    {
        internal Player(Ped character) => Character = character;

        public Ped Character { get; }
        public Wanted Wanted { get; } = new Wanted();
    }

    public sealed class Wanted
    {
        public int WantedLevel { get; set; }
    }
}
