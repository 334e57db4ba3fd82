// One test a job of shared/JOBS.md, run as the game runs the mod: Entry.OnLoad, a settings page in the
// stand-in tree, and the user's clicks through the example host's finders.
using System.IO;
using System.Linq;
using ColorLab.Example;
using Godot;
using SiteDirector.ModSDK;
using SiteDirector.UI;
using Xunit;

// The engine, the game's settings and the mod are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ColorLab.Tests;

public class JobTests
{
    /// <summary>
    /// The game's theme value for the palette id 自定义: "mod:" plus the id, as FillThemes stores it.
    /// </summary>
    private const string Custom = "mod:自定义";
    /// <summary>
    /// The Accent slot that the tests expect when no valid colours were loaded, and after a reset.
    /// </summary>
    private static readonly float[] AccentDefault = { 0.20f, 0.70f, 0.50f, 1.0f };
    private static readonly Color Red = new(1f, 0f, 0f, 1f);

    /// <summary>
    /// Without a folder, each call gets a new empty temp folder, so no colors.json or log carries
    /// over between tests. Passing a folder reuses what an earlier load saved.
    /// </summary>
    private static ModContext Context(string dir = null) =>
        new() { ModRootPath = dir ?? Directory.CreateTempSubdirectory().FullName, GameVersion = "17.28.0" };

    private static ModContext LoadMod(ModContext ctx)
    {
        new Entry().OnLoad(ctx);
        return ctx;
    }

    /// <summary>
    /// Ending the frame runs the deferred calls and frees queued nodes, so assertions see the
    /// settled tree.
    /// </summary>
    private static SettingsPage Open(SceneTree tree, ModContext ctx)
    {
        var page = new SettingsPage(ctx.Theme);
        tree.Root.AddChild(page);
        tree.EndFrame();
        return page;
    }

    /// <summary>The game with the saved theme, the mod loaded, then its settings page opened.</summary>
    private static (ModContext, SettingsPage) Start(string theme, string dir = null)
    {
        // The tree is created first so it is the engine's main loop. The theme is saved before the
        // load, and the load happens before the page opens, as in the game.
        var tree = new SceneTree();
        GameSettings.SetUiTheme(theme);
        var ctx = LoadMod(Context(dir));
        return (ctx, Open(tree, ctx));
    }

    /// <summary>
    /// Throws KeyNotFoundException if nothing is registered under 自定义.
    /// </summary>
    private static ModThemePalette Registered(ModContext ctx) => ctx.Theme.Palettes["自定义"];

    private static string Log(ModContext ctx) => File.ReadAllText(Path.Combine(ctx.ModRootPath, "colorlab.txt"));

    [Fact]
    public void LoadTakesWellFormedSlotsOfColorsJsonAndAppliesTheSavedTheme()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        // The assertions below require that lower-case "accent" is taken, that Edge with three
        // numbers is ignored and keeps its default, and that slots missing from the file, such as
        // Panel, keep theirs.
        File.WriteAllText(Path.Combine(dir, "colors.json"), """{ "accent": [1, 0, 0, 1], "Edge": [0, 0, 1], "FieldBg": [0, 1, 0, 1] }""");
        GameSettings.SetUiTheme(SettingsPage.BuiltInTheme);
        var ctx = LoadMod(Context(dir));
        Assert.Equal(new[] { 1f, 0f, 0f, 1f }, Registered(ctx).Accent);
        Assert.Equal(new[] { 0f, 1f, 0f, 1f }, Registered(ctx).FieldBg);
        Assert.Equal(new[] { 0.25f, 0.45f, 0.35f, 1.0f }, Registered(ctx).Edge);
        Assert.Equal(new[] { 0.05f, 0.10f, 0.08f, 0.97f }, Registered(ctx).Panel);
        Assert.DoesNotContain("re-applied", Log(ctx));

        // With invalid JSON, the load must still register the defaults and log the failure.
        // Because Custom is the saved theme, it must also log that the theme was re-applied.
        File.WriteAllText(Path.Combine(dir, "colors.json"), "not json");
        GameSettings.SetUiTheme(Custom);
        ctx = LoadMod(Context(dir));
        Assert.Equal(AccentDefault, Registered(ctx).Accent);
        Assert.Contains("colors.json load failed", Log(ctx));
        Assert.Contains("re-applied saved custom theme", Log(ctx));

        // A fresh, never-loaded Entry must still write OnUnload as the last line of the log in
        // this folder.
        new Entry().OnUnload();
        Assert.EndsWith("OnUnload" + System.Environment.NewLine, Log(ctx));
    }

    private static void AssertOneSectionBelowThemeRow(SettingsPage page)
    {
        // Exactly one section, found anywhere in the page.
        var section = Assert.Single(page.FindChildren("ColorLabSection", "", true, false));
        var row = page.ThemeOption.GetParent();
        Assert.Same(row.GetParent(), section.GetParent());
        // For example, the theme row at index 0 needs the section at index 1, ahead of the
        // language row.
        Assert.Equal(row.GetIndex() + 1, section.GetIndex());
    }

    [Fact]
    public void SectionSitsBelowThemeRowOnlyWhileTheCustomThemeIsChosen()
    {
        var tree = new SceneTree();
        GameSettings.SetUiTheme(Custom);
        var ctx = Context();
        // This page opens before the mod loads, so the section must also reach pages that are
        // already open.
        var before = Open(tree, ctx);
        var after = Open(tree, LoadMod(ctx));
        AssertOneSectionBelowThemeRow(before);
        AssertOneSectionBelowThemeRow(after);

        // Choosing the built-in item removes the section once the frame ends and the queued frees
        // run.
        after.ThemeOption.Choose(0);
        tree.EndFrame();
        Assert.Equal(SettingsPage.BuiltInTheme, GameSettings.UiTheme);
        Assert.Empty(after.FindChildren("ColorLabSection", "", true, false));

        // Item 1 is the only mod palette. Choosing it twice must still leave a single section.
        after.ThemeOption.Choose(1);
        after.ThemeOption.Choose(1);
        tree.EndFrame();
        AssertOneSectionBelowThemeRow(after);
    }

    [Fact]
    public void PickingAColourChangesTheSlotItsHexTextSwatchAndPalette()
    {
        var (ctx, page) = Start(Custom);
        // There is one picker for each of the palette's 25 slots.
        Assert.Equal(6, page.FindChildren("*", "ColorRect", true, false).Count);
        Assert.Equal(25, page.FindChildren("*", "ColorPickerButton", true, false).Count);

        Program.Picker(page, "Accent").Pick(Red);
        // The hex label is the third child of the picker's row. Red shows as #FF0000FF, with alpha
        // included.
        Assert.Equal("#FF0000FF", ((Label)Program.Picker(page, "Accent").GetParent().GetChildren()[2]).Text);
        Assert.Equal(Red, page.FindChildren("*", "ColorRect", true, false).Cast<ColorRect>().Single(r => r.TooltipText == "Accent").Color);
        Assert.Equal(new[] { 1f, 0f, 0f, 1f }, Registered(ctx).Accent);
    }

    [Fact]
    public void ApplyRegistersAgainSwitchesThemeAndRefreshesThePage()
    {
        var (ctx, page) = Start(Custom);
        // An empty palette and the built-in theme are set first, so Apply must both register the
        // page's colours again and switch the theme back.
        ctx.Theme.RegisterPalette("自定义", new ModThemePalette());
        GameSettings.SetUiTheme(SettingsPage.BuiltInTheme);

        Program.ButtonWithText(page, "应用").Click();
        Assert.Equal(Custom, GameSettings.UiTheme);
        Assert.Equal(AccentDefault, Registered(ctx).Accent);
        Assert.NotNull(page.Theme);
        Assert.Contains(page.FindChildren("*", "Label", true, false), n => ((Label)n).Text.StartsWith("已应用"));
    }

    [Fact]
    public void SaveWritesColorsJsonThatTheNextLoadReads()
    {
        var (ctx, page) = Start(Custom);
        Program.Picker(page, "Accent").Pick(Red);
        Program.ButtonWithText(page, "保存").Click();
        // A new context on the same folder reads the colors.json that was just saved.
        Assert.Equal(new[] { 1f, 0f, 0f, 1f }, Registered(LoadMod(Context(ctx.ModRootPath))).Accent);
    }

    [Fact]
    public void ResetRegistersTheDefaultsAndEverySlotShowsThem()
    {
        var (ctx, page) = Start(Custom);
        // Snapshot, in tree order, of each picker's and swatch's slot and colour and of each hex
        // label, for comparing before and after.
        string[] Shown() => page.FindChildren("*", "", true, false).Select(n => n switch
        {
            ColorPickerButton p => p.TooltipText + p.Color,
            ColorRect r => r.TooltipText + r.Color,
            Label l when l.Text.StartsWith('#') => l.Text,
            _ => null,
        }).Where(s => s != null).ToArray();
        var defaults = Shown();
        var edited = Registered(ctx);
        Program.Picker(page, "Accent").Pick(Red);
        Program.Picker(page, "Edge").Pick(Red);

        Program.ButtonWithText(page, "重置").Click();
        // Reset must register a new palette object, not alter the edited one.
        Assert.NotSame(edited, Registered(ctx));
        Assert.Equal(AccentDefault, Registered(ctx).Accent);
        Assert.Equal(defaults, Shown());
    }
}
