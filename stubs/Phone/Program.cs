// Console of the phone stand-in: starts the app and reads commands, one a line (see the README: show, tap,
// doubletap, type, enter, pick, toggle, date, time, tab, back, answer, scan, photo, gps, wait, quit).
namespace Phone;

static class Program
{
    static void Main(string[] args)
    {
        Dictionary<string, string> prefs = new Dictionary<string, string>();
        string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MaintenanceLogPhone");
        string gps = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--pref":
                    int eq = args[i + 1].IndexOf('=');
                    prefs[args[i + 1].Substring(0, eq)] = args[i + 1].Substring(eq + 1);
                    break;
                case "--data":
                    dataDir = args[i + 1];
                    break;
                case "--gps":
                    gps = args[i + 1];
                    break;
            }
        }
        using Phone phone = new Phone(dataDir, prefs, gps) { Echo = true };
        Console.Write(phone.Screen());
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            if (line.Trim() != "")
                phone.Do(line);
        }
    }
}
