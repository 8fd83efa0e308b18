using System.Xml.Linq;

namespace GPSService;

// inspections: types, which sites have them, their questions and the answers saved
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
}
