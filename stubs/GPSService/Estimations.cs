// Stand-in for the app's web service and its customer registration service (see Server.cs).
// This file answers estimations: cards, their items and options, and the quantities saved for a site.
using System.Xml.Linq;

namespace GPSService;

public partial class Functions
{
    public string CMEstimations(Request r) => r.Server.Rows("select NAME, REF from estimation_cards order by NAME");

    public string CMEstimationItems(Request r)
    {
        string site = r.P("nID"), card = r.P("nEvalID");
        List<string[]> last = r.Server.Query("select DATE, NAME from estimation_saves where SITEID=$1 and CARDREF=$2", site, card);
        XElement root = new XElement("ITEMS", new XElement("DATE", last.Count > 0 ? last[0][0] : ""), new XElement("NAME", last.Count > 0 ? last[0][1] : ""));
        foreach (string[] item in r.Server.Query("select ID, DESCRIPTION from estimation_items where CARDREF=$1 order by WEIGHT, ID", card))
        {
            root.Add(new XElement("ITEM", new XAttribute("ID", item[0]), new XAttribute("EVALID", card), new XAttribute("DESCRIPTION", item[1]),
                new XElement("OPTIONS", r.Server.Query("select o.OPTIONID, o.DESCRIPTION, o.MULTIPLIER, coalesce(q.QUANTITY, 0) from estimation_options o " +
                    "left join estimation_quantities q on q.ITEMID=o.ITEMID and q.OPTIONID=o.OPTIONID and q.SITEID=$2 where o.ITEMID=$1 order by o.OPTIONID", item[0], site)
                    .Select(o => new XElement("OPTION", new XAttribute("OPTIONID", o[0]), new XAttribute("DESCRIPTION", o[1]), new XAttribute("MULTIPLIER", o[2]), new XAttribute("VALUE", o[3]))))));
        }
        return root.ToString(SaveOptions.DisableFormatting);
    }

    // Items: "itemId:::optionId:::quantity::: ;;;" per option shown
    public string CMSaveEstimate(Request r)
    {
        string site = r.P("nID");
        foreach (string row in r.E("Items").Split(";;;", StringSplitOptions.RemoveEmptyEntries))
        {
            string[] c = row.Split(":::");
            r.Server.Execute("insert or replace into estimation_quantities (SITEID, ITEMID, OPTIONID, QUANTITY) values ($1, $2, $3, $4)", site, c[0], c[1], c[2]);
        }
        r.Server.Execute("insert or replace into estimation_saves (SITEID, CARDREF, DATE, NAME) values ($1, $2, $3, $4)", site, r.P("CardRef"), r.E("Date"), r.E("StaffName"));
        return "OK";
    }

    // the quantities saved for a site, with their multipliers, a table for each card
    public string GetEstimationReport(Request r)
    {
        List<string[]> quantities = r.Server.Query("select c.NAME, i.DESCRIPTION, o.DESCRIPTION, q.QUANTITY, o.MULTIPLIER, q.QUANTITY*o.MULTIPLIER from estimation_quantities q " +
            "join estimation_options o on o.ITEMID=q.ITEMID and o.OPTIONID=q.OPTIONID join estimation_items i on i.ID=o.ITEMID join estimation_cards c on c.REF=i.CARDREF " +
            "where q.SITEID=$1 and q.QUANTITY>0 order by c.NAME, i.WEIGHT, i.ID, o.OPTIONID", r.E("clientID"));
        return new XElement("body", "", quantities.GroupBy(q => q[0]).Select(card =>
            new XElement("table", Report("Card", "Item", "Option", "Quantity", "Multiplier", "Total"), card.Select(Report))))
            .ToString(SaveOptions.DisableFormatting);
    }
}
