/*
 * Stand-in for the game's colony types (RimWorld), not the game: factions and hostility, doors,
 * beds, filth, forbidden cells and regions.
 */
using System.Linq;
using Verse;

namespace RimWorld;

public class Faction
{
    public static readonly Faction OfPlayer = new Faction();
    public bool hostileToPlayer;

    public bool HostileTo(Faction other) => other != null && other != this && (other == OfPlayer ? hostileToPlayer : this == OfPlayer && other.hostileToPlayer);
}

public class Building_Bed : Building
{
}

public class Building_Door : Building
{
    /// <summary>A door opens for its own faction and for anyone when it has none.</summary>
    public bool CanPhysicallyPass(Pawn pawn) => Faction == null || Faction == pawn.Faction;
}

public class Filth : Thing
{
}

public enum FilthSourceFlags
{
    None,
    Pawn,
}

public static class ThingDefOf
{
    public static readonly ThingDef Filth_Floordrawing = new ThingDef { defName = "Filth_Floordrawing" };
}

public static class FilthMaker
{
    public static bool CanMakeFilth(IntVec3 c, Map map, ThingDef filthDef, FilthSourceFlags sourceFlags) => c.Standable(map) && !c.GetTerrain(map).dangerous;
}

public static class ForbidUtility
{
    public static bool IsForbidden(this IntVec3 c, Pawn pawn) => pawn.Faction == Faction.OfPlayer && pawn.Map.forbiddenCells.Contains(c);

    public static bool IsForbiddenEntirely(Region region, Pawn pawn) => region.extentsClose.Cells.All(c => c.IsForbidden(pawn));
}

public static class GenHostility
{
    public static bool HostileTo(this Thing a, Thing b) => a.Faction != null && a.Faction.HostileTo(b.Faction);

    /// <summary>
    /// This stub ignores both flags and counts any spawned hostile pawn that is neither dead nor
    /// downed. The game takes dormant and fleeing pawns into account through those flags.
    /// </summary>
    public static bool AnyHostileActiveThreatToPlayer(Map map, bool countDormantPawnsAsHostile = false, bool canBeFleeing = false) =>
        map.mapPawns.AllPawnsSpawned.Any(p => !p.Dead && !p.Downed && p.Faction != null && p.Faction.HostileTo(Faction.OfPlayer));
}
