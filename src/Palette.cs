// ColorLab » Palette —— 调色盘数据层。
// 只管一件事：把「色位名 ↔ 当前颜色」读/写/存/取，外加「应用到游戏」。
// 面板（UI）在 ColorLabPanel.cs。
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using Godot;
using SiteDirector.ModSDK;

namespace ColorLab;

/// <summary>
/// Holds the one shared palette, Current, that the panel edits, colors.json persists and the theme
/// receives; every field is reached by reflection on ModThemePalette using the names in Items.
/// </summary>
internal static class Palette
{
    public const string ThemeId = "自定义";

    // 色位名 = ModThemePalette 属性名（float[4]）。
    // 顺序按"作用"分区，比按字母序好设置。
    public static readonly (string field, string label)[] Items =
    {
        // —— 底盘 ——
        ("Panel","面板底色"),("PanelDeep","深面板"),("Edge","边框"),
        // —— 强调色 ——
        ("Accent","主强调色"),("AccentSoft","次强调色"),("HeaderRule","标题分隔线"),
        // —— 按钮 ——
        ("ButtonNormalBg","按钮常态"),("ButtonHoverBg","按钮悬停"),("ButtonPressedBg","按钮按下"),
        ("ButtonDisabledBg","按钮禁用"),("ButtonDisabledBorder","禁用边框"),
        // —— 标签页 ——
        ("TabNormalBg","标签常态"),("TabActiveBg","标签选中"),("TabHoverBg","标签悬停"),("TabShadow","标签阴影"),
        // —— 输入框 ——
        ("FieldBg","输入框底"),
        // —— 列表 ——
        ("ItemSelected","列表选中"),("ItemSelectedFocus","列表聚焦"),("ItemCursor","光标高亮"),
        // —— 区块 ——
        ("BannerBg","横幅底"),("StatusBg","状态条底"),("AlertBg","警报底"),
        // —— 滚动条 ——
        ("ScrollBorder","滚动条边"),
        // —— 字色 ——
        ("FontPressed","按下文字"),
        // —— 特效 ——
        ("Sheen","高光"),
    };

    // 默认值（翡翠配色）
    private static readonly Dictionary<string, float[]> Defaults = new()
    {
        ["Panel"]                = new float[] { 0.05f, 0.10f, 0.08f,  0.97f },
        ["PanelDeep"]            = new float[] { 0.03f, 0.07f, 0.06f,  0.98f },
        ["Edge"]                 = new float[] { 0.25f, 0.45f, 0.35f,  1.0f },

        ["Accent"]               = new float[] { 0.20f, 0.70f, 0.50f,  1.0f },
        ["AccentSoft"]           = new float[] { 0.40f, 0.85f, 0.70f,  1.0f },
        ["HeaderRule"]           = new float[] { 0.30f, 0.55f, 0.40f,  1.0f },

        ["ButtonNormalBg"]       = new float[] { 0.08f, 0.14f, 0.12f,  0.95f },
        ["ButtonHoverBg"]        = new float[] { 0.12f, 0.20f, 0.16f,  0.95f },
        ["ButtonPressedBg"]      = new float[] { 0.10f, 0.17f, 0.14f,  0.95f },
        ["ButtonDisabledBg"]     = new float[] { 0.06f, 0.09f, 0.08f,  0.90f },
        ["ButtonDisabledBorder"] = new float[] { 0.18f, 0.26f, 0.22f,  1.0f },

        ["TabNormalBg"]          = new float[] { 0.06f, 0.11f, 0.09f,  0.95f },
        ["TabActiveBg"]          = new float[] { 0.10f, 0.18f, 0.14f,  0.95f },
        ["TabHoverBg"]           = new float[] { 0.08f, 0.15f, 0.12f,  0.95f },
        ["TabShadow"]            = new float[] { 0.02f, 0.05f, 0.04f,  0.35f },

        ["FieldBg"]              = new float[] { 0.04f, 0.08f, 0.07f,  0.95f },

        ["ItemSelected"]         = new float[] { 0.10f, 0.22f, 0.17f,  0.95f },
        ["ItemSelectedFocus"]    = new float[] { 0.12f, 0.26f, 0.20f,  0.95f },
        ["ItemCursor"]           = new float[] { 0.10f, 0.20f, 0.16f,  0.40f },

        ["BannerBg"]             = new float[] { 0.04f, 0.08f, 0.07f,  0.96f },
        ["StatusBg"]             = new float[] { 0.05f, 0.09f, 0.08f,  0.95f },
        ["AlertBg"]              = new float[] { 0.18f, 0.10f, 0.06f,  0.95f },

        ["ScrollBorder"]         = new float[] { 0.20f, 0.32f, 0.27f,  1.0f },

        ["FontPressed"]          = new float[] { 0.85f, 1.00f, 0.92f,  1.0f },

        ["Sheen"]                = new float[] { 0.40f, 0.80f, 0.60f,  0.15f },
    };

    /// <summary>
    /// Replaced as a whole by LoadDefaults, so the theme keeps the earlier object and its colours
    /// until Register passes the new one.
    /// </summary>
    public static ModThemePalette Current { get; private set; } = new();

    public static string Root { get; private set; } = "";
    /// <summary>
    /// With no Root the path is empty, and Load and Save then return without touching any file.
    /// </summary>
    private static string FilePath => string.IsNullOrEmpty(Root) ? "" : Path.Combine(Root, "colors.json");

    /// <summary>
    /// Case-insensitive names let a JSON key such as "accent" match the Accent property when
    /// loading.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new() { WriteIndented = true, PropertyNameCaseInsensitive = true };

    /// <summary>
    /// Order matters: defaults are set first, and the file then overwrites only the fields it
    /// supplies in valid form.
    /// </summary>
    public static void Init(string modRoot)
    {
        Root = modRoot ?? "";
        LoadDefaults();
        Load();
    }

    /// <summary>把色位设为默认翡翠配色。</summary>
    public static void LoadDefaults()
    {
        var fresh = new ModThemePalette();
        foreach (var (field, _) in Items)
        {
            var p = typeof(ModThemePalette).GetProperty(field, BindingFlags.Public | BindingFlags.Instance);
            // A name in Items with no public property is skipped and keeps whatever new
            // ModThemePalette() gave it.
            if (p == null) continue;
            // Cloned so Current never shares an array with Defaults; otherwise a write into one of
            // Current's arrays would change what reset restores.
            p.SetValue(fresh, (float[])Defaults[field].Clone());
        }
        Current = fresh;
    }

    /// <summary>从 colors.json 读颜色（读到就覆盖默认值）。</summary>
    public static void Load()
    {
        try
        {
            string path = FilePath;
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;
            // Read into a separate object so only checked values reach Current; a JSON null yields
            // null and changes nothing.
            var loaded = JsonSerializer.Deserialize<ModThemePalette>(File.ReadAllText(path), JsonOpts);
            if (loaded == null) return;
            foreach (var (field, _) in Items)
            {
                var p = typeof(ModThemePalette).GetProperty(field, BindingFlags.Public | BindingFlags.Instance);
                // Only fields from Items that hold exactly four floats are copied, e.g. "Accent":
                // [1, 0, 0] has three values and leaves Accent as it was.
                if (p?.GetValue(loaded) is float[] v && v.Length == 4)
                    p.SetValue(Current, v);
            }
            Log.Write("colors.json loaded");
        }
        catch (Exception e)
        {
            // Malformed JSON throws inside Deserialize, before any field is copied, so Current
            // keeps the values it already had.
            Log.Write("colors.json load failed: " + e.Message);
        }
    }

    /// <summary>把当前颜色写入 colors.json。</summary>
    public static void Save()
    {
        try
        {
            string path = FilePath;
            if (string.IsNullOrEmpty(path)) return;
            // Serializes the whole Current object, including any properties not listed in Items.
            File.WriteAllText(path, JsonSerializer.Serialize(Current, JsonOpts));
            Log.Write($"colors.json saved -> {path}");
        }
        catch (Exception e) { Log.Write("save failed: " + e.Message); }
    }

    /// <summary>
    /// Never fails: a missing or malformed field reads as opaque white.
    /// </summary>
    public static Color GetColor(string field) => ToColor(Get(field));

    public static void SetColor(string field, Color c)
    {
        var p = typeof(ModThemePalette).GetProperty(field, BindingFlags.Public | BindingFlags.Instance);
        // An unknown field name is ignored; a new array is stored each time rather than changing
        // the old one.
        p?.SetValue(Current, new[] { c.R, c.G, c.B, c.A });
    }

    private static float[] Get(string field)
    {
        var p = typeof(ModThemePalette).GetProperty(field, BindingFlags.Public | BindingFlags.Instance);
        // Falls back to white, {1,1,1,1}, when the property is missing or does not hold a float[].
        return p?.GetValue(Current) as float[] ?? new float[] { 1f, 1f, 1f, 1f };
    }

    /// <summary>
    /// A null array, or one whose length is not 4, also becomes white.
    /// </summary>
    private static Color ToColor(float[] v) => (v != null && v.Length == 4)
        ? new Color(v[0], v[1], v[2], v[3])
        : Colors.White;

    /// <summary>向游戏主题注册调色盘。</summary>
    public static void Register(ModContext ctx) => ctx?.Theme?.RegisterPalette(ThemeId, Current);

    /// <summary>重新注册并切换到本 mod 的自定义调色板。</summary>
    public static void Apply(ModContext ctx)
    {
        // Registers first so the theme holds the latest Current before the UI is switched to the
        // "mod:" id that Entry and SettingsInject compare against.
        Register(ctx);
        SiteDirector.UI.GameSettings.SetUiTheme("mod:" + ThemeId);
    }
}
