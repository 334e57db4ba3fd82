// 示例宿主：扮演游戏——建场景树、加载 mod、打开设置页，再从标准输入逐行读命令，像玩家一样点页面。
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Godot;
using SiteDirector.ModSDK;
using SiteDirector.UI;

namespace ColorLab.Example;

public static class Program
{
    public static void Main(string[] args)
    {
        // The first argument is the mod folder. The optional second is a saved theme value, such
        // as "default" or "mod:" plus a palette id.
        if (args.Length == 0) { Console.WriteLine("usage: dotnet run --project example -- <mod folder> [saved theme]"); return; }
        var tree = new SceneTree();
        // CreateDirectory also returns an existing folder unchanged, so ModRootPath is always an
        // absolute path to a folder that exists before OnLoad runs.
        var ctx = new ModContext { ModRootPath = Directory.CreateDirectory(args[0]).FullName, GameVersion = "17.28.0" };
        // The saved theme is set before the page is built, so FillThemes can preselect the
        // dropdown item whose metadata equals it.
        if (args.Length > 1) GameSettings.SetUiTheme(args[1]);
        var info = typeof(Entry).GetCustomAttribute<ModInfoAttribute>();
        Console.WriteLine($"{info.Name} {info.Version}");
        var mod = new Entry();
        mod.OnLoad(ctx);
        // The page lists the palettes the mod registered in ctx.Theme during OnLoad, and it
        // refills on each later registration through the Changed event.
        var page = new SettingsPage(ctx.Theme);
        tree.Root.AddChild(page);
        // This first frame runs calls deferred while the page entered the tree, and frees queued
        // nodes, before any command is read.
        tree.EndFrame();

        // 一行一条命令，每条之后结束一帧；quit 或输入结束时卸载。
        for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit"; tree.EndFrame())
        {
            // Splitting with RemoveEmptyEntries makes "pick  Accent  #F00000" three words. A bad
            // colour throws FormatException, which is printed, and the loop goes on.
            try { Command(page, line.Split(' ', StringSplitOptions.RemoveEmptyEntries)); }
            catch (FormatException e) { Console.WriteLine(e.Message); }
        }
        mod.OnUnload();
    }

    private static void Command(SettingsPage page, string[] w)
    {
        // An empty line gives null and falls to default, as does any case whose guard fails. For
        // example, "theme 5" with two items fails the range check.
        switch (w.FirstOrDefault())
        {
            // Choose raises ItemSelected, and the page turns that into GameSettings.UiTheme from
            // the item's metadata.
            case "theme" when w.Length == 2 && int.TryParse(w[1], out var n) && n >= 0 && n < page.ThemeOption.ItemCount:
                page.ThemeOption.Choose(n);
                break;
            case "pick" when w.Length == 3 && Picker(page, w[1]) is { } picker:
                // FromHtml takes 6 or 8 hex digits; with 6, alpha is 1.
                picker.Pick(Color.FromHtml(w[2]));
                break;
            case "press" when w.Length == 2 && ButtonWithText(page, w[1]) is { } button:
                button.Click();
                break;
            case "show":
                Show(page, "");
                Console.WriteLine("theme: " + GameSettings.UiTheme);
                break;
            default:
                Console.WriteLine("unknown command, item, slot or button: " + string.Join(' ', w));
                break;
        }
    }

    /// <summary>A slot's picker: its tooltip starts with the slot's name.</summary>
    public static ColorPickerButton Picker(Node page, string field) =>
        page.FindChildren("*", "ColorPickerButton", true, false).OfType<ColorPickerButton>()
            .FirstOrDefault(p => p.TooltipText.Split(' ')[0] == field);

    /// <summary>
    /// OptionButton and ColorPickerButton derive from Button, so they match the type too. The first
    /// node in depth-first order whose Text is equal wins.
    /// </summary>
    public static Button ButtonWithText(Node page, string text) =>
        page.FindChildren("*", "Button", true, false).OfType<Button>().FirstOrDefault(b => b.Text == text);

    private static void Show(Node node, string indent)
    {
        // ColorPickerButton must come before Button, which is its base class; otherwise pickers
        // would print as [text].
        string shown = node switch
        {
            Label label => $" \"{label.Text}\"",
            ColorRect rect => $" {rect.TooltipText} {rect.Color}",
            ColorPickerButton picker => $" {picker.TooltipText.Split(' ')[0]} {picker.Color}",
            Button button => $" [{button.Text}]",
            _ => "",
        };
        Console.WriteLine($"{indent}{node.GetType().Name} {node.Name}{shown}");
        // Each level down adds two spaces of indent.
        foreach (var child in node.GetChildren()) Show(child, indent + "  ");
    }
}
