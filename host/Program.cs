// The start that stands in for the phone platform: launches the app and reads the user's commands, one a line, until quit or the end of input.
using System;

namespace LandeVel.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var phone = Phone.Start(Phone.DefaultDataFolder, Environment.GetEnvironmentVariable("LANDEVEL_API"), args.Length > 0 ? args[0] : null);
            Console.Write(phone.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(line))
                    continue;
                Console.WriteLine("> " + line);
                Console.Write(phone.Do(line));
                if (line.Trim() == "quit")
                    break;
            }
        }
    }
}
