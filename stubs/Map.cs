/*
 * Stand-in for the game's map (Verse), not the game: a cell grid of terrain, roofs and
 * temperatures with the things on it, rooms found by flood fill between walls and doors,
 * reachability by flood fill between walls, and regions as fixed 10x10 blocks of cells whose
 * neighbours are the adjacent blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse;

public record struct IntVec3(int x, int y, int z)
{
    public static readonly IntVec3 Invalid = new IntVec3(-1000, -1000, -1000);
    public static IntVec3 East => new IntVec3(1, 0, 0);
    public static IntVec3 South => new IntVec3(0, 0, -1);
    public bool IsValid => y >= 0;

    public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);

    public float DistanceTo(IntVec3 other) => MathF.Sqrt((x - other.x) * (x - other.x) + (z - other.z) * (z - other.z));

    public override string ToString() => $"({x}, {y}, {z})";
}

/// <summary>
/// This stub's constructor takes the maximum corner (maxX, maxZ), unlike the game's CellRect, whose
/// constructor takes a width and a height.
/// </summary>
public record struct CellRect(int minX, int minZ, int maxX, int maxZ)
{
    public IEnumerable<IntVec3> Cells
    {
        get
        {
            int x0 = minX, x1 = maxX;
            return from z in Enumerable.Range(minZ, maxZ - minZ + 1) from x in Enumerable.Range(x0, x1 - x0 + 1) select new IntVec3(x, 0, z);
        }
    }

    public bool Contains(IntVec3 c) => c.x >= minX && c.x <= maxX && c.z >= minZ && c.z <= maxZ;

    public CellRect ExpandedBy(int dist) => new CellRect(minX - dist, minZ - dist, maxX + dist, maxZ + dist);

    public bool Overlaps(CellRect other) => minX <= other.maxX && other.minX <= maxX && minZ <= other.maxZ && other.minZ <= maxZ;

    public float ClosestDistSquaredTo(IntVec3 c)
    {
        int dx = Math.Max(0, Math.Max(minX - c.x, c.x - maxX));
        int dz = Math.Max(0, Math.Max(minZ - c.z, c.z - maxZ));
        return dx * dx + dz * dz;
    }
}

public record struct FloatRange(float min, float max)
{
    public bool Includes(float value) => value >= min && value <= max;
}

public class TerrainDef
{
    public bool natural = true;
    public bool avoidWander;
    public bool dangerous;
}

public class Map
{
    private const int RegionSize = 10;
    public readonly IntVec3 Size;
    public readonly TerrainDef[] terrain;
    public readonly bool[] roofed;
    public readonly float[] temperature;
    public readonly List<Thing> things = new List<Thing>();
    /// <summary>Cells outside the colony's allowed area: forbidden to the player's pawns.</summary>
    public readonly HashSet<IntVec3> forbiddenCells = new HashSet<IntVec3>();
    /// <summary>An airless map, where unroofed cells are a vacuum.</summary>
    public bool vacuum;
    public readonly MapPawns mapPawns;
    private readonly Region[] regions;
    private int[] roomIds;
    private int[] reachIds;

    public Map(int sizeX, int sizeZ, float outdoorTemperature)
    {
        Size = new IntVec3(sizeX, 0, sizeZ);
        terrain = Enumerable.Repeat(new TerrainDef(), sizeX * sizeZ).ToArray();
        roofed = new bool[sizeX * sizeZ];
        temperature = Enumerable.Repeat(outdoorTemperature, sizeX * sizeZ).ToArray();
        mapPawns = new MapPawns(this);
        // The game's regions stop at walls and give each door a region of its own. These fixed
        // blocks run straight across walls and doors, so a region here can hold cells of both a
        // room and the outdoors.
        regions = (from z in Enumerable.Range(0, (sizeZ + RegionSize - 1) / RegionSize)
                   from x in Enumerable.Range(0, (sizeX + RegionSize - 1) / RegionSize)
                   select new Region(this, new CellRect(x * RegionSize, z * RegionSize, Math.Min(sizeX, x * RegionSize + RegionSize) - 1, Math.Min(sizeZ, z * RegionSize + RegionSize) - 1))).ToArray();
        foreach (Region region in regions)
        {
            region.Neighbors.AddRange(regions.Where(other =>
                Math.Abs(other.extentsClose.minX - region.extentsClose.minX) + Math.Abs(other.extentsClose.minZ - region.extentsClose.minZ) == RegionSize));
        }
    }

    public bool InBounds(IntVec3 c) => c.x >= 0 && c.z >= 0 && c.x < Size.x && c.z < Size.z;

    public int Index(IntVec3 c) => c.z * Size.x + c.x;

    public IEnumerable<Thing> ThingsAt(IntVec3 c) => things.Where(t => t.Position == c);

    public Region RegionAt(IntVec3 c) => regions.First(r => r.extentsClose.Contains(c));

    /// <summary>Null on a wall or door, which belong to no room.</summary>
    public Room RoomAt(IntVec3 c)
    {
        roomIds ??= Flood(doorsBlock: true);
        return InBounds(c) && roomIds[Index(c)] >= 0 ? new Room(this, roomIds[Index(c)]) : null;
    }

    internal bool InRoom(int index, int roomId) => roomIds[index] == roomId;

    /// <summary>Whether a pawn can walk from one cell to the other; doors let it through.</summary>
    public bool Connected(IntVec3 a, IntVec3 b)
    {
        reachIds ??= Flood(doorsBlock: false);
        return InBounds(a) && InBounds(b) && reachIds[Index(a)] >= 0 && reachIds[Index(a)] == reachIds[Index(b)];
    }

    public T Spawn<T>(T thing, IntVec3 cell) where T : Thing
    {
        thing.Position = cell;
        thing.Map = this;
        things.Add(thing);
        roomIds = reachIds = null;
        return thing;
    }

    private int[] Flood(bool doorsBlock)
    {
        HashSet<IntVec3> blocked = things.OfType<Building>().Where(b => b.impassable || (doorsBlock && b is Building_Door)).Select(b => b.Position).ToHashSet();
        int[] ids = Enumerable.Repeat(-1, terrain.Length).ToArray();
        for (int start = 0, next = 0; start < ids.Length; start++)
        {
            IntVec3 first = new IntVec3(start % Size.x, 0, start / Size.x);
            if (ids[start] >= 0 || blocked.Contains(first))
            {
                continue;
            }

            ids[start] = next;
            Stack<IntVec3> open = new Stack<IntVec3>(new[] { first });
            while (open.Count > 0)
            {
                IntVec3 c = open.Pop();
                foreach (IntVec3 n in new[] { c + IntVec3.East, c + IntVec3.South, new IntVec3(c.x - 1, 0, c.z), new IntVec3(c.x, 0, c.z + 1) })
                {
                    if (InBounds(n) && ids[Index(n)] < 0 && !blocked.Contains(n))
                    {
                        ids[Index(n)] = next;
                        open.Push(n);
                    }
                }
            }

            next++;
        }

        return ids;
    }
}

public class MapPawns
{
    private readonly Map map;

    public MapPawns(Map map) => this.map = map;

    public IReadOnlyList<Pawn> AllPawnsSpawned => map.things.OfType<Pawn>().ToList();
}

/// <summary>Rooms are equal when they are the same flood-filled area of the same map.</summary>
public record Room(Map Map, int Id)
{
    /// <summary>The mean temperature of the room's cells.</summary>
    public float Temperature => Enumerable.Range(0, Map.temperature.Length).Where(i => Map.InRoom(i, Id)).Average(i => Map.temperature[i]);

    public IEnumerable<T> ContainedThings<T>() where T : Thing => Map.things.OfType<T>().Where(t => Map.RoomAt(t.Position) == this);
}

public class Region
{
    public readonly Map map;
    public readonly CellRect extentsClose;
    public readonly List<Region> Neighbors = new List<Region>();

    public Region(Map map, CellRect extents)
    {
        this.map = map;
        extentsClose = extents;
    }

    public ListerThings ListerThings => new ListerThings(this);

    public Danger DangerFor(Pawn pawn) => extentsClose.Cells.Max(c => c.GetDangerFor(pawn, map));

    public bool Allows(TraverseParms tp, bool isDestination) => DangerFor(tp.pawn) <= tp.maxDanger;
}

public enum ThingRequestGroup
{
    Bed,
    BuildingArtificial,
}

public class ListerThings
{
    private readonly Region region;

    public ListerThings(Region region) => this.region = region;

    public List<Thing> ThingsInGroup(ThingRequestGroup group) => region.map.things
        .Where(t => region.extentsClose.Contains(t.Position) && (group == ThingRequestGroup.Bed ? t is Building_Bed : t is Building)).ToList();
}

/// <summary>
/// The game's Danger enum begins with Unspecified before None; this stub has no Unspecified value.
/// </summary>
public enum Danger
{
    None,
    Some,
    Deadly,
}

/// <summary>Every stand-in region is passable, so the only type is the passable set.</summary>
public enum RegionType
{
    Set_Passable,
}

public struct TraverseParms
{
    public Pawn pawn;
    public Danger maxDanger;

    public static TraverseParms For(Pawn pawn, Danger maxDanger = Danger.Deadly) => new TraverseParms { pawn = pawn, maxDanger = maxDanger };
}

public delegate bool RegionEntryPredicate(Region from, Region to);

public delegate bool RegionProcessor(Region region);

public static class RegionTraverser
{
    public static void BreadthFirstTraverse(IntVec3 root, Map map, RegionEntryPredicate entryCondition, RegionProcessor regionProcessor, int maxRegions, RegionType traversableRegionTypes)
        => BreadthFirstTraverse(map.RegionAt(root), entryCondition, regionProcessor, maxRegions, traversableRegionTypes);

    /// <summary>
    /// Processes the root, then neighbours that the entry condition lets in, nearest first, until
    /// the processor returns true or maxRegions regions were processed.
    /// </summary>
    public static void BreadthFirstTraverse(Region root, RegionEntryPredicate entryCondition, RegionProcessor regionProcessor, int maxRegions, RegionType traversableRegionTypes)
    {
        HashSet<Region> seen = new HashSet<Region> { root };
        Queue<Region> queue = new Queue<Region>(seen);
        // traversableRegionTypes is ignored here, and every neighbour the entry condition admits
        // is queued. The game only enters regions of the given types.
        for (int processed = 0; queue.Count > 0 && processed < maxRegions; processed++)
        {
            Region region = queue.Dequeue();
            if (regionProcessor(region))
            {
                return;
            }

            foreach (Region next in region.Neighbors.Where(n => !seen.Contains(n) && entryCondition(region, n)))
            {
                seen.Add(next);
                queue.Enqueue(next);
            }
        }
    }
}

public static class CellFinder
{
    /// <summary>
    /// A fixed seed makes the cell order the same on every run, whereas the game draws from its own
    /// shared random state.
    /// </summary>
    private static readonly Random Rand = new Random(1);

    /// <summary>Tries the region's cells in random order.</summary>
    public static bool TryFindRandomCellInRegion(Region region, Predicate<IntVec3> validator, out IntVec3 result)
    {
        result = region.extentsClose.Cells.OrderBy(_ => Rand.Next()).FirstOrDefault(c => validator(c), IntVec3.Invalid);
        return result.IsValid;
    }
}

public readonly record struct LocalTargetInfo(IntVec3 Cell)
{
    public static LocalTargetInfo Invalid => new LocalTargetInfo(IntVec3.Invalid);
    public bool IsValid => Cell.IsValid;

    public static implicit operator LocalTargetInfo(IntVec3 cell) => new LocalTargetInfo(cell);

    public override string ToString() => Cell.ToString();
}
