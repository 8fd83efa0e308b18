// Stand-in for the app's web service and its customer registration service (see Server.cs).
// This file answers the app's own SQL: reads run as they are, record lists stored in the template
// table named.
namespace GPSService;

public partial class Functions
{
    public string GetSQLData(Request r) => r.Server.Rows(r.E("szSQL"));

    [Plain]
    public string AddSQLData(Request r) => r.Server.Insert("template_" + int.Parse(r.P("TID")), r.E("szSQL")).ToString();
}
