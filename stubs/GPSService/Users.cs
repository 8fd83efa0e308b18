// Stand-in for the app's web service and its customer registration service (see Server.cs).
// This file answers log in: the service version, users with their permission sets, password change.
using System.Xml.Linq;

namespace GPSService;

public partial class Functions
{
    public string GetVersion(Request r) => ";;;" + r.Server.Query("select VERSION from service")[0][0] + ";;;";

    public string W8NFCUsersByName(Request r) => Users(r);

    public string SBUsersByName(Request r) => Users(r);

    // "AllUsers" answers every user; the sets are those of the users answered
    static string Users(Request r)
    {
        string name = r.E("szName");
        List<string[]> users = name == "AllUsers"
            ? r.Server.Query("select ID, NAME, PASSWORD, SETID, DID, Online from users order by NAME")
            : r.Server.Query("select ID, NAME, PASSWORD, SETID, DID, Online from users where lower(NAME)=$1", name);
        XElement root = new XElement("USERS", users.Select(u => new XElement("USER",
            new XAttribute("NAME", u[1]), new XAttribute("PASSWORD", Server.Encrypt(u[2])), new XAttribute("ID", u[0]),
            new XAttribute("SETID", u[3]), new XAttribute("DID", u[4]), new XAttribute("Online", u[5]))));
        HashSet<string> sets = new HashSet<string>(users.SelectMany(u => u[3].Split(',').Select(s => s.Trim())));
        foreach (string set in sets.Where(s => s != ""))
        {
            root.Add(new XElement("SET", new XAttribute("ID", set),
                new XElement("AREA", r.Server.Query("select AREASDESCRIPTION, VALUE from set_areas where SETID=$1 order by AREASDESCRIPTION", set)
                    .Select(a => Permission(a[0], a[1]))),
                new XElement("JOBFUNCTION", r.Server.Query("select j.JOBFUNCTIONNAME, s.VALUE, j.JOBFUNCTIONID from set_jobfunctions s join jobfunctions j on j.JOBFUNCTIONID=s.JOBFUNCTIONID where s.SETID=$1 order by j.JOBFUNCTIONNAME", set)
                    .Select(j => Permission(j[0], j[1], new XAttribute("ID", j[2])))),
                new XElement("PDA", r.Server.Query("select NAME, VALUE from set_pda where SETID=$1 order by NAME", set)
                    .Select(p => Permission(p[0], p[1])))));
        }
        return root.ToString(SaveOptions.DisableFormatting);
    }

    static XElement Permission(string name, string value, params object[] more) =>
        new XElement("PERMISSION", new XAttribute("NAME", name), new XAttribute("VALUE", value), more);

    public string ChangePassword(Request r) =>
        r.Server.Execute("update users set PASSWORD=$1 where ID=$2", r.E("password"), r.E("ID")) == 1 ? "OK" : "Unknown user";
}
