using Xunit;

namespace MaintenanceLog.Tests;

// the sample data: the Office Cleaning card (Desks: Small x0.5, Large x1; Windows: Inside, Outside), with
// 4 Large saved for Riverside House
public class EstimationTests : AppTest
{
    const string Quantity = "select q.QUANTITY from estimation_quantities q join template_1005 s on s.DOC_ID=q.SITEID where s.CAREROOMSNAME='Riverside House' and q.OPTIONID=$1";

    string OpenCard()
    {
        StartServer();
        Start(new() { ["Estimate"] = "1" });
        LogIn();
        return Do("tap Estimations", "pick cbClients Riverside House", "tap Estimations");
    }

    [Fact]
    public void PlusAndMinusChangeTheSavedQuantitiesAndSaveStoresThem()
    {
        string card = OpenCard();
        Assert.Contains("#9 MyLabel \"Small\"\n#10 MyButton \"-\"\n#11 MyEntry \"0\"", card);
        Assert.Contains("#15 MyEntry \"4\"", card);
        Assert.Contains("lblLastEdit Label \"Last Edited by jsmith at 2025-01-06 11:00:00\"", card);

        Do("tap #12", "tap #12", "tap #14", "tap #10", "tap #10", "tap #10");
        Assert.Contains("ALERT Estimation: Estimation successfully downloaded [Close]", Do("tap Save"));
        Assert.Equal("0", Server.Query(Quantity, 1)[0][0]);
        Assert.Equal("3", Server.Query(Quantity, 2)[0][0]);
        Assert.Contains("#15 MyEntry \"3\"", Phone.Screen());
    }

    [Fact]
    public void TheReportShowsTheSitesQuantitiesWithTheirTotals()
    {
        OpenCard();
        Do("tap #12", "tap #12", "tap #12", "tap Save", "answer Close");
        string report = Do("back", "tap Estimation Report", "tap Create");
        Assert.Contains("Label \"Small\"\n#13 Label \"3\"\n#14 Label \"0.5\"\n#15 Label \"1.5\"", report);
        Assert.Contains("Label \"Large\"\n#19 Label \"4\"\n#20 Label \"1\"\n#21 Label \"4\"", report);
    }

    [Fact]
    public void SavesMadeOffLineAreQueuedAndSendOffLineDataUploadsThem()
    {
        StartServer();
        Start(new() { ["Inspect"] = "1", ["Estimate"] = "1" });
        Do("tab 2", "tap Synchronise for Off-line Use", "answer OK", "tab 1");
        Do("tap Login", "type tbName jsmith", "type tbPassword Sample1234", "tap Login Off-line");
        // off-line the list replays the cached form: its rows open a blank one
        Do("tap Inspections", "pick cbClients Riverside House", "tap Inspections", "pick cbInspections Fire Safety", "tap #6", "type #12 Checked off-line");
        Assert.Contains("ALERT Inspection: Off-line Inspection Saved [OK]", Do("tap Save"));
        Do("answer OK", "back", "back", "back", "tap Estimations", "pick cbClients Riverside House", "tap Estimations", "tap #12");
        Assert.Contains("ALERT Estimation: Off-line Estimation Saved [OK]", Do("tap Save"));
        Assert.Empty(Server.Query(Quantity, 1));

        Assert.Contains("Upload Complete", Do("answer OK", "tab 2", "tap Send Off-line Data"));
        Assert.Equal("1", Server.Query(Quantity, 1)[0][0]);
        Assert.Equal("0", Server.Query("select CLOSED from inspections i join inspection_answers a on a.DID=i.DID where a.VALUE='Checked off-line'").Single()[0]);
    }
}
