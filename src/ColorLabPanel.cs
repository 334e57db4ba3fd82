// ColorLab » ColorLabPanel —— 调色盘面板（颜色自定义）。
//   - 构建包 try/catch，异常显示报错不冒泡炸崩游戏；
//   - 尺寸用 CustomMinimumSize + SizeFlags。
using Godot;
using SiteDirector.ModSDK;
using SiteDirector.UI;

namespace ColorLab;

/// <summary>
/// Builds the palette editor shown under the theme row: every control edits Palette.Current
/// directly, and the three buttons decide when those edits reach the game or the disk.
/// </summary>
internal static class ColorLabPanel
{
    /// <summary>构建面板根节点。失败时返回一个写了报错的 Label。</summary>
    public static Control Build(ModContext ctx, SettingsPage page = null)
    {
        // Any exception while building is caught here, so the caller always receives a Control to
        // insert, either the full panel or an error Label.
        try
        {
            return BuildCore(ctx, page);
        }
        catch (System.Exception e)
        {
            // The log gets the whole exception with its stack trace; the Label shows only the
            // message.
            Log.Write("Build failed: " + e);
            return new Label { Text = "调色盘加载失败: " + e.Message };
        }
    }

    private static Control BuildCore(ModContext ctx, SettingsPage page)
    {
        var root = new VBoxContainer { Name = "ColorLabPanel" };
        root.AddThemeConstantOverride("separation", 6);

        var title = new Label { Text = "调色盘 · 颜色自定义" };
        title.AddThemeFontSizeOverride("font_size", 16);
        root.AddChild(title);

        var hint = new Label { Text = "点右边的色块改色，改完点「应用」，立刻全局生效；「保存」写入 colors.json。", AutowrapMode = TextServer.AutowrapMode.WordSmart };
        hint.AddThemeFontSizeOverride("font_size", 12);
        root.AddChild(hint);

        // ---- 实时预览：一组"关键色"的样板色块，改色时立刻跟着变 ----
        var preview = new HBoxContainer { Name = "Preview" };
        preview.AddThemeConstantOverride("separation", 4);
        // Maps a field name to its preview swatch; the colour-change handlers and the reset button
        // both look swatches up here.
        var swatches = new System.Collections.Generic.Dictionary<string, ColorRect>();
        // Only these six fields have swatches, so editing any other field leaves the preview row
        // unchanged because TryGetValue finds nothing.
        string[] keyFields = { "Panel", "Accent", "ButtonNormalBg", "FieldBg", "TabActiveBg", "AlertBg" };
        foreach (var f in keyFields)
        {
            var sw = new ColorRect { Color = Palette.GetColor(f), CustomMinimumSize = new Vector2(48f, 18f), TooltipText = f };
            swatches[f] = sw;
            preview.AddChild(sw);
        }
        root.AddChild(preview);

        // ---- 色位列表（两列，每项：名称 + 色块按钮 + 十六进制文本）----
        var scroll = new ScrollContainer { CustomMinimumSize = new Vector2(0f, 240f), SizeFlagsHorizontal = Control.SizeFlags.ExpandFill };
        var grid = new GridContainer { Columns = 2, SizeFlagsHorizontal = Control.SizeFlags.ExpandFill };
        grid.AddThemeConstantOverride("h_separation", 24);
        grid.AddThemeConstantOverride("v_separation", 3);
        // Starts empty and collects one delegate per row through +=, so after the loop a single
        // call resets every picker and hex label from Palette.
        System.Action refreshSlots = null;
        // Each iteration gets its own field, btn and hex, so every closure below updates its own
        // row.
        foreach (var (field, label) in Palette.Items)
        {
            var row = new HBoxContainer();
            row.AddThemeConstantOverride("separation", 8);

            var name = new Label { Text = label, CustomMinimumSize = new Vector2(84f, 0f) };
            name.AddThemeFontSizeOverride("font_size", 12);
            row.AddChild(name);

            // 用 ColorPickerButton 而不是裸 ColorRect：点击必触发、还带透明度通道。
            var btn = new ColorPickerButton { Color = Palette.GetColor(field), CustomMinimumSize = new Vector2(108f, 22f), EditAlpha = true, TooltipText = field + " (RGBA)" };

            // 十六进制文本（#RRGGBBAA）
            var hex = new Label { Text = Hex(Palette.GetColor(field)), CustomMinimumSize = new Vector2(86f, 0f) };
            // Hex scales each channel by 255, rounds it and prints two hex digits, so (1, 0, 0.2,
            // 1) reads #FF0033FF.
            hex.AddThemeFontSizeOverride("font_size", 11);

            // A pick goes straight into Palette.Current and updates this row's hex text and, for
            // key fields, the swatch; the game only sees it after Apply.
            btn.ColorChanged += (c) =>
            {
                Palette.SetColor(field, c);
                hex.Text = Hex(c);
                if (swatches.TryGetValue(field, out var sw)) sw.Color = c;
            };
            refreshSlots += () => { btn.Color = Palette.GetColor(field); hex.Text = Hex(btn.Color); };

            row.AddChild(btn);
            row.AddChild(hex);
            grid.AddChild(row);
        }
        scroll.AddChild(grid);
        root.AddChild(scroll);

        // ---- 按钮行 ----
        var buttons = new HBoxContainer { Name = "Buttons" };
        buttons.AddThemeConstantOverride("separation", 8);

        buttons.AddChild(MakeButton("应用", () =>
        {
            Palette.Apply(ctx);
            // 手动再刷一次页面主题，颜色立刻更新。
            if (page != null && GodotObject.IsInstanceValid(page))
                page.Theme = SiteTheme.Create();
            hint.Text = "已应用「mod:自定义」，颜色已刷新。";
        }));

        buttons.AddChild(MakeButton("保存", () =>
        {
            // Only writes the file; nothing is registered or applied.
            Palette.Save();
            hint.Text = "已保存到 colors.json。";
        }));

        buttons.AddChild(MakeButton("重置", () =>
        {
            // LoadDefaults swaps in a new Current object, so Register runs again to hand that
            // object to the theme; the pickers still show old values until refreshed.
            Palette.LoadDefaults();
            Palette.Register(ctx);
            // The preview swatches, picker buttons and hex labels all show the defaults again.
            refreshSlots();
            // refreshSlots touches only pickers and hex labels, so the swatches are reset in a
            // separate pass.
            foreach (var f in keyFields)
                if (swatches.TryGetValue(f, out var sw)) sw.Color = Palette.GetColor(f);
            hint.Text = "已恢复默认翡翠配色，点「应用」生效。";
        }));

        root.AddChild(buttons);
        return root;
    }

    /// <summary>Godot 颜色 → 十六进制 (#RRGGBBAA)。</summary>
    private static string Hex(Color c) =>
        "#"
        + ((int)System.Math.Round(c.R * 255f)).ToString("X2")
        + ((int)System.Math.Round(c.G * 255f)).ToString("X2")
        + ((int)System.Math.Round(c.B * 255f)).ToString("X2")
        + ((int)System.Math.Round(c.A * 255f)).ToString("X2");

    private static Button MakeButton(string text, System.Action onPressed)
    {
        // Width 0 lets the button size itself to its text; only the height is fixed.
        var b = new Button { Text = text, CustomMinimumSize = new Vector2(0f, 28f) };
        b.Pressed += onPressed;
        return b;
    }
}
