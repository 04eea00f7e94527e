/*
 * Stand-in for the game's learning givers for children (RimWorld), not the game: each says whether
 * a child can do its activity now and gives a job by plain rules, with none of the mod's safety
 * care. The methods that the mod patches are kept from inlining, as the game's are large enough
 * not to be.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Verse;
using Verse.AI;

namespace RimWorld;

public static class JobDefOf
{
    public static readonly JobDef Floordrawing = new JobDef { defName = "Floordrawing" };
    public static readonly JobDef NatureRunning = new JobDef { defName = "NatureRunning" };
    public static readonly JobDef Skydreaming = new JobDef { defName = "Skydreaming" };
}

public abstract class LearningGiver
{
    public virtual bool CanDo(Pawn pawn) => pawn.Spawned && !pawn.Dead && !pawn.Downed;

    public abstract Job TryGiveJob(Pawn pawn);

    /// <summary>The cells the pawn can walk to, nearest first.</summary>
    protected static IEnumerable<IntVec3> ReachableCellsByDistance(Pawn pawn) => new CellRect(0, 0, pawn.Map.Size.x - 1, pawn.Map.Size.z - 1).Cells
        .Where(c => pawn.Map.Connected(pawn.Position, c)).OrderBy(c => pawn.Position.DistanceTo(c));
}

/// <summary>Draws on the floor at the nearest pair of cells, whatever their temperature.</summary>
public class LearningGiver_Floordrawing : LearningGiver
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override Job TryGiveJob(Pawn pawn)
    {
        foreach (IntVec3 root in ReachableCellsByDistance(pawn).Where(c => CanFloorDrawFrom(c, pawn)))
        {
            bool drawRootFirst = CanDrawOn(root, pawn.Map, false);
            foreach (IntVec3 other in new[] { root + IntVec3.East, root + IntVec3.South })
            {
                if (CanFloorDrawFrom(other, pawn) && TryFloorDrawCellPair(other, drawRootFirst, pawn, false, out bool drawOtherFirst))
                {
                    return new Job(JobDefOf.Floordrawing, drawOtherFirst ? root : other, drawOtherFirst ? other : root);
                }
            }
        }

        return null;
    }

    public static bool CanFloorDrawFrom(IntVec3 c, Pawn pawn) => c.Standable(pawn.Map) && !c.IsForbidden(pawn) && pawn.Map.Connected(pawn.Position, c);

    /// <summary>
    /// True when one of the pair can take the drawing: drawOtherFirst is true when c takes it, and
    /// false when only the root (drawRootFirst) can.
    /// </summary>
    public static bool TryFloorDrawCellPair(IntVec3 c, bool drawRootFirst, Pawn pawn, bool desperate, out bool drawOtherFirst)
    {
        drawOtherFirst = CanDrawOn(c, pawn.Map, desperate);
        return drawOtherFirst || drawRootFirst;
    }

    private static bool CanDrawOn(IntVec3 c, Map map, bool desperate) =>
        FilthMaker.CanMakeFilth(c, map, ThingDefOf.Filth_Floordrawing, FilthSourceFlags.Pawn) && (desperate || map.ThingsAt(c).All(t => t is Pawn));
}

/// <summary>Runs to the nearest natural, unroofed cell at least 10 cells away.</summary>
public class LearningGiver_NatureRunning : LearningGiver
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool CanDo(Pawn pawn) => base.CanDo(pawn) && FindTarget(pawn).IsValid;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override Job TryGiveJob(Pawn pawn) => FindTarget(pawn) is { IsValid: true } target ? new Job(JobDefOf.NatureRunning, target) : null;

    private static IntVec3 FindTarget(Pawn pawn) => ReachableCellsByDistance(pawn).FirstOrDefault(c =>
        pawn.Position.DistanceTo(c) >= 10f && c.Standable(pawn.Map) && !c.Roofed(pawn.Map) && c.GetTerrain(pawn.Map).natural, IntVec3.Invalid);
}

/// <summary>Lies down at the nearest unroofed cell, the pawn's own when it is outdoors.</summary>
public class LearningGiver_Skydreaming : LearningGiver
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool CanDo(Pawn pawn) => base.CanDo(pawn) && FindCell(pawn).IsValid;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override Job TryGiveJob(Pawn pawn) => FindCell(pawn) is { IsValid: true } cell ? new Job(JobDefOf.Skydreaming, cell) : null;

    private static IntVec3 FindCell(Pawn pawn) => ReachableCellsByDistance(pawn).FirstOrDefault(c => c.Standable(pawn.Map) && !c.Roofed(pawn.Map), IntVec3.Invalid);
}

/// <summary>Walks one cell a tick to the job's cell, then lies there for ticksToDream ticks.</summary>
public class JobDriver_Skydreaming : JobDriver
{
    public int ticksToDream = 200;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DriverTick()
    {
        IntVec3 target = job.targetA.Cell;
        if (pawn.Position != target)
        {
            pawn.Position += new IntVec3(Math.Sign(target.x - pawn.Position.x), 0, Math.Sign(target.z - pawn.Position.z));
        }
        else if (--ticksToDream <= 0)
        {
            EndJobWith(JobCondition.Succeeded);
        }
    }
}
