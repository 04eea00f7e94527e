/*
 * Starts the mod as the game does, for each test: the patches of an earlier start are removed
 * first, and the settings live in a folder of the test's own, new unless one is given.
 */
using System;
using System.IO;
using HarmonyLib;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HelicopterParenting.Tests;

internal static class Game
{
    public const string PackageId = "helicopterparenting.childsafety";

    public static HelicopterParenting_Mod Start(string configFolder = null)
    {
        new Harmony(PackageId).UnpatchAll(PackageId);
        GenFilePaths.ConfigFolderPath = configFolder ?? Directory.CreateTempSubdirectory().FullName;
        Log.Messages.Clear();
        return new HelicopterParenting_Mod(new ModContentPack(AppContext.BaseDirectory));
    }
}
