/*
 * Stand-in for the game's mod and settings system (Verse), not the game: Mod, settings saved to
 * and loaded from an XML file through Scribe, and a text-only settings window whose input the
 * host queues.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Verse;

public enum LoadSaveMode
{
    Inactive,
    Saving,
    LoadingVars,
    PostLoadInit,
}

public abstract class ModSettings
{
    public virtual void ExposeData()
    {
    }
}

public static class GenFilePaths
{
    public static string ConfigFolderPath = "Config";
}

public static class Scribe
{
    public static LoadSaveMode mode;
    internal static XElement node;

    public static void Save(string path, ModSettings settings)
    {
        node = new XElement("SettingsBlock");
        mode = LoadSaveMode.Saving;
        settings.ExposeData();
        mode = LoadSaveMode.Inactive;
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        node.Save(path);
    }

    /// <summary>Reads the values, then runs ExposeData once more in PostLoadInit.</summary>
    public static void Load(string path, ModSettings settings)
    {
        node = XElement.Load(path);
        mode = LoadSaveMode.LoadingVars;
        settings.ExposeData();
        mode = LoadSaveMode.PostLoadInit;
        settings.ExposeData();
        mode = LoadSaveMode.Inactive;
    }
}

public static class Scribe_Values
{
    public static void Look<T>(ref T value, string label, T defaultValue = default)
    {
        if (Scribe.mode == LoadSaveMode.Saving)
        {
            Scribe.node.Add(new XElement(label, Convert.ToString(value, CultureInfo.InvariantCulture)));
        }
        else if (Scribe.mode == LoadSaveMode.LoadingVars)
        {
            XElement saved = Scribe.node.Element(label);
            value = saved == null ? defaultValue : (T)Convert.ChangeType(saved.Value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}

/// <summary>What the game knows of a mod's folder, read from its About/About.xml.</summary>
public class ModContentPack
{
    public readonly string RootDir;
    public readonly string PackageId;
    public readonly string Name;

    public ModContentPack(string rootDir)
    {
        RootDir = rootDir;
        XElement about = XElement.Load(Path.Combine(rootDir, "About", "About.xml"));
        PackageId = about.Element("packageId").Value;
        Name = about.Element("name").Value;
    }
}

public abstract class Mod
{
    private ModSettings modSettings;

    protected Mod(ModContentPack content) => Content = content;

    public ModContentPack Content { get; }

    private string SettingsPath => Path.Combine(GenFilePaths.ConfigFolderPath, $"Mod_{Content.PackageId}_{GetType().Name}.xml");

    public T GetSettings<T>() where T : ModSettings, new()
    {
        if (modSettings == null)
        {
            modSettings = new T();
            if (File.Exists(SettingsPath))
            {
                Scribe.Load(SettingsPath, modSettings);
            }
        }

        return (T)modSettings;
    }

    /// <summary>The game calls this when the mod's settings window closes.</summary>
    public void WriteSettings() => Scribe.Save(SettingsPath, modSettings);

    public virtual string SettingsCategory() => "";

    public virtual void DoSettingsWindowContents(Rect inRect)
    {
    }
}

/// <summary>
/// Draws each control as a row of text into Rows. The host queues input in Input by label: a
/// checkbox's new state, a slider's new value (keyed by the start of the label above it), or any
/// value to click a button. What no control takes stays in Input.
/// </summary>
public class Listing_Standard
{
    public static readonly Dictionary<string, string> Input = new Dictionary<string, string>();
    public static readonly List<string> Rows = new List<string>();
    private string lastLabel = "";

    public void Begin(Rect rect) => Rows.Clear();

    public void End()
    {
    }

    public void Label(string label)
    {
        lastLabel = label;
        Rows.Add(label);
    }

    public void CheckboxLabeled(string label, ref bool checkOn, string tooltip = null)
    {
        if (Input.Remove(label, out string value))
        {
            checkOn = bool.Parse(value);
        }

        Rows.Add($"[{(checkOn ? "X" : " ")}] {label}");
    }

    public float Slider(float value, float min, float max)
    {
        string key = Input.Keys.FirstOrDefault(k => lastLabel.StartsWith(k, StringComparison.Ordinal));
        if (key != null && Input.Remove(key, out string queued))
        {
            value = float.Parse(queued, CultureInfo.InvariantCulture);
        }

        value = Math.Clamp(value, min, max);
        Rows.Add($"    <{value} in {min}-{max}>");
        return value;
    }

    public bool ButtonText(string label)
    {
        Rows.Add($"<{label}>");
        return Input.Remove(label, out _);
    }
}
