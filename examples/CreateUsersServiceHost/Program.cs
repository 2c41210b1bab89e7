// Does IIS's part, which cannot be had here: opens a WCF ServiceHost for CreateUsersService with
// BasicHttpBinding on the URL given as the argument; the service's settings are in App.config.
using System;
using System.ServiceModel;
using FenlaVio.ProjectCost.CreateUsers;

namespace CreateUsersServiceHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: CreateUsersServiceHost.exe <url>");
                return 2;
            }

            using (var host = new ServiceHost(typeof(CreateUsersService), new Uri(args[0])))
            {
                host.AddServiceEndpoint(typeof(ICreateUsersService), new BasicHttpBinding(), string.Empty);
                host.Open();
                Console.WriteLine("CreateUsersService listening on " + args[0]);
                Console.ReadLine();
            }

            return 0;
        }
    }
}
