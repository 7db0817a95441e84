// Stand-in of the game's TaleWorlds.CampaignSystem: a campaign, its behaviors, events, save store,
// console checks and the food model, with only what the module and the launcher use.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem
{
    public class Campaign : GameType
    {
        public Campaign(List<Settlement> settlements)
        {
            this.Settlements = settlements;
            // A new campaign starts without the listeners of an old one.
            CampaignEvents.DailyTickSettlementEvent = new MbEvent<Settlement>();
        }

        public static Campaign Current { get; internal set; }

        public List<Settlement> Settlements { get; }

        public List<CampaignBehaviorBase> Behaviors { get; } = new List<CampaignBehaviorBase>();

        public GameModels Models { get; } = new GameModels();

        public T GetCampaignBehavior<T>() => this.Behaviors.OfType<T>().FirstOrDefault();
    }

    public class GameModels
    {
        public SettlementFoodModel SettlementFoodModel { get; } = new SettlementFoodModel();

        public DefaultSettlementProsperityModel SettlementProsperityModel { get; } = new DefaultSettlementProsperityModel();
    }

    public class CampaignGameStarter : IGameStarter
    {
        public List<CampaignBehaviorBase> Behaviors { get; } = new List<CampaignBehaviorBase>();

        public void AddBehavior(CampaignBehaviorBase campaignBehavior) => this.Behaviors.Add(campaignBehavior);
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();

        public abstract void SyncData(IDataStore dataStore);
    }

    public class MbEvent<T>
    {
        private readonly List<Action<T>> _listeners = new List<Action<T>>();

        /// <summary>
        /// The owner is ignored here. The game keeps it so that an owner's listeners can be cleared
        /// later.
        /// </summary>
        public void AddNonSerializedListener(object owner, Action<T> action) => this._listeners.Add(action);

        public void Invoke(T argument) => this._listeners.ForEach(listener => listener(argument));
    }

    public static class CampaignEvents
    {
        public static MbEvent<Settlement> DailyTickSettlementEvent { get; internal set; } = new MbEvent<Settlement>();
    }

    public interface IDataStore
    {
        bool IsSaving { get; }

        bool IsLoading { get; }

        /// <summary>Writes the value when saving; when loading reads it and says whether the key was there.</summary>
        bool SyncData<T>(string key, ref T data);
    }

    public struct ExplainedNumber
    {
        private List<(string Name, float Value)> _lines;

        public float ResultNumber { get; private set; }

        public IReadOnlyList<(string Name, float Value)> Lines => this._lines ?? new List<(string Name, float Value)>();

        /// <summary>
        /// The variable argument is ignored and every Add keeps a line. The game's ExplainedNumber
        /// keeps lines only when it is made with includeDescriptions.
        /// </summary>
        public void Add(float value, TextObject description = null, TextObject variable = null)
        {
            this.ResultNumber += value;
            (this._lines ??= new List<(string Name, float Value)>()).Add((description?.ToString() ?? "", value));
        }
    }

    public static class CampaignCheats
    {
        public static bool CheckParameters(List<string> strings, int parameterCount) => strings.Count == parameterCount;

        public static bool CheckHelp(List<string> strings) => strings.Count > 0 && strings[0] == "help";
    }

    public class SettlementFoodModel
    {
        public int NumberOfProsperityToEatOneFood => 40;

        /// <summary>
        /// Both flags are ignored and only production and what prosperity eats are counted. The
        /// game's food model counts more than these two.
        /// </summary>
        public ExplainedNumber CalculateTownFoodStocksChange(Town town, bool includeMarketStocks = true, bool includeDescriptions = false)
        {
            var result = new ExplainedNumber();
            result.Add(town.FoodProduction, new TextObject("Production"));
            result.Add(-town.Prosperity / this.NumberOfProsperityToEatOneFood, new TextObject("Prosperity"));
            return result;
        }
    }
}
