/*
 * Issues 4 and 5: the settings survive saving and loading, are clamped after loading, and the
 * settings window changes, resets and saves them.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Verse;
using Xunit;

namespace HelicopterParenting.Tests;

public class SettingsTests
{
    [Fact]
    public void ScribeRoundTripKeepsValuesClampsAfterLoadingAndDefaultsMissingKeys()
    {
        // A temporary file is used, and Scribe is called directly without starting the mod.
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "settings.xml");
        HelicopterParenting_Settings saved = new HelicopterParenting_Settings { avoidPredators = true, mapEdgeBuffer = 30, predatorScanRadius = 7, enableNatureRunFix = false };
        Scribe.Save(path, saved);
        HelicopterParenting_Settings loaded = new HelicopterParenting_Settings();
        Scribe.Load(path, loaded);
        // rejectDuringThreats was never set, so its default of true is what comes back.
        Assert.Equal((true, 30, 7, false, true), (loaded.avoidPredators, loaded.mapEdgeBuffer, loaded.predatorScanRadius, loaded.enableNatureRunFix, loaded.rejectDuringThreats));

        // The hand-written file holds one value above its range (100) and one below (2), and
        // leaves out every other key.
        File.WriteAllText(path, "<SettingsBlock><mapEdgeBuffer>100</mapEdgeBuffer><predatorScanRadius>2</predatorScanRadius></SettingsBlock>");
        Scribe.Load(path, loaded);
        // For each missing key, Scribe_Values.Look writes the default, so avoidPredators goes from
        // true back to false. Scribe.Load's second ExposeData pass, in PostLoadInit, runs after
        // the values are read.
        Assert.Equal((50, 5, false, true), (loaded.mapEdgeBuffer, loaded.predatorScanRadius, loaded.avoidPredators, loaded.enableNatureRunFix));
    }

    [Fact]
    public void StartingTheModLoadsWhatTheWindowSavedAndAppliesThePatches()
    {
        HelicopterParenting_Mod mod = Game.Start();
        Listing_Standard.Input["Avoid predators"] = "true";
        // A slider's input is keyed by the start of the Label drawn above it.
        Listing_Standard.Input["Predator scan radius"] = "20";
        mod.DoSettingsWindowContents(new Rect());
        mod.WriteSettings();

        // Restarting with the same folder makes the new mod find and load the file that
        // WriteSettings saved.
        Game.Start(GenFilePaths.ConfigFolderPath);
        Assert.True(HelicopterParenting_Mod.Settings.avoidPredators);
        Assert.Equal(20, HelicopterParenting_Mod.Settings.predatorScanRadius);
        // Only six methods are counted because Game.Start unpatches the earlier start before
        // applying the patches again.
        Assert.Equal(6, new Harmony(Game.PackageId).GetPatchedMethods().Count());
    }

    [Fact]
    public void ResetInTheWindowRestoresTheDefaultsAndIsSaved()
    {
        HelicopterParenting_Mod mod = Game.Start();
        HelicopterParenting_Mod.Settings.mapEdgeBuffer = 40;
        HelicopterParenting_Mod.Settings.enableFloorDrawFix = false;
        // ButtonText clicks on any queued value and removes it from Input.
        Listing_Standard.Input["Reset to defaults"] = "click";
        mod.DoSettingsWindowContents(new Rect());
        mod.WriteSettings();

        Game.Start(GenFilePaths.ConfigFolderPath);
        // The reset runs before WriteSettings, so the file holds the defaults and not the changed
        // values.
        Assert.Equal(15, HelicopterParenting_Mod.Settings.mapEdgeBuffer);
        Assert.True(HelicopterParenting_Mod.Settings.enableFloorDrawFix);
    }
}
