/*
 * Keeps the player's choices and their defaults, and saves and loads them through the game's
 * Scribe system. After loading, the map-edge buffer and predator radius are clamped to 5–50.
 */
using Verse;

namespace HelicopterParenting;

/// <summary>
/// Stores the player-facing settings for the mod.
/// </summary>
public class HelicopterParenting_Settings : ModSettings
{
    /// <summary>
    /// Defaults to false, unlike the feature toggles, so predator checks stay off until the player
    /// enables them.
    /// </summary>
    public bool avoidPredators;
    public bool enableDiagnostics;
    private const int DefaultMapEdgeBuffer = 15;
    private const int DefaultPredatorScanRadius = 15;
    public int mapEdgeBuffer = DefaultMapEdgeBuffer;
    public int predatorScanRadius = DefaultPredatorScanRadius;
    public bool rejectDuringThreats = true;
    public bool enableFloorDrawFix = true;
    public bool enableNatureRunFix = true;
    public bool enableSkyDreamFix = true;

    /// <summary>
    /// Must mirror the field initializers and the defaults passed to Scribe_Values below, or a
    /// reset would differ from a fresh install.
    /// </summary>
    public void ResetToDefaults()
    {
        mapEdgeBuffer = DefaultMapEdgeBuffer;
        avoidPredators = false;
        predatorScanRadius = DefaultPredatorScanRadius;
        rejectDuringThreats = true;
        enableFloorDrawFix = true;
        enableNatureRunFix = true;
        enableSkyDreamFix = true;
        enableDiagnostics = false;
    }

    public override void ExposeData()
    {
        base.ExposeData();
        // The default argument is used when the key is absent from the saved file, so a new
        // setting loads with this value.
        Scribe_Values.Look(ref mapEdgeBuffer, "mapEdgeBuffer", DefaultMapEdgeBuffer);
        Scribe_Values.Look(ref avoidPredators, "avoidPredators", false);
        Scribe_Values.Look(ref predatorScanRadius, "predatorScanRadius", DefaultPredatorScanRadius);
        Scribe_Values.Look(ref rejectDuringThreats, "rejectDuringThreats", true);
        Scribe_Values.Look(ref enableFloorDrawFix, "enableFloorDrawFix", true);
        Scribe_Values.Look(ref enableNatureRunFix, "enableNatureRunFix", true);
        Scribe_Values.Look(ref enableSkyDreamFix, "enableSkyDreamFix", true);
        Scribe_Values.Look(ref enableDiagnostics, "enableDiagnostics", false);

        // The clamp runs only after loading. Example: a saved buffer of 100 becomes 50, and 2
        // becomes 5. Values changed in memory are not clamped here.
        if (Scribe.mode == LoadSaveMode.PostLoadInit)
        {
            mapEdgeBuffer = UnityEngine.Mathf.Clamp(mapEdgeBuffer, 5, 50);
            predatorScanRadius = UnityEngine.Mathf.Clamp(predatorScanRadius, 5, 50);
        }
    }
}
