// Stand-in for the app's web service and its customer registration service (see Server.cs).
// This file answers inspections: types, which sites have them, their questions and the answers saved.
using System.Xml.Linq;

namespace GPSService;

public partial class Functions
{
    public string CMInspectionFilter(Request r) => r.Server.Rows("select SITEID, TYPEID from inspection_sites order by SITEID, TYPEID");

    public string CMInspections(Request r) => r.Server.Rows("select NAME, ID from inspection_types order by NAME");

    // the questions of a type; with nSaveID the answers of that inspection, without it a blank form
    public string CMInspectionItemsFilled(Request r)
    {
        string type = r.P("nEvalID");
        string saved = r.Has("nSaveID") ? r.P("nSaveID") : "0";
        List<string[]> last = r.Server.Query("select LASTDATE, LASTSTAFF from inspections where DID=$1", saved);
        XElement root = new XElement("ITEMS", new XAttribute("LASTDATE", last.Count > 0 ? last[0][0] : ""), new XAttribute("LASTSTAFF", last.Count > 0 ? last[0][1] : ""));
        foreach (string[] item in r.Server.Query("select i.ID, i.DESCRIPTION, i.DROPDOWN, a.VALUE, coalesce(a.SAVEDROPID, -i.ID), o.DESCRIPTION from inspection_items i " +
            "left join inspection_answers a on a.ITEMID=i.ID and a.DID=$2 left join inspection_options o on o.ID=a.OPTIONID where i.TYPEID=$1 order by i.WEIGHT, i.ID", type, saved))
        {
            root.Add(new XElement("ITEM", new XAttribute("ID", item[0]), new XAttribute("EVALID", type), new XAttribute("DESCRIPTION", item[1]),
                new XAttribute("DROPDOWN", item[2]), new XAttribute("VALUE", item[3]), new XAttribute("SAVEDROPID", item[4]), new XAttribute("LASTSELECTION", item[5]),
                new XElement("OPTIONS", r.Server.Query("select ID, DESCRIPTION from inspection_options where ITEMID=$1 order by ID", item[0])
                    .Select(o => new XElement("OPTION", new XAttribute("OPTIONID", o[0]), new XAttribute("DESCRIPTION", o[1]))))));
        }
        return root.ToString(SaveOptions.DisableFormatting);
    }

    // the inspections of a type done at a site, newest first
    public string CMInspectionsCompleted(Request r) =>
        new XElement("ITEMS", r.Server.Query("select DID, CREATED, STAFF, CLOSED from inspections where SITEID=$1 and TYPEID=$2 order by CREATED desc, DID desc", r.P("nID"), r.P("nEvalID"))
            .Select(i => new XElement("ITEM", new XAttribute("DID", i[0]), new XAttribute("DATE", i[1]), new XAttribute("STAFF", i[2]), new XAttribute("CLOSED", i[3])))).ToString(SaveOptions.DisableFormatting);

    public string CMInspectionNew(Request r)
    {
        NewInspection(r);
        return "OK";
    }

    // a new inspection with a blank answer (its own SAVEDROPID) for every question of its type
    static long NewInspection(Request r)
    {
        r.Server.Execute("insert into inspections (SITEID, TYPEID, CREATED, STAFF) values ($1, $2, $3, $4)", r.P("nNameID"), r.P("nEvalID"), r.P("phonetime"), r.E("name"));
        long did = r.Server.LastId();
        r.Server.Execute("insert into inspection_answers (DID, ITEMID) select $1, ID from inspection_items where TYPEID=$2", did, r.P("nEvalID"));
        return did;
    }

    // the answers of an inspection (one sent off-line without one creates it); nClose 1 closes it
    public string CMInspectionSave(Request r)
    {
        object did = r.P("nSaveID");
        if (r.Server.Query("select DID from inspections where DID=$1", did).Count == 0)
            did = NewInspection(r);
        foreach (string row in r.P("EvalItems").Split(";;;", StringSplitOptions.RemoveEmptyEntries))
        {
            string[] c = row.Split(":::").Select(Server.Decrypt).ToArray();
            object option = c[3] == "" ? null : c[3];
            if (r.Server.Execute("update inspection_answers set VALUE=$3, OPTIONID=$4 where DID=$1 and ITEMID=$2", did, c[2], c[1], option) == 0)
                r.Server.Execute("insert into inspection_answers (DID, ITEMID, VALUE, OPTIONID) values ($1, $2, $3, $4)", did, c[2], c[1], option);
        }
        r.Server.Execute("update inspections set CLOSED=$2, LASTDATE=$3, LASTSTAFF=$4 where DID=$1", did, r.P("nClose"), r.P("phonetime"), r.E("name"));
        return "OK";
    }

    // photos of one answer (SAVEDROPID)
    public string GetInspectionPhotos(Request r) => r.Server.Rows("select ID, IMAGE from inspection_photos where SAVEDROPID=$1 order by ID", r.E("ItemID"));

    public string SaveInspectionPhotos(Request r)
    {
        r.Server.Execute("insert into inspection_photos (SAVEDROPID, IMAGE) values ($1, $2)", r.E("ItemID"), r.E("Image"));
        return "OK";
    }

    // every answer of the site's inspections created from dateFrom to the end of dateTo's day, a table for each inspection
    public string GetInspectionReport(Request r)
    {
        List<string[]> answers = r.Server.Query("select i.DID, i.CREATED, t.NAME, i.STAFF, case i.CLOSED when 1 then 'Yes' else 'No' end, q.DESCRIPTION, coalesce(o.DESCRIPTION, a.VALUE) " +
            "from inspections i join inspection_types t on t.ID=i.TYPEID join inspection_answers a on a.DID=i.DID join inspection_items q on q.ID=a.ITEMID " +
            "left join inspection_options o on o.ID=a.OPTIONID where i.SITEID=$1 and i.CREATED>=$2 and i.CREATED<date($3, '+1 day') order by i.CREATED, i.DID, q.WEIGHT, q.ID",
            r.E("clientID"), r.E("dateFrom"), r.E("dateTo"));
        return new XElement("body", "", answers.GroupBy(a => a[0]).Select(inspection =>
            new XElement("table", Report("Date", "Inspection", "Staff", "Closed", "Question", "Answer"), inspection.Select(a => Report(a[1..])))))
            .ToString(SaveOptions.DisableFormatting);
    }

    // a report row
    static XElement Report(params string[] cells) => new XElement("tr", cells.Select(c => new XElement("td", c)));
}
