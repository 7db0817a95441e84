/*
 * Checks the StopStarvingYourselves module only from outside. Each test passes days, saves or
 * loads through the launcher's campaign commands, then reads either the module's ssy command
 * answers or the Avoid Starvation line that the patched prosperity model adds. As the asserts
 * show, the target prosperity is the daily food record from the last 90 days times 40, minus the
 * food surplus target times 40. A correction starts after ten days, and a new campaign starts with
 * a correction rate of 1 and a surplus target of 10.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Launcher;
using Xunit;

namespace StopStarvingYourselves.Tests
{
    /// <summary>
    /// Each test loads the module through the launcher, as the game does, and starts a campaign on
    /// its own settlements. Campaign.Current is one for the process, so the tests run one by one.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// This is the answer of every ssy command while Campaign.Current is null.
        /// </summary>
        private const string NoCampaign = "No campaign found, are you in the right game mode?";

        /// <summary>
        /// xUnit makes a new instance for each test, so the settlements are fresh. Production 30
        /// against the 25 that 1000 prosperity eats gives a daily change of +5 and a target of 30 *
        /// 40 - 10 * 40 = 800.
        /// </summary>
        private readonly Settlement _town = new Settlement("town_a", "Green Hill", new Town(1000, 30));
        /// <summary>
        /// A town under siege gets no record, so its target stays at 0 - 10 * 40 = -400.
        /// </summary>
        private readonly Settlement _besieged = new Settlement("town_b", "Siege Town", new Town(1000, 30)) { IsUnderSiege = true };
        private readonly Settlement _village = new Settlement("village_a", "Hamlet");

        public JobTests()
        {
            // LoadModule returns at once after its first call, so every test shares SubModules
            // built from the output folder, which must hold SubModule.xml and the module's DLL.
            Program.LoadModule(AppContext.BaseDirectory);
            // The launcher keeps this lambda, so campaign.load builds its new campaign on these
            // same objects and the fields still show what the campaign uses.
            Program.StartCampaign(() => new List<Settlement> { this._town, this._besieged, this._village });
        }

        /// <summary>
        /// A line runs as if typed at the console: the first word picks the command and the other
        /// space-separated words are its arguments.
        /// </summary>
        private static string Run(string line) => TaleWorlds.Library.CommandLineFunctionality.CommandLineFunctionality.CallFunction(line);

        /// <summary>
        /// Asks the model directly, so no day passes and prosperity is not changed.
        /// </summary>
        private List<(string Name, float Value)> Starvation() => Campaign.Current.Models.SettlementProsperityModel
            .CalculateProsperityChange(this._town.Town).Lines.Where(x => x.Name == "Avoid Starvation").ToList();

        [Fact]
        public void StartAddsTheBehaviorToCampaignsOnlyAndPatchesOnce()
        {
            // Together with the load below, the game starts twice more after the constructor's
            // start. A single Avoid Starvation line after ten days shows that the module's line
            // was added only once.
            Program.StartCampaign(() => new List<Settlement> { this._town });
            Run("campaign.save start.json");
            Run("campaign.load start.json");
            Run("campaign.pass_days 10");
            Assert.Single(this.Starvation());

            // A GameType that is not a Campaign sets Campaign.Current to null and gets no
            // behaviors.
            Assert.Empty(Program.StartGame(new GameType()).Behaviors);
            Assert.Equal(NoCampaign, Run("ssy.get_target_prosperity Green Hill"));
            Assert.Equal(NoCampaign, Run("ssy.set_correction_rate 5"));
            Assert.Equal(NoCampaign, Run("ssy.set_food_surplus_target 5"));
        }

        [Fact]
        public void DailyRecordAddsBackWhatProsperityEatsForTownsAndCastlesNotUnderSiege()
        {
            // 1000 prosperity eats 25 of the 20 produced: a change of -5, stored as 20, target 20 * 40 - 10 * 40.
            this._town.Town.FoodProduction = 20;
            Run("campaign.pass_days 1");
            Assert.Equal("Target Prosperity of Green Hill is 400", Run("ssy.get_target_prosperity Green Hill"));
            Assert.Equal("Target Prosperity of Siege Town is -400", Run("ssy.get_target_prosperity Siege Town"));
            Assert.Equal("Target Prosperity of Hamlet is -400", Run("ssy.get_target_prosperity Hamlet"));

            // Only the last 90 days count.
            Run("campaign.pass_days 9");
            // With 9 more days at 20, then 90 at 60, only the days at 60 are left, so the target
            // is 60 * 40 - 400 = 2000. Prosperity moves meanwhile, but the record adds back what
            // prosperity eats.
            this._town.Town.FoodProduction = 60;
            Run("campaign.pass_days 90");
            Assert.Equal("Target Prosperity of Green Hill is 2000", Run("ssy.get_target_prosperity Green Hill"));
            Assert.Equal("Food Surplus Target changed from 10 to 0", Run("ssy.set_food_surplus_target 0"));
            // With a surplus target of 0 nothing is subtracted: 60 * 40 = 2400.
            Assert.Equal("Target Prosperity of Green Hill is 2400", Run("ssy.get_target_prosperity Green Hill"));
        }

        [Fact]
        public void CorrectionStartsAfterTenDaysAndPullsDownOnlyWhatIsOverTarget()
        {
            // Target 800; the food surplus grows prosperity by 1 a day until the 10th day, then the
            // correction of 1 and the cancelled growth leave -1.
            Run("campaign.pass_days 9");
            Assert.Empty(this.Starvation());
            Run("campaign.pass_days 1");
            // 1000 plus 9 days of +1, then -1 on day 10, gives 1008.
            Assert.Equal(1008, this._town.Town.Prosperity);

            this._town.Town.Prosperity = 1000;
            // At 1000 the food change is +5, so the growth of +1 is cancelled by -1 and the
            // correction adds -1, giving -2.
            Assert.Equal(-2, this.Starvation().Single().Value);
            Assert.Equal("Correction Rate changed from 1 to 5", Run("ssy.set_correction_rate 5"));
            this._town.Town.Prosperity = 802;
            // The rate is 5, but 802 is only 2 over the target, so the line is -1 for the growth
            // plus -2.
            Assert.Equal(-3, this.Starvation().Single().Value);
            this._town.Town.Prosperity = 800;
            // At the target no line is added, not even to cancel growth.
            Assert.Empty(this.Starvation());

            // A rate of 0 only holds prosperity over target from growing.
            Run("ssy.set_correction_rate 0");
            this._town.Town.Prosperity = 1000;
            Assert.Equal(-1, this.Starvation().Single().Value);
        }

        [Fact]
        public void SaveAndLoadBringBackTheHistoryInChunksAndBothSettings()
        {
            // Forty towns, each producing 1/3 more food than its index, build a large history over
            // 90 days.
            var towns = Enumerable.Range(0, 40).Select(i => new Settlement("town_" + i, "Town " + i, new Town(1000, 1 / 3f + i))).ToList();
            Program.StartCampaign(() => towns);
            Run("campaign.pass_days 90");
            Run("ssy.set_correction_rate 5");
            Run("ssy.set_food_surplus_target 0");
            var target = Run("ssy.get_target_prosperity Town 39");
            Run("campaign.save history.json");
            var saved = JsonDocument.Parse(File.ReadAllText("history.json")).RootElement.GetProperty("Behaviors");
            // The save holds exactly one behavior, and its foodChangeHistory is written as two
            // array elements.
            Assert.Equal(2, saved.EnumerateObject().Single().Value.GetProperty("foodChangeHistory").GetArrayLength());

            Run("campaign.load history.json");
            Assert.Equal(target, Run("ssy.get_target_prosperity Town 39"));
            // The "from" values show that both settings, 5 and 0, came back from the save.
            Assert.Equal("Correction Rate changed from 5 to 1", Run("ssy.set_correction_rate 1"));
            Assert.Equal("Food Surplus Target changed from 0 to 10", Run("ssy.set_food_surplus_target 10"));

            // A save with no behavior data and no prosperity still loads.
            File.WriteAllText("old.json", "{\"Behaviors\":{},\"Prosperity\":{}}");
            Run("campaign.load old.json");
            // Without saved data the history is empty and the settings answer from 1 and 10, the
            // start values.
            Assert.Equal("Target Prosperity of Town 39 is -400", Run("ssy.get_target_prosperity Town 39"));
            Assert.Equal("Correction Rate changed from 1 to 2", Run("ssy.set_correction_rate 2"));
            Assert.Equal("Food Surplus Target changed from 10 to 0", Run("ssy.set_food_surplus_target 0"));
        }

        [Fact]
        public void GetTargetProsperityFindsTwoWordNamesInAnyCaseAndExplainsBadInput()
        {
            // The name is matched in any case and echoed as typed. Its two words arrive as two
            // arguments.
            Assert.Equal("Target Prosperity of green HILL is -400", Run("ssy.get_target_prosperity green HILL"));
            Assert.Equal("Settlement is not found: Nowhere", Run("ssy.get_target_prosperity Nowhere"));
            var format = "Format is \"ssy.get_target_prosperity [SettlementName]\".";
            Assert.Equal(format, Run("ssy.get_target_prosperity"));
            Assert.Equal(format, Run("ssy.get_target_prosperity a b c"));
            // Help as the first word gives the format whether or not another word follows it.
            Assert.Equal(format, Run("ssy.get_target_prosperity help"));
            Assert.Equal(format, Run("ssy.get_target_prosperity help me"));
        }

        [Theory]
        [InlineData("ssy.set_correction_rate")]
        [InlineData("ssy.set_food_surplus_target")]
        public void SettingsCommandsExplainBadInput(string command)
        {
            var format = "Format is \"" + command + " [Value]\".";
            Assert.Equal(format, Run(command));
            Assert.Equal(format, Run(command + " help"));
            // Text that is not a number gets a different message from a number out of range, and
            // both 101 and -1 are out of range.
            Assert.Equal("Value must be a positive integer", Run(command + " abc"));
            Assert.Equal("Value must be an integer between 0 and 100", Run(command + " 101"));
            Assert.Equal("Value must be an integer between 0 and 100", Run(command + " -1"));
        }

        [Fact]
        public void CommandsAnswerWithAnErrorWhereTheBehaviorIsMissing()
        {
            // Without the module's behavior, all three commands answer with the same generic
            // error.
            Campaign.Current.Behaviors.Clear();
            Assert.Equal("An unexpected error occurred", Run("ssy.get_target_prosperity Green Hill"));
            Assert.Equal("An unexpected error occurred", Run("ssy.set_correction_rate 5"));
            Assert.Equal("An unexpected error occurred", Run("ssy.set_food_surplus_target 5"));
        }
    }
}
