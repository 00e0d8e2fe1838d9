// Stand-in for the Display Service server and its station viewers, for running and testing the
// proxy on one machine: hosts the service on this machine and takes, on its console, the commands
// an operator at a viewer would give.

#region Using Directives

using System;
using System.IO;

#endregion Using Directives

namespace Cyretix.As.Oib.DisplayService.Stub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 1406;
            var service = new DisplayServiceStub(File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "viewers.txt")));
            var host = service.Open(port);
            Console.WriteLine("Display Service stand-in listening at {0}", host.Description.Endpoints[0].Address);
            Console.WriteLine("Commands: confirm <messageGuid> <answer> | ping | quit");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(new[] {' '}, 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                if (words[0] == "quit")
                {
                    break;
                }

                if (words[0] == "ping")
                {
                    foreach (var answer in service.PingClients())
                    {
                        Console.WriteLine("client {0}: process id {1}", answer.Key, answer.Value);
                    }
                }
                else if (words[0] == "confirm" && words.Length == 3)
                {
                    Console.WriteLine(service.Confirm(words[1], words[2]));
                }
                else
                {
                    Console.WriteLine("Commands: confirm <messageGuid> <answer> | ping | quit");
                }
            }

            host.Close();
            return 0;
        }
    }
}
