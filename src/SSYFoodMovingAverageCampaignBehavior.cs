/*
 * Keeps a rolling record of up to 90 daily food balances for each town and castle. From their
 * average it derives the prosperity at which the settlement would keep a configurable food
 * surplus. The daily settlement tick appends one value per day. The prosperity patch and the
 * console commands read results through DataPointCount and GetTargetProsperity, and the commands
 * change the two settings. SyncData stores the history and both settings in the save.
 */
using HarmonyLib;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;

namespace StopStarvingYourselves
{
    internal class SSYFoodMovingAverageCampaignBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Keyed by the settlement id string, with each list ordered oldest first.
        /// </summary>
        private Dictionary<string, List<float>> _foodChangeHistory = new Dictionary<string, List<float>>();
        private readonly Type _settlementType = typeof(Settlement);
        /// <summary>
        /// Reads prosperity from Settlement by reflection when that property exists, otherwise from
        /// its Town. UseTownProsperityProperty is decided once, when the behavior is created.
        /// </summary>
        internal float Prosperity(Settlement s) => this.UseTownProsperityProperty ? s.Town.Prosperity : (float)AccessTools.Property(this._settlementType, "Prosperity").GetValue(s);

        internal int FoodSurplusTarget = 10;
        internal int CorrectionRate = 1;
        internal readonly bool UseTownProsperityProperty = AccessTools.Property(typeof(Settlement), "Prosperity") == null;

        public override void RegisterEvents()
        {
            CampaignEvents.DailyTickSettlementEvent.AddNonSerializedListener(this, DailySettlementTick);
        }

        private void DailySettlementTick(Settlement settlement)
        {
            // Villages and other settlements without a Town are skipped, as is any call made
            // before the food model exists.
            if (settlement?.Town is null || !(settlement.IsTown || settlement.IsCastle)
                || Campaign.Current?.Models?.SettlementFoodModel is null)
            {
                return;
            }

            // Days under siege are not recorded at all.
            if (settlement.IsUnderSiege)
            {
                return;
            }
            
            var id = settlement.Id.ToString();

            if (!this._foodChangeHistory.ContainsKey(id))
            {
                this._foodChangeHistory.Add(id, new List<float>());

            }
            // Drops the oldest entry before adding, keeping at most 90 days per settlement.
            if (this._foodChangeHistory[id].Count >= 90)
            {
                this._foodChangeHistory[id].RemoveAt(0);
            }

            var dailyChange = Campaign.Current.Models.SettlementFoodModel.CalculateTownFoodStocksChange(settlement.Town, true, false).ResultNumber;

            // Adds the food that the current prosperity corresponds to, so each entry is the
            // balance with that prosperity amount restored. GetTargetProsperity converts this back
            // into prosperity.
            dailyChange += this.Prosperity(settlement) / Campaign.Current.Models.SettlementFoodModel.NumberOfProsperityToEatOneFood;

            this._foodChangeHistory[id].Add(dailyChange);
        }

        public int DataPointCount(Settlement settlement)
        {
            var id = settlement.Id.ToString();

            return !this._foodChangeHistory.ContainsKey(id) ? 0 : this._foodChangeHistory[id].Count;
        }

        public float GetTargetProsperity(Settlement settlement)
        {
            var averageDailyChange = this.GetMovingAverage(settlement);

            // Example: an average of 12, NumberOfProsperityToEatOneFood of 40 and
            // FoodSurplusTarget of 10 give 480 - 400 = 80.
            var currentProsperityForDailyChange = averageDailyChange * Campaign.Current.Models.SettlementFoodModel.NumberOfProsperityToEatOneFood;

            return currentProsperityForDailyChange - Campaign.Current.Models.SettlementFoodModel.NumberOfProsperityToEatOneFood * this.FoodSurplusTarget;
        }

        public float GetMovingAverage(Settlement settlement)
        {
            var id = settlement.Id.ToString();

            // Returns 0 for no history or an empty list, instead of dividing by zero.
            return !this._foodChangeHistory.ContainsKey(id) || this._foodChangeHistory[id].Count < 1 ? 0f : this._foodChangeHistory[id].Sum() / this._foodChangeHistory[id].Count;
        }

        public override void SyncData(IDataStore dataStore)
        {
            if (dataStore.IsSaving)
            {
                var serialized = JsonConvert.SerializeObject(this._foodChangeHistory);

                // save as chunks to stay below 32,767 character limit
                string[] chunks = StringToChunks(serialized, 30719).ToArray();

                dataStore.SyncData("foodChangeHistory", ref chunks);
                dataStore.SyncData("FoodSurplusTarget", ref this.FoodSurplusTarget);
                dataStore.SyncData("CorrectionRate", ref this.CorrectionRate);
            }

            // On load, each value is replaced only when its key is found. A save lacking a key
            // keeps the empty history or the defaults 10 and 1.
            if (dataStore.IsLoading)
            {
                string[] chunks = Array.Empty<string>();
                if (dataStore.SyncData("foodChangeHistory", ref chunks) && chunks != null)
                {
                    this._foodChangeHistory = JsonConvert.DeserializeObject<Dictionary<string, List<float>>>(ChunksToString(chunks));
                }

                var foodSurplusTarget = 0;
                if (dataStore.SyncData("FoodSurplusTarget", ref foodSurplusTarget))
                {
                    this.FoodSurplusTarget = foodSurplusTarget;
                }

                var correctionRate = 0;
                if (dataStore.SyncData("CorrectionRate", ref correctionRate))
                {
                    this.CorrectionRate = correctionRate;
                }
            }
        }

        private static IEnumerable<string> StringToChunks(string str, int maxChunkSize)
        {
            // Example: 70000 characters give chunks of 30719, 30719 and 8562, and an empty string
            // gives no chunks.
            for (var i = 0; i < str.Length; i += maxChunkSize)
                yield return str.Substring(i, Math.Min(maxChunkSize, str.Length - i));
        }
        private static string ChunksToString(string[] chunks)
        {
            // Zero or one chunk is returned without building. The 32767 capacity is only an
            // initial size and grows for longer input.
            if (chunks.Length == 0)
                return "";

            if (chunks.Length == 1)
                return chunks[0];

            var stringBuilder = new StringBuilder(32767);

            foreach (var chunk in chunks)
                stringBuilder.Append(chunk);

            return stringBuilder.ToString();
        }
    }
}
