// Stand-in of the game's settlements: a village has no Town; prosperity lives on Town.
using System;
using System.Linq;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.Settlements
{
    public class Settlement
    {
        public Settlement(string id, string name, Town town = null, bool isCastle = false)
        {
            this.Id = id;
            this.Name = new TextObject(name);
            this.Town = town;
            this.IsCastle = town != null && isCastle;
            if (town != null)
            {
                town.Settlement = this;
            }
        }

        public string Id { get; }

        public TextObject Name { get; }

        public Town Town { get; }

        public bool IsTown => this.Town != null && !this.IsCastle;

        public bool IsCastle { get; }

        /// <summary>
        /// This is settable in this stub. In the game IsUnderSiege is read-only and follows whether
        /// a siege event is going on.
        /// </summary>
        public bool IsUnderSiege { get; set; }

        public static Settlement FindFirst(Func<Settlement, bool> predicate) => Campaign.Current.Settlements.FirstOrDefault(predicate);
    }

    public class Town
    {
        public Town(float prosperity, float foodProduction)
        {
            this.Prosperity = prosperity;
            this.FoodProduction = foodProduction;
        }

        public float Prosperity { get; set; }

        /// <summary>Food the town's lands bring in each day, before its people eat.</summary>
        public float FoodProduction { get; set; }

        public Settlement Settlement { get; internal set; }
    }
}
