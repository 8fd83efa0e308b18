// Stand-in for the app's web service and its customer registration service (see Server.cs).
// This file answers clockings (template_1001): clock in / out by QR code, and the week's
// timesheet confirmed.
namespace GPSService;

public partial class Functions
{
    // the Staff ID typed on the phone is the employee's template_1006 DOC_ID, the code scanned a site's CAREROOMSQRCODE
    public string MultiQRAndLocate(Request r) =>
        r.Server.Execute("insert into template_1001 (CARECLOCKACTUALCLOCK, CARECLOCKRESIDENT, CARECLOCKClientID, CARECLOCKEmployeeID, CARECLOCKNOTES) " +
            "select $1, s.CAREROOMSNAME || ' - ' || $2, s.DOC_ID, e.DOC_ID, '' from template_1005 s, template_1006 e where s.CAREROOMSQRCODE=$3 and e.DOC_ID=$4",
            r.E("wandtime"), r.E("direction"), r.E("wandID"), r.E("buttonID")) == 1 ? "OK" : "Unknown site or staff ID";

    // per day "inH:::inM:::inSite:::inFlag:::outH:::outM:::outSite:::outFlag:::comment:::status": a status other than Working is a
    // 00:00:00 row; otherwise the times flagged 0 (and not left at 00:00) confirm the day's first and last clocking, or are added
    [Plain]
    public string ClockingConfirmSave(Request r)
    {
        DateTime monday = DateTime.Parse(r.E("startweek"));
        string employee = r.E("empid");
        string[] days = r.E("data").Split(";;;");
        for (int i = 0; i < 7; i++)
        {
            string[] v = days[i].Split(":::");
            string day = monday.AddDays(i).ToString("yyyy-MM-dd");
            List<string[]> clocks = r.Server.Query("select DOC_ID from template_1001 where CARECLOCKEmployeeID=$1 and substr(CARECLOCKACTUALCLOCK, 1, 10)=$2 " +
                "and substr(CARECLOCKACTUALCLOCK, 12, 5)<>'00:00' order by CARECLOCKACTUALCLOCK", employee, day);
            if (v[9] != "Working" && (v[3] == "0" || v[7] == "0"))
                Confirm(r.Server, null, day + " 00:00:00", "-1", v[9], employee);
            for (int n = 0; n < 2 && v[9] == "Working"; n++)
                if (v[n * 4 + 3] == "0" && (v[n * 4] != "0" || v[n * 4 + 1] != "0"))
                    Confirm(r.Server, clocks.Count > n ? clocks[n == 0 ? 0 : clocks.Count - 1][0] : null,
                        day + " " + int.Parse(v[n * 4]).ToString("00") + ":" + int.Parse(v[n * 4 + 1]).ToString("00") + ":00", v[n * 4 + 2], v[8], employee);
        }
        return "OK";
    }

    // a clocking confirmed: the one given moved to that time, or a new one
    static void Confirm(Server db, string id, string time, string site, string notes, string employee)
    {
        if (id != null)
            db.Execute("update template_1001 set CARECLOCKACTUALCLOCK=$2, CARECLOCKLINKNO=1, CARECLOCKNOTES=$3 where DOC_ID=$1", id, time, notes);
        else
            db.Execute("insert into template_1001 (CARECLOCKACTUALCLOCK, CARECLOCKRESIDENT, CARECLOCKLINKNO, CARECLOCKClientID, CARECLOCKNOTES, CARECLOCKEmployeeID) " +
                "values ($1, '', 1, $2, $3, $4)", time, site, notes, employee);
    }
}
