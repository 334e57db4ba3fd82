// Stand-in for the game's mod SDK (namespace SiteDirector.ModSDK), which can't be had here: what the
// mod and the example host call, and a registry of mod palettes for the game's theme setting.
using System;
using System.Collections.Generic;

namespace SiteDirector.ModSDK;

[AttributeUsage(AttributeTargets.Class)]
public sealed class ModInfoAttribute : Attribute
{
    public string Name { get; set; }
    public string Version { get; set; }
    public string Author { get; set; }
    public string Description { get; set; }
    public int ApiVersion { get; set; }
    public string GameVersionMin { get; set; }
    public int LoadPriority { get; set; }
    public string[] Tags { get; set; }
}

public interface IMod
{
    string ModId { get; }
    void OnLoad(ModContext ctx);
    void OnUnload();
}

public sealed class ModContext
{
    public string ModRootPath { get; init; }
    public string GameVersion { get; init; }
    public ThemeRegistry Theme { get; init; } = new();
}

/// <summary>The game's registry of mod palettes: the newest palette for each id.</summary>
public sealed class ThemeRegistry
{
    private readonly Dictionary<string, ModThemePalette> _palettes = new();

    public IReadOnlyDictionary<string, ModThemePalette> Palettes => _palettes;

    public event Action Changed;

    public void RegisterPalette(string id, ModThemePalette palette)
    {
        _palettes[id] = palette;
        Changed?.Invoke();
    }
}

/// <summary>A UI palette: each slot is RGBA in 0..1.</summary>
public sealed class ModThemePalette
{
    public float[] Panel { get; set; }
    public float[] PanelDeep { get; set; }
    public float[] Edge { get; set; }
    public float[] Accent { get; set; }
    public float[] AccentSoft { get; set; }
    public float[] HeaderRule { get; set; }
    public float[] ButtonNormalBg { get; set; }
    public float[] ButtonHoverBg { get; set; }
    public float[] ButtonPressedBg { get; set; }
    public float[] ButtonDisabledBg { get; set; }
    public float[] ButtonDisabledBorder { get; set; }
    public float[] TabNormalBg { get; set; }
    public float[] TabActiveBg { get; set; }
    public float[] TabHoverBg { get; set; }
    public float[] TabShadow { get; set; }
    public float[] FieldBg { get; set; }
    public float[] ItemSelected { get; set; }
    public float[] ItemSelectedFocus { get; set; }
    public float[] ItemCursor { get; set; }
    public float[] BannerBg { get; set; }
    public float[] StatusBg { get; set; }
    public float[] AlertBg { get; set; }
    public float[] ScrollBorder { get; set; }
    public float[] FontPressed { get; set; }
    public float[] Sheen { get; set; }
}
