/*
 * Tests of maintenance requests: the areas offered, the request list and its order, read-only
 * details, and new requests with their e-mails. They also cover authorisations with risk
 * assessments, job sheets, signings, and the off-line queue kept in the AddIncident preference.
 * Buildings seeds the server, forces the Maintenance preference on, logs in and opens the
 * Buildings area. Several tests rename a table on the server so that a save or upload fails, then
 * check what is queued or reported.
 */
using Microsoft.Maui.Storage;
using Xunit;

namespace MaintenanceLog.Tests;

public class MaintenanceTests : AppTest
{
    /// <summary>
    /// The sample request's date as the list shows it, dd/MM/yyyy HH:mm; tapping this text opens
    /// the request.
    /// </summary>
    const string Request1 = "05/01/2026 09:30";

    // the sample user opens the Buildings area (the sample data's request 1 is there); answers the screen
    string Buildings(string sql = null, Dictionary<string, string> prefs = null)
    {
        StartServer(sql);
        // A caller's preferences are kept, and Maintenance is always set to 1 on top of them.
        prefs ??= new Dictionary<string, string>();
        prefs["Maintenance"] = "1";
        Start(prefs);
        LogIn();
        Do("tap btnMaintenance");
        return Do("tap Buildings");
    }

    [Fact]
    public void TheAreasGrantedAreOfferedAndAnAreaListsItsOpenRequestsNewestFirst()
    {
        // Grounds is granted to user 1 and Kitchens is not. Request 21 has an archived signing,
        // and request 22 is in another area.
        string list = Buildings(@"insert into template_1004 (AREASDESCRIPTION) values ('Grounds'), ('Kitchens');
            insert into set_areas values (1, 'Grounds', 'true'), (1, 'Kitchens', 'false');
            insert into template_60132 (DOC_ID, SpMaintenanceNameOfService, SpMaintenanceDate, SpMaintenanceReportingStaff) values
                (20, 'Buildings', '2026-03-01 08:00', 'Newer'), (21, 'Buildings', '2026-04-01 08:00', 'Signed off'), (22, 'Grounds', '2026-02-01 08:00', 'Elsewhere');
            insert into template_60137 (SpSigningArchived, SpSigningRefId) values (1, 21);");
        // Newest first: Newer (1 Mar 2026) is listed above the sample request (5 Jan 2026).
        Assert.True(list.IndexOf("MyButton \"Newer\"") < list.IndexOf("MyButton \"Smith, John\""));
        // Dates are shown in dd/MM/yyyy format.
        Assert.Contains("MyButton \"01/03/2026 08:00\"", list);
        // A request with an archived signing and a request of another area are both left out of
        // the list.
        Assert.DoesNotContain("Signed off", list);
        Assert.DoesNotContain("Elsewhere", list);

        string areas = Do("tap Back");
        // Only the areas granted to the user are offered.
        Assert.Contains("Button \"Grounds\"", areas);
        Assert.DoesNotContain("Kitchens", areas);
    }

    [Fact]
    public void ARequestOpensReadOnly()
    {
        Buildings();
        string request = Do("tap " + Request1);
        // The date picker holds the ISO date, and every field is [off].
        Assert.Contains("DateOccurred DatePicker \"2026-01-05\" [off]", request);
        Assert.Contains("TimeOccurred TimePicker \"09:30\" [off]", request);
        Assert.Contains("tbDescription Editor \"Boiler pressure low\" [off]", request);
        Assert.Contains("cbLocation Picker \"Boiler Room\" {Boiler Room} [off]", request);
        Assert.Contains("cbServiceName Picker \"Buildings\" {Buildings} [off]", request);
        Assert.Contains("cbReportingStaff Picker \"Smith, John\" {Smith, John} [off]", request);
        Assert.Contains("swCQCRequired Switch \"on\" [off]", request);
    }

    [Fact]
    public void ANewRequestNeedsItsRedFieldsAndIsStoredWithItsEmailsAndListed()
    {
        Buildings();
        Do("tap Add");
        // Save is refused while the required (red) fields are empty.
        Assert.Contains("ALERT Unable to save: All red fields must be completed [OK]", Do("tap Save"));
        Do("answer OK", "type tbDescription Leaking tap", "pick cbLocation Boiler Room", "tap Save");

        string list = Phone.Screen();
        // The list now holds request 1 and the new request 2.
        Assert.Contains("MyButton \"1\"", list);
        Assert.Contains("MyButton \"2\"", list);
        // The service comes from the area, and the reporting staff defaults to Smith, John.
        Assert.Equal(new[] { "Buildings", "Boiler Room", "Smith, John", "Leaking tap" },
            Server.Query("select SpMaintenanceNameOfService, SpMaintenanceLocation, SpMaintenanceReportingStaff, SpMaintenanceDescription from template_60132 where DOC_ID=2")[0]);
        // One e-mail is queued, and its body is an HTML table carrying the new request's ID.
        string[] mail = Server.Query("select EmailQueueTo, EmailQueueSubject, EmailQueueBody from template_60119")[0];
        Assert.Equal(new[] { "facilities@example.com", "Maintenance Request" }, mail[..2]);
        Assert.Contains("<td>ID:</td><td>2</td>", mail[2]);

        // without the e-mail settings the request is stored all the same
        Server.Execute("alter table template_60029 rename to settings_away");
        // With the settings table renamed, opening Add raises an alert, which is dismissed, and
        // the save still stores the request.
        Do("tap Add", "answer Close", "type tbDescription Cracked tile", "pick cbLocation Boiler Room", "tap Save");
        Assert.Single(Server.Query("select DOC_ID from template_60132 where SpMaintenanceDescription='Cracked tile'"));
    }

    [Fact]
    public void AnAuthorisationIsStoredWithItsRiskAssessmentsWhoseFileOpens()
    {
        Buildings();
        // <No selection> opens the risk assessment choices, and toggle #3 picks Working at Height.
        Do("tap " + Request1, "tap Auth", "tap <No selection>", "toggle #3");
        string file = Path.Combine(FileSystem.CacheDirectory, "height.txt");
        // View Risk writes the assessment's file into the cache directory, and the phone records
        // an OPEN of that path.
        Assert.Contains("OPEN " + file, Do("tap View Risk"));
        Assert.Equal("Use a ladder with a second person holding it.", File.ReadAllText(file));
        Do("tap OK", "type tbComments Needs a ladder", "tap Save");
        Assert.StartsWith("[details]", Phone.Screen());

        // Reopening Auth shows the earlier authorisation with its author, risk assessment and
        // comment.
        string earlier = Do("tap Auth");
        Assert.Contains(" - Smith, John\"", earlier);
        Assert.Contains("MyLabel \"Working at Height\"", earlier);
        Assert.Contains("tbComments Editor \"Needs a ladder\"", earlier);
        // The authorisation e-mail carries request 1's ID.
        Assert.Contains("<td>ID:</td><td>1</td>", Server.Query("select EmailQueueBody from template_60119 where EmailQueueSubject='Maintenance Request - Authorisation'")[0][0]);
    }

    [Fact]
    public void AJobSheetIsStoredListedAndOpensIntoTheForm()
    {
        Buildings();
        Do("tap " + Request1, "tap Job Sheet", "type tbCompleted Valve replaced", "toggle swJobComplete", "tap Save");
        Assert.StartsWith("[details]", Phone.Screen());
        // Completing a job sheet queues exactly one completion e-mail.
        Assert.Single(Server.Query("select * from template_60119 where EmailQueueSubject='Maintenance Request - Completion'"));

        // Stored job sheets are listed by their completion text, and tapping one loads it back
        // into the form.
        Assert.Contains("Label \"Valve replaced\"", Do("tap Job Sheet"));
        string sheet = Do("tap Valve replaced");
        Assert.Contains("tbCompleted Editor \"Valve replaced\"", sheet);
        Assert.Contains("swJobComplete Switch \"on\"", sheet);

        // the staff list could not be read: Clear empties the form all the same
        Server.Execute("alter table template_1006 rename to staff_away");
        // With the staff table renamed, opening the job sheet raises an alert, which is dismissed
        // before typing.
        Do("tap Cancel", "tap Job Sheet", "answer Close", "type tbCompleted Draft");
        Assert.Contains("tbCompleted Editor \"\"", Do("tap Clear"));
    }

    [Fact]
    public void ASigningIsStoredAndListed()
    {
        Buildings();
        Do("tap " + Request1, "tap Signing", "toggle swArchived", "tap Save");
        Assert.StartsWith("[details]", Phone.Screen());
        // Toggling swArchived stores SpSigningArchived as 1 for request 1.
        Assert.Equal("1", Server.Query("select SpSigningArchived from template_60137 where SpSigningRefId=1")[0][0]);

        string signings = Do("tap Signing");
        Assert.Contains("Label \"Smith, John\"", signings);
        Assert.Contains("Label \"Supervisor\"", signings);
    }

    [Fact]
    public void RequestsSavedOffLineAreUploadedOnceFromAboutAfterASendThatFailed()
    {
        StartServer();
        Start(new() { ["Maintenance"] = "1" });
        Do("tab 2", "tap Synchronise for Off-line Use", "answer OK", "tab 1");
        Do("tap Login", "type tbName jsmith", "type tbPassword Sample1234", "tap Login Off-line", "tap btnMaintenance", "tap Buildings");
        Do("tap Add", "type tbDescription Broken window", "tap Save", "tap Add", "type tbDescription Broken door", "tap Save");
        const string stored = "select SpMaintenanceDescription from template_60132 where SpMaintenanceDescription like 'Broken%'";
        // Off-line saves go to the queue, not the server.
        Assert.Empty(Server.Query(stored));

        // With the requests table renamed, the upload fails and its two alerts are dismissed.
        Server.Execute("alter table template_60132 rename to requests_away");
        Do("tab 2", "tap Send Off-line Data", "answer Close", "answer Close");
        // Splitting on AddMaintenanceEx gives one piece more than there are requests, so 3 pieces
        // minus 1 is 2: both requests are still queued, each once.
        Assert.Equal(2, Preferences.Default.Get("AddIncident", "").Split("AddMaintenanceEx").Length - 1);
        Server.Execute("alter table requests_away rename to template_60132");
        Do("tap Synchronise for Off-line Use", "answer OK");
        Assert.Contains("ALERT Maintenance Upload: Upload Complete [OK]", Do("tap Send Off-line Data"));
        // Each request is stored exactly once after the successful upload.
        Assert.Equal(new[] { "Broken door", "Broken window" }, Server.Query(stored).Select(r => r[0]).Order());
        // The queue was emptied, so a second send has nothing to upload.
        Assert.Contains("ALERT Upload: There is no data to upload [Close]", Do("answer OK", "tap Send Off-line Data"));
    }

    [Fact]
    public void AFailedSaveIsQueuedAndAnUploadIsNotCompleteWhileItStillFails()
    {
        // another queue (a rota change) waits to be sent as well; signings then cannot be stored
        Buildings(null, new() { ["AddRota"] = "RotaChangeData?data=;;;" });
        Do("tap " + Request1, "tap Signing");
        // Renaming the signings table makes the signing save fail on the server.
        Server.Execute("alter table template_60137 rename to signings_away");
        Assert.Contains("Data has been saved off-line", Do("tap Save"));
        // The failed save is queued in AddIncident as an AddMaintenanceSigning request.
        Assert.StartsWith("AddMaintenanceSigning?", Preferences.Default.Get("AddIncident", ""));

        // The signings table is still missing, so the upload fails again and is not reported as
        // complete.
        string upload = Do("answer Close", "tab 2", "tap Send Off-line Data");
        Assert.Contains("Data has been saved off-line", upload);
        Assert.DoesNotContain("Upload Complete", upload);
    }
}
