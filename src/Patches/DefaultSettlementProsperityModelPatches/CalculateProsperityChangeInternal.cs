/*
 * A Harmony postfix on the game's prosperity change calculation holds a town or castle near the
 * prosperity its recent food balance supports. Once the behavior has 10 daily records for the
 * settlement, prosperity above the target has its positive growth cancelled. Up to CorrectionRate
 * more is then removed, shown as an Avoid Starvation line.
 */
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace StopStarvingYourselves.Patches.DefaultSettlementProsperityModelPatches
{
    [HarmonyPatch(typeof(DefaultSettlementProsperityModel), "CalculateProsperityChangeInternal")]
    class CalculateProsperityChangeInternal
    {
        private static void Postfix(Town fortification, ref ExplainedNumber explainedNumber)
        {
            if (Campaign.Current == null)
                return;

            var behavior = Campaign.Current.GetCampaignBehavior<SSYFoodMovingAverageCampaignBehavior>();

            // With fewer than 10 daily records, the game's own result is left unchanged.
            if (behavior == null || behavior.DataPointCount(fortification.Settlement) < 10)
            {
                return;
            }

            var neededProsperityForTargetSurplus = behavior.GetTargetProsperity(fortification.Settlement);

            var addition = 0f;
            var prosperity = behavior.Prosperity(fortification.Settlement);

            // Example with target 2000, rate 1 and growth 1.5: prosperity 2010 adds 1, giving a
            // net change of -1. Prosperity 2000.4 adds 0.4, giving a net change of -0.4. At or
            // below 2000, nothing is subtracted.
            if (prosperity >= neededProsperityForTargetSurplus + behavior.CorrectionRate)
            {
                addition += behavior.CorrectionRate;
            }
            else if (prosperity > neededProsperityForTargetSurplus)
            {
                addition += prosperity - neededProsperityForTargetSurplus;
            }

            if (prosperity > neededProsperityForTargetSurplus)
            {
                addition += explainedNumber.ResultNumber > 0 ? explainedNumber.ResultNumber : 0;
                explainedNumber.Add(-addition, new TextObject("{=SSYugueEyHyf}Avoid Starvation"));
            }
        }
    }
}
