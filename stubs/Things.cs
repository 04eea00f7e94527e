/*
 * Stand-in for the game's things, pawns and cell queries (Verse), not the game: pawns with a
 * faction, race and comfortable temperature range, and cell queries computed from the map grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse;

public class ThingDef
{
    public string defName;
}

public class Thing
{
    public IntVec3 Position;
    public Map Map;
    public Faction Faction;

    public bool Spawned => Map != null;
}

/// <summary>An artificial building; an impassable one is a wall.</summary>
public class Building : Thing
{
    public bool impassable;
}

public class RaceProperties
{
    public bool predator;
    public bool Humanlike;
}

public class Pawn : Thing
{
    public string LabelShortCap = "Pawn";
    public bool Dead;
    public bool Downed;
    public RaceProperties RaceProps = new RaceProperties();
    public FloatRange comfortableTemperature = new FloatRange(16f, 26f);

    public Room GetRoom() => Position.GetRoom(Map);

    public FloatRange ComfortableTemperatureRange() => comfortableTemperature;

    public FloatRange SafeTemperatureRange() => new FloatRange(comfortableTemperature.min - 10f, comfortableTemperature.max + 10f);
}

public static class GenTemperature
{
    public static bool ComfortableTemperatureAtCell(Pawn pawn, IntVec3 c, Map map) => pawn.ComfortableTemperatureRange().Includes(map.temperature[map.Index(c)]);

    public static bool SafeTemperatureAtCell(Pawn pawn, IntVec3 c, Map map) => pawn.SafeTemperatureRange().Includes(map.temperature[map.Index(c)]);
}

public static class GridsUtility
{
    public static Room GetRoom(this IntVec3 c, Map map) => map.RoomAt(c);

    public static TerrainDef GetTerrain(this IntVec3 c, Map map) => map.terrain[map.Index(c)];

    public static bool Roofed(this IntVec3 c, Map map) => map.roofed[map.Index(c)];

    /// <summary>Walls and doors are not standable.</summary>
    public static bool Standable(this IntVec3 c, Map map) => map.InBounds(c) && !map.ThingsAt(c).Any(t => t is Building b && (b.impassable || b is Building_Door));

    public static bool WalkableBy(this IntVec3 c, Map map, Pawn pawn) => map.InBounds(c) && !map.ThingsAt(c).Any(t => t is Building { impassable: true });

    public static Building_Door GetDoor(this IntVec3 c, Map map) => c.GetFirstThing<Building_Door>(map);

    public static Thing GetFirstItem(this IntVec3 c, Map map) => map.ThingsAt(c).FirstOrDefault(t => t is not (Building or Pawn or Filth));

    public static Building GetFirstBuilding(this IntVec3 c, Map map) => c.GetFirstThing<Building>(map);

    public static T GetFirstThing<T>(this IntVec3 c, Map map) where T : Thing => map.ThingsAt(c).OfType<T>().FirstOrDefault();

    /// <summary>None within the pawn's safe temperatures, Deadly more than 20 degrees beyond them.</summary>
    public static Danger GetDangerFor(this IntVec3 c, Pawn pawn, Map map)
    {
        FloatRange safe = pawn.SafeTemperatureRange();
        float temperature = map.temperature[map.Index(c)];
        return safe.Includes(temperature) ? Danger.None : new FloatRange(safe.min - 20f, safe.max + 20f).Includes(temperature) ? Danger.Some : Danger.Deadly;
    }

    /// <summary>A cell holding anything hostile to the pawn.</summary>
    public static bool KnownDangerAt(this IntVec3 c, Map map, Pawn pawn) => map.ThingsAt(c).Any(t => t.HostileTo(pawn));

    public static bool VacuumConcernTo(this IntVec3 c, Pawn pawn) => pawn.Map.vacuum && !c.Roofed(pawn.Map);
}

/// <summary>Keeps every message for the host to read and prints it, as the game's log window does.</summary>
public static class Log
{
    public static readonly List<string> Messages = new List<string>();

    public static void Message(string text)
    {
        Messages.Add(text);
        Console.WriteLine(text);
    }
}
