// Stand-in for the app's web service and its customer registration service (see Server.cs).
// This file answers cleaning actions: one template_60172 row per item done, and with email=1 an
// e-mail to each template_60029 recipient of "Cleaning Action".
namespace GPSService;

public partial class Functions
{
    public string CMActionSaveWithEmail(Request r)
    {
        string time = r.P("phonetime"), location = r.E("LocationID"), item = r.E("ItemID"), name = r.E("name"), comments = r.E("Comments");
        // Images: each photo ended by ":::", then ";;;"; kept each ended by ";;;"
        string images = string.Concat(r.E("Images").Split(":::").SkipLast(1).Select(i => i + ";;;"));
        r.Server.Execute("insert into template_60172 (ClnActionTime, ClnActionLocationID, ClnActionItemID, ClnActionStaffName, ClnActionComments, ClnActionImages) values ($1, $2, $3, $4, $5, $6)",
            time, location, item, name, comments, images);
        if (r.P("email") == "1")
        {
            string[] what = r.Server.Query("select s.CAREROOMSNAME, l.ClnLocationDescription, i.ClnItemDescription from template_60170 l join template_1005 s on s.DOC_ID=l.ClnLocationClientID, " +
                "template_60171 i where l.DOC_ID=$1 and i.DOC_ID=$2", location, item).FirstOrDefault() ?? new[] { "", "", "" };
            string body = "<p>Site: " + what[0] + "<br/>Location: " + what[1] + "<br/>Item: " + what[2] + "<br/>Done: " + time + " by " + name + "<br/>Comments: " + comments + "</p>";
            r.Server.Execute("insert into template_60119 (EmailQueueDate, EmailQueueTo, EmailQueueSubject, EmailQueueBody, EmailQueueStatus) " +
                "select $1, AlarmsEmailSettingTo, 'Cleaning Action', $2, 'New' from template_60029 where AlarmsEmailSettingAlarm='Cleaning Action' and AlarmsEmailSettingTo<>''", time, body);
        }
        return "OK";
    }
}
