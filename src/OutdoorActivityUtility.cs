/*
 * Safety checks and target searches for two outdoor child activities: running in nature and lying
 * outside to dream at the sky. The safety checks combine a map-edge buffer, a predator scan and,
 * for sky dreaming, a comfortable-temperature test, each shaped by the mod settings. The two
 * search methods walk regions breadth-first and pick random cells per region through validators
 * that end in those same safety checks. When the settings object is null, the edge and predator
 * checks report no problem. A missing map makes the cell-safety checks report unsafe.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace HelicopterParenting;

internal static class OutdoorActivityUtility
{
    /// <summary>
    /// True only when the threat setting is on and the game reports an active hostile threat on
    /// this map.
    /// </summary>
    public static bool ShouldBlockOutdoorActivities(Map map)
    {
        if (map == null || HelicopterParenting_Mod.Settings == null || !HelicopterParenting_Mod.Settings.rejectDuringThreats)
        {
            return false;
        }

        return GenHostility.AnyHostileActiveThreatToPlayer(map, false, false);
    }

    /// <summary>
    /// Example: with a buffer of 15 on a 250-wide map, cells with x below 15 or x of 235 and above
    /// are inside the buffer, leaving 15 to 234 usable.
    /// </summary>
    public static bool IsWithinEdgeBuffer(IntVec3 cell, Map map)
    {
        if (map == null || HelicopterParenting_Mod.Settings == null)
        {
            return false;
        }

        int edgeBuffer = HelicopterParenting_Mod.Settings.mapEdgeBuffer;
        return cell.x < edgeBuffer || cell.z < edgeBuffer || cell.x >= map.Size.x - edgeBuffer || cell.z >= map.Size.z - edgeBuffer;
    }

    /// <summary>
    /// Always false while predator avoidance is off, which is the default.
    /// </summary>
    public static bool HasNearbyPredatorThreat(IntVec3 cell, Map map, Pawn searcher)
    {
        if (map == null || searcher == null || HelicopterParenting_Mod.Settings == null || !HelicopterParenting_Mod.Settings.avoidPredators)
        {
            return false;
        }

        float scanRadius = HelicopterParenting_Mod.Settings.predatorScanRadius;
        IReadOnlyList<Pawn> allPawnsSpawned = map.mapPawns.AllPawnsSpawned;
        for (int i = 0; i < allPawnsSpawned.Count; i++)
        {
            Pawn pawn = allPawnsSpawned[i];
            if (pawn.Dead || pawn.Downed || pawn == searcher || pawn.RaceProps == null)
            {
                continue;
            }

            if (!pawn.RaceProps.predator)
            {
                continue;
            }

            // Player-owned predators never count. Factionless (wild) predators always count.
            // Predators of another faction count only if hostile to the searcher.
            if (pawn.Faction == Faction.OfPlayer || (pawn.Faction != null && !pawn.HostileTo(searcher)))
            {
                continue;
            }

            // Straight-line distance with an inclusive limit, so at radius 15 a predator exactly
            // 15 cells away counts as a threat.
            if (pawn.Position.DistanceTo(cell) <= scanRadius)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Unlike the sky-dream check, there is no temperature test here.
    /// </summary>
    public static bool IsNatureRunningCellSafe(Pawn searcher, IntVec3 cell)
    {
        if (searcher?.Map == null || !cell.IsValid)
        {
            return false;
        }

        if (IsWithinEdgeBuffer(cell, searcher.Map))
        {
            return false;
        }

        return !HasNearbyPredatorThreat(cell, searcher.Map, searcher);
    }

    public static bool TryFindSafeNatureRunningTarget(Pawn searcher, out LocalTargetInfo interestTarget)
    {
        interestTarget = LocalTargetInfo.Invalid;
        if (searcher?.Map == null)
        {
            return false;
        }

        Dictionary<Region, bool> regionContainsOwnedBuildingCache = new Dictionary<Region, bool>();
        LocalTargetInfo bfsTarget = LocalTargetInfo.Invalid;
        TraverseParms traverseParms = TraverseParms.For(searcher, Danger.Deadly);
        // Once a target exists, the pre-decrement lets seven more regions be processed. On the
        // eighth the traversal stops, giving nearer targets a short chance to appear.
        int additionalRegionsToCheck = 8;

        RegionTraverser.BreadthFirstTraverse(searcher.Position, searcher.Map, (_, region) => region.Allows(traverseParms, false), delegate(Region region)
        {
            if (bfsTarget.IsValid && --additionalRegionsToCheck <= 0)
            {
                return true;
            }

            // 225 is 15 squared, so regions whose nearest cell lies within 15 cells of the pawn
            // are skipped.
            if (ForbidUtility.IsForbiddenEntirely(region, searcher) || region.DangerFor(searcher) == Danger.Deadly || region.extentsClose.ClosestDistSquaredTo(searcher.Position) < 225f)
            {
                return false;
            }

            // A region is rejected if any region overlapping a 15-cell expansion of it holds an
            // artificial building with any faction, not only the player's.
            CellRect nearbyArea = region.extentsClose.ExpandedBy(15);
            bool foundNearbyRegionWithBuildings = false;

            // The inner walk is bounded only by overlap with the expanded area. Its results are
            // cached per region for this call, so later outer regions reuse earlier scans.
            RegionTraverser.BreadthFirstTraverse(region, (_, to) => to.extentsClose.Overlaps(nearbyArea), delegate(Region nearbyRegion)
            {
                if (regionContainsOwnedBuildingCache.TryGetValue(nearbyRegion, out bool value))
                {
                    if (value)
                    {
                        foundNearbyRegionWithBuildings = true;
                        return true;
                    }

                    return false;
                }

                foreach (Thing building in nearbyRegion.ListerThings.ThingsInGroup(ThingRequestGroup.BuildingArtificial))
                {
                    if (building.Faction != null)
                    {
                        foundNearbyRegionWithBuildings = true;
                        regionContainsOwnedBuildingCache[nearbyRegion] = true;
                        return true;
                    }
                }

                regionContainsOwnedBuildingCache[nearbyRegion] = false;
                return false;
            }, 999999, RegionType.Set_Passable);

            if (foundNearbyRegionWithBuildings)
            {
                return false;
            }

            // Among regions that yield a cell, the one nearest the pawn is kept.
            if (CellFinder.TryFindRandomCellInRegion(region, cell => NatureRunningCellValidator(searcher, cell), out var regionCell) && (!bfsTarget.IsValid || searcher.Position.DistanceTo(bfsTarget.Cell) > searcher.Position.DistanceTo(regionCell)))
            {
                bfsTarget = regionCell;
            }

            return false;
        }, 300, RegionType.Set_Passable);

        interestTarget = bfsTarget;
        return interestTarget.IsValid;
    }

    public static bool IsSkyDreamCellSafe(Pawn pawn, IntVec3 cell)
    {
        if (pawn?.Map == null || !cell.IsValid)
        {
            return false;
        }

        if (IsWithinEdgeBuffer(cell, pawn.Map) || HasNearbyPredatorThreat(cell, pawn.Map, pawn))
        {
            return false;
        }

        return GenTemperature.ComfortableTemperatureAtCell(pawn, cell, pawn.Map);
    }

    /// <summary>
    /// Interruption also requires predator avoidance to be on, since HasNearbyPredatorThreat
    /// returns false otherwise.
    /// </summary>
    public static bool ShouldInterruptSkyDreamingForPredator(Pawn pawn)
    {
        if (pawn?.Map == null || HelicopterParenting_Mod.Settings == null || !HelicopterParenting_Mod.Settings.enableSkyDreamFix)
        {
            return false;
        }

        return HasNearbyPredatorThreat(pawn.Position, pawn.Map, pawn);
    }

    public static bool TryFindSafeSkyDreamCell(Pawn pawn, IntVec3 root, out IntVec3 result)
    {
        result = IntVec3.Invalid;
        if (pawn?.Map == null)
        {
            return false;
        }

        // This list grows as regions are visited, so each cell is tested only against beds and
        // buildings in regions seen so far, not ones farther along.
        List<Thing> nearbyColonyThings = new List<Thing>();
        TraverseParms traverseParms = TraverseParms.For(pawn, Danger.Deadly);
        IntVec3 foundCell = IntVec3.Invalid;

        RegionTraverser.BreadthFirstTraverse(root, pawn.Map, (_, region) => region.Allows(traverseParms, false), delegate(Region region)
        {
            if (ForbidUtility.IsForbiddenEntirely(region, pawn))
            {
                return false;
            }

            List<Thing> beds = region.ListerThings.ThingsInGroup(ThingRequestGroup.Bed);
            for (int i = 0; i < beds.Count; i++)
            {
                if (beds[i].Faction == Faction.OfPlayer)
                {
                    nearbyColonyThings.Add(beds[i]);
                }
            }

            List<Thing> buildings = region.ListerThings.ThingsInGroup(ThingRequestGroup.BuildingArtificial);
            for (int j = 0; j < buildings.Count; j++)
            {
                // The Contains check keeps a bed from being added twice if it also appears in the
                // artificial-building group.
                if (buildings[j].Faction == Faction.OfPlayer && !nearbyColonyThings.Contains(buildings[j]))
                {
                    nearbyColonyThings.Add(buildings[j]);
                }
            }

            // The first region with a valid cell ends the search, so the result is the nearest
            // region's random pick rather than the best cell, within at most 45 regions.
            if (CellFinder.TryFindRandomCellInRegion(region, cell => SkyDreamCellValidator(cell, pawn, nearbyColonyThings), out var regionCell))
            {
                foundCell = regionCell;
                return true;
            }

            return false;
        }, 45, RegionType.Set_Passable);

        result = foundCell;
        return result.IsValid;
    }

    private static bool NatureRunningCellValidator(Pawn searcher, IntVec3 cell)
    {
        if (cell.IsForbidden(searcher))
        {
            return false;
        }

        TerrainDef terrain = cell.GetTerrain(searcher.Map);
        // Only natural terrain not flagged for wander avoidance is accepted, which keeps runs off
        // floors and paved ground.
        if (terrain.avoidWander || !terrain.natural)
        {
            return false;
        }

        return IsNatureRunningCellSafe(searcher, cell);
    }

    private static bool SkyDreamCellValidator(IntVec3 cell, Pawn pawn, List<Thing> nearbyColonyThings)
    {
        // The cell must be unroofed, not avoid-wander terrain, and a reachable, non-dangerous
        // destination before the distance and safety tests run.
        if (!cell.Roofed(pawn.Map) && !cell.GetTerrain(pawn.Map).avoidWander && IsGoodDestinationFor(cell, pawn, careAboutDanger: true))
        {
            for (int i = 0; i < nearbyColonyThings.Count; i++)
            {
                float distance = nearbyColonyThings[i].Position.DistanceTo(cell);
                // Any player bed or building within 35 cells rejects the cell.
                if (distance < 35f)
                {
                    return false;
                }
            }

            return IsSkyDreamCellSafe(pawn, cell);
        }

        return false;
    }

    private static bool IsGoodDestination(IntVec3 cell, Map map, bool careAboutDanger)
    {
        if (!cell.Standable(map))
        {
            return false;
        }

        if (careAboutDanger && cell.GetTerrain(map).dangerous)
        {
            return false;
        }

        return true;
    }

    private static bool IsGoodDestinationFor(IntVec3 cell, Pawn pawn, bool careAboutDanger)
    {
        Map map = pawn.Map;
        if (!IsGoodDestination(cell, map, careAboutDanger))
        {
            return false;
        }

        if (!cell.WalkableBy(map, pawn))
        {
            return false;
        }

        if (!cell.Standable(map))
        {
            Building_Door door = cell.GetDoor(map);
            if (door == null || !door.CanPhysicallyPass(pawn))
            {
                return false;
            }
        }

        if (cell.IsForbidden(pawn))
        {
            return false;
        }

        // The remaining checks apply only when careAboutDanger is set, which the sky-dream
        // validator always does.
        if (careAboutDanger && cell.GetDangerFor(pawn, map) == Danger.Deadly)
        {
            return false;
        }

        if (careAboutDanger && cell.KnownDangerAt(pawn.Map, pawn))
        {
            return false;
        }

        if (careAboutDanger && cell.VacuumConcernTo(pawn))
        {
            return false;
        }

        return true;
    }
}
