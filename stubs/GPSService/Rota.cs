// Stand-in for the app's web service and its customer registration service (see Server.cs).
// This file answers the rota: the work groups, sites and shifts to choose from, a day's roster to
// edit, copy, authorise and report.
using System.Xml.Linq;

namespace GPSService;

public partial class Functions
{
    // the roster rows of a day ($1): id, employee, "site - work group" or "***absence******", shift, site, work group, absence
    // reason, start and end slot, authorised, seen, authorised start and end, notes, rostering user, employee name, absence
    const string Roster = "select r.DOC_ID, r.EMPLOYEEID, case when r.ABSENCEID is null then s.CAREROOMSNAME || ' - ' || j.JOBFUNCTIONNAME " +
        "else '***' || a.ABSENCENAME || '******' end, h.SHIFTNAME, r.SITEID, r.JOBID, r.ABSENCEREASON, r.STTIME, r.ENTIME, r.AUTHORISED, r.SEEN, " +
        "r.STAUTHORISE, r.ENAUTHORISE, r.NOTES, r.LASTUSER, e.CARERSSurname || ', ' || e.CARERSFirstName, r.ABSENCEID from rota r " +
        "join template_1006 e on e.DOC_ID=r.EMPLOYEEID left join template_1005 s on s.DOC_ID=r.SITEID left join jobfunctions j on j.JOBFUNCTIONID=r.JOBID " +
        "left join rota_shifts h on h.SHIFTID=r.SHIFTID left join rota_absences a on a.ABSENCEID=r.ABSENCEID where r.DATE=$1 ";

    public string RotaSelectData(Request r) => new XElement("ROTASELECT",
        new XElement("JOBFUNCTIONS", r.Server.Query("select JOBFUNCTIONID, JOBFUNCTIONNAME from jobfunctions order by JOBFUNCTIONNAME")
            .Select(j => new XElement("JOBFUNCTION", new XAttribute("JOBFUNCTIONID", j[0]), new XAttribute("JOBFUNCTIONNAME", j[1])))),
        new XElement("SITES", r.Server.Query("select DOC_ID, CAREROOMSNAME from template_1005 where CAREROOMSFORMERRESIDENT<>1 and DOC_ID>0 order by CAREROOMSNAME")
            .Select(s => new XElement("SITE", new XAttribute("SITEID", s[0]), new XAttribute("SITENAME", s[1])))),
        new XElement("SHIFTS", r.Server.Query("select SHIFTID, SHIFTNAME from rota_shifts order by STTIME, SHIFTNAME")
            .Select(s => new XElement("SHIFT", new XAttribute("SHIFTID", s[0]), new XAttribute("SHIFTNAME", s[1]))))).ToString(SaveOptions.DisableFormatting);

    public string RotaDisplayData(Request r) => RotaDisplay(r.Server, XElement.Parse(r.E("data")));

    // each changed employee: the rows listed go, but for a shift elsewhere that a split keeps; then an absence, or the current
    // shift at each site and work group given that has none
    public string RotaChangeData(Request r)
    {
        XElement setup = XElement.Parse(r.E("data"));
        string user = (string)setup.Element("LASTUSER");
        foreach (XElement shift in setup.Element("MODIFY").Elements("SHIFT"))
        {
            string employee = (string)shift.Attribute("EMPLOYEEID"), date = ((string)shift.Attribute("DATE")).Substring(0, 10);
            bool delete = (string)shift.Attribute("DELETE") == "1", absence = (string)shift.Attribute("ABSENCE") != "";
            List<string> keep = new List<string>();
            List<XElement> add = new List<XElement>();
            foreach (XElement pair in shift.Elements("SITEJOBID").Where(p => !delete && !absence))
            {
                List<string[]> kept = (string)pair.Element("SITEID") == (string)setup.Element("SITEID") && (string)pair.Element("JOBID") == (string)setup.Element("JOBID")
                    ? new List<string[]>() : r.Server.Query("select DOC_ID from rota where EMPLOYEEID=$1 and DATE=$2 and SITEID=$3 and JOBID=$4 and ABSENCEID is null",
                        employee, date, (string)pair.Element("SITEID"), (string)pair.Element("JOBID"));
                if (kept.Count > 0)
                    keep.Add(kept[0][0]);
                else
                    add.Add(pair);
            }
            foreach (XElement id in shift.Elements("DOCIDS").Elements("DOCID").Where(d => !keep.Contains(d.Value)))
                r.Server.Execute("delete from rota where DOC_ID=$1 and EMPLOYEEID=$2", id.Value, employee);
            if (!delete && absence)
                r.Server.Execute("insert into rota (EMPLOYEEID, DATE, SITEID, JOBID, ABSENCEID, ABSENCEREASON, LASTUSER) select $1, $2, $3, $4, ABSENCEID, $5, $6 " +
                    "from rota_absences where ABSENCENAME=$7", employee, date, (string)setup.Element("SITEID"), (string)setup.Element("JOBID"),
                    (string)shift.Attribute("ABSENCEREASON"), user, (string)shift.Attribute("ABSENCE"));
            foreach (XElement pair in add)
                r.Server.Execute("insert into rota (EMPLOYEEID, DATE, SITEID, JOBID, SHIFTID, STTIME, ENTIME, LASTUSER) select $1, $2, $3, $4, SHIFTID, STTIME, ENTIME, $5 " +
                    "from rota_shifts where SHIFTID=$6", employee, date, (string)pair.Element("SITEID"), (string)pair.Element("JOBID"), user, (string)shift.Attribute("SHIFTID"));
        }
        return RotaDisplay(r.Server, setup);
    }

    // every current employee (or those not absent that day) with all their rows of the day
    static string RotaDisplay(Server db, XElement setup)
    {
        string date = (string)setup.Element("DATE");
        List<string[]> roster = db.Query(Roster + "order by r.DOC_ID", date);
        string available = (string)setup.Element("STAFFCRITERIA") == "Available Employees"
            ? " and not exists (select 1 from rota r where r.EMPLOYEEID=e.DOC_ID and r.DATE=$1 and r.ABSENCEID is not null)" : "";
        string bySite = (string)setup.Element("SORT") == "Site"
            ? "(select min(s.CAREROOMSNAME) from rota r join template_1005 s on s.DOC_ID=r.SITEID where r.EMPLOYEEID=e.DOC_ID and r.DATE=$1 and r.ABSENCEID is null), " : "";
        XElement employees = new XElement("EMPLOYEES", db.Query("select e.DOC_ID, e.CARERSSurname || ', ' || e.CARERSFirstName from template_1006 e " +
            "where e.CARERSFormerResident=0 and e.DOC_ID>0" + available + " order by " + bySite + "2", date)
            .Select(e => new XElement("EMPLOYEE", new XAttribute("EMPLOYEEID", e[0]), new XAttribute("EMPLOYEENAME", e[1]),
                new XElement("SHIFTS", roster.Where(s => s[1] == e[0]).Select(s => new XElement("SHIFT", new XAttribute("EMPLOYEEDESCRIPTION", s[2]),
                    s[3] == "" ? null : new XAttribute("EMPLOYEESHIFT", s[3]), new XAttribute("EMPLOYEESHIFTID", s[0]), new XAttribute("SITEID", s[4]),
                    new XAttribute("JOBID", s[5]), new XAttribute("ABSENCEREASON", s[6])))))));
        return new XElement("ROTADISPLAY", Absences(db), employees).ToString(SaveOptions.DisableFormatting);
    }

    static XElement Absences(Server db) => new XElement("ABSENCES", db.Query("select ABSENCEID, ABSENCENAME from rota_absences order by ABSENCEID")
        .Select(a => new XElement("ABSENCE", new XAttribute("ABSENCEID", a[0]), new XAttribute("ABSENCENAME", a[1]))));

    // a work group's shifts of one day copied to another that has none yet
    public string RotaCopyData(Request r)
    {
        XElement copy = XElement.Parse(r.E("data"));
        string job = (string)copy.Element("GROUPID"), to = (string)copy.Element("END");
        string message = r.Server.Query("select 1 from rota where JOBID=$1 and DATE=$2 and ABSENCEID is null", job, to).Count > 0
            ? "The rota for " + to + " already has shifts for this work group"
            : r.Server.Execute("insert into rota (EMPLOYEEID, DATE, SITEID, JOBID, SHIFTID, STTIME, ENTIME, LASTUSER) select EMPLOYEEID, $3, SITEID, JOBID, SHIFTID, " +
                "STTIME, ENTIME, LASTUSER from rota where JOBID=$1 and DATE=$2 and ABSENCEID is null", job, (string)copy.Element("START"), to) + " shifts copied to " + to;
        return new XElement("ROTAMESSAGE", message).ToString();
    }

    // a work group's rows of the day; MODIFY stores the times, ticks and notes of the rows sent
    public string RotaAuthoriseData(Request r)
    {
        XElement setup = XElement.Parse(r.E("data"));
        foreach (XElement a in setup.Elements("MODIFY").Elements("AUTHORISE"))
            r.Server.Execute("update rota set STAUTHORISE=$2, ENAUTHORISE=$3, AUTHORISED=$4, SEEN=$5, NOTES=$6 where DOC_ID=$1", (string)a.Attribute("SHIFTID"),
                Slot((string)a.Attribute("START")), Slot((string)a.Attribute("END")), (string)a.Attribute("AUTHORISED"), (string)a.Attribute("SEEN"), (string)a.Attribute("NOTES"));
        List<string[]> roster = r.Server.Query(Roster + "and r.JOBID=$2 order by " + ((string)setup.Element("SORT") == "Site" ? "s.CAREROOMSNAME, " : "") + "16, r.STTIME",
            (string)setup.Element("DATE"), (string)setup.Element("JOBID"));
        return new XElement("ROTAAUTHORISE", Absences(r.Server), new XElement("EMPLOYEES", roster.GroupBy(s => s[1]).Select(e => new XElement("EMPLOYEE",
            new XAttribute("EMPLOYEEID", e.Key), new XAttribute("EMPLOYEENAME", e.First()[15]), new XElement("SHIFTS", e.Select(s => new XElement("SHIFT",
                new XAttribute("EMPLOYEEDESCRIPTION", s[2]), new XAttribute("EMPLOYEESHIFT", s[3]), new XAttribute("EMPLOYEESHIFTID", s[0]), new XAttribute("SITEID", s[4]),
                new XAttribute("JOBID", s[5]), new XAttribute("ABSENCEREASON", (s[16] == "" ? "" : "***") + s[6]), new XAttribute("STTIME", s[7]), new XAttribute("ENTIME", s[8]),
                new XAttribute("AUTHORISED", s[9]), new XAttribute("SEEN", s[10]), new XAttribute("STAUTHORISE", s[11]), new XAttribute("ENAUTHORISE", s[12]),
                new XAttribute("NOTES", s[13]), new XAttribute("USER", s[14])))))))).ToString(SaveOptions.DisableFormatting);
    }

    // "yyyy-MM-dd HH:mm:ss" as a quarter-hour slot; 23:59 is the end of the day, 96
    static int Slot(string time) => (int)Math.Ceiling(DateTime.Parse(time).TimeOfDay.TotalMinutes / 15);

    // a slot as H:mm
    static string Time(string slot) => int.Parse(slot) / 4 + ":" + (int.Parse(slot) % 4 * 15).ToString("00");

    // the day's rows of the work groups given, as an HTML page
    public string GetEvretorDLAReport(Request r)
    {
        string date = r.E("dt").Substring(0, 10);
        string[] groups = r.E("wg").Split(',');
        return new XElement("html", new XElement("body",
            new XElement("h1", "DLA Report " + date + " - " + r.E("user")),
            new XElement("table", new XElement("tr", new[] { "Employee", "Work", "Shift", "Start", "End" }.Select(h => new XElement("th", h))),
                r.Server.Query(Roster + "order by 16, r.STTIME", date).Where(s => groups.Contains(s[5])).Select(s => new XElement("tr",
                    new XElement("td", s[15]), new XElement("td", s[2].Trim('*')), new XElement("td", s[3]),
                    new XElement("td", s[16] == "" ? Time(s[7]) : ""), new XElement("td", s[16] == "" ? Time(s[8]) : "")))))).ToString();
    }
}
