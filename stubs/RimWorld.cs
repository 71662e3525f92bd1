// Stand-in for the game's RimWorld namespace, which can't be had here: only the members that the
// mod and its example call.
using System;
using Verse;

namespace RimWorld
{
    public class Faction
    {
        public static readonly Faction OfPlayer = new Faction();

        public bool hostileToPlayer;

        public bool HostileTo(Faction other) =>
            other != null && other != this && (this == OfPlayer ? other.hostileToPlayer : other == OfPlayer && hostileToPlayer);
    }

    public class StatDef : Def
    {
        public float defaultBaseValue;

        /// <summary>Evaluates the stat for a thing when set; a broken stat's worker throws.</summary>
        public Func<Thing, float> worker;
    }

    public static class StatExtension
    {
        public static float GetStatValue(this Thing thing, StatDef stat, bool applyPostProcess = true)
        {
            if (stat.worker != null)
                return stat.worker(thing);
            return thing.statBases.TryGetValue(stat.defName, out float value) ? value : stat.defaultBaseValue;
        }
    }

    public class MessageTypeDef : Def
    {
    }

    public static class MessageTypeDefOf
    {
        public static MessageTypeDef RejectInput = new MessageTypeDef { defName = "RejectInput" };
        public static MessageTypeDef TaskCompletion = new MessageTypeDef { defName = "TaskCompletion" };
    }
}

namespace RimWorld
{
    public struct PawnDrawParms
    {
        public Pawn pawn;
    }
}
