/*
 * Tests of the estimation card, the estimation report and off-line saving, run by scripting the
 * phone with Do commands against a test server. OpenCard seeds the server with optional extra SQL
 * and turns on the Estimate preference. It then logs in and opens the Riverside House card. Tests
 * read what was stored through the Quantity query.
 */
using Xunit;

namespace MaintenanceLog.Tests;

// the sample data: the Office Cleaning card (Desks: Small x0.5, Large x1; Windows: Inside, Outside), with
// 4 Large saved for Riverside House
public class EstimationTests : AppTest
{
    /// <summary>
    /// The parameters are the item id ($1) and the option id ($2), and the site is matched by name.
    /// The result is rows of strings, so [0][0] is the stored quantity, and an empty result means
    /// no row was saved for that pair.
    /// </summary>
    const string Quantity = "select q.QUANTITY from estimation_quantities q join template_1005 s on s.DOC_ID=q.SITEID where s.CAREROOMSNAME='Riverside House' and q.ITEMID=$1 and q.OPTIONID=$2";

    /// <summary>
    /// The server has to be seeded before the app starts. The screen returned is the card, on which
    /// each option row is a label, a minus button, an entry and a plus button with consecutive #n
    /// numbers.
    /// </summary>
    string OpenCard(string sql = null)
    {
        StartServer(sql);
        Start(new() { ["Estimate"] = "1" });
        LogIn();
        return Do("tap Estimations", "pick cbClients Riverside House", "tap Estimations");
    }

    [Fact]
    public void PlusAndMinusChangeTheSavedQuantitiesAndSaveStoresThem()
    {
        // Chairs has options of the same ids as Desks
        string card = OpenCard("insert into estimation_items (ID, CARDREF, DESCRIPTION, WEIGHT) values (3, 1, 'Chairs', 3); " +
            "insert into estimation_options (OPTIONID, ITEMID, DESCRIPTION) values (1, 3, 'Small'), (2, 3, 'Large');");
        // Desks Small is #9 to #12 and starts at 0; Desks Large is #13 to #16, and its entry #15
        // shows the saved 4.
        Assert.Contains("#9 MyLabel \"Small\"\n#10 MyButton \"-\"\n#11 MyEntry \"0\"", card);
        Assert.Contains("#15 MyEntry \"4\"", card);
        // Chairs uses the same option ids as Desks yet gets its own rows starting at 0, so
        // quantities are kept per item and option pair.
        Assert.Contains("#27 MyLabel \"Small\"\n#28 MyButton \"-\"\n#29 MyEntry \"0\"\n#30 MyButton \"+\"", card);
        Assert.Contains("lblLastEdit Label \"Last Edited by jsmith at 2025-01-06 11:00:00\"", card);

        // Traced, #12 twice takes Small from 0 to 2, and #14 takes Large from 4 to 3. #10 three
        // times takes Small from 2 to 1 to 0, and then it stays at 0. #30 takes Chairs Small to 1.
        // That gives the stored 0, 3 and 1 checked below.
        Do("tap #12", "tap #12", "tap #14", "tap #10", "tap #10", "tap #10", "tap #30");
        Assert.Contains("ALERT Estimation: Estimation successfully downloaded [Close]", Do("tap Save"));
        Assert.Equal("0", Server.Query(Quantity, 1, 1)[0][0]);
        Assert.Equal("3", Server.Query(Quantity, 1, 2)[0][0]);
        Assert.Equal("1", Server.Query(Quantity, 3, 1)[0][0]);
        // After saving, the card keeps showing the changed value rather than reloading the old 4.
        Assert.Contains("#15 MyEntry \"3\"", Phone.Screen());
    }

    [Fact]
    public void TheReportShowsTheSitesQuantitiesWithTheirTotals()
    {
        // a second card, its own table
        OpenCard("insert into estimation_cards (REF, NAME) values (2, 'Workshop'); insert into estimation_items (ID, CARDREF, DESCRIPTION) values (4, 2, 'Benches');" +
            "insert into estimation_options (OPTIONID, ITEMID, DESCRIPTION, MULTIPLIER) values (1, 4, 'Long', 2);" +
            "insert into estimation_quantities (SITEID, ITEMID, OPTIONID, QUANTITY) select DOC_ID, 4, 1, 5 from template_1005 where CAREROOMSQRCODE='SITE-RIV';");
        // Three taps of the Desks Small plus button give a quantity of 3 before the report is
        // created.
        Do("tap #12", "tap #12", "tap #12", "tap Save", "answer Close");
        string report = Do("back", "tap Estimation Report", "tap Create");
        // Each report row is option, quantity, multiplier and total: Benches Long is 5 × 2 = 10.
        // The Workshop table's control numbers are matched with \d+.
        Assert.Matches("Label \"Workshop\"\n#\\d+ Label \"Benches\"\n#\\d+ Label \"Long\"\n#\\d+ Label \"5\"\n#\\d+ Label \"2\"\n#\\d+ Label \"10\"", report);
        // Desks Small gives 3 × 0.5 = 1.5.
        Assert.Contains("Label \"Small\"\n#13 Label \"3\"\n#14 Label \"0.5\"\n#15 Label \"1.5\"", report);
        // Desks Large gives 4 × 1 = 4.
        Assert.Contains("Label \"Large\"\n#19 Label \"4\"\n#20 Label \"1\"\n#21 Label \"4\"", report);
    }

    [Fact]
    public void SavesMadeOffLineAreQueuedAndSendOffLineDataUploadsThem()
    {
        // Synchronise caches the server's data so that Login Off-line and the off-line forms can
        // work without a connection.
        StartServer();
        Start(new() { ["Inspect"] = "1", ["Estimate"] = "1" });
        Do("tab 2", "tap Synchronise for Off-line Use", "answer OK", "tab 1");
        Do("tap Login", "type tbName jsmith", "type tbPassword Sample1234", "tap Login Off-line");
        // off-line the list replays the cached form: its rows open a blank one
        Do("tap Inspections", "pick cbClients Riverside House", "tap Inspections", "pick cbInspections Fire Safety", "tap #6", "type #12 Checked off-line");
        // The off-line save is kept on the phone and nothing is sent yet.
        Assert.Contains("ALERT Inspection: Off-line Inspection Saved [OK]", Do("tap Save"));
        // The three backs return to the menu. #12 then raises Desks Small from 0 to 1 on the
        // off-line card.
        Do("answer OK", "back", "back", "back", "tap Estimations", "pick cbClients Riverside House", "tap Estimations", "tap #12");
        Assert.Contains("ALERT Estimation: Off-line Estimation Saved [OK]", Do("tap Save"));
        // While off-line, no quantity row reaches the server.
        Assert.Empty(Server.Query(Quantity, 1, 1));

        // A single Send Off-line Data uploads both queues. The inspection arrives still open
        // (CLOSED 0).
        Assert.Contains("Upload Complete", Do("answer OK", "tab 2", "tap Send Off-line Data"));
        Assert.Equal("1", Server.Query(Quantity, 1, 1)[0][0]);
        Assert.Equal("0", Server.Query("select CLOSED from inspections i join inspection_answers a on a.DID=i.DID where a.VALUE='Checked off-line'").Single()[0]);
    }
}
