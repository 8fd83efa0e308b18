using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MaintenanceLog.Tests;

// Each test runs the app in the phone stand-in with its own data folder; the app keeps static state,
// so tests never run in parallel
public abstract class AppTest : IDisposable
{
    readonly string m_dataDir = Path.Combine(Path.GetTempPath(), "maintenancelog-test-" + Guid.NewGuid().ToString("N"));
    protected Phone.Phone Phone;

    // starts the app, or restarts it on the same phone
    protected void Start(Dictionary<string, string> prefs = null)
    {
        Phone?.Dispose();
        Phone = new Phone.Phone(m_dataDir, prefs);
    }

    protected string Do(params string[] commands) => string.Concat(commands.Select(c => Phone.Do(c)));

    public virtual void Dispose()
    {
        Phone?.Dispose();
        Directory.Delete(m_dataDir, true);
        Assert.Empty(Phone?.Errors ?? new List<string>());
    }
}
