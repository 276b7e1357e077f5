// Stand-in for the management server process (which commands agents on other machines): hosts BpaService on loopback.
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using BelveNex.Communications.Client;

namespace BpaServer
{
    public static class BpaHost
    {
        public static string Address(int Port)
        {
            return "net.tcp://127.0.0.1:" + Port + "/BPAManagementServer";
        }

        /// <summary>The seed file beside the stand-in's assembly (its original place when a test runner shadow-copies it).</summary>
        public static string SeedPath
        {
            get
            {
                string[] places = { typeof(BpaHost).Assembly.Location, new Uri(typeof(BpaHost).Assembly.CodeBase).LocalPath, AppDomain.CurrentDomain.BaseDirectory + "x" };
                return places.Select(p => Path.Combine(Path.GetDirectoryName(p), "seed.xml")).FirstOrDefault(File.Exists) ?? "seed.xml";
            }
        }

        /// <summary>Hosts a new service on the port with the seed and the users given as name/password pairs; Close() stops it.</summary>
        public static ServiceHost Start(int Port, params string[] Users)
        {
            ServiceHost host = new ServiceHost(new BpaService(BpaStore.Load(SeedPath, Users)));
            host.AddServiceEndpoint(typeof(IBPAManagementServer), BPAManagementServerProxy.CreateBinding(), Address(Port));
            host.Open();
            return host;
        }

        /// <summary>BpaServer &lt;port&gt; &lt;username&gt; &lt;password&gt; [...]: serves until standard input closes.</summary>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 3 || args.Length % 2 == 0 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: BpaServer <port> <username> <password> [<username> <password> ...]");
                return 2;
            }
            string[] users = new string[args.Length - 1];
            Array.Copy(args, 1, users, 0, users.Length);
            ServiceHost host = Start(port, users);
            Console.WriteLine("BpaServer listening on " + Address(port));
            while (Console.In.ReadLine() != null)
            {
            }
            host.Close();
            return 0;
        }
    }
}
