/*
 * Joins OutdoorActivityUtility to the game's nature-running and sky-dreaming activities: while
 * each activity's fix is on, no child starts it during a threat, an unsafe target cell is
 * replaced by a safe one (or no job is given when none is found), and a sky-dreaming child gets
 * up when a predator comes near.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.AI;

namespace HelicopterParenting;

/// <summary>
/// The attribute names no target. TargetMethods supplies the two CanDo overrides instead, so this
/// one Postfix serves both givers.
/// </summary>
[HarmonyPatch]
internal static class OutdoorActivityThreatPatch
{
    private static IEnumerable<MethodBase> TargetMethods()
    {
        yield return AccessTools.Method(typeof(LearningGiver_NatureRunning), nameof(LearningGiver.CanDo));
        yield return AccessTools.Method(typeof(LearningGiver_Skydreaming), nameof(LearningGiver.CanDo));
    }

    private static void Postfix(LearningGiver __instance, Pawn pawn, ref bool __result)
    {
        // The giver's runtime type picks the setting. Any giver other than nature running is read
        // as sky dreaming, which holds because only these two methods are patched.
        bool natureRunning = __instance is LearningGiver_NatureRunning;
        bool fixOn = natureRunning ? HelicopterParenting_Mod.Settings.enableNatureRunFix : HelicopterParenting_Mod.Settings.enableSkyDreamFix;
        // The postfix only turns true into false, so it never allows what the game refused. Thanks
        // to short-circuiting, the threat scan runs only when the game said yes and that
        // activity's fix is on.
        if (__result && fixOn && OutdoorActivityUtility.ShouldBlockOutdoorActivities(pawn.Map))
        {
            __result = false;
            DiagnosticsUtility.LogIntervention(natureRunning ? "Blocked nature running" : "Blocked sky dreaming", pawn, "a hostile threat is active");
        }
    }

    /// <summary>
    /// Keeps a safe target; otherwise moves the job to the cell that findSafe returns, or drops the
    /// job when that cell is invalid.
    /// </summary>
    internal static void ReplaceUnsafeTarget(ref Job job, Pawn pawn, string activity, bool safe, string reason, Func<IntVec3> findSafe)
    {
        // The callers compute safe and reason before this call, so the reason text is built even
        // for a safe cell. findSafe, by contrast, runs only when the cell is unsafe.
        if (safe)
        {
            return;
        }

        // The old cell is read before targetA is overwritten so that the log can name both cells.
        IntVec3 oldCell = job.targetA.Cell;
        IntVec3 newCell = findSafe();
        string details = $"{DiagnosticsUtility.DescribeCell(oldCell)} is unsafe because of {reason}";
        if (newCell.IsValid)
        {
            // Only targetA moves; targetB and the job's def are kept.
            job.targetA = newCell;
            DiagnosticsUtility.LogIntervention($"Moved {activity}", pawn, $"{details}; moved to {DiagnosticsUtility.DescribeCell(newCell)}");
        }
        else
        {
            // Because job is passed by ref from the postfix's ref __result, null here makes the
            // patched TryGiveJob return no job at all.
            job = null;
            DiagnosticsUtility.LogIntervention($"Cancelled {activity}", pawn, $"{details}; no safe cell found");
        }
    }
}

[HarmonyPatch(typeof(LearningGiver_NatureRunning), nameof(LearningGiver_NatureRunning.TryGiveJob))]
internal static class NatureRunningTargetPatch
{
    private static void Postfix(Pawn pawn, ref Job __result)
    {
        if (__result != null && HelicopterParenting_Mod.Settings.enableNatureRunFix)
        {
            IntVec3 cell = __result.targetA.Cell;
            OutdoorActivityThreatPatch.ReplaceUnsafeTarget(ref __result, pawn, "nature running",
                OutdoorActivityUtility.IsNatureRunningCellSafe(pawn, cell),
                DiagnosticsUtility.DescribeNatureRunningUnsafeReason(pawn, cell),
                () => OutdoorActivityUtility.TryFindSafeNatureRunningTarget(pawn, out LocalTargetInfo target) ? target.Cell : IntVec3.Invalid);
        }
    }
}

[HarmonyPatch(typeof(LearningGiver_Skydreaming), nameof(LearningGiver_Skydreaming.TryGiveJob))]
internal static class SkyDreamingCellPatch
{
    private static void Postfix(Pawn pawn, ref Job __result)
    {
        if (__result != null && HelicopterParenting_Mod.Settings.enableSkyDreamFix)
        {
            IntVec3 cell = __result.targetA.Cell;
            OutdoorActivityThreatPatch.ReplaceUnsafeTarget(ref __result, pawn, "sky dreaming",
                OutdoorActivityUtility.IsSkyDreamCellSafe(pawn, cell),
                DiagnosticsUtility.DescribeSkyDreamUnsafeReason(pawn, cell),
                () => OutdoorActivityUtility.TryFindSafeSkyDreamCell(pawn, pawn.Position, out IntVec3 safeCell) ? safeCell : IntVec3.Invalid);
        }
    }
}

[HarmonyPatch(typeof(JobDriver_Skydreaming), nameof(JobDriver_Skydreaming.DriverTick))]
internal static class SkyDreamingPredatorPatch
{
    /// <summary>
    /// Returning true lets the game's DriverTick run as usual. Returning false skips it for this
    /// tick, so the pawn neither moves nor counts down.
    /// </summary>
    private static bool Prefix(JobDriver_Skydreaming __instance)
    {
        if (!OutdoorActivityUtility.ShouldInterruptSkyDreamingForPredator(__instance.pawn))
        {
            return true;
        }

        // The job is ended before the original tick is skipped, so the host sees InterruptForced
        // and stops ticking this driver.
        __instance.EndJobWith(JobCondition.InterruptForced);
        DiagnosticsUtility.LogIntervention("Interrupted sky dreaming", __instance.pawn, "a predator came within the scan radius");
        return false;
    }
}
