// Stand-in for MelonLoader: mod base classes, loader, logger and preferences (UserData/MelonPreferences.cfg).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using MelonLoader.Utils;

namespace MelonLoader
{
    public abstract partial class MelonBase
    {
        public Harmony HarmonyInstance { get; set; }
        public MelonInfoAttribute Info { get; set; }
        public MelonLogger.Instance LoggerInstance { get; set; }
        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnFixedUpdate() { }
        public virtual void OnLateUpdate() { }
    }
    [AttributeUsage(AttributeTargets.Assembly)]
    public partial class MelonInfoAttribute : Attribute
    {
        /// <summary>
        /// The version and author arguments are dropped in this stub, unlike MelonLoader, whose
        /// MelonInfo attribute keeps them as its Version and Author properties.
        /// </summary>
        public MelonInfoAttribute(Type type, string name, string version, string author) { SystemType = type; Name = name; }
        public Type SystemType { get; }
        public string Name { get; }
    }
    [AttributeUsage(AttributeTargets.Assembly)]
    public partial class MelonGameAttribute : Attribute
    {
        /// <summary>
        /// Both arguments are ignored in this stub, while MelonLoader keeps the developer and game
        /// name on the attribute and uses them to decide which game the mod is for.
        /// </summary>
        public MelonGameAttribute(string developer, string name) { }
    }
    public partial class MelonLogger
    {
        public partial class Instance
        {
            public Instance(string name) { Name = name; }
            public string Name { get; }
            /// <summary>
            /// Lines go only to the console here, with no timestamp, colour or log file, unlike
            /// MelonLoader's logger, which also writes its log file.
            /// </summary>
            public void Msg(string txt) => Console.WriteLine("[" + Name + "] " + txt);
            public void Warning(string txt) => Console.WriteLine("[" + Name + "] [Warning] " + txt);
            public void Error(string txt) => Console.WriteLine("[" + Name + "] [Error] " + txt);
        }
    }
    public abstract partial class MelonMod : MelonTypeBase<MelonMod>
    {
    }
    public abstract partial class MelonTypeBase<T> : MelonBase
    {
        internal static readonly List<T> All = new List<T>();
        public static IReadOnlyList<T> RegisteredMelons => All;
    }

    /// <summary>Plays MelonLoader's part for host/: loads the mod and calls its callbacks each frame.</summary>
    public static class MelonLoaderHost
    {
        private static readonly List<MelonMod> _loaded = new List<MelonMod>();
        private sealed class OtherMelon : MelonMod { }

        public static MelonMod Load(Assembly mod)
        {
            var info = mod.GetCustomAttribute<MelonInfoAttribute>()
                ?? throw new InvalidOperationException(mod.GetName().Name + " has no MelonInfo attribute");
            var m = (MelonMod)Activator.CreateInstance(info.SystemType);
            m.Info = info;
            m.LoggerInstance = new MelonLogger.Instance(info.Name);
            m.HarmonyInstance = new Harmony(mod.GetName().Name);
            MelonMod.All.Add(m);
            _loaded.Add(m);
            Call(m, m.OnInitializeMelon);
            return m;
        }

        /// <summary>Adds a melon that only has a name (another installed mod), before Load.</summary>
        public static void Register(MelonInfoAttribute info) =>
            MelonMod.All.Add(new OtherMelon { Info = info, LoggerInstance = new MelonLogger.Instance(info.Name) });

        public static void Update() { foreach (var m in _loaded) Call(m, m.OnUpdate); }
        public static void FixedUpdate() { foreach (var m in _loaded) Call(m, m.OnFixedUpdate); }
        public static void LateUpdate() { foreach (var m in _loaded) Call(m, m.OnLateUpdate); }

        // As the loader does, a throwing callback is logged and the game goes on.
        private static void Call(MelonMod m, Action a)
        {
            try { a(); }
            catch (Exception e) { m.LoggerInstance.Error(e.ToString()); }
        }
    }

    public partial class MelonPreferences
    {
        private static readonly Dictionary<string, MelonPreferences_Category> _cats = new Dictionary<string, MelonPreferences_Category>();
        internal static string FilePath => Path.Combine(MelonEnvironment.UserDataDirectory, "MelonPreferences.cfg");

        /// <summary>
        /// The display name is ignored in this stub, whereas MelonLoader stores it as the
        /// category's DisplayName.
        /// </summary>
        public static MelonPreferences_Category CreateCategory(string identifier, string display_name = null)
        {
            if (!_cats.TryGetValue(identifier, out var c))
                _cats[identifier] = c = new MelonPreferences_Category(identifier);
            return c;
        }

        /// <summary>The file as sections: header name (null before the first) to its raw lines.</summary>
        internal static List<(string Name, List<string> Lines)> ReadFile()
        {
            var list = new List<(string, List<string>)> { (null, new List<string>()) };
            if (File.Exists(FilePath))
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    var t = line.Trim();
                    if (t.StartsWith("[") && t.EndsWith("]")) list.Add((t.Substring(1, t.Length - 2).Trim(), new List<string>()));
                    else list[^1].Item2.Add(line);
                }
            return list;
        }
    }

    public partial class MelonPreferences_Category
    {
        // Values read from the file for this category, including keys no entry has claimed.
        private readonly List<KeyValuePair<string, string>> _raw = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Only single-line key = value pairs are read here. MelonLoader's preferences file is
        /// TOML, read by a full parser that also handles arrays, tables and multi-line values.
        /// </summary>
        internal MelonPreferences_Category(string identifier)
        {
            Identifier = identifier;
            foreach (var s in MelonPreferences.ReadFile().Where(s => s.Name == identifier))
                foreach (var line in s.Lines)
                {
                    var t = line.Trim();
                    int eq = t.IndexOf('=');
                    if (eq > 0 && !t.StartsWith("#")) _raw.Add(new KeyValuePair<string, string>(t[..eq].Trim(), t[(eq + 1)..].Trim()));
                }
        }

        public string Identifier { get; }
        public List<MelonPreferences_Entry> Entries { get; } = new List<MelonPreferences_Entry>();

        /// <summary>
        /// The display name, hidden and dont_save_default arguments are ignored in this stub, while
        /// MelonLoader keeps them on the entry and uses dont_save_default when it saves.
        /// </summary>
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name = null, string description = null, bool is_hidden = false, bool dont_save_default = false)
        {
            if (Entries.FirstOrDefault(x => x.Identifier == identifier) is MelonPreferences_Entry<T> old) return old;
            var e = new MelonPreferences_Entry<T>
            {
                Identifier = identifier, Description = description, DefaultValue = default_value, Value = default_value
            };
            foreach (var kv in _raw)
                if (kv.Key == identifier) e.Parse(kv.Value);
            Entries.Add(e);
            return e;
        }

        /// <summary>Rewrites this category's section of the file, keeping the others as they are.</summary>
        public void SaveToFile(bool printmsg = true)
        {
            foreach (var e in Entries)
            {
                int i = _raw.FindIndex(kv => kv.Key == e.Identifier);
                var kv = new KeyValuePair<string, string>(e.Identifier, e.Text);
                if (i < 0) _raw.Add(kv); else _raw[i] = kv;
            }
            var ours = new List<string> { "[" + Identifier + "]" };
            foreach (var kv in _raw)
            {
                var e = Entries.FirstOrDefault(x => x.Identifier == kv.Key);
                if (e?.Description != null) ours.Add("# " + e.Description);
                ours.Add(kv.Key + " = " + kv.Value);
            }
            ours.Add("");
            var lines = new List<string>();
            foreach (var (name, body) in MelonPreferences.ReadFile())
            {
                if (name == Identifier) { lines.AddRange(ours); ours.Clear(); continue; }
                if (name != null) lines.Add("[" + name + "]");
                lines.AddRange(body);
            }
            if (ours.Count > 0 && lines.Count > 0 && lines[^1].Trim() != "") lines.Add("");
            lines.AddRange(ours);
            Directory.CreateDirectory(Path.GetDirectoryName(MelonPreferences.FilePath));
            File.WriteAllLines(MelonPreferences.FilePath, lines);
            if (printmsg) Console.WriteLine("[MelonLoader] Saved preferences: " + Identifier);
        }
    }

    public abstract partial class MelonPreferences_Entry
    {
        public string Identifier { get; internal set; }
        public string Description { get; internal set; }
        public abstract void ResetToDefault();
        internal abstract string Text { get; }
        internal abstract void Parse(string raw);
    }

    public partial class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        public T Value { get; set; }
        public T DefaultValue { get; set; }
        public override void ResetToDefault() => Value = DefaultValue;

        internal override string Text => Value switch
        {
            bool b => b ? "true" : "false",
            Enum or string => "\"" + Value.ToString().Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => "\"" + Value + "\""
        };

        // A value the entry's type can't read keeps the default, as a hand-edited file may hold anything.
        internal override void Parse(string raw)
        {
            if (raw.Length >= 2 && raw[0] == '"' && raw[^1] == '"')
                raw = raw[1..^1].Replace("\\\"", "\"").Replace("\\\\", "\\");
            try
            {
                Value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), raw, true)
                    : (T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception) { }
        }
    }
}
