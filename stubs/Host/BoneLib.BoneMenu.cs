// Stand-in for BoneLib.BoneMenu: a tree of pages and elements that host/ can find, press, set and print.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BoneLib.BoneMenu
{
    public abstract partial class Element
    {
        public string Name { get; set; }
        public Page Parent { get; internal set; }
        /// <summary>The value as the menu shows it; null for a button or a page.</summary>
        public virtual string ValueText => null;
        public virtual void Press() => throw new InvalidOperationException("'" + Name + "' can't be pressed");
        public virtual void SetValue(string text) => throw new InvalidOperationException("'" + Name + "' has no value");
    }
    public partial class BoolElement : Element
    {
        public bool Value { get; set; }
        public Action<bool> Callback { get; set; }
        public override string ValueText => Value ? "true" : "false";
        public override void Press() { Value = !Value; Callback?.Invoke(Value); }
        public override void SetValue(string text) { Value = bool.Parse(text); Callback?.Invoke(Value); }
    }
    public partial class EnumElement : Element
    {
        public Enum Value { get; set; }
        public Action<Enum> Callback { get; set; }
        public override string ValueText => Value?.ToString();
        // A press steps to the next value, wrapping around.
        public override void Press()
        {
            var all = Enum.GetValues(Value.GetType()).Cast<Enum>().ToList();
            Value = all[(all.IndexOf(Value) + 1) % all.Count];
            Callback?.Invoke(Value);
        }
        public override void SetValue(string text) { Value = (Enum)Enum.Parse(Value.GetType(), text, true); Callback?.Invoke(Value); }
    }
    public partial class FloatElement : Element
    {
        public float Value { get; set; }
        public float MinValue { get; set; }
        public float MaxValue { get; set; }
        public Action<float> Callback { get; set; }
        public override string ValueText => Value.ToString(CultureInfo.InvariantCulture);
        public override void SetValue(string text)
        {
            Value = Math.Clamp(float.Parse(text, CultureInfo.InvariantCulture), MinValue, MaxValue);
            Callback?.Invoke(Value);
        }
    }
    public partial class FunctionElement : Element
    {
        public Action Callback { get; set; }
        public override void Press() => Callback?.Invoke();
    }
    public partial class Page : Element
    {
        public static Page Root { get; } = new Page { Name = "BoneMenu" };
        public List<Element> Elements { get; } = new List<Element>();
        // Opening a page shows what is on it.
        public override void Press() { Console.WriteLine("[menu] " + Name + "/"); Console.Write(Menu.Dump(this, "  ")); }

        private T Add<T>(T e, string name) where T : Element
        {
            e.Name = name; e.Parent = this;
            Elements.Add(e);
            return e;
        }
        /// <summary>
        /// Every Create method here drops its color argument, while BoneLib keeps it as the
        /// element's display color.
        /// </summary>
        public BoolElement CreateBool(string name, Color color, bool value, Action<bool> callback) =>
            Add(new BoolElement { Value = value, Callback = callback }, name);
        public EnumElement CreateEnum(string name, Color color, Enum value, Action<Enum> callback) =>
            Add(new EnumElement { Value = value, Callback = callback }, name);
        /// <summary>
        /// This stub ignores increment and gives FloatElement no Press, so pressing one throws; in
        /// BoneLib the menu steps the value up and down by the increment.
        /// </summary>
        public FloatElement CreateFloat(string name, Color color, float value, float increment, float min, float max, Action<float> callback) =>
            Add(new FloatElement { Value = value, MinValue = min, MaxValue = max, Callback = callback }, name);
        public FunctionElement CreateFunction(string name, Color color, Action callback) =>
            Add(new FunctionElement { Callback = callback }, name);
        // Without a link the page is not reachable from its parent in the menu.
        public Page CreatePage(string name, Color color, int maxElements = 0, bool createLink = true)
        {
            var p = new Page { Name = name, Parent = this };
            return createLink ? Add(p, name) : p;
        }
    }

    /// <summary>For host/: finds, lists and prints the menu from Page.Root.</summary>
    public static class Menu
    {
        public static IEnumerable<Element> All(Page p = null)
        {
            foreach (var e in (p ?? Page.Root).Elements)
            {
                yield return e;
                if (e is Page sub) foreach (var x in All(sub)) yield return x;
            }
        }

        /// <summary>The first element whose name, after the names of its pages joined with "/", ends the path.</summary>
        public static Element Find(string path) => All().FirstOrDefault(e => Match(e, path));

        // Names may hold "/" themselves, so the path is matched from its end rather than split.
        private static bool Match(Element e, string path) => e != null && (path == e.Name ||
            path.EndsWith("/" + e.Name) && Match(e.Parent, path[..^(e.Name.Length + 1)]));

        public static string Dump(Page p = null, string indent = "")
        {
            var sb = new StringBuilder();
            void Walk(Page page, string indent)
            {
                foreach (var e in page.Elements)
                {
                    sb.Append(indent).Append(e.Name);
                    if (e.ValueText != null) sb.Append(" = ").Append(e.ValueText);
                    if (e is Page sub) { sb.AppendLine("/"); Walk(sub, indent + "  "); }
                    else sb.AppendLine();
                }
            }
            Walk(p ?? Page.Root, indent);
            return sb.ToString();
        }
    }
}
