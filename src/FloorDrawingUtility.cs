/*
 * Looks for a better pair of cells for a child's floor drawing: a cell to draw from and a
 * neighbouring cell to draw on. TryImproveFloorDrawPair scores the current pair and the best pair
 * found by a breadth-first region search around the pawn. It swaps only if the found pair ranks
 * strictly higher. The search runs up to four passes: comfortable temperature with a small region
 * budget, then with a large budget, then merely safe temperature with each budget. It stops at the
 * first pass that yields any candidate.
 */
using System.Linq;
using RimWorld;
using Verse;

namespace HelicopterParenting;

internal static class FloorDrawingUtility
{
    /// <summary>
    /// Region budget for the normal passes, passed as the traversal's maximum region count.
    /// </summary>
    private const int MaxRegionsSearch = 40;
    /// <summary>
    /// Larger region budget for desperate passes, which also loosen what counts as a drawable cell.
    /// </summary>
    private const int MaxRegionsSearchDesperate = 200;
    /// <summary>
    /// Only east and south neighbours of a root are tried, so a west or north pairing arises only
    /// when the neighbouring cell is itself picked as the root.
    /// </summary>
    private static readonly IntVec3[] Offsets = new IntVec3[]
    {
        IntVec3.East,
        IntVec3.South,
    };

    /// <summary>
    /// The current pair is scored the same way as found pairs, so an invalid current pair loses to
    /// any valid found pair. On false, the out values simply echo the inputs.
    /// </summary>
    public static bool TryImproveFloorDrawPair(Pawn pawn, IntVec3 currentDrawFrom, IntVec3 currentDrawOn, out IntVec3 betterDrawFrom, out IntVec3 betterDrawOn)
    {
        Candidate currentCandidate = EvaluateCandidate(pawn, currentDrawFrom, currentDrawOn);
        Candidate bestCandidate = FindBestCandidate(pawn);

        if (bestCandidate.IsBetterThan(currentCandidate))
        {
            betterDrawFrom = bestCandidate.DrawFrom;
            betterDrawOn = bestCandidate.DrawOn;
            return true;
        }

        betterDrawFrom = currentDrawFrom;
        betterDrawOn = currentDrawOn;
        return false;
    }

    private static Candidate FindBestCandidate(Pawn pawn)
    {
        // Pass order puts temperature first: a comfortable pair found with the wider search beats
        // any pair that is only safe, even one close by.
        if (TryFindBestCandidateForPass(pawn, comfortableOnly: true, desperate: false, out Candidate bestCandidate))
        {
            return bestCandidate;
        }

        if (TryFindBestCandidateForPass(pawn, comfortableOnly: true, desperate: true, out bestCandidate))
        {
            return bestCandidate;
        }

        if (TryFindBestCandidateForPass(pawn, comfortableOnly: false, desperate: false, out bestCandidate))
        {
            return bestCandidate;
        }

        if (TryFindBestCandidateForPass(pawn, comfortableOnly: false, desperate: true, out bestCandidate))
        {
            return bestCandidate;
        }

        return Candidate.Invalid;
    }

    private static bool TryFindBestCandidateForPass(Pawn pawn, bool comfortableOnly, bool desperate, out Candidate bestCandidate)
    {
        Candidate foundBestCandidate = Candidate.Invalid;
        // Danger.None makes the traversal refuse regions the pawn would find dangerous at all,
        // which is stricter than the Deadly check below.
        TraverseParms traverseParms = TraverseParms.For(pawn, Danger.None);
        int maxRegions = desperate ? MaxRegionsSearchDesperate : MaxRegionsSearch;

        RegionTraverser.BreadthFirstTraverse(pawn.Position, pawn.Map, (_, region) => region.Allows(traverseParms, false), delegate(Region region)
        {
            // Returning false here skips this region but keeps the traversal going into its
            // neighbours.
            if (ForbidUtility.IsForbiddenEntirely(region, pawn) || region.DangerFor(pawn) == Danger.Deadly)
            {
                return false;
            }

            // The validator records the best candidate as a side effect. Returning true ends the
            // random search in this region, so each region contributes at most one candidate: the
            // first random cell that passes.
            CellFinder.TryFindRandomCellInRegion(region, delegate(IntVec3 cell)
            {
                if (!TryBuildCandidateFromRoot(pawn, cell, desperate, out Candidate candidate) || !MatchesTemperaturePass(candidate, comfortableOnly))
                {
                    return false;
                }

                if (candidate.IsBetterThan(foundBestCandidate))
                {
                    foundBestCandidate = candidate;
                }

                return true;
            }, out _);

            // Always false, so the traversal never stops early and visits up to maxRegions
            // regions.
            return false;
        }, maxRegions, RegionType.Set_Passable);

        bestCandidate = foundBestCandidate;
        return bestCandidate.IsValid;
    }

    private static bool TryBuildCandidateFromRoot(Pawn pawn, IntVec3 root, bool desperate, out Candidate candidate)
    {
        candidate = Candidate.Invalid;
        if (!LearningGiver_Floordrawing.CanFloorDrawFrom(root, pawn))
        {
            return false;
        }

        // Whether the root itself is drawable decides the drawRootFirst hint passed to the game's
        // pair check.
        bool drawRootFirst = CanDrawOn(root, pawn.Map, desperate);
        for (int i = 0; i < Offsets.Length; i++)
        {
            IntVec3 other = root + Offsets[i];
            if (!LearningGiver_Floordrawing.CanFloorDrawFrom(other, pawn))
            {
                continue;
            }

            if (LearningGiver_Floordrawing.TryFloorDrawCellPair(other, drawRootFirst, pawn, desperate, out bool drawOtherFirst))
            {
                // When drawOtherFirst is true the pawn draws from root onto the neighbour;
                // otherwise the roles are swapped.
                IntVec3 drawFrom = drawOtherFirst ? root : other;
                IntVec3 drawOn = drawOtherFirst ? other : root;
                candidate = EvaluateCandidate(pawn, drawFrom, drawOn);
                // The first neighbour that forms a valid pair is used, so east wins over south
                // whenever both work.
                return candidate.IsValid;
            }
        }

        return false;
    }

    private static Candidate EvaluateCandidate(Pawn pawn, IntVec3 drawFrom, IntVec3 drawOn)
    {
        if (!drawFrom.IsValid || !drawOn.IsValid)
        {
            return Candidate.Invalid;
        }

        Map map = pawn.Map;
        Room pawnRoom = pawn.GetRoom();
        // The same-room bonus counts only if the pawn's own room is comfortable, so leading the
        // child into an uncomfortable room it already occupies earns nothing.
        bool pawnRoomComfortable = pawnRoom != null && pawn.ComfortableTemperatureRange().Includes(pawnRoom.Temperature);
        Room drawFromRoom = drawFrom.GetRoom(map);
        bool sameComfortableRoom = pawnRoomComfortable && drawFromRoom != null && drawFromRoom == pawnRoom;

        int colonistCount = 0;
        if (drawFromRoom != null)
        {
            // Counts other spawned, humanlike, player-faction pawns in the draw-from room, used as
            // the social tiebreaker; a cell with no room counts 0.
            colonistCount = drawFromRoom.ContainedThings<Pawn>().Count(otherPawn =>
                otherPawn != pawn &&
                otherPawn.Spawned &&
                otherPawn.Faction == Faction.OfPlayer &&
                otherPawn.RaceProps.Humanlike);
        }

        return new Candidate(
            drawFrom,
            drawOn,
            GetTemperatureRank(pawn, drawFrom, map),
            sameComfortableRoom,
            colonistCount,
            pawn.Position.DistanceTo(drawFrom));
    }

    /// <summary>
    /// Ranks 2 for comfortable, 1 for only safe, and 0 for neither; higher is better in
    /// IsBetterThan.
    /// </summary>
    private static int GetTemperatureRank(Pawn pawn, IntVec3 drawFrom, Map map)
    {
        if (GenTemperature.ComfortableTemperatureAtCell(pawn, drawFrom, map))
        {
            return 2;
        }

        if (GenTemperature.SafeTemperatureAtCell(pawn, drawFrom, map))
        {
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Rank-0 cells never pass either mode, so the search never proposes an unsafe-temperature
    /// spot, although the current pair may still score 0.
    /// </summary>
    private static bool MatchesTemperaturePass(Candidate candidate, bool comfortableOnly)
    {
        if (!candidate.IsValid)
        {
            return false;
        }

        if (comfortableOnly)
        {
            return candidate.TemperatureRank == 2;
        }

        return candidate.TemperatureRank >= 1;
    }

    /// <summary>
    /// In desperate mode any cell that can take floor-drawing filth is accepted. Otherwise the cell
    /// must also hold no item, building or existing filth.
    /// </summary>
    private static bool CanDrawOn(IntVec3 cell, Map map, bool desperate)
    {
        if (!FilthMaker.CanMakeFilth(cell, map, ThingDefOf.Filth_Floordrawing, FilthSourceFlags.Pawn))
        {
            return false;
        }

        if (desperate)
        {
            return true;
        }

        if (cell.GetFirstItem(map) != null || cell.GetFirstBuilding(map) != null)
        {
            return false;
        }

        return cell.GetFirstThing<Filth>(map) == null;
    }

    private readonly struct Candidate
    {
        /// <summary>
        /// Invalid carries float.MaxValue distance and rank 0, but IsBetterThan checks validity
        /// before any of these fields.
        /// </summary>
        public static readonly Candidate Invalid = new Candidate(IntVec3.Invalid, IntVec3.Invalid, 0, false, 0, float.MaxValue);

        public readonly IntVec3 DrawFrom;
        public readonly IntVec3 DrawOn;
        public readonly int TemperatureRank;
        public readonly bool SameComfortableRoom;
        public readonly int ColonistCount;
        public readonly float DistanceToPawn;

        public Candidate(IntVec3 drawFrom, IntVec3 drawOn, int temperatureRank, bool sameComfortableRoom, int colonistCount, float distanceToPawn)
        {
            DrawFrom = drawFrom;
            DrawOn = drawOn;
            TemperatureRank = temperatureRank;
            SameComfortableRoom = sameComfortableRoom;
            ColonistCount = colonistCount;
            DistanceToPawn = distanceToPawn;
        }

        public bool IsValid => DrawFrom.IsValid && DrawOn.IsValid;

        /// <summary>
        /// Fields are compared strictly in order. Example: A has rank 2, is not in the same room,
        /// and has 3 colonists; B has rank 2, is in the same room, and has 0 colonists. B wins
        /// because the room test comes before colonists. A full tie with equal distance returns
        /// false, so the earlier candidate is kept.
        /// </summary>
        public bool IsBetterThan(Candidate other)
        {
            if (!IsValid)
            {
                return false;
            }

            if (!other.IsValid)
            {
                return true;
            }

            if (TemperatureRank != other.TemperatureRank)
            {
                return TemperatureRank > other.TemperatureRank;
            }

            if (SameComfortableRoom != other.SameComfortableRoom)
            {
                return SameComfortableRoom;
            }

            if (ColonistCount != other.ColonistCount)
            {
                return ColonistCount > other.ColonistCount;
            }

            return DistanceToPawn < other.DistanceToPawn;
        }
    }
}
