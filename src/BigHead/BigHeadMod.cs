/*
 * Resizes drawn pawn heads according to a per-pawn quality percent, through a Harmony postfix on
 * render-node scaling that acts only when the worker is a head worker. The static settings object
 * is filled by the mod constructor and edited in the settings window. It decides which pawn groups
 * are affected and how far the size moves away from normal. The percent comes from a stat named
 * "CharacterQuality" when it is loaded and evaluates, and otherwise from market value divided by
 * an age-dependent baseline. A debug action repeats that lookup and reports the source, percent,
 * multiplier and settings for the selected pawn.
 */
using HarmonyLib;
using LudeonTK;
using RimWorld;
using UnityEngine;
using Verse;

namespace BigHead
{
    public class BigHeadSettings : ModSettings
    {
        public bool bigHeadColonists = true;
        public bool bigHeadRaiders = true;
        /// <summary>
        /// Multiplies how far the head scale moves away from 1; the settings slider keeps it
        /// between 0.1 and 3.
        /// </summary>
        public float effectStrength = 1f;

        /// <summary>
        /// Keys and defaults here must match the field initializers, so that a missing saved value
        /// loads as the same default.
        /// </summary>
        public override void ExposeData()
        {
            Scribe_Values.Look(ref bigHeadColonists, "bigHeadColonists", true);
            Scribe_Values.Look(ref bigHeadRaiders, "bigHeadRaiders", true);
            Scribe_Values.Look(ref effectStrength, "effectStrength", 1f);
            base.ExposeData();
        }
    }

    public class BigHeadMod : Mod
    {
        /// <summary>
        /// Static so the patch and the debug action can read it; while it is null, callers fall
        /// back to true, true and 1.
        /// </summary>
        public static BigHeadSettings Settings;

        public BigHeadMod(ModContentPack content)
            : base(content)
        {
            Settings = GetSettings<BigHeadSettings>();
        }

        public override string SettingsCategory()
        {
            return "Big Head";
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            var listing = new Listing_Standard();
            listing.Begin(inRect);

            listing.CheckboxLabeled(
                "Big head colonists (colonists + slaves)",
                ref Settings.bigHeadColonists,
                "Apply head scaling to colonists and colony slaves.");

            listing.CheckboxLabeled(
                "Big head raiders (guests + raiders + prisoners)",
                ref Settings.bigHeadRaiders,
                "Apply head scaling to guests, hostiles/raiders, and prisoners.");

            listing.GapLine(12f);
            listing.Label($"Effect strength: x{Settings.effectStrength:0.00}");
            // The slider snaps to steps of 0.01 within 0.1 to 3.0.
            Settings.effectStrength = Widgets.HorizontalSlider(
                listing.GetRect(24f),
                Settings.effectStrength,
                0.1f,
                3f,
                middleAlignment: true,
                leftAlignedLabel: "0.1",
                rightAlignedLabel: "3.0",
                roundTo: 0.01f);

            listing.End();
            // Writes on every redraw of the window, so changes persist without a separate save
            // step.
            Settings.Write();
        }
    }

    [StaticConstructorOnStartup]
    public static class BigHeadBootstrap
    {
        static BigHeadBootstrap()
        {
            var harmony = new Harmony("example.bighead");
            // Applies every Harmony-attributed patch class in this assembly, including the head
            // scale postfix below.
            harmony.PatchAll();
            Log.Message("[BigHead] Loaded and patching active.");
        }
    }

    /// <summary>
    /// ScaleFor is shared by all render node workers, so the postfix itself filters for heads.
    /// </summary>
    [HarmonyPatch(typeof(PawnRenderNodeWorker), nameof(PawnRenderNodeWorker.ScaleFor))]
    public static class Patch_PawnRenderNodeWorker_Head_ScaleFor
    {
        private const float ScaleAt0Percent = 0.5f;
        private const float ScaleAt100Percent = 1f;
        private const float AdultMarketValueBase = 1750f;
        private const float BabyMarketValueBase = 88f;

        public static void Postfix(PawnRenderNodeWorker __instance, PawnRenderNode node, PawnDrawParms parms, ref Vector3 __result)
        {
            if (__instance is not PawnRenderNodeWorker_Head)
                return;

            var pawn = parms.pawn;
            if (pawn == null)
                return;

            if (!ShouldApplyToPawn(pawn))
                return;

            float sizeMultiplier = ResolveHeadSizeMultiplier(pawn);
            // Only x and z are scaled, the two axes the head is drawn across; y is left unchanged.
            __result = new Vector3(__result.x * sizeMultiplier, __result.y, __result.z * sizeMultiplier);
        }

        internal static bool ShouldApplyToPawn(Pawn pawn)
        {
            var settings = BigHeadMod.Settings;
            bool allowColonists = settings?.bigHeadColonists ?? true;
            bool allowRaiders = settings?.bigHeadRaiders ?? true;
            bool isColonistGroup = pawn.IsColonistPlayerControlled || pawn.IsSlaveOfColony;
            // Besides prisoners and hostiles, any pawn that has a guest tracker and is not a
            // colonist, colony slave or colony prisoner counts as a visitor.
            bool isRaiderGroup = pawn.IsPrisoner || pawn.HostileTo(Faction.OfPlayer) ||
                                 (pawn.guest is { } && !pawn.IsColonistPlayerControlled && !pawn.IsSlaveOfColony && !pawn.IsPrisonerOfColony);

            // A pawn is affected if either enabled group matches it.
            return (allowColonists && isColonistGroup) || (allowRaiders && isRaiderGroup);
        }

        internal static float ResolveHeadSizeMultiplier(Pawn pawn)
        {
            float qualityPercent = ResolveCharacterQualityPercent(pawn);
            float t = qualityPercent / 100f;
            // Unclamped, so a percent above 100 enlarges the head: 60% gives 0.8 and 150% gives
            // 1.25.
            float qualityScale = Mathf.LerpUnclamped(ScaleAt0Percent, ScaleAt100Percent, t);
            float strength = BigHeadMod.Settings?.effectStrength ?? 1f;
            // Strength scales the deviation from 1: with 60% quality (0.8) and strength 2, the
            // result is 1 + (−0.2 × 2) = 0.6. It stays at least 0.1, so the head never vanishes.
            return Mathf.Max(0.1f, 1f + ((qualityScale - 1f) * strength));
        }

        internal static float ResolveCharacterQualityPercent(Pawn pawn)
        {
            // Looked up on every call; this returns null when no stat with that name is loaded.
            var characterQualityStat = DefDatabase<StatDef>.GetNamedSilentFail("CharacterQuality");
            if (characterQualityStat != null)
            {
                try
                {
                    // Any exception while evaluating the stat falls through to the market-value
                    // estimate.
                    return pawn.GetStatValue(characterQualityStat, applyPostProcess: true);
                }
                catch
                {
                }
            }

            float currentMarketValue = pawn.MarketValue;
            float ageSpecificMarketBase = ResolveMarketValueBase(pawn);
            // For example, an adult worth 2625 gives 2625 / 1750 × 100 = 150%. The baseline is
            // never below 88, so the division never divides by zero.
            return (currentMarketValue / ageSpecificMarketBase) * 100f;
        }

        internal static float ResolveMarketValueBase(Pawn pawn)
        {
            if (pawn == null)
            {
                return AdultMarketValueBase;
            }

            // A pawn without an age tracker is treated as 18, which gives the adult baseline.
            float ageYears = pawn.ageTracker?.AgeBiologicalYearsFloat ?? 18f;

            // The baseline is piecewise linear by biological age: 88 up to 2, then 250 at 7, 550
            // at 10, 650 at 12 and 1750 at 18 and beyond.
            if (ageYears <= 2f)
            {
                return BabyMarketValueBase;
            }

            if (ageYears <= 7f)
            {
                // Age 4.5 is halfway between 2 and 7, giving 88 + 0.5 × 162 = 169.
                return Mathf.Lerp(BabyMarketValueBase, 250f, Mathf.InverseLerp(2f, 7f, ageYears));
            }

            if (ageYears <= 10f)
            {
                return Mathf.Lerp(250f, 550f, Mathf.InverseLerp(7f, 10f, ageYears));
            }

            if (ageYears <= 12f)
            {
                return Mathf.Lerp(550f, 650f, Mathf.InverseLerp(10f, 12f, ageYears));
            }

            if (ageYears <= 18f)
            {
                // Age 15 is halfway between 12 and 18, giving 650 + 0.5 × 1100 = 1200.
                return Mathf.Lerp(650f, AdultMarketValueBase, Mathf.InverseLerp(12f, 18f, ageYears));
            }

            return AdultMarketValueBase;
        }
    }

    public static class DebugActions_BigHead
    {
        [DebugAction("Big Head", "Show selected pawn head multiplier", actionType = DebugActionType.Action)]
        public static void ShowSelectedPawnHeadMultiplier()
        {
            // Requires exactly one selected thing, and that thing must be a pawn.
            if (Find.Selector.SingleSelectedThing is not Pawn pawn)
            {
                Messages.Message("Select a pawn first.", MessageTypeDefOf.RejectInput, historical: false);
                return;
            }

            var characterQualityStat = DefDatabase<StatDef>.GetNamedSilentFail("CharacterQuality");
            string source;
            float quality;

            if (characterQualityStat != null)
            {
                // This mirrors ResolveCharacterQualityPercent so the reported source matches the
                // path the multiplier takes.
                try
                {
                    quality = pawn.GetStatValue(characterQualityStat, applyPostProcess: true);
                    source = "CharacterQuality";
                }
                catch
                {
                    float marketValue = pawn.MarketValue;
                    float marketValueBase = Patch_PawnRenderNodeWorker_Head_ScaleFor.ResolveMarketValueBase(pawn);
                    quality = (marketValue / marketValueBase) * 100f;
                    source = $"MarketValue fallback ({marketValue:0.##}/{marketValueBase:0.##})";
                }
            }
            else
            {
                float marketValue = pawn.MarketValue;
                float marketValueBase = Patch_PawnRenderNodeWorker_Head_ScaleFor.ResolveMarketValueBase(pawn);
                quality = (marketValue / marketValueBase) * 100f;
                source = $"MarketValue fallback ({marketValue:0.##}/{marketValueBase:0.##})";
            }

            bool applies = Patch_PawnRenderNodeWorker_Head_ScaleFor.ShouldApplyToPawn(pawn);
            // The multiplier is recomputed independently, so it is evaluated a second time rather
            // than derived from the quality shown above.
            float multiplier = Patch_PawnRenderNodeWorker_Head_ScaleFor.ResolveHeadSizeMultiplier(pawn);

            var settings = BigHeadMod.Settings;
            // Shows the same fallback defaults the patch uses when settings are null.
            string settingsSummary =
                $"settings[colonists={settings?.bigHeadColonists ?? true}, raiders={settings?.bigHeadRaiders ?? true}, effect={settings?.effectStrength ?? 1f:0.##}]";

            Messages.Message(
                $"{pawn.LabelShortCap}: source={source} | quality={quality:0.##}% -> head x{multiplier:0.###} | applies={applies} | {settingsSummary}",
                MessageTypeDefOf.TaskCompletion,
                historical: false);
        }
    }
}
