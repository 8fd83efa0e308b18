using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MaintenanceLog.Tests;

// Each test runs the app in the phone stand-in with its own data folder, and the server stand-in on
// 127.0.0.1 with a fresh database of the sample data; the app keeps static state, so tests never run
// in parallel
public abstract class AppTest : IDisposable
{
    readonly string m_dataDir = Path.Combine(Path.GetTempPath(), "maintenancelog-test-" + Guid.NewGuid().ToString("N"));
    protected Phone.Phone Phone;
    protected GPSService.Server Server;

    // the sample data and then sql
    protected void StartServer(string sql = null)
    {
        Server = GPSService.Server.Start("http://127.0.0.1:0", null, Path.Combine(AppContext.BaseDirectory, "sample.sql"));
        if (sql != null)
            Server.Execute(sql);
    }

    // starts the app, or restarts it on the same phone; pointed at the server when there is one
    protected void Start(Dictionary<string, string> prefs = null)
    {
        Phone?.Dispose();
        prefs ??= new Dictionary<string, string>();
        if (Server != null)
        {
            prefs.TryAdd("IPAddress", Server.Address);
            prefs.TryAdd("RegistrationServer", Server.Address);
        }
        Phone = new Phone.Phone(m_dataDir, prefs);
    }

    // the sample user logs in; answers the screen then
    protected string LogIn(string password = "Sample1234") => Do("tap Login", "type tbName jsmith", "type tbPassword " + password, "enter");

    protected string Do(params string[] commands) => string.Concat(commands.Select(c => Phone.Do(c)));

    public virtual void Dispose()
    {
        Phone?.Dispose();
        Server?.Dispose();
        Directory.Delete(m_dataDir, true);
        Assert.Empty(Phone?.Errors ?? new List<string>());
    }
}
