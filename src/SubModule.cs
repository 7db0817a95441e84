/*
 * Registers the food moving-average behavior for campaign games only. It applies the Harmony
 * patches in this assembly once, after the first game finishes initializing.
 */
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace StopStarvingYourselves
{
    public class SubModule : MBSubModuleBase
    {
        private Harmony _harmony = null;

        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            if (!(game.GameType is Campaign))
                return;

            var campaignGameStarter = (CampaignGameStarter)gameStarterObject;

            campaignGameStarter.AddBehavior(new SSYFoodMovingAverageCampaignBehavior());
        }

        public override void OnGameInitializationFinished(Game game)
        {
            // The null check keeps later games in the same session from patching a second time.
            if (this._harmony == null)
            {
                this._harmony = new Harmony("example.stopstarvingyourselves");
                this._harmony.PatchAll();
            }
        }
    }
}
