/*
 * Joins FloorDrawingUtility to the game's floor-drawing learning giver: when the fix is on, the
 * game's pair of cells is replaced by a better one when the utility finds it.
 */
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.AI;

namespace HelicopterParenting;

[HarmonyPatch(typeof(LearningGiver_Floordrawing), nameof(LearningGiver_Floordrawing.TryGiveJob))]
internal static class FloorDrawingPatch
{
    private static void Postfix(Pawn pawn, Job __result)
    {
        if (__result == null || !HelicopterParenting_Mod.Settings.enableFloorDrawFix)
        {
            return;
        }

        IntVec3 oldDrawFrom = __result.targetA.Cell;
        IntVec3 oldDrawOn = __result.targetB.Cell;
        if (FloorDrawingUtility.TryImproveFloorDrawPair(pawn, oldDrawFrom, oldDrawOn, out IntVec3 drawFrom, out IntVec3 drawOn))
        {
            __result.targetA = drawFrom;
            __result.targetB = drawOn;
            DiagnosticsUtility.LogIntervention("Moved floor drawing", pawn,
                $"from {DiagnosticsUtility.DescribeCell(oldDrawFrom)} onto {DiagnosticsUtility.DescribeCell(oldDrawOn)} to from {DiagnosticsUtility.DescribeCell(drawFrom)} onto {DiagnosticsUtility.DescribeCell(drawOn)}");
        }
    }
}
