// Stand-in of the game's console: runs a line by the static method marked with its name.
using System;
using System.Linq;
using System.Reflection;

namespace TaleWorlds.Library.CommandLineFunctionality
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandLineArgumentFunction : Attribute
    {
        public CommandLineArgumentFunction(string name, string groupName)
        {
            this.Name = name;
            this.GroupName = groupName;
        }

        public string Name { get; }

        public string GroupName { get; }
    }

    public static class CommandLineFunctionality
    {
        /// <summary>
        /// Runs "group.name arg arg" with the space-separated arguments. Only assemblies that can
        /// use the attribute are searched, public types or not.
        /// </summary>
        public static string CallFunction(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
            var own = typeof(CommandLineArgumentFunction).Assembly;
            var method = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == own || (!a.IsDynamic && a.GetReferencedAssemblies().Any(n => n.Name == own.GetName().Name)))
                .SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .FirstOrDefault(m => m.GetCustomAttribute<CommandLineArgumentFunction>() is { } f && words.Count > 0 && f.GroupName + "." + f.Name == words[0]);

            return method == null ? "Unknown command: " + line : (string)method.Invoke(null, new object[] { words.Skip(1).ToList() });
        }
    }
}
