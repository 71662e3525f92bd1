// The start: does the game's part for the mod, in the game's order, and prints what comes back.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BigHead;
using LudeonTK;
using RimWorld;
using UnityEngine;
using Verse;

public static class Program
{
    /// <summary>
    /// Mod types are found by reflection in this assembly, so nothing here names the Mod subclass
    /// or the startup classes.
    /// </summary>
    private static readonly Assembly ModAssembly = typeof(BigHeadMod).Assembly;
    private static Mod mod;

    public static void Main()
    {
        // Clears any earlier Config folder beside the program before the mod loads, so each run
        // starts from the mod's defaults.
        ModSettings.ConfigFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config");
        if (Directory.Exists(ModSettings.ConfigFolder))
            Directory.Delete(ModSettings.ConfigFolder, true);
        LoadMod();
        // Startup classes run only after the mod object exists; a type initializer runs at most
        // once per process.
        foreach (var type in ModAssembly.GetTypes().Where(t => t.IsDefined(typeof(StaticConstructorOnStartupAttribute))))
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);

        Console.WriteLine($"== Mod settings: {mod.SettingsCategory()} ==");
        var rows = Draw("opened");
        // Assumes the colonists checkbox is the first drawn row and the strength slider is the
        // fifth.
        Rect checkbox = rows[0].rect, slider = rows[4].rect;
        Widgets.Click(checkbox.x + 5f, checkbox.y + 5f);
        Draw("after a click on the colonists checkbox");
        Widgets.Drag(slider.x + 5f, slider.y + 5f, slider.x + slider.width + 50f);
        Draw("after a drag past 3");
        // For a 0.1 to 3 slider, the stub maps this release point to 0.1 + 1.134 = 1.234, before
        // the mod's rounding.
        Widgets.Drag(slider.x + 5f, slider.y + 5f, slider.x + ((1.234f - 0.1f) / 2.9f * slider.width));
        Draw("after a drag to 1.234");
        Console.WriteLine(File.ReadAllText(BigHeadMod.Settings.FilePath));
        // A new mod object reads the file just printed, showing what survives a restart.
        LoadMod();

        // Against the adult base of 1750, these values are 80%, 150%, 60%, 200% and 120%; the
        // child's 126.75 is 75% of its 169 base at age 4.5.
        var colonist = new Pawn { Name = "Colonist", Faction = Faction.OfPlayer, MarketValue = 1400f };
        var slave = new Pawn { Name = "Slave", Faction = Faction.OfPlayer, MarketValue = 2625f, guest = { IsSlave = true } };
        var raider = new Pawn { Name = "Raider", Faction = new Faction { hostileToPlayer = true }, MarketValue = 1050f };
        var prisoner = new Pawn { Name = "Prisoner", Faction = raider.Faction, MarketValue = 3500f, guest = { IsPrisoner = true, HostFaction = Faction.OfPlayer } };
        var guest = new Pawn { Name = "Guest", Faction = new Faction(), MarketValue = 2100f };
        var child = new Pawn { Name = "Child", Faction = guest.Faction, MarketValue = 126.75f, ageTracker = { AgeBiologicalYearsFloat = 4.5f } };
        Pawn[] pawns = { colonist, slave, raider, prisoner, guest, child };
        DrawPawns("CharacterQuality not loaded", pawns);
        // This value only counts once a CharacterQuality def exists; the other pawns then get the
        // def's base of 100.
        raider.statBases["CharacterQuality"] = 150f;
        DefDatabase<StatDef>.Add(new StatDef { defName = "CharacterQuality", defaultBaseValue = 100f });
        DrawPawns("CharacterQuality loaded (raider 150, others 100)", pawns);
        // This uses the same defName, so the stub database replaces the def and every lookup hits
        // the throwing worker.
        DefDatabase<StatDef>.Add(new StatDef { defName = "CharacterQuality", worker = t => throw new InvalidOperationException("broken stat") });
        DrawPawns("CharacterQuality throws", pawns);

        MethodInfo action = ModAssembly.GetTypes().SelectMany(t => t.GetMethods()).Single(m => m.IsDefined(typeof(DebugActionAttribute)));
        var attribute = action.GetCustomAttribute<DebugActionAttribute>();
        Console.WriteLine($"== Debug action: {attribute.category} / {attribute.name} ==");
        Find.Selector.SelectedObjects.Add(child);
        action.Invoke(null, null);
        Find.Selector.SelectedObjects.Clear();
        action.Invoke(null, null);
    }

    private static void LoadMod()
    {
        // With several concrete Mod subclasses, the last one created would be kept.
        foreach (var type in ModAssembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Mod)) && !t.IsAbstract))
            mod = (Mod)Activator.CreateInstance(type, new ModContentPack { FolderName = "BigHead" });
        var settings = BigHeadMod.Settings;
        Console.WriteLine($"Mod loaded: colonists={settings.bigHeadColonists}, raiders={settings.bigHeadRaiders}, effect={settings.effectStrength}");
    }

    private static (Rect rect, string text)[] Draw(string title)
    {
        Console.WriteLine($"Window {title}:");
        // ToArray copies the rows, so the next pass's Clear leaves the returned ones intact.
        Widgets.Drawn.Clear();
        mod.DoSettingsWindowContents(new Rect(0f, 0f, 400f, 300f));
        Console.WriteLine(string.Join(Environment.NewLine, Widgets.Drawn.Select(row => $"  y={row.rect.y,3}  {row.text}")));
        return Widgets.Drawn.ToArray();
    }

    private static void DrawPawns(string title, Pawn[] pawns)
    {
        Console.WriteLine($"== Drawing pawns, {title} ==");
        // A default node's size is (1, 1, 1), so each printed scale is the multiplier itself.
        var node = new PawnRenderNode();
        foreach (var pawn in pawns)
        {
            var parms = new PawnDrawParms { pawn = pawn };
            Console.WriteLine($"  {pawn.Name,-9} head {new PawnRenderNodeWorker_Head().ScaleFor(node, parms)}  body {new PawnRenderNodeWorker().ScaleFor(node, parms)}");
        }
    }
}
