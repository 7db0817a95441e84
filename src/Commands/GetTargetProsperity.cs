/*
 * Handles the ssy.get_target_prosperity console command. It finds a settlement by its displayed
 * name and reports the prosperity that the moving-average food behavior computes as meeting the
 * food surplus target. Every failure returns a text message instead of throwing.
 */
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Library.CommandLineFunctionality;

namespace StopStarvingYourselves.Commands
{
    class GetTargetProsperity
    {
        [CommandLineArgumentFunction("get_target_prosperity", "ssy")]
        public static string Toggle(List<string> strings)
        {
            if (Campaign.Current == null)
            {
                return "No campaign found, are you in the right game mode?";
            }

            if (!CampaignCheats.CheckParameters(strings, 1) || CampaignCheats.CheckHelp(strings))
            {
                // A two-word name arrives as two arguments, so they are joined with one space.
                // Three or more words, or a help request, get the format message.
                if (CampaignCheats.CheckParameters(strings, 2) && !CampaignCheats.CheckHelp(strings))
                {
                    strings[0] = strings[0] + " " + strings[1];
                }
                else
                {
                    return "Format is \"ssy.get_target_prosperity [SettlementName]\".";
                }
            }

            // Matches the displayed name case-insensitively; if several settlements share it, the
            // first one found wins.
            var settlement = Settlement.FindFirst(x => string.Compare(x.Name.ToString(), strings[0], StringComparison.OrdinalIgnoreCase) == 0);

            if (settlement == null)
            {
                return "Settlement is not found: " + strings[0];
            }

            var foodMovingAverageCampaignBehavior = Campaign.Current.GetCampaignBehavior<SSYFoodMovingAverageCampaignBehavior>();

            if (foodMovingAverageCampaignBehavior == null)
            {
                return "An unexpected error occurred";
            }

            // The name is echoed as typed, not in the settlement's own casing.
            return "Target Prosperity of " + strings[0] + " is " + foodMovingAverageCampaignBehavior.GetTargetProsperity(settlement);
        }
    }
}
