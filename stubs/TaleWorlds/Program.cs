// Stand-in of the game's launcher: loads a module through its SubModule.xml, starts a campaign on a
// few fixed settlements, passes days, takes console lines from standard input, saves and loads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library.CommandLineFunctionality;
using TaleWorlds.MountAndBlade;

namespace TaleWorlds.Launcher
{
    public static class Program
    {
        private static readonly List<MBSubModuleBase> SubModules = new List<MBSubModuleBase>();
        private static Func<List<Settlement>> _settlements = DefaultSettlements;

        public static void Main(string[] args)
        {
            LoadModule(args.Length > 0 ? args[0] : ".");
            StartCampaign(DefaultSettlements);
            string line;
            // Commands come from standard input here, one per line; the game takes them from its
            // in-game developer console.
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                {
                    Console.WriteLine("> " + line);
                    Console.WriteLine(CommandLineFunctionality.CallFunction(line));
                }
            }
        }

        public static List<Settlement> DefaultSettlements() => new List<Settlement>
        {
            new Settlement("town_1", "Sunny Vale", new Town(3000, 60)),
            new Settlement("town_2", "Riverford", new Town(2000, 80)),
            new Settlement("castle_1", "Stonehold", new Town(1000, 30), isCastle: true),
            new Settlement("town_3", "Ashgate", new Town(2500, 40)) { IsUnderSiege = true },
            new Settlement("village_1", "Millbrook"),
        };

        /// <summary>Creates the module's SubModules once for the whole process, as the game does.</summary>
        public static void LoadModule(string folder)
        {
            if (SubModules.Count > 0)
            {
                return;
            }

            folder = Path.GetFullPath(folder);
            foreach (var subModule in XDocument.Load(Path.Combine(folder, "SubModule.xml")).Descendants("SubModule"))
            {
                var assembly = Assembly.LoadFrom(Path.Combine(folder, subModule.Element("DLLName").Attribute("value").Value));
                var type = assembly.GetType(subModule.Element("SubModuleClassType").Attribute("value").Value, true);
                SubModules.Add((MBSubModuleBase)Activator.CreateInstance(type));
            }
        }

        /// <summary>
        /// Starts a game as the game does: OnGameStart, the behaviors' events, what a load restores,
        /// then OnGameInitializationFinished.
        /// </summary>
        public static CampaignGameStarter StartGame(GameType gameType, Action<Campaign> load = null)
        {
            var game = new Game(gameType);
            var starter = new CampaignGameStarter();
            Campaign.Current = gameType as Campaign;
            SubModules.ForEach(subModule => subModule.OnGameStart(game, starter));
            if (Campaign.Current != null)
            {
                Campaign.Current.Behaviors.AddRange(starter.Behaviors);
                starter.Behaviors.ForEach(behavior => behavior.RegisterEvents());
                load?.Invoke(Campaign.Current);
            }

            SubModules.ForEach(subModule => subModule.OnGameInitializationFinished(game));
            return starter;
        }

        /// <summary>Starts a new campaign; a load later starts on the same settlements.</summary>
        public static void StartCampaign(Func<List<Settlement>> settlements)
        {
            _settlements = settlements;
            StartGame(new Campaign(settlements()));
        }

        [CommandLineArgumentFunction("pass_days", "campaign")]
        public static string PassDays(List<string> strings)
        {
            if (Campaign.Current == null || strings.Count != 1 || !int.TryParse(strings[0], out var days))
            {
                return "Format is \"campaign.pass_days [Days]\" in a campaign.";
            }

            var changes = new Dictionary<Settlement, ExplainedNumber>();
            for (var day = 0; day < days; day++)
            {
                Campaign.Current.Settlements.ForEach(CampaignEvents.DailyTickSettlementEvent.Invoke);
                foreach (var settlement in Campaign.Current.Settlements.Where(x => x.Town != null))
                {
                    changes[settlement] = Campaign.Current.Models.SettlementProsperityModel.CalculateProsperityChange(settlement.Town);
                    settlement.Town.Prosperity += changes[settlement].ResultNumber;
                }
            }

            return string.Join(Environment.NewLine, changes.Select(change => change.Key.Name + ": prosperity " + change.Key.Town.Prosperity
                + " (" + string.Join(", ", change.Value.Lines.Select(x => x.Name + " " + x.Value.ToString("+0.##;-0.##;0"))) + ")"));
        }

        [CommandLineArgumentFunction("save", "campaign")]
        public static string Save(List<string> strings)
        {
            if (Campaign.Current == null || strings.Count != 1)
            {
                return "Format is \"campaign.save [File]\" in a campaign.";
            }

            var behaviors = Campaign.Current.Behaviors.ToDictionary(behavior => behavior.GetType().FullName, behavior =>
            {
                var dataStore = new DataStore(null);
                behavior.SyncData(dataStore);
                return dataStore.Values;
            });
            var prosperity = Campaign.Current.Settlements.Where(x => x.Town != null).ToDictionary(x => x.Id, x => x.Town.Prosperity);
            // The save is a JSON file of each behavior's values and each town's prosperity; the
            // game writes its own save format, which holds far more.
            File.WriteAllText(strings[0], JsonSerializer.Serialize(new SaveFile(behaviors, prosperity)));
            return "Saved to " + strings[0];
        }

        [CommandLineArgumentFunction("load", "campaign")]
        public static string Load(List<string> strings)
        {
            if (strings.Count != 1 || !File.Exists(strings[0]))
            {
                return "Format is \"campaign.load [File]\" with a saved file.";
            }

            var save = JsonSerializer.Deserialize<SaveFile>(File.ReadAllText(strings[0]));
            StartGame(new Campaign(_settlements()), campaign =>
            {
                campaign.Behaviors.ForEach(behavior => behavior.SyncData(new DataStore(save.Behaviors.GetValueOrDefault(behavior.GetType().FullName) ?? new Dictionary<string, JsonElement>())));
                campaign.Settlements.Where(x => save.Prosperity.ContainsKey(x.Id)).ToList().ForEach(x => x.Town.Prosperity = save.Prosperity[x.Id]);
            });
            return "Loaded " + strings[0];
        }

        private record SaveFile(Dictionary<string, Dictionary<string, JsonElement>> Behaviors, Dictionary<string, float> Prosperity);

        /// <summary>Saves when made without values, otherwise loads from them.</summary>
        private class DataStore : IDataStore
        {
            public DataStore(Dictionary<string, JsonElement> values)
            {
                this.IsLoading = values != null;
                this.Values = values ?? new Dictionary<string, JsonElement>();
            }

            public Dictionary<string, JsonElement> Values { get; }

            public bool IsSaving => !this.IsLoading;

            public bool IsLoading { get; }

            public bool SyncData<T>(string key, ref T data)
            {
                if (this.IsSaving)
                {
                    this.Values[key] = JsonSerializer.SerializeToElement(data);
                    return true;
                }

                if (!this.Values.TryGetValue(key, out var value))
                {
                    return false;
                }

                data = value.Deserialize<T>();
                return true;
            }
        }
    }
}
