// Stand-in for the game's Verse namespace, which can't be had here: only the members that the mod
// and its example call, each doing its work plainly. Log lines and messages go to the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public class ModContentPack
    {
        public string FolderName;
    }

    public abstract class Mod
    {
        private ModSettings modSettings;

        public readonly ModContentPack Content;

        protected Mod(ModContentPack content)
        {
            Content = content;
        }

        /// <summary>
        /// Casts whatever settings object was cached first; the game instead throws when a mod asks
        /// for a second settings type.
        /// </summary>
        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = new T { Mod = this };
                modSettings.Read();
            }

            return (T)modSettings;
        }

        public virtual string SettingsCategory() => "";

        public virtual void DoSettingsWindowContents(Rect inRect)
        {
        }
    }

    public abstract class ModSettings
    {
        /// <summary>
        /// A fixed folder of this stub, not the game's own config folder; the tests and the example
        /// replace it.
        /// </summary>
        public static string ConfigFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GameStandIn", "Config");

        public Mod Mod;

        public string FilePath => Path.Combine(ConfigFolder, $"Mod_{Mod.Content.FolderName}_{GetType().Name}.xml");

        public virtual void ExposeData()
        {
        }

        public void Write()
        {
            Scribe_Values.saving = new Dictionary<string, string>();
            ExposeData();
            Directory.CreateDirectory(ConfigFolder);
            new XElement("ModSettings", Scribe_Values.saving.Select(kv => new XElement(kv.Key, kv.Value))).Save(FilePath);
            Scribe_Values.saving = null;
        }

        internal void Read()
        {
            Scribe_Values.loading = File.Exists(FilePath)
                ? XElement.Load(FilePath).Elements().ToDictionary(e => e.Name.LocalName, e => e.Value)
                : new Dictionary<string, string>();
            ExposeData();
            Scribe_Values.loading = null;
        }
    }

    public static class Scribe_Values
    {
        internal static Dictionary<string, string> saving, loading;

        /// <summary>
        /// Saving writes every value, even one equal to defaultValue, whereas the game's Look skips
        /// such values unless forceSave is set.
        /// </summary>
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (saving != null)
                saving[label] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            else if (loading != null)
                value = loading.TryGetValue(label, out string text)
                    ? (T)Convert.ChangeType(text, typeof(T), System.Globalization.CultureInfo.InvariantCulture)
                    : defaultValue;
        }
    }

    public class Listing_Standard
    {
        private Rect rect;
        private float curY;

        public void Begin(Rect rect)
        {
            this.rect = rect;
            curY = rect.y;
        }

        /// <summary>
        /// The game's Begin and End open and close a GUI group, which this stub does not.
        /// </summary>
        public void End()
        {
        }

        public Rect GetRect(float height)
        {
            var row = new Rect(rect.x, curY, rect.width, height);
            curY += height;
            return row;
        }

        public void CheckboxLabeled(string label, ref bool checkOn, string tooltip = null)
        {
            Rect row = GetRect(24f);
            if (Widgets.TakePress(row))
                checkOn = !checkOn;
            Widgets.Draw(row, $"[{(checkOn ? "X" : " ")}] {label}  (tooltip: {tooltip})");
        }

        public void GapLine(float gapHeight = 12f) => Widgets.Draw(GetRect(gapHeight), "----------");

        public void Label(string label) => Widgets.Draw(GetRect(24f), label);
    }

    public static class Widgets
    {
        public static readonly List<(Rect rect, string text)> Drawn = new List<(Rect, string)>();

        private static (float x, float y, float toX)? press;

        /// <summary>The player's next click; the widget drawn under it takes it.</summary>
        public static void Click(float x, float y) => Drag(x, y, x);

        /// <summary>The player's next drag, pressed at (x, y) and released at toX.</summary>
        public static void Drag(float x, float y, float toX) => press = (x, y, toX);

        internal static bool TakePress(Rect rect)
        {
            if (press is not { } p || !rect.Contains(p.x, p.y))
                return false;
            press = null;
            return true;
        }

        internal static void Draw(Rect rect, string text) => Drawn.Add((rect, text));

        public static float HorizontalSlider(Rect rect, float value, float min, float max, bool middleAlignment = false,
            string label = null, string leftAlignedLabel = null, string rightAlignedLabel = null, float roundTo = -1f)
        {
            float toX = press?.toX ?? 0f;
            if (TakePress(rect))
                value = min + ((toX - rect.x) / rect.width * (max - min));
            value = Math.Max(min, Math.Min(max, value));
            if (roundTo > 0f)
                value = (float)Math.Round(value / roundTo) * roundTo;
            Draw(rect, $"{leftAlignedLabel} <slider {value:0.00}> {rightAlignedLabel}");
            return value;
        }
    }

    public static class Log
    {
        public static void Message(string text) => Console.WriteLine(text);
    }

    public static class Messages
    {
        public static void Message(string text, MessageTypeDef def, bool historical = true) =>
            Console.WriteLine($"Message ({def.defName}): {text}");
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute
    {
    }

    public class Def
    {
        public string defName;
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly Dictionary<string, T> defs = new Dictionary<string, T>();

        public static void Add(T def) => defs[def.defName] = def;

        public static void Clear() => defs.Clear();

        public static T GetNamedSilentFail(string defName) => defName != null && defs.TryGetValue(defName, out T def) ? def : null;
    }

    public class PawnRenderNode
    {
        public Vector3 drawSize = new Vector3(1f, 1f, 1f);
    }

    public class PawnRenderNodeWorker
    {
        public virtual Vector3 ScaleFor(PawnRenderNode node, PawnDrawParms parms) => node.drawSize;
    }

    public class PawnRenderNodeWorker_Head : PawnRenderNodeWorker
    {
    }

    public class Thing
    {
        public Dictionary<string, float> statBases = new Dictionary<string, float>();
        public float MarketValue;
    }

    public class Pawn_GuestTracker
    {
        public Faction HostFaction;
        public bool IsPrisoner;
        public bool IsSlave;
    }

    public class Pawn_AgeTracker
    {
        /// <summary>
        /// Every stub pawn is 30 unless set, while the game's tracker holds each pawn's own age.
        /// </summary>
        public float AgeBiologicalYearsFloat = 30f;
    }

    public class Pawn : Thing
    {
        public string Name;
        public Faction Faction;
        public Pawn_GuestTracker guest = new Pawn_GuestTracker();
        public Pawn_AgeTracker ageTracker = new Pawn_AgeTracker();

        public bool IsPrisoner => guest != null && guest.IsPrisoner;

        public bool IsPrisonerOfColony => IsPrisoner && guest.HostFaction == Faction.OfPlayer;

        public bool IsSlaveOfColony => guest != null && guest.IsSlave && Faction == Faction.OfPlayer;

        public bool IsColonistPlayerControlled => Faction == Faction.OfPlayer && !IsSlaveOfColony && !IsPrisoner;

        public string LabelShortCap => Name;

        public bool HostileTo(Faction faction) => !IsPrisoner && Faction != null && Faction.HostileTo(faction);
    }

    public class Selector
    {
        public readonly List<object> SelectedObjects = new List<object>();

        public Thing SingleSelectedThing => SelectedObjects.Count == 1 ? SelectedObjects[0] as Thing : null;
    }

    public static class Find
    {
        public static readonly Selector Selector = new Selector();
    }
}
