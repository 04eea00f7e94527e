/*
 * Writes optional diagnostic log lines about changes made to a child's activity spot, and builds
 * the text explaining why an outdoor cell was judged unsafe. Log output appears only when the
 * settings object exists and its diagnostics flag is set. The Describe methods re-run the same
 * edge-buffer, predator and temperature checks that OutdoorActivityUtility uses. Each check that
 * fails on that cell right now is listed.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace HelicopterParenting;

internal static class DiagnosticsUtility
{
    private const string Prefix = "[Helicopter Parenting]";

    /// <summary>
    /// Reads false while the settings object is null, so nothing is logged before the settings
    /// load.
    /// </summary>
    public static bool Enabled => HelicopterParenting_Mod.Settings?.enableDiagnostics ?? false;

    public static void LogIntervention(string action, Pawn pawn, string details)
    {
        if (!Enabled)
        {
            return;
        }

        // A null pawn still produces a log line, with a placeholder label instead of a name.
        string pawnLabel = pawn?.LabelShortCap ?? "Unknown pawn";
        Log.Message($"{Prefix} {action}: {pawnLabel} - {details}");
    }

    public static string DescribeCell(IntVec3 cell)
    {
        return cell.IsValid ? cell.ToString() : "Invalid";
    }

    /// <summary>
    /// Every failing check is collected rather than stopping at the first, so a cell both near the
    /// edge and near a predator reports both reasons.
    /// </summary>
    public static string DescribeNatureRunningUnsafeReason(Pawn pawn, IntVec3 cell)
    {
        List<string> reasons = new List<string>();
        if (pawn?.Map == null || !cell.IsValid)
        {
            return "an unknown outdoor safety rule";
        }

        if (OutdoorActivityUtility.IsWithinEdgeBuffer(cell, pawn.Map))
        {
            reasons.Add("the map-edge buffer");
        }

        if (OutdoorActivityUtility.HasNearbyPredatorThreat(cell, pawn.Map, pawn))
        {
            reasons.Add("the predator buffer");
        }

        return DescribeReasons(reasons);
    }

    public static string DescribeSkyDreamUnsafeReason(Pawn pawn, IntVec3 cell)
    {
        List<string> reasons = new List<string>();
        if (pawn?.Map == null || !cell.IsValid)
        {
            return "an unknown outdoor safety rule";
        }

        if (OutdoorActivityUtility.IsWithinEdgeBuffer(cell, pawn.Map))
        {
            reasons.Add("the map-edge buffer");
        }

        if (OutdoorActivityUtility.HasNearbyPredatorThreat(cell, pawn.Map, pawn))
        {
            reasons.Add("the predator buffer");
        }

        // The temperature test is the extra condition that sets sky dreaming apart from nature
        // running, matching IsSkyDreamCellSafe.
        if (!GenTemperature.ComfortableTemperatureAtCell(pawn, cell, pawn.Map))
        {
            reasons.Add("comfortable temperature requirements");
        }

        return DescribeReasons(reasons);
    }

    /// <summary>
    /// When no check fails at the moment of the call, the generic phrase is returned, the same text
    /// used for a missing map or an invalid cell.
    /// </summary>
    private static string DescribeReasons(List<string> reasons)
    {
        if (reasons.Count == 0)
        {
            return "an unknown outdoor safety rule";
        }

        return string.Join(", ", reasons);
    }
}
