// ColorLab » 设置页注入：在「界面主题」OptionButton 所在行的正下方挂一块调色盘区。
using System;
using System.Collections.Generic;
using Godot;
using SiteDirector.ModSDK;
using SiteDirector.UI;

namespace ColorLab;

/// <summary>
/// Adds the palette section under the theme selector of every settings page, both the pages present
/// at Install and the ones added later, and shows or removes it as the selected theme changes.
/// </summary>
internal static class SettingsInject
{
    /// <summary>注入区域节点名。</summary>
    public const string SectionNode = "ColorLabSection";

    /// <summary>
    /// Instance ids of pages whose theme option already has the ItemSelected handler, so repeated
    /// Ensure calls never add a second one.
    /// </summary>
    private static readonly HashSet<ulong> Hooked = new();
    /// <summary>
    /// Set by Install and passed to every panel built afterwards.
    /// </summary>
    private static ModContext _ctx;

    public static void Install(ModContext ctx)
    {
        _ctx = ctx;
        try
        {
            // Without a SceneTree main loop there is nothing to watch, so Install stops here.
            var tree = Engine.GetMainLoop() as SceneTree;
            if (tree == null) { Log.Write("Install: no SceneTree"); return; }

            // 监听节点加入场景树（设置页新建时会触发）
            tree.NodeAdded += OnNodeAdded;

            // 当前场景里已经存在的设置页
            foreach (var node in tree.Root.FindChildren("*", "Control", true, false))
                if (node is SettingsPage sp) Ensure(sp);

            Log.Write("Install: watching for SettingsPage");
        }
        catch (Exception e) { Log.Write("Install failed: " + e); }
    }

    private static void OnNodeAdded(Node node)
    {
        // Ensure is queued with CallDeferred instead of running inside the NodeAdded signal.
        if (node is SettingsPage page)
            Callable.From(() => Ensure(page)).CallDeferred();
    }

    /// <summary>若设置页有「界面主题」下拉框，确保它下方有我们的注入节。</summary>
    public static void Ensure(SettingsPage page)
    {
        try
        {
            if (page == null || !GodotObject.IsInstanceValid(page)) return;
            var option = FindThemeOption(page);
            if (option == null) return;

            // 监听主题切换 → 选自定义时把区域建起来，切走就收掉（每个页面只挂一次）
            if (Hooked.Add(page.GetInstanceId()))
            {
                // The handler ignores the chosen index and reruns Ensure deferred, which rereads
                // GameSettings.UiTheme to decide what to show.
                option.ItemSelected += (_) =>
                    Callable.From(() => Ensure(page)).CallDeferred();
            }

            // 下拉框所在的行是 slot，区域挂在行的父节点上。
            var slot = option.GetParent();
            // The section is inserted beside the option's row, so the host is the option's
            // grandparent; without one, nothing is added.
            var host = slot?.GetParent();
            if (host == null) return;

            var existing = host.GetNodeOrNull<Control>(SectionNode);
            bool shouldShow = string.Equals(
                GameSettings.UiTheme, "mod:" + Palette.ThemeId,
                StringComparison.OrdinalIgnoreCase);

            if (!shouldShow)
            {
                existing?.QueueFree();
                return;
            }

            // Stops a second section from being added on repeated calls.
            if (existing != null) return; // 已经有了

            // The page is handed on so that the panel's Apply step refreshes this page's theme.
            var section = ColorLabPanel.Build(_ctx, page);
            section.Name = SectionNode;

            // 紧跟在下拉框所在行下面。
            host.AddChild(section);
            // Index slot+1 places the section right after the row, e.g. a row at index 3 puts the
            // section at 4 and pushes later rows down.
            host.MoveChild(section, slot.GetIndex() + 1);
            Log.Write("palette section injected under theme row");
        }
        catch (Exception e) { Log.Write("Ensure failed: " + e); }
    }

    /// <summary>在设置页里找「界面主题」那个 OptionButton（带 mod: metadata 的 OptionButton）。</summary>
    private static OptionButton FindThemeOption(Node root)
    {
        // Searches recursively with owned set to false, so nodes created from code without an
        // owner are also found; the first match in tree order wins.
        foreach (var node in root.FindChildren("*", "OptionButton", true, false))
        {
            if (node is not OptionButton ob) continue;
            // 界面主题 OptionButton 里至少有一项 metadata 带 "mod:" 前缀
            if (ob.ItemCount <= 0) continue;
            for (int i = 0; i < ob.ItemCount; i++)
            {
                var meta = ob.GetItemMetadata(i).AsString();
                if (meta != null && meta.StartsWith("mod:", StringComparison.Ordinal))
                    return ob;
            }
        }
        return null;
    }
}
