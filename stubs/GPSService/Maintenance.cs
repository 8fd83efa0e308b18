// Stand-in for the app's web service and its customer registration service (see Server.cs).
// This file answers maintenance requests (template_60132) and their authorisations, job sheets and
// signings, each sent as szSQL=<hex record>[:::<TID>szSQL=<hex sub-record>]*:::;;; ; and the
// risk-assessment files.
using System.Text.RegularExpressions;

namespace GPSService;

public partial class Functions
{
    [Plain]
    public string AddMaintenanceEx(Request r) => AddWithSubRecords(r, "template_60132");

    [Plain]
    public string AddAuthorisation(Request r) => AddWithSubRecords(r, "template_60133");

    [Plain]
    public string AddJobSheet(Request r) => AddWithSubRecords(r, "template_60136");

    [Plain]
    public string AddMaintenanceSigning(Request r) => AddWithSubRecords(r, "template_60137");

    // stores the record and its sub-records, whose %%% is the record's new DOC_ID; in an e-mail (60119)
    // it is the request told of: the new one, or the one the record's ...RefId names. Answers the new DOC_ID
    static string AddWithSubRecords(Request r, string table)
    {
        string[] parts = r.P("szSQL").Split(":::");
        string record = Server.Decrypt(parts[0]);
        string id = r.Server.Insert(table, record).ToString();
        Match refId = Regex.Match(record, "RefId:::([^;]*)");
        foreach (string part in parts.Skip(1).Where(p => p.Contains("szSQL=")))
        {
            string tid = part.Substring(0, part.IndexOf("szSQL="));
            string sub = Server.Decrypt(part.Substring(tid.Length + "szSQL=".Length));
            r.Server.Insert("template_" + int.Parse(tid), sub.Replace("%%%", tid == "60119" && refId.Success ? refId.Groups[1].Value : id));
        }
        return id;
    }

    // a risk assessment's file: its content as hex and its path
    public string HomeRAAttachments(Request r) => r.Server.Rows("select hex(CONTENT), PATH from risk_attachments where CARDID=$1", r.P("id"));
}
