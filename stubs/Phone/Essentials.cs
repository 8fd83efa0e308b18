// Stand-in for the phone platform's Essentials services, which plain net10.0 leaves unimplemented:
// preferences in a JSON file and folders inside the phone's data folder, the position the phone was
// given, a fixed display, and a launcher that prints what it was asked to open.
using System.Text.Json;
using Microsoft.Maui.Controls.Internals;

namespace Phone;

class PhonePreferences : IPreferences
{
    readonly string m_file;
    readonly Dictionary<string, string> m_values;

    public PhonePreferences(string file)
    {
        m_file = file;
        m_values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
    }

    static string Key(string key, string sharedName) => sharedName == null ? key : sharedName + "/" + key;

    void Save()
    {
        lock (m_values)
            File.WriteAllText(m_file, JsonSerializer.Serialize(m_values));
    }

    public bool ContainsKey(string key, string sharedName = null)
    {
        lock (m_values)
            return m_values.ContainsKey(Key(key, sharedName));
    }

    public void Remove(string key, string sharedName = null)
    {
        lock (m_values)
            m_values.Remove(Key(key, sharedName));
        Save();
    }

    public void Clear(string sharedName = null)
    {
        lock (m_values)
            foreach (string key in m_values.Keys.Where(k => sharedName == null ? !k.Contains('/') : k.StartsWith(sharedName + "/")).ToList())
                m_values.Remove(key);
        Save();
    }

    /// <summary>
    /// Any value Convert turns into text is kept, where MAUI Preferences throws for types outside
    /// its set of simple ones.
    /// </summary>
    public void Set<T>(string key, T value, string sharedName = null)
    {
        lock (m_values)
        {
            if (value == null)
                m_values.Remove(Key(key, sharedName));
            else
                m_values[Key(key, sharedName)] = value is DateTime dt ? dt.ToBinary().ToString() : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
        Save();
    }

    public T Get<T>(string key, T defaultValue, string sharedName = null)
    {
        string value;
        lock (m_values)
            if (!m_values.TryGetValue(Key(key, sharedName), out value))
                return defaultValue;
        if (typeof(T) == typeof(DateTime))
            return (T)(object)DateTime.FromBinary(long.Parse(value));
        return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), System.Globalization.CultureInfo.InvariantCulture);
    }
}

class PhoneFileSystem : IFileSystem
{
    public PhoneFileSystem(string dataDir)
    {
        AppDataDirectory = Directory.CreateDirectory(Path.Combine(dataDir, "files")).FullName;
        CacheDirectory = Directory.CreateDirectory(Path.Combine(dataDir, "cache")).FullName;
    }

    public string CacheDirectory { get; }
    public string AppDataDirectory { get; }
    /// <summary>
    /// With no app package, opening any packaged file throws at once, not as a faulted task.
    /// </summary>
    public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new FileNotFoundException(filename);
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(false);
}

class PhoneGeolocation : IGeolocation
{
    public Location Position { get; set; }

    public bool IsListeningForeground => false;
    public bool IsEnabled => true;
    public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged { add { } remove { } }
    public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed { add { } remove { } }

    Location Now() => Position == null ? null : new Location(Position.Latitude, Position.Longitude, DateTimeOffset.Now);
    public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Now());
    /// <summary>
    /// Request, timeout and token are ignored and no permission is asked: the answer is the
    /// position given, stamped now, or null.
    /// </summary>
    public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Now());
    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);
    public void StopListeningForeground() { }
}

class PhoneDisplay : IDeviceDisplay
{
    public bool KeepScreenOn { get; set; }
    public DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 2340, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
    public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
}

class PhoneLauncher : ILauncher
{
    readonly Action<string> m_print;
    public PhoneLauncher(Action<string> print) { m_print = print; }

    /// <summary>
    /// Nothing is opened: every address counts as openable, and each open is only printed and
    /// reported a success.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) => Open(uri.ToString());
    public Task<bool> OpenAsync(OpenFileRequest request) => Open(request.File.FullPath);
    public Task<bool> TryOpenAsync(Uri uri) => Open(uri.ToString());

    Task<bool> Open(string what)
    {
        m_print("OPEN " + what);
        return Task.FromResult(true);
    }
}

class PhoneFontSizes : IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small => 12,
        NamedSize.Medium => 16,
        NamedSize.Large => 22,
        NamedSize.Title => 24,
        NamedSize.Header => 14,
        NamedSize.Subtitle => 16,
        NamedSize.Caption => 12,
        _ => 14,
    };
}
