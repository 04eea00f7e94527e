/*
 * The mod's entry point, which the game constructs once at start-up: it loads the player's
 * settings, applies the Harmony patches and draws the settings window.
 */
using HarmonyLib;
using UnityEngine;
using Verse;

namespace HelicopterParenting;

public class HelicopterParenting_Mod : Mod
{
    /// <summary>
    /// Null until the game constructs the mod.
    /// </summary>
    public static HelicopterParenting_Settings Settings;

    public HelicopterParenting_Mod(ModContentPack content) : base(content)
    {
        Settings = GetSettings<HelicopterParenting_Settings>();
        new Harmony(content.PackageId).PatchAll();
    }

    public override string SettingsCategory() => "Helicopter Parenting";

    /// <summary>
    /// The game writes the settings when this window closes.
    /// </summary>
    public override void DoSettingsWindowContents(Rect inRect)
    {
        Listing_Standard listing = new Listing_Standard();
        listing.Begin(inRect);
        listing.CheckboxLabeled("Avoid predators", ref Settings.avoidPredators);
        listing.CheckboxLabeled("Reject outdoor activities during threats", ref Settings.rejectDuringThreats);
        listing.CheckboxLabeled("Floor drawing fix", ref Settings.enableFloorDrawFix);
        listing.CheckboxLabeled("Nature running fix", ref Settings.enableNatureRunFix);
        listing.CheckboxLabeled("Sky dreaming fix", ref Settings.enableSkyDreamFix);
        listing.CheckboxLabeled("Diagnostic log lines", ref Settings.enableDiagnostics);
        listing.Label($"Map-edge buffer: {Settings.mapEdgeBuffer}");
        Settings.mapEdgeBuffer = (int)listing.Slider(Settings.mapEdgeBuffer, 5f, 50f);
        listing.Label($"Predator scan radius: {Settings.predatorScanRadius}");
        Settings.predatorScanRadius = (int)listing.Slider(Settings.predatorScanRadius, 5f, 50f);
        if (listing.ButtonText("Reset to defaults"))
        {
            Settings.ResetToDefaults();
        }

        listing.End();
    }
}
