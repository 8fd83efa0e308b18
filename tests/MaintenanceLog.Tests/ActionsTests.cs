/*
 * Exercises the Actions flow with the Action preference on. It covers choosing a site by QR scan
 * or by search, listing a location's items with their latest recent action, saving actions with
 * comments and a queued email, and saving off-line for a later upload from the second tab. Most
 * tests reach the Foyer through OpenFoyer, whose optional SQL runs after the sample data and
 * before the app starts.
 */
using Microsoft.Maui.Storage;
using Xunit;

namespace MaintenanceLog.Tests;

// the sample data: sites Library and Town Hall (QR code SITE-21), the Town Hall's Foyer with Floor (#14, #15) and Windows (#18, #19)
public class ActionsTests : AppTest
{
    /// <summary>
    /// Seeds the server, starts the app with actions enabled and logs in. The first Actions tap
    /// opens site selection, and after the Town Hall is picked, the second opens that site's
    /// actions.
    /// </summary>
    void OpenFoyer(string sql = null)
    {
        StartServer(sql);
        Start(new() { ["Action"] = "1" });
        LogIn();
        Do("tap Actions", "pick cbClients Town Hall", "tap Actions");
    }

    [Fact]
    public void ASiteIsChosenByItsQrCodeOrByTheSearchPageAndItsDetailsShown()
    {
        StartServer();
        Start(new() { ["Action"] = "1" });
        LogIn();
        Assert.Contains("cbClients Picker \"Library\"", Do("tap Actions"));
        Do("tap btnLocate");
        // Scanning after btnLocate switches the picker to the matching site and shows its contact
        // and notes.
        string site = Do("scan SITE-21");
        Assert.Contains("cbClients Picker \"Town Hall\"", site);
        Assert.Contains("Ann Clark\\nNotes\\nKeys at reception", site);

        // A lower-case fragment of the name is enough to find the site, and selecting it shows
        // that site's notes.
        Do("tap btnClient", "type tbID lib");
        Assert.Contains("lblNotes Label \"Library\\nAddress\\n2 Park Road", Do("tap Select"));

        // without sites there is none to open
        Server.Execute("delete from template_1005");
        Assert.Contains("btnContracts Button \"Actions\" [off]", Do("back", "tap Actions"));
    }

    [Fact]
    public void ALocationListsItsItemsWithTheLastActionOfTheLast31Days()
    {
        // Gives a timestamp that many days before today at 10:30, so the 31-day window holds
        // whatever day the test runs. Ago(40), for example, falls outside it.
        string Ago(int days) => DateTime.Today.AddDays(-days).ToString("yyyy-MM-dd 10:30:00");
        // Location 70 has item 80 actioned 2 and 5 days ago, so the 2-day one shows as last. Item
        // 81 was only actioned 40 days ago, so its last action is empty. The row for location 71
        // belongs to another location.
        OpenFoyer($@"insert into template_60172 (ClnActionTime, ClnActionLocationID, ClnActionItemID) values
            ('{Ago(2)}', 70, 80), ('{Ago(5)}', 70, 80), ('{Ago(40)}', 70, 81), ('{Ago(1)}', 71, 81);
            insert into template_60173 (ClnLocationPictureImage, ClnLocationPictureRefId) values ('AAAA', 70);");
        // The photo stored against location 70 shows on the opening screen and is gone once
        // Kitchen is picked.
        string items = Phone.Screen();
        Assert.Contains("Image (picture)", items);
        Assert.DoesNotContain("(picture)", Do("pick cbActions Kitchen"));
        items = Do("pick cbActions Foyer");
        Assert.Contains("lblNotes Label \"Main entrance\"", items);
        Assert.Contains("Label \"Last Action: " + DateTime.Today.AddDays(-2).ToString("dd/MM/yyyy") + " 10:30\\nMop and dry\\n\"", items);
        Assert.Contains("Label \"Last Action: \\nInside only\\n\"", items);
    }

    [Fact]
    public void SaveEmailStoresOneActionPerTickedItemWithItsCommentAndQueuesTheEmail()
    {
        OpenFoyer("insert into template_60029 (AlarmsEmailSettingAlarm, AlarmsEmailSettingTo) values ('Cleaning Action', 'boss@example.com');");
        // The comment typed after tapping #19 belongs to that item, as the stored rows show.
        // Cancelling with ticked items warns that they are unsaved, and No keeps them for Save /
        // Email.
        Do("toggle #14", "tap #19", "type tbComment Smudge on glass", "tap Save");
        Assert.Contains("ALERT Items Not Saved", Do("tap Cancel"));
        Do("answer No");
        Assert.Contains("ALERT Action: Action successfully downloaded [Close]", Do("tap Save / Email"));
        Do("answer Close");
        // One row per ticked item, ordered by item ID: item 80 with no comment and item 81 with
        // the typed one, both under the logged-in staff name.
        Assert.Equal(new[] { "80:jsmith:", "81:jsmith:Smudge on glass" },
            Server.Query("select ClnActionItemID || ':' || ClnActionStaffName || ':' || ClnActionComments from template_60172 where ClnActionLocationID=70 order by ClnActionItemID").Select(r => r[0]));
        // The alarm email setting queues two emails, matching the two actions, each naming the
        // site and location in its body.
        Assert.Equal(2, Server.Query("select DOC_ID from template_60119 where EmailQueueTo='boss@example.com' and EmailQueueBody like '%Town Hall%Foyer%'").Count);

        // Reopening Actions shows today as the last action.
        Assert.Contains("Last Action: " + DateTime.Today.ToString("dd/MM/yyyy"), Do("tap Actions"));
    }

    [Fact]
    public void AnOffLineSaveIsQueuedAndSentFromAbout()
    {
        StartServer();
        Start(new() { ["Action"] = "1" });
        // Synchronising first gives the off-line login and the site lists cached data to work
        // from.
        Do("tab 2", "tap Synchronise for Off-line Use", "answer OK", "tab 1");
        Do("tap Login", "type tbName jsmith", "type tbPassword Sample1234", "tap Login Off-line");
        Do("tap Actions", "pick cbClients Town Hall", "tap Actions", "toggle #18");
        // Saved off-line, the action is kept as a queued call in the SaveAction preference, and
        // nothing reaches the server.
        Assert.Contains("ALERT Action: Off-line Action Saved [OK]", Do("tap Save"));
        Assert.Contains("CMActionSaveWithEmail", Preferences.Default.Get("SaveAction", ""));
        Assert.Empty(Server.Query("select DOC_ID from template_60172"));

        Do("answer OK", "tab 2");
        // Sending the off-line data uploads the queued action as exactly one row for location 70
        // and item 81.
        Assert.Contains("ALERT Maintenance Upload: Upload Complete [OK]", Do("tap Send Off-line Data"));
        Assert.Single(Server.Query("select DOC_ID from template_60172 where ClnActionLocationID=70 and ClnActionItemID=81"));
    }
}
