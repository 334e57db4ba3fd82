// Stand-in for the Godot 4 engine (namespace Godot), which can't be had here: no native engine and no
// drawing, only a node tree with the members that the mod calls, frames that the host ends, and what
// a user's click does, for the host's part.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Godot;

public class GodotObject
{
    private static ulong _lastId;
    private readonly ulong _id = ++_lastId;
    internal bool Freed;

    public ulong GetInstanceId() => _id;

    public static bool IsInstanceValid(GodotObject obj) => obj != null && !obj.Freed;
}

public class Node : GodotObject
{
    private readonly List<Node> _children = new();
    private Node _parent;
    internal SceneTree Tree; // set on the tree's root only

    public string Name { get; set; } = "";

    public Node GetParent() => _parent;

    public Node[] GetChildren() => _children.ToArray();

    public int GetIndex() => _parent?._children.IndexOf(this) ?? -1;

    internal SceneTree TreeOf() => Tree ?? _parent?.TreeOf();

    public void AddChild(Node child)
    {
        child._parent = this;
        _children.Add(child);
        TreeOf()?.Enter(child);
    }

    public void MoveChild(Node child, int toIndex)
    {
        _children.Remove(child);
        _children.Insert(toIndex, child);
    }

    /// <summary>Only a child's name is taken, not a path.</summary>
    public T GetNodeOrNull<T>(string name) where T : class => _children.Find(c => c.Name == name) as T;

    /// <summary>
    /// Names match the pattern with * and ?; the type matches the node's class or a base class. No node
    /// here has an owner, so owned is not used.
    /// </summary>
    public List<Node> FindChildren(string pattern, string type = "", bool recursive = true, bool owned = true)
    {
        var glob = new Regex("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$");
        var found = new List<Node>();
        foreach (var c in _children)
        {
            if (glob.IsMatch(c.Name) && (type == "" || c.IsClass(type))) found.Add(c);
            if (recursive) found.AddRange(c.FindChildren(pattern, type, true, owned));
        }
        return found;
    }

    private bool IsClass(string type)
    {
        for (var t = GetType(); t != null; t = t.BaseType)
            if (t.Name == type) return true;
        return false;
    }

    /// <summary>The node leaves its parent at the end of the frame.</summary>
    public void QueueFree() => SceneTree.ToFree.Add(this);

    internal void Free()
    {
        _parent?._children.Remove(this);
        _parent = null;
        foreach (var c in _children.ToArray()) c.Free();
        Freed = true;
    }
}

public class MainLoop : GodotObject { }

public class SceneTree : MainLoop
{
    internal static readonly Queue<Action> Deferred = new();
    internal static readonly List<Node> ToFree = new();

    /// <summary>The newest tree is the engine's main loop.</summary>
    public SceneTree()
    {
        Root = new Node { Name = "root", Tree = this };
        Engine.MainLoop = this;
    }

    public Node Root { get; }

    /// <summary>Raised for every node that enters the tree, children included.</summary>
    public event Action<Node> NodeAdded;

    internal void Enter(Node node)
    {
        NodeAdded?.Invoke(node);
        foreach (var c in node.GetChildren()) Enter(c);
    }

    /// <summary>The host ends a frame: deferred calls run, then queued nodes are freed.</summary>
    public void EndFrame()
    {
        while (Deferred.TryDequeue(out var call)) call();
        foreach (var node in ToFree) node.Free();
        ToFree.Clear();
    }
}

public static class Engine
{
    internal static MainLoop MainLoop;

    public static MainLoop GetMainLoop() => MainLoop;
}

public readonly struct Callable
{
    private readonly Action _action;

    private Callable(Action action) => _action = action;

    public static Callable From(Action action) => new(action);

    /// <summary>Runs at the end of the frame.</summary>
    public void CallDeferred() => SceneTree.Deferred.Enqueue(_action);
}

public readonly struct Variant
{
    private readonly object _value;

    private Variant(object value) => _value = value;

    public static implicit operator Variant(string value) => new(value);

    public string AsString() => _value?.ToString() ?? "";
}

public record struct Vector2(float X, float Y);

public record struct Color(float R, float G, float B, float A)
{
    /// <summary>#RRGGBB or #RRGGBBAA, the # optional.</summary>
    public static Color FromHtml(string html)
    {
        var hex = html.TrimStart('#');
        if (hex.Length is not (6 or 8)) throw new FormatException("not a colour: " + html);
        float Part(int i) => i < hex.Length ? Convert.ToInt32(hex.Substring(i, 2), 16) / 255f : 1f;
        return new Color(Part(0), Part(2), Part(4), Part(6));
    }
}

public static class Colors
{
    public static Color White => new(1f, 1f, 1f, 1f);
}

public class Theme : GodotObject { }

public class CanvasItem : Node { }

public class Control : CanvasItem
{
    public enum SizeFlags { ShrinkBegin = 0, Fill = 1, Expand = 2, ExpandFill = 3 }

    public Vector2 CustomMinimumSize { get; set; }
    public SizeFlags SizeFlagsHorizontal { get; set; } = SizeFlags.Fill;
    public string TooltipText { get; set; } = "";
    public Theme Theme { get; set; }

    // Nothing is drawn here, so theme overrides are taken and not kept.
    public void AddThemeConstantOverride(string name, int constant) { }

    public void AddThemeFontSizeOverride(string name, int fontSize) { }
}

public class Container : Control { }

public class BoxContainer : Container { }

public class VBoxContainer : BoxContainer { }

public class HBoxContainer : BoxContainer { }

public class GridContainer : Container
{
    public int Columns { get; set; } = 1;
}

public class ScrollContainer : Container { }

public static class TextServer
{
    public enum AutowrapMode { Off, Arbitrary, Word, WordSmart }
}

public class Label : Control
{
    public string Text { get; set; } = "";
    public TextServer.AutowrapMode AutowrapMode { get; set; }
}

public class ColorRect : Control
{
    public Color Color { get; set; } = Colors.White;
}

public class BaseButton : Control
{
    public event Action Pressed;

    /// <summary>What a user's click does (for the host).</summary>
    public void Click() => Pressed?.Invoke();
}

public class Button : BaseButton
{
    public string Text { get; set; } = "";
}

public class ColorPickerButton : Button
{
    public Color Color { get; set; } = new(0f, 0f, 0f, 1f);
    public bool EditAlpha { get; set; } = true;

    public event Action<Color> ColorChanged;

    /// <summary>What a user's choice in the picker does (for the host).</summary>
    public void Pick(Color color)
    {
        Color = color;
        ColorChanged?.Invoke(color);
    }
}

public class OptionButton : Button
{
    private readonly List<Variant> _metadata = new(); // item labels aren't drawn, so only metadata is kept

    public int ItemCount => _metadata.Count;
    public int Selected { get; private set; } = -1;

    public event Action<long> ItemSelected;

    public void AddItem(string label) => _metadata.Add(default);

    public void SetItemMetadata(int idx, Variant metadata) => _metadata[idx] = metadata;

    public Variant GetItemMetadata(int idx) => _metadata[idx];

    public void Clear()
    {
        _metadata.Clear();
        Selected = -1;
    }

    public void Select(int idx) => Selected = idx;

    /// <summary>What a user's choice in the dropdown does (for the host).</summary>
    public void Choose(int idx)
    {
        Select(idx);
        ItemSelected?.Invoke(idx);
    }
}
