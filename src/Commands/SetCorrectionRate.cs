/*
 * Handles the ssy.set_correction_rate console command, which sets the most prosperity the
 * prosperity patch subtracts, on top of cancelling growth, for a settlement above its target.
 */
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Library.CommandLineFunctionality;

namespace StopStarvingYourselves.Commands
{
    class SetCorrectionRate
    {
        [CommandLineArgumentFunction("set_correction_rate", "ssy")]
        public static string Toggle(List<string> strings)
        {
            if (Campaign.Current == null)
            {
                return "No campaign found, are you in the right game mode?";
            }

            // With no argument or a help request, it returns only the usage text.
            if (CampaignCheats.CheckParameters(strings, 0) || CampaignCheats.CheckHelp(strings))
            {
                return "Format is \"ssy.set_correction_rate [Value]\".";
            }

            if (!int.TryParse(strings[0], out int newCorrectionRate))
            {
                return "Value must be a positive integer";
            }

            // Both bounds are inclusive. A rate of 0 leaves the patch only cancelling positive
            // growth above the target.
            if (newCorrectionRate < 0 || newCorrectionRate > 100)
            {
                return "Value must be an integer between 0 and 100";
            }

            var foodMovingAverageCampaignBehavior = Campaign.Current.GetCampaignBehavior<SSYFoodMovingAverageCampaignBehavior>();

            if (foodMovingAverageCampaignBehavior == null)
            {
                return "An unexpected error occurred";
            }

            var oldCorrectionRate = foodMovingAverageCampaignBehavior.CorrectionRate;
            // This changes only the live behavior. The value reaches the save through the
            // behavior's SyncData the next time the game is saved.
            foodMovingAverageCampaignBehavior.CorrectionRate = newCorrectionRate;

            return "Correction Rate changed from " + oldCorrectionRate + " to " + newCorrectionRate;
        }
    }
}
