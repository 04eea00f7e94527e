/*
 * Does the game's part for the mod: loads it as the game would, shows its settings window once
 * (applying the changes given with --set through it, then saving), and asks the game's three
 * learning givers for a child's jobs on the example colony, ticking the sky-dreaming job.
 * Usage: dotnet run --project example -- [--config DIR] [--set "Label=value"]... [--predator] [--raider]
 */
using System;
using System.IO;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

namespace HelicopterParenting.Example;

internal static class Program
{
    private static int Main(string[] args)
    {
        // The default folder sits beside the executable, and --config may replace it. Both are set
        // before the mod is constructed at 130, because its constructor loads the settings through
        // GetSettings.
        GenFilePaths.ConfigFolderPath = Path.Combine(AppContext.BaseDirectory, "Config");
        bool predator = false;
        bool raider = false;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--predator":
                    predator = true;
                    break;
                case "--raider":
                    raider = true;
                    break;
                // The when guard means a trailing --config or --set with no value after it falls
                // through to default, so the run fails with exit code 2 instead of reading past
                // the end of args.
                case "--config" when i + 1 < args.Length:
                    GenFilePaths.ConfigFolderPath = args[++i];
                    break;
                case "--set" when i + 1 < args.Length:
                    // A button has no value: "--set 'Reset to defaults'" clicks it.
                    string[] parts = args[++i].Split('=', 2);
                    // Input is indexed by label, so a second --set for the same label replaces the
                    // first.
                    Listing_Standard.Input[parts[0].Trim()] = parts.Length > 1 ? parts[1].Trim() : "click";
                    break;
                default:
                    return Fail($"unknown or incomplete argument '{args[i]}'");
            }
        }

        HelicopterParenting_Mod mod = new HelicopterParenting_Mod(new ModContentPack(AppContext.BaseDirectory));
        try
        {
            // This first draw applies the --set values to the settings. Any entry still left in
            // Input afterwards matched no widget, and the check at 140 reports it.
            mod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 400f));
        }
        catch (FormatException)
        {
            // A value that does not parse as a checkbox's bool or a slider's number surfaces here
            // as a FormatException from the draw.
            return Fail("a --set value is not true/false for a checkbox or a number for a slider");
        }

        if (Listing_Standard.Input.Count > 0)
        {
            // Every leftover label is named at once. For example, two unknown labels A and B give
            // "no setting named 'A', 'B'".
            return Fail($"no setting named '{string.Join("', '", Listing_Standard.Input.Keys)}'");
        }

        mod.WriteSettings();
        // The second draw runs with no input pending, so it only reads the saved settings, and its
        // Rows are the lines printed below.
        mod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 400f));
        Console.WriteLine($"== {mod.SettingsCategory()} settings (saved in {GenFilePaths.ConfigFolderPath}) ==");
        Listing_Standard.Rows.ForEach(row => Console.WriteLine($"  {row}"));

        ExampleColony colony = new ExampleColony(predator, raider);
        Pawn child = colony.Child;
        // colony.Predator is read only when --predator was given; otherwise it is null.
        Console.WriteLine($"== {child.LabelShortCap} at {child.Position}, {colony.TemperatureAt(child.Position)}°C{(predator ? "; a wild predator at " + colony.Predator.Position : "")}{(raider ? "; a raid" : "")} ==");
        Job floorDrawing = Ask("Floor drawing", new LearningGiver_Floordrawing(), colony);
        if (floorDrawing != null)
        {
            Console.WriteLine($"  draws onto {floorDrawing.targetB.Cell}, {colony.TemperatureAt(floorDrawing.targetB.Cell)}°C");
        }

        Ask("Nature running", new LearningGiver_NatureRunning(), colony);
        Job skyDreaming = Ask("Sky dreaming", new LearningGiver_Skydreaming(), colony);
        if (skyDreaming != null)
        {
            JobCondition end = colony.RunSkyDreaming(skyDreaming, out int ticks);
            // RunSkyDreaming returns once the driver leaves Ongoing: Succeeded after the walk and
            // the dreaming ticks, or InterruptForced when the predator patch ends the job.
            Console.WriteLine($"  {(end == JobCondition.Succeeded ? "finished" : "interrupted")} after {ticks} ticks at {child.Position}");
        }

        return 0;
    }

    private static Job Ask(string activity, LearningGiver giver, ExampleColony colony)
    {
        // As in the game, TryGiveJob is asked only after CanDo allows the activity, so a blocked
        // giver is never asked for a job.
        Job job = giver.CanDo(colony.Child) ? giver.TryGiveJob(colony.Child) : null;
        Console.WriteLine(job != null
            ? $"{activity}: given, at {job.targetA.Cell}, {colony.TemperatureAt(job.targetA.Cell)}°C"
            : $"{activity}: {(giver.CanDo(colony.Child) ? "no job given" : "blocked")}");
        return job;
    }

    private static int Fail(string message)
    {
        Console.Error.WriteLine($"error: {message}");
        // Exit code 2 marks an argument or settings error; a full run returns 0.
        return 2;
    }
}
