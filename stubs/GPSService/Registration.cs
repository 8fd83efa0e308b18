// Stand-in for the app's web service and its customer registration service (see Server.cs).
// This file answers for the customer registration service: a customer code answers the app's settings row.
namespace GPSService;

public partial class Functions
{
    [Plain]
    public string GetTabletSetupEx(Request r)
    {
        List<string[]> rows = r.Server.Query("select SERVER, PROJECT, TIMEOUT, NAME, COLOUR, LOGO, PIN, FRONTIMAGE, FRONTTEXT, TEXTCOLOUR, MAINTENANCE, INSPECT, ESTIMATE, ACTION, CLOCKING, ROTA, AUTHORISE from customers where ID=$1", r.P("ID"));
        if (rows.Count == 0)
            return "";
        string[] c = rows[0];
        string[] columns = new string[39];
        Array.Fill(columns, "");
        // an empty server is this service itself
        columns[0] = c[0] == "" ? r.Host : c[0];
        (columns[1], columns[2], columns[4], columns[5], columns[6], columns[10], columns[14], columns[15], columns[22]) = (c[1], c[2], c[3], c[4], c[5], c[6], c[7], c[8], c[9]);
        (columns[31], columns[32], columns[33], columns[34], columns[35], columns[37], columns[38]) = (c[10], c[11], c[12], c[13], c[14], c[15], c[16]);
        return string.Join(":::", columns);
    }
}
