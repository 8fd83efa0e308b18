// Stand-in for the app's remote web service (GPSService/Service1.asmx) and its customer registration
// service (RegistrationService/Customer.asmx), which can't be had here: a small working replacement on
// ASP.NET Core and SQLite. It answers in the ASMX envelope, speaks the app's AES encoding, runs the
// SQL the app sends, stores what the app saves and builds every reply from its database.
// This file is its host: each call goes to the Functions method of its name, over one SQLite database.
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;

namespace GPSService;

// a function whose reply the app does not decrypt
[AttributeUsage(AttributeTargets.Method)]
public class PlainAttribute : Attribute { }

public class Server : IDisposable
{
    static readonly byte[] s_key = Encoding.UTF8.GetBytes("YOUR-32-CHARACTER-AES-KEY-HERE!!");
    readonly WebApplication m_web;
    readonly SqliteConnection m_db;

    // host:port the service answers on
    public string Address { get; }

    Server(WebApplication web, SqliteConnection db)
    {
        m_web = web;
        m_db = db;
        Address = new Uri(web.Urls.First()).Authority;
    }

    // urls: where to listen (port 0 takes a free one); db: SQLite file, or null for memory;
    // seed: SQL run once on a new database
    public static Server Start(string urls, string db, string seed)
    {
        bool isNew = db == null || !File.Exists(db);
        SqliteConnection connection = new SqliteConnection("Data Source=" + (db ?? ":memory:"));
        connection.Open();
        Execute(connection, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
        if (isNew && seed != null)
            Execute(connection, File.ReadAllText(seed));

        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(urls);
        builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = null);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        WebApplication web = builder.Build();
        Server server = null;
        web.MapPost("/GPSService/Service1.asmx/{name}", (HttpContext context, string name) =>
            server.Answer(context, name.EndsWith("IncludeProject") ? name.Substring(0, name.Length - "IncludeProject".Length) : name));
        web.MapPost("/RegistrationService/Customer.asmx/{name}", (HttpContext context, string name) => server.Answer(context, name));
        web.StartAsync().GetAwaiter().GetResult();
        server = new Server(web, connection);
        return server;
    }

    static void Execute(SqliteConnection connection, string sql)
    {
        using SqliteCommand command = new SqliteCommand(sql, connection);
        command.ExecuteNonQuery();
    }

    async Task<IResult> Answer(HttpContext context, string name)
    {
        MethodInfo function = typeof(Functions).GetMethod(name, new[] { typeof(Request) });
        if (function == null)
            return Results.NotFound();
        string body = await new StreamReader(context.Request.Body, Encoding.ASCII).ReadToEndAsync();
        Request request = new Request(this, body, context.Request.Host.Value);
        string reply;
        lock (m_db)
            reply = (string)function.Invoke(new Functions(), new object[] { request });
        if (function.GetCustomAttribute<PlainAttribute>() == null)
            reply = Encrypt(reply);
        return Results.Text("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<string xmlns=\"http://tempuri.org/\">;;;" + reply + ";;;</string>", "text/xml; charset=utf-8");
    }

    // as the app decrypts: UTF-8, padded with NULs to whole blocks, AES-256-ECB, upper-case hex
    public static string Encrypt(string text)
    {
        byte[] data = Encoding.UTF8.GetBytes(text);
        Array.Resize(ref data, (data.Length + 15) / 16 * 16);
        using Aes aes = Aes.Create();
        aes.Key = s_key;
        return Convert.ToHexString(aes.EncryptEcb(data, PaddingMode.None));
    }

    // as the app encrypts: one byte a character, padded with NULs
    public static string Decrypt(string hex)
    {
        using Aes aes = Aes.Create();
        aes.Key = s_key;
        byte[] data = aes.DecryptEcb(Convert.FromHexString(hex), PaddingMode.None);
        int length = data.Length;
        while (length > 0 && data[length - 1] == 0)
            length--;
        return Encoding.Latin1.GetString(data, 0, length);
    }

    SqliteCommand Command(string sql, object[] args)
    {
        SqliteCommand command = new SqliteCommand(sql, m_db);
        for (int i = 0; i < args.Length; i++)
            command.Parameters.AddWithValue("$" + (i + 1), args[i] ?? DBNull.Value);
        return command;
    }

    // rows of a query, NULL as ""; $1, $2, ... in sql take args
    public List<string[]> Query(string sql, params object[] args)
    {
        using SqliteCommand command = Command(sql, args);
        using SqliteDataReader reader = command.ExecuteReader();
        List<string[]> rows = new List<string[]>();
        while (reader.Read())
        {
            string[] row = new string[reader.FieldCount];
            for (int i = 0; i < row.Length; i++)
                row[i] = reader.IsDBNull(i) ? "" : Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture);
            rows.Add(row);
        }
        return rows;
    }

    // a query's rows as the app reads them: columns split by ":::", each row ended by ";;;"
    public string Rows(string sql, params object[] args) => string.Concat(Query(sql, args).Select(r => string.Join(":::", r) + ";;;"));

    public int Execute(string sql, params object[] args)
    {
        using SqliteCommand command = Command(sql, args);
        return command.ExecuteNonQuery();
    }

    // stores a record list "Col:::Val;;;..." in a table and answers its new DOC_ID
    public long Insert(string table, string record)
    {
        HashSet<string> known = new HashSet<string>(Query("select name from pragma_table_info($1)", table).Select(r => r[0]), StringComparer.OrdinalIgnoreCase);
        if (known.Count == 0)
            throw new ArgumentException("no table " + table);
        List<string> columns = new List<string>();
        List<object> values = new List<object>();
        foreach (string pair in record.Split(";;;", StringSplitOptions.RemoveEmptyEntries))
        {
            int split = pair.IndexOf(":::");
            string column = split < 0 ? pair : pair.Substring(0, split);
            if (!known.Contains(column))
                throw new ArgumentException("no column " + column + " in " + table);
            columns.Add(column);
            values.Add(split < 0 ? "" : pair.Substring(split + 3));
        }
        Execute("insert into " + table + " (" + string.Join(", ", columns) + ") values (" + string.Join(", ", columns.Select((c, i) => "$" + (i + 1))) + ")", values.ToArray());
        return LastId();
    }

    // the DOC_ID (rowid) of the row inserted last
    public long LastId() => long.Parse(Query("select last_insert_rowid()")[0][0]);

    public void WaitForShutdown() => m_web.WaitForShutdown();

    public void Dispose()
    {
        m_web.StopAsync().GetAwaiter().GetResult();
        m_db.Dispose();
    }
}

// one call: its form values (not URL-encoded: split on & and the first =), the server, the host asked
public class Request
{
    readonly Dictionary<string, string> m_values = new Dictionary<string, string>();

    public Server Server { get; }
    public string Host { get; }

    public Request(Server server, string body, string host)
    {
        Server = server;
        Host = host;
        foreach (string pair in body.Split('&'))
        {
            int eq = pair.IndexOf('=');
            if (eq > 0)
                m_values[pair.Substring(0, eq)] = pair.Substring(eq + 1);
        }
    }

    public bool Has(string name) => m_values.ContainsKey(name);

    // a plain value
    public string P(string name) => m_values.TryGetValue(name, out string value) ? value : "";

    // an encrypted value
    public string E(string name) => Has(name) ? Server.Decrypt(P(name)) : "";
}

public partial class Functions
{
}
