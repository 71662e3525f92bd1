/*
 * Tests the BigHead mod against the stubs with xUnit: settings loading and saving, the head-scale
 * patch, quality and market-value math, pawn group choice and the debug action. The constructor
 * runs before every test and resets all shared static state: the settings folder and file, the
 * loaded settings, the stat defs and the selection. The bootstrap class's static constructor runs
 * only the first time in the process, so its startup work happens once and stays in place for
 * every later test.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BigHead;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;
using static BigHead.Patch_PawnRenderNodeWorker_Head_ScaleFor;

public class BigHeadTests
{
    private static readonly string Folder = Path.Combine(Path.GetTempPath(), "bighead-tests");

    public BigHeadTests()
    {
        if (Directory.Exists(Folder))
            Directory.Delete(Folder, true);
        ModSettings.ConfigFolder = Folder;
        // Null until Load, so tests that never call Load see the mod with no settings loaded.
        BigHeadMod.Settings = null;
        DefDatabase<StatDef>.Clear();
        Find.Selector.SelectedObjects.Clear();
        RuntimeHelpers.RunClassConstructor(typeof(BigHeadBootstrap).TypeHandle);
    }

    private static BigHeadMod Load() => new BigHeadMod(new ModContentPack { FolderName = "BigHead" });

    /// <summary>
    /// 1050 is 60% of the adult fallback base of 1750.
    /// </summary>
    private static Pawn Raider(float marketValue = 1050f) =>
        new Pawn { Name = "Ann", Faction = new Faction { hostileToPlayer = true }, MarketValue = marketValue };

    /// <summary>
    /// A different size on each axis shows which axes a worker scales.
    /// </summary>
    private static Vector3 Scale(PawnRenderNodeWorker worker, Pawn pawn) =>
        worker.ScaleFor(new PawnRenderNode { drawSize = new Vector3(2f, 3f, 4f) }, new PawnDrawParms { pawn = pawn });

    [Fact]
    public void ModLoadReadsSavedValuesAndDefaultsMissingKeys()
    {
        Directory.CreateDirectory(Folder);
        // bigHeadColonists is left out, so it must come back as its default, true.
        File.WriteAllText(Path.Combine(Folder, "Mod_BigHead_BigHeadSettings.xml"),
            "<ModSettings><bigHeadRaiders>False</bigHeadRaiders><effectStrength>2.5</effectStrength></ModSettings>");
        Load();
        Assert.True(BigHeadMod.Settings.bigHeadColonists);
        Assert.False(BigHeadMod.Settings.bigHeadRaiders);
        Assert.Equal(2.5f, BigHeadMod.Settings.effectStrength);
    }

    [Fact]
    public void SettingsWindowInputIsClampedRoundedAndSaved()
    {
        var mod = Load();
        Assert.Equal("Big Head", mod.SettingsCategory());
        // With the slider across this 290-wide window from x 0, a drag to 400 clamps at 3, and a
        // drag to 113.4 gives 0.1 + 113.4 / 290 × 2.9 = 1.234, stored as 1.23. The click at (5, 5)
        // turns the colonists checkbox off.
        var window = new Rect(0f, 0f, 290f, 300f);
        Widgets.Click(5f, 5f);
        mod.DoSettingsWindowContents(window);
        Widgets.Drag(5f, 90f, 400f);
        mod.DoSettingsWindowContents(window);
        Assert.Equal(3f, BigHeadMod.Settings.effectStrength);
        Widgets.Drag(5f, 90f, 113.4f);
        mod.DoSettingsWindowContents(window);
        // A fresh mod reads the file, so the asserts below prove both changes were saved.
        Load();
        Assert.False(BigHeadMod.Settings.bigHeadColonists);
        Assert.Equal(1.23f, BigHeadMod.Settings.effectStrength, 4);
    }

    [Fact]
    public void StartupPatchesHeadScale() => Assert.NotEqual(2f, Scale(new PawnRenderNodeWorker_Head(), Raider()).x);

    [Fact]
    public void HeadScaleChangesXAndZOfHeadsOnly()
    {
        Assert.Equal("(1.6, 3, 3.2)", Scale(new PawnRenderNodeWorker_Head(), Raider()).ToString());
        Assert.Equal("(2, 3, 4)", Scale(new PawnRenderNodeWorker(), Raider()).ToString());
    }

    [Fact]
    public void QualityComesFromTheStatOnlyWhenItEvaluates()
    {
        var pawn = Raider();
        pawn.statBases["CharacterQuality"] = 150f;
        // No def yet, so quality falls back to market value: 1050 / 1750 = 60%.
        Assert.Equal(60f, ResolveCharacterQualityPercent(pawn), 3);
        DefDatabase<StatDef>.Add(new StatDef { defName = "CharacterQuality" });
        Assert.Equal(150f, ResolveCharacterQualityPercent(pawn), 3);
        DefDatabase<StatDef>.Add(new StatDef { defName = "CharacterQuality", worker = t => throw new InvalidOperationException() });
        // A worker that throws sends the result back to the market-value fallback.
        Assert.Equal(60f, ResolveCharacterQualityPercent(pawn), 3);
    }

    [Fact]
    public void DebugActionReportsTheSelectedPawnOrRejects()
    {
        var output = new StringWriter();
        // Messages print to the console, so capturing it shows the rejection when nothing is
        // selected and the report once a pawn is.
        Console.SetOut(output);
        DebugActions_BigHead.ShowSelectedPawnHeadMultiplier();
        Find.Selector.SelectedObjects.Add(Raider());
        DebugActions_BigHead.ShowSelectedPawnHeadMultiplier();
        Assert.Equal(
            "Message (RejectInput): Select a pawn first.\nMessage (TaskCompletion): Ann: source=MarketValue fallback (1050/1750) | " +
            "quality=60% -> head x0.8 | applies=True | settings[colonists=True, raiders=True, effect=1]\n",
            output.ToString().Replace("\r", ""));
    }

    [Fact]
    public void SettingsChooseThePawnGroups()
    {
        var raider = Raider();
        Pawn[] pawns =
        {
            new Pawn { Faction = Faction.OfPlayer },
            new Pawn { Faction = Faction.OfPlayer, guest = { IsSlave = true } },
            raider,
            new Pawn { Faction = raider.Faction, guest = { IsPrisoner = true, HostFaction = Faction.OfPlayer } },
            new Pawn { Faction = new Faction() },
        };
        Assert.All(pawns, pawn => Assert.True(ShouldApplyToPawn(pawn)));
        Load();
        BigHeadMod.Settings.bigHeadRaiders = false;
        // With raiders off, the colonist and the slave keep the effect; the raider, the prisoner
        // and the neutral guest all follow the raider setting.
        Assert.Equal(new[] { true, true, false, false, false }, pawns.Select(ShouldApplyToPawn));
        BigHeadMod.Settings.bigHeadColonists = false;
        BigHeadMod.Settings.bigHeadRaiders = true;
        Assert.Equal(new[] { false, false, true, true, true }, pawns.Select(ShouldApplyToPawn));
        BigHeadMod.Settings.bigHeadRaiders = false;
        Assert.DoesNotContain(true, pawns.Select(ShouldApplyToPawn));
    }

    [Fact]
    public void MarketValueBaseFollowsAge()
    {
        float Base(float age) => ResolveMarketValueBase(new Pawn { ageTracker = { AgeBiologicalYearsFloat = age } });
        // Ages 1 and 2 share 88, and ages 18 and 60 share 1750; a missing age tracker also gives
        // 1750.
        Assert.Equal(new[] { 88f, 88f, 169f, 1200f, 1750f, 1750f }, new[] { 1f, 2f, 4.5f, 15f, 18f, 60f }.Select(Base));
        Assert.Equal(1750f, ResolveMarketValueBase(new Pawn { ageTracker = null }));
    }

    [Fact]
    public void MultiplierFollowsPercentAndStrength()
    {
        // The expected values fit 1 + (percent − 1) × strength / 2: 60% gives 0.8, 150% gives
        // 1.25, and 60% at strength 2 gives 0.6. At strength 3, 20% would give −0.2, and 0.1 is
        // expected instead.
        Assert.Equal(0.8f, ResolveHeadSizeMultiplier(Raider(1050f)), 4);
        Assert.Equal(1.25f, ResolveHeadSizeMultiplier(Raider(2625f)), 4);
        Load();
        BigHeadMod.Settings.effectStrength = 2f;
        Assert.Equal(0.6f, ResolveHeadSizeMultiplier(Raider(1050f)), 4);
        BigHeadMod.Settings.effectStrength = 3f;
        Assert.Equal(0.1f, ResolveHeadSizeMultiplier(Raider(350f)), 4);
    }
}
