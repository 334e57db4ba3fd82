/*
 * Starts the mod: OnLoad aims the log at the mod folder, builds the palette from defaults and
 * colors.json, registers it under its theme id and starts watching settings pages. If the saved UI
 * theme already names this palette, it is applied straight away. Errors after the log path is set
 * are logged, not thrown.
 */
using SiteDirector.ModSDK;

namespace ColorLab;

// Mod 入口。
[ModInfo(
    Name = "调色盘 · 颜色自定义",
    Version = "1.1.1",
    Author = "Mod Author",
    Description = "颜色主题选「自定义」后，设置页下方展开调色盘：25 个色位随便改，实时预览、可保存、可重置。适配 17.28.0。",
    ApiVersion = 1,
    GameVersionMin = "17.28.0",
    LoadPriority = 120,
    Tags = new[] { "界面", "主题" })]
public sealed class Entry : IMod
{
    public string ModId => "调色盘";

    public void OnLoad(ModContext ctx)
    {
        Log.SetRoot(ctx?.ModRootPath);
        try
        {
            Palette.Init(ctx?.ModRootPath);
            Palette.Register(ctx);
            Log.Write($"OnLoad: game={ctx?.GameVersion ?? "?"} palette=mod:{Palette.ThemeId}");

            SettingsInject.Install(ctx);

            // 若存档里激活的主题就是自定义，启动时直接 Apply 一次，省得进设置页。
            if (string.Equals(SiteDirector.UI.GameSettings.UiTheme, "mod:" + Palette.ThemeId, System.StringComparison.OrdinalIgnoreCase))
            {
                Palette.Apply(ctx);
                Log.Write("re-applied saved custom theme");
            }
        }
        catch (System.Exception e) { Log.Write("OnLoad FAILED: " + e); }
    }

    public void OnUnload()
    {
        Log.Write("OnUnload");
    }
}
