// Stand-in of the game's prosperity model: a town grows by one on a food surplus and shrinks by one on a shortage.
using System;
using System.Runtime.CompilerServices;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.GameComponents
{
    public class DefaultSettlementProsperityModel
    {
        public ExplainedNumber CalculateProsperityChange(Town fortification)
        {
            var result = new ExplainedNumber();
            this.CalculateProsperityChangeInternal(fortification, ref result);
            return result;
        }

        // Modules patch this method by name, so it is never inlined into its caller.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CalculateProsperityChangeInternal(Town fortification, ref ExplainedNumber explainedNumber)
        {
            var foodChange = Campaign.Current.Models.SettlementFoodModel.CalculateTownFoodStocksChange(fortification).ResultNumber;
            explainedNumber.Add(Math.Sign(foodChange), new TextObject("Food"));
        }
    }
}
