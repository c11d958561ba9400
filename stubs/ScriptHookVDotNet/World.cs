// Stand-in for the game world of ScriptHookVDotNet v3, not the real one: entities kept by the stand-in,
// a small map of three areas, the weather and the clock, which the host sets.
using System.Collections.Generic;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public enum Weather
    {
        ExtraSunny, Clear, Clouds, Smog, Foggy, Overcast, Raining, ThunderStorm, Clearing, Neutral,
        Snowing, Blizzard, Snowlight, Christmas, Halloween
    }

    public static class World
    {
        // Each area is a box on the ground with its zone key, the zone's label and one street (null: none).
        static readonly (float minX, float minY, float maxX, float maxY, string zone, string label, string street)[] Areas =
        {
            (-400f, -1000f, 400f, -500f, "DOWNT", "Downtown", "Central Avenue"),
            (1200f, 3400f, 2200f, 4000f, "SANDY", "Sandy Shores", "Desert Road"),
            (-200f, 5000f, 1200f, 6000f, "MTCHIL", "Mount Chiliad", null),
        };

        static readonly List<Entity> Entities = new List<Entity>();

        public static Weather Weather { get; set; }
        /// <summary>The game clock's hour, 0 to 23; the host sets it.</summary>
        public static int ClockHours { get; set; }

        internal static void Clear()
        {
            Entities.Clear();
            Weather = Weather.Clear;
            ClockHours = 12;
        }

        public static Ped CreatePed(Vector3 position) => Add(new Ped { Position = position });
        public static Vehicle CreateVehicle(Vector3 position) => Add(new Vehicle { Position = position });

        static T Add<T>(T entity) where T : Entity
        {
            entity.Handle = Entities.Count + 1;
            Entities.Add(entity);
            return entity;
        }

        internal static bool Contains(Entity entity) => Entities.Contains(entity);
        internal static bool HandleExists(int handle) => Entities.Any(e => e.Handle == handle);

        /// <summary>The peds, live or dead, within radius of ped, not ped itself.</summary>
        public static Ped[] GetNearbyPeds(Ped ped, float radius) =>
            Entities.OfType<Ped>().Where(p => p != ped && p.Position.DistanceTo(ped.Position) <= radius).ToArray();

        static int AreaAt(Vector3 p) =>
            System.Array.FindIndex(Areas, a => p.X >= a.minX && p.X <= a.maxX && p.Y >= a.minY && p.Y <= a.maxY);

        internal static string ZoneAt(Vector3 p)
        {
            int i = AreaAt(p);
            return i < 0 ? "" : Areas[i].zone;
        }

        /// <summary>The street's hash (its area's number from 1), 0 where there is no street.</summary>
        internal static int StreetHashAt(Vector3 p)
        {
            int i = AreaAt(p);
            return i >= 0 && Areas[i].street != null ? i + 1 : 0;
        }

        internal static string StreetName(int hash) => hash >= 1 && hash <= Areas.Length ? Areas[hash - 1].street ?? "" : "";

        internal static string ZoneLabel(string zone) => Areas.FirstOrDefault(a => a.zone == zone).label ?? "";
    }

    public abstract class Entity
    {
        public int Handle { get; internal set; }
        public Vector3 Position { get; set; }
        public bool Exists() => World.Contains(this);
    }

    public sealed class Ped : Entity
    {
        public bool IsHuman => true;
        public bool IsDead { get; private set; }
        internal Entity SourceOfDeath { get; private set; }

        /// <summary>For the host: the ped dies, killed by source (a ped, or a vehicle with its Driver).</summary>
        public void Kill(Entity source)
        {
            IsDead = true;
            SourceOfDeath = source;
        }
    }

    public sealed class Vehicle : Entity
    {
        public Ped Driver { get; set; }
    }
}

namespace GTA.Math
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        internal float DistanceTo(Vector3 other) =>
            (float)System.Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y) + (Z - other.Z) * (Z - other.Z));
    }
}
