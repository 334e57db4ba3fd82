// Stand-in for the game's UI (namespace SiteDirector.UI), which can't be had here: the theme setting,
// the game's Theme, and a settings page with the theme row that the mod looks for.
using Godot;
using SiteDirector.ModSDK;

namespace SiteDirector.UI;

public static class GameSettings
{
    /// <summary>The current theme: a built-in one or "mod:" + palette id.</summary>
    public static string UiTheme { get; private set; } = SettingsPage.BuiltInTheme;

    public static void SetUiTheme(string value) => UiTheme = value;
}

public static class SiteTheme
{
    public static Theme Create() => new();
}

/// <summary>
/// The game's settings page: a column of rows, the theme row (label and dropdown) first. The dropdown
/// lists the built-in theme and each registered palette, and choosing one sets the theme.
/// </summary>
public class SettingsPage : Control
{
    public const string BuiltInTheme = "default";

    private readonly ThemeRegistry _themes;

    public OptionButton ThemeOption { get; } = new() { Name = "ThemeOption" };

    public SettingsPage(ThemeRegistry themes)
    {
        Name = "SettingsPage";
        var rows = new VBoxContainer { Name = "Rows" };
        var themeRow = new HBoxContainer { Name = "ThemeRow" };
        themeRow.AddChild(new Label { Text = "界面主题" });
        themeRow.AddChild(ThemeOption);
        rows.AddChild(themeRow);
        var languageRow = new HBoxContainer { Name = "LanguageRow" };
        languageRow.AddChild(new Label { Text = "语言" });
        rows.AddChild(languageRow);
        AddChild(rows);

        _themes = themes;
        themes.Changed += FillThemes;
        FillThemes();
        ThemeOption.ItemSelected += i => GameSettings.SetUiTheme(ThemeOption.GetItemMetadata((int)i).AsString());
    }

    private void FillThemes()
    {
        ThemeOption.Clear();
        ThemeOption.AddItem("默认");
        ThemeOption.SetItemMetadata(0, BuiltInTheme);
        foreach (var id in _themes.Palettes.Keys)
        {
            ThemeOption.AddItem(id);
            ThemeOption.SetItemMetadata(ThemeOption.ItemCount - 1, "mod:" + id);
        }
        for (int i = 0; i < ThemeOption.ItemCount; i++)
            if (ThemeOption.GetItemMetadata(i).AsString() == GameSettings.UiTheme) ThemeOption.Select(i);
    }
}
