using AutoRegion;
using HarmonyLib;
using UnityEngine;
using Xunit;

public class JobTests
{
    private static readonly string Cfg = Path.Combine("BepInEx", "config", "fenbevo.autoregion.cfg");
    private static readonly string Written;
    private static readonly StringWriter Log = new StringWriter();

    // Loaded once, as the loader does: Harmony patches are process-wide.
    static JobTests()
    {
        // With no file on disk, each Bind falls back to its default, so Written holds the defaults
        // checked in the first test.
        if (File.Exists(Cfg)) File.Delete(Cfg);
        // Redirected before loading, so the plug-in's log lines from every test, including the
        // warning checked later, collect in Log.
        Console.SetOut(Log);
        new GameObject("BepInEx").AddComponent<Plugin>();
        // Read now, because each later Value set rewrites the file.
        Written = File.ReadAllText(Cfg);
    }

    /// <summary>
    /// Settings are set before the MenuManager is added, because its Awake opens Main at once; each
    /// setter also saves the file.
    /// </summary>
    private static MenuManager Menu(bool auto = true, string code = "", bool jump = true, bool accept = true)
    {
        Plugin.AutoSelect.Value = auto;
        Plugin.PreferredRegionCode.Value = code;
        Plugin.JumpStraightToServerList.Value = jump;
        Plugin.AutoAcceptWarning.Value = accept;
        return new GameObject("MenuManager").AddComponent<MenuManager>();
    }

    /// <summary>
    /// The top page of the newest menu, since each Menu call replaces MenuManager.instance.
    /// </summary>
    private static MenuPage Page => MenuManager.instance.pages.Last();

    private static void Frames(int count = 60)
    {
        for (int i = 0; i < count; i++) Engine.Frame(1 / 60f);
    }

    /// <summary>
    /// Single fails the test when no button, or more than one, has the name.
    /// </summary>
    private static void Select(string button, int frames = 60)
    {
        Page.buttons.Single(b => b.name == button).OnSelect();
        Frames(frames);
    }

    private static void Pick(string code, int frames = 60)
    {
        ((MenuPageRegions)Page).PickRegion(code);
        Frames(frames);
    }

    [Fact]
    public void LoadWritesSettingsAndPatchesTheMenu()
    {
        foreach (var line in new[] { "[General]", "AutoSelectRegion = True", "PreferredRegionCode = ",
                     "JumpStraightToServerList = True", "AutoAcceptWarning = True" })
            Assert.Contains(line, Written);
        // Sorted by name, so the order in which methods were patched does not matter.
        Assert.Equal(new[] { "ButtonEventHostGame", "ButtonEventPlayRandom", "ExitPage", "OnSelect", "PickRegion", "Start" },
            Harmony.GetAllPatchedMethods().Select(m => m.Name).OrderBy(n => n));
    }

    [Fact]
    public void AutoPicksTheSavedRegionTwoFramesAfterStart()
    {
        var menu = Menu(code: "eu");
        // Start of the new Regions page runs in the first frame; after two frames there is still
        // no region, and the third frame sets it.
        Select("Host", 2);
        Assert.Null(menu.region);
        Frames(1);
        Assert.Equal("eu", menu.region);

        // Auto-select switched off, or an unknown saved code, leaves the region unpicked; the
        // unknown code also logs a warning.
        foreach (var (auto, code) in new[] { (false, "eu"), (true, "xx") })
        {
            menu = Menu(auto, code);
            Select("Host");
            Assert.Null(menu.region);
        }
        Assert.Contains("[Warning:AutoRegion] Invalid region code 'xx'", Log.ToString());

        menu = Menu(code: "eu");
        // A Regions page opened directly, not through a main-menu button, gets no automatic pick.
        menu.PageOpen(MenuPageIndex.Regions, false);
        Frames();
        Assert.Null(menu.region);
    }

    [Fact]
    public void SavesOnlyTheFirstValidPick()
    {
        Menu();
        Select("Host");
        // " EU " is saved as "eu", and a second valid pick does not replace it; once the saved
        // code is invalid, the next pick is saved.
        Pick(" EU ");
        Assert.Contains("PreferredRegionCode = eu", File.ReadAllText(Cfg));
        Pick("us");
        Assert.Contains("PreferredRegionCode = eu", File.ReadAllText(Cfg));
        Plugin.PreferredRegionCode.Value = "xx";
        Pick("us");
        Assert.Contains("PreferredRegionCode = us", File.ReadAllText(Cfg));
    }

    [Fact]
    public void JumpsFromAPublicPickToTheServerList()
    {
        var menu = Menu();
        Select("Public");
        Pick("eu", 0);
        // One 0.1 s frame is not enough to leave PublicGameChoice; after 60 more frames the server
        // list is the only open page.
        Engine.Frame(0.1f);
        Assert.Equal(MenuPageIndex.PublicGameChoice, menu.currentMenuPageIndex);
        Frames();
        Assert.IsType<MenuPageServerList>(Assert.Single(menu.pages));

        menu = Menu();
        Select("Host");
        Pick("eu");
        Assert.Equal(MenuPageIndex.Regions, menu.currentMenuPageIndex);

        menu = Menu(jump: false);
        Select("Public");
        Pick("eu");
        Assert.Equal(MenuPageIndex.PublicGameChoice, menu.currentMenuPageIndex);

        menu = Menu();
        Select("Public");
        Pick("eu", 0);
        // Opening Main before the frames run stops the jump, so Main stays current.
        menu.PageOpen(MenuPageIndex.Main, false);
        Frames();
        Assert.Equal(MenuPageIndex.Main, menu.currentMenuPageIndex);
    }

    [Fact]
    public void AcceptsThePublicWarning()
    {
        var menu = Menu();
        Select("Public");
        // With the warning accepted automatically, no popup is left showing and Regions opens with
        // type 1, as for public play.
        Assert.Null(menu.popUp);
        Assert.Equal(1, ((MenuPageRegions)Page).type);

        menu = Menu(accept: false);
        Select("Public");
        Assert.NotNull(menu.popUp);
        Assert.Equal(MenuPageIndex.Main, menu.currentMenuPageIndex);

        Menu();
        Select("Host");
        Assert.Equal(0, ((MenuPageRegions)Page).type);
    }

    [Fact]
    public void LeavingTheServerListGoesToMain()
    {
        var menu = Menu();
        Select("Public");
        Pick("eu");
        ((MenuPageServerList)Page).ExitPage();
        // Leaving the server list closes all pages down to Main and selects its Public button.
        Assert.IsType<MenuPageMain>(Assert.Single(menu.pages));
        Assert.Equal("Public", menu.selected.name);

        menu = Menu(jump: false);
        ((MenuPageServerList)menu.PageOpen(MenuPageIndex.ServerList, false)).ExitPage();
        Assert.Equal(MenuPageIndex.PublicGameChoice, menu.currentMenuPageIndex);
    }

    [Fact]
    public void ValidCodeTrimsLowersAndRejectsUnknown()
    {
        Assert.Equal("eu", Plugin.ValidCode(" EU "));
        // Null, empty and unknown codes all give null.
        foreach (var code in new[] { null, "", "xx" }) Assert.Null(Plugin.ValidCode(code));
    }
}
