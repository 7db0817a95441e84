/*
 * Handles the ssy.set_food_surplus_target console command, which sets the daily food surplus the
 * behavior aims for when it computes a settlement's target prosperity.
 */
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Library.CommandLineFunctionality;

namespace StopStarvingYourselves.Commands
{
    class SetFoodSurplusTarget
    {
        [CommandLineArgumentFunction("set_food_surplus_target", "ssy")]
        public static string Toggle(List<string> strings)
        {
            if (Campaign.Current == null)
            {
                return "No campaign found, are you in the right game mode?";
            }

            if (CampaignCheats.CheckParameters(strings, 0) || CampaignCheats.CheckHelp(strings))
            {
                return "Format is \"ssy.set_food_surplus_target [Value]\".";
            }

            // Only whole numbers parse, so a decimal or empty text gets this message.
            if (!int.TryParse(strings[0], out int newTarget))
            {
                return "Value must be a positive integer";
            }

            // Both bounds are inclusive. Each unit of target lowers the computed target prosperity
            // by NumberOfProsperityToEatOneFood.
            if (newTarget < 0 || newTarget > 100)
            {
                return "Value must be an integer between 0 and 100";
            }

            var foodMovingAverageCampaignBehavior = Campaign.Current.GetCampaignBehavior<SSYFoodMovingAverageCampaignBehavior>();

            if (foodMovingAverageCampaignBehavior == null)
            {
                return "An unexpected error occurred";
            }

            var prevTarget = foodMovingAverageCampaignBehavior.FoodSurplusTarget;
            // This takes effect at the next prosperity calculation, because the patch reads the
            // value through GetTargetProsperity each time.
            foodMovingAverageCampaignBehavior.FoodSurplusTarget = newTarget;

            return "Food Surplus Target changed from " + prevTarget + " to " + newTarget;
        }
    }
}
