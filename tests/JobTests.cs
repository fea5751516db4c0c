using AutoRegion;
using HarmonyLib;
using UnityEngine;
using Xunit;

public class JobTests
{
    private static readonly string Cfg = Path.Combine("BepInEx", "config", "fenbevo.autoregion.cfg");
    private static readonly string Written;

    // Loaded once, as the loader does: Harmony patches are process-wide.
    static JobTests()
    {
        if (File.Exists(Cfg)) File.Delete(Cfg);
        new GameObject("BepInEx").AddComponent<Plugin>();
        Written = File.ReadAllText(Cfg);
    }

    [Fact]
    public void LoadWritesSettingsAndPatchesTheMenu()
    {
        foreach (var line in new[] { "[General]", "AutoSelectRegion = True", "PreferredRegionCode = ",
                     "JumpStraightToServerList = True", "AutoAcceptWarning = True" })
            Assert.Contains(line, Written);
        Assert.Equal(new[] { "ButtonEventHostGame", "ButtonEventPlayRandom", "ExitPage", "OnSelect", "PickRegion", "Start" },
            Harmony.GetAllPatchedMethods().Select(m => m.Name).OrderBy(n => n));
    }
}
