// Stand-in for the app's web service and its customer registration service (see Server.cs).
// This file is its command line: it starts the server on --urls with --db and --seed and runs until stopped.
namespace GPSService;

static class Program
{
    // --urls URLS (default http://127.0.0.1:5080), --db FILE (default: in memory), --seed FILE (run on a new database)
    static void Main(string[] args)
    {
        string urls = "http://127.0.0.1:5080", db = null, seed = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--urls":
                    urls = args[i + 1];
                    break;
                case "--db":
                    db = args[i + 1];
                    break;
                case "--seed":
                    seed = args[i + 1];
                    break;
            }
        }
        using Server server = Server.Start(urls, db, seed);
        Console.WriteLine("GPSService listening on " + server.Address);
        server.WaitForShutdown();
    }
}
