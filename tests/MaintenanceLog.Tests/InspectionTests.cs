/*
 * Tests of site selection, inspection lists and forms, photos and the inspection report, driven
 * through the phone against a seeded test server. OpenInspections starts the server with the
 * Inspect preference, logs in, picks a site and an inspection type, and returns the list screen.
 * The tests then open numbered rows (#n), fill or read answers, and check the server's tables with
 * direct queries.
 */
using Xunit;

namespace MaintenanceLog.Tests;

// the sample data: Fire Safety at Oak Court and Riverside House, Cleaning Audit at Riverside House only,
// a closed Fire Safety inspection at Riverside House (6 Jan 2025) with a photo of its second answer
public class InspectionTests : AppTest
{
    string OpenInspections(string site, string type = "Fire Safety")
    {
        StartServer();
        Start(new() { ["Inspect"] = "1" });
        LogIn();
        // Inspections is tapped twice, once before and once after the site is picked, and the list
        // is shown for the type picked last.
        return Do("tap Inspections", "pick cbClients " + site, "tap Inspections", "pick cbInspections " + type);
    }

    [Fact]
    public void ASiteIsChosenInThePickerOrFoundBySearchAndItsDetailsShown()
    {
        StartServer();
        Start(new() { ["Inspect"] = "1" });
        LogIn();
        // The notes label joins the site's name and address lines with \n.
        Assert.Contains("lblNotes Label \"Oak Court\\nAddress\\n3 Oak Road\\nYork", Do("tap Inspections", "pick cbClients Oak Court"));

        // The search text is lower case and partial, yet it finds Riverside House, as the next
        // screen shows.
        Do("tap btnClient", "type tbID riverside h");
        string page = Do("tap Select");
        Assert.Contains("cbClients Picker \"Riverside House\"", page);
        Assert.Contains("Riverside House\\nAddress\\n12 River Lane\\nLeeds\\nLS1 4AB\\nContact\\nMary Jones\\n0113 496 0001\\nNotes\\nKeys at reception", page);
    }

    [Fact]
    public void OnlyTheSitesTypesAreOfferedAndNewCreatesOneOfThePickedType()
    {
        string list = OpenInspections("Oak Court");
        // The {…} part lists the picker's choices: Oak Court offers Fire Safety only.
        Assert.Contains("cbInspections Picker \"Fire Safety\" {Fire Safety}", list);
        // No MyLabel rows means Oak Court has no inspections listed yet.
        Assert.DoesNotContain("MyLabel", list);

        string created = Do("tap New");
        Assert.Contains("ALERT Inspection: Inspection successfully created [Close]", created);
        Assert.Contains("MyLabel \"jsmith\" (tap)", created);
        // Single() fails unless exactly one inspection now exists at Oak Court, and its TYPEID 1
        // is the picked Fire Safety.
        Assert.Equal("1", Server.Query("select TYPEID from inspections i join template_1005 s on s.DOC_ID=i.SITEID where s.CAREROOMSNAME='Oak Court'").Single()[0]);
    }

    [Fact]
    public void AnInspectionIsFilledSavedAndClosedThenReadOnly()
    {
        OpenInspections("Riverside House");
        Do("tap New", "answer Close");
        string form = Do("tap #6");
        Assert.Contains("Label \"Fire exits clear\"", form);
        // #6 is the answer picker for the first question, and #12 is a free-text answer.
        Assert.Contains("#6 MyPicker {Yes | No}", form);
        Assert.Contains("#12 MyEditor \"\"", form);

        Do("pick #6 No", "type #12 Fire door wedged open");
        Assert.Contains("ALERT Inspection: Inspection successfully downloaded [Close]", Do("tap Save"));
        form = Do("answer Close", "tap #6");
        Assert.Contains("#6 MyPicker \"No\" {Yes | No}", form);
        Assert.Contains("#12 MyEditor \"Fire door wedged open\"", form);
        // A saved answer is shown with " - jsmith" appended, naming who saved it.
        Assert.Contains(" - jsmith\"", form);

        // Close closes the inspection. Reopened, its answers and the Save button are all [off].
        Do("tap Close", "answer Close");
        form = Do("tap #6");
        Assert.Contains("#12 MyEditor \"Fire door wedged open\" [off]", form);
        Assert.Contains("btnSave Button \"Save\" [off]", form);
    }

    [Fact]
    public void TheSavedPhotosOfAQuestionAreListed()
    {
        OpenInspections("Riverside House");
        Do("tap #6");
        string photos = Do("tap #10");
        // Exactly one line of the photo screen holds an image: the sample data's one photo of this
        // question.
        Assert.Single(photos.Split('\n'), l => l.Contains("Image (picture)"));
        // Photos cannot be added because the sample inspection is closed.
        Assert.Contains("btnPhoto Button \"Take Photo\" [off]", photos);
        Do("back");
        // Another question (#7) has no photo.
        Assert.DoesNotContain("(picture)", Do("tap #7"));
    }

    [Fact]
    public void TheReportShowsTheRangesAnswersAndIsQueuedToEveryAddress()
    {
        // An inspection dated 3 Jan is added, so the 1 to 6 Jan range covers both it and the
        // closed one of 6 Jan.
        OpenInspections("Riverside House");
        // an earlier inspection in the range, the first of the report's tables
        Server.Execute("insert into inspections (DID, SITEID, TYPEID, CREATED, STAFF) select 2, DOC_ID, 2, '2025-01-03 10:00:00', 'jsmith' from template_1005 where CAREROOMSQRCODE='SITE-RIV';" +
            "insert into inspection_answers (DID, ITEMID, VALUE) values (2, 5, 'Floors polished')");
        string report = Do("back", "tap Inspection Report", "date DateFrom 2025-01-01", "date DateTo 2025-01-06", "tap Create");
        Assert.Contains("Label \"Extinguishers checked\"", report);
        Assert.Contains("Label \"Two extinguishers due for service\"", report);
        Assert.Contains("Label \"Floors polished\"", report);

        // The e-mail is only queued: a row in template_60119 with status New and the report as
        // HTML table cells in the body.
        Assert.Contains("ALERT email: email queued to send [Close]", Do("tap Create and email"));
        Assert.Single(Server.Query("select DOC_ID from template_60119 where EmailQueueTo='manager@example.com' and EmailQueueSubject='Inspection' and EmailQueueStatus='New' " +
            "and EmailQueueBody like '%<td>Two extinguishers due for service</td>%'"));
    }
}
