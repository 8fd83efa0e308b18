// Stand-in for the app's web service and its customer registration service (see Server.cs).
// This file answers the sites (template_1005) that inspections, estimations and cleaning actions choose from.
namespace GPSService;

public partial class Functions
{
    public string CMSiteData(Request r) =>
        r.Server.Rows("select CAREROOMSNAME, DOC_ID, CAREROOMSQRCODE from template_1005 where CAREROOMSFORMERRESIDENT<>1 and DOC_ID>0 order by CAREROOMSNAME");
}
