/*
 * Tests of the daily rota screens: assigning, splitting, deleting and marking absence, queueing a
 * failed save, copying a day, authorising times, and the DLA report. Day seeds sites, staff, a
 * second job and three rota rows. Shift times are in quarter hours from midnight, so 24 is 6:00,
 * 56 is 14:00 and 88 is 22:00, as the report and the authorise screen show. OpenDay picks 3 March
 * 2025, Abbey Road and the Late shift. Results are read with Server.Rows, which joins columns with
 * ::: and rows with ;;;.
 */
using Microsoft.Maui.Storage;
using Xunit;

namespace MaintenanceLog.Tests;

public class RotaTests : AppTest
{
    // 3 March 2025 at Abbey Road or West Lane: Ann Early elsewhere, Carl Early here, Dean free, John Late here rostered by
    // another user; jsmith may use work group Cleaner (4) only
    const string Day = @"insert into template_1005 (DOC_ID, CAREROOMSNAME) values (70, 'Abbey Road'), (71, 'West Lane');
        insert into template_1006 (DOC_ID, CARERSSurname, CARERSFirstName) values (72, 'Brown', 'Ann'), (73, 'Cole', 'Carl'), (74, 'Dean', 'Dan');
        insert into jobfunctions (JOBFUNCTIONID, JOBFUNCTIONNAME) values (5, 'Porter');
        insert into rota (EMPLOYEEID, DATE, SITEID, JOBID, SHIFTID, STTIME, ENTIME, LASTUSER) values (72, '2025-03-03', 71, 4, 1, 24, 56, 'jsmith'),
            (73, '2025-03-03', 70, 4, 1, 24, 56, 'jsmith'), (12, '2025-03-03', 70, 4, 2, 56, 88, 'mbrown');";

    /// <summary>
    /// The button name selects the screen: Rota, or Authorise for the authorising one.
    /// </summary>
    string OpenDay(string button = "Rota")
    {
        LogIn();
        Do("tap " + button, "date DateOccurred 2025-03-03", "pick cbSite Abbey Road", "pick cbShift Late");
        return Do("tap OK");
    }

    [Fact]
    public void ADaysShiftsAreAssignedSplitDeletedAndMarkedAbsentAndSaved()
    {
        StartServer(Day);
        Start(new() { ["Rota"] = "1" });
        LogIn();
        // Only the user's Cleaner work group is offered.
        Assert.Contains("cbJob Picker \"Cleaner\" {Cleaner}", Do("tap Rota"));
        Do("tap Back");
        Assert.Contains("lblAllocated Label \"Cleaner allocated: 3\"", OpenDay());

        // Ann split, Carl deleted, Dean assigned, John on holiday
        Do("tap #15", "tap #15", "tap #15", "tap #18", "tap #21", "tap #23", "type #24 dentist");
        // Leaving with unsaved changes warns, and Cancel stays on the screen to save.
        Assert.Contains("ALERT Items Not Saved", Do("tap Back"));
        Do("answer Cancel");
        Do("tap Save");
        string day = Phone.Screen();
        Assert.Contains("Cleaner allocated: 2", day);
        // Ann's two shifts are joined with " / " in both the site and the shift labels.
        Assert.Contains("#14 MySiteLabel \"West Lane - Cleaner / Abbey Road - Cleaner\" (tap)\n#15 MyShiftLabel \"Early / Late\"", day);
        // Carl's row is emptied by the delete.
        Assert.Contains("#17 MySiteLabel \"\" (tap)\n#18 MyShiftLabel \"\"", day);
        Assert.Contains("#20 MySiteLabel \"Abbey Road - Cleaner\" (tap)\n#21 MyShiftLabel \"Late\"", day);
        // John's row shows the absence and its typed note.
        Assert.Contains("#23 MySiteLabel \"Holiday\" (tap)\n#24 MyAbsenceEntry \"dentist\"", day);
    }

    [Fact]
    public void ASaveThatFailsIsQueuedAndSentWhenTheRotaIsOpenedAgain()
    {
        StartServer(Day);
        Start(new() { ["Rota"] = "1" });
        OpenDay();
        // #21 assigns Dean to the picked Late shift. The server is then stopped, so the save
        // fails.
        Do("tap #21");
        Server.Dispose();
        Do("tap Save");
        // The failed save shows no dialog and is kept in the AddRota preference.
        Assert.Empty(Phone.Dialogs);
        Assert.StartsWith("RotaChangeData?data=", Preferences.Default.Get("AddRota", ""));

        StartServer(Day);
        Start();
        LogIn();
        // Opening the rota sends the queued change: Dean gets site 70 and shift 2, and the queue
        // is cleared.
        Do("tap Rota");
        Assert.Equal("70:::2;;;", Server.Rows("select SITEID, SHIFTID from rota where EMPLOYEEID=74"));
        Assert.Equal("", Preferences.Default.Get("AddRota", ""));
    }

    [Fact]
    public void ADaysRotaIsCopiedToAnotherDayWhichCanThenBeShown()
    {
        StartServer(Day);
        Start(new() { ["Rota"] = "1" });
        OpenDay();
        // The first Copy offers the next day, 2025-03-04, and the second copies the 3 shifts to
        // it.
        Assert.Contains("DateOccurred DatePicker \"2025-03-04\"", Do("tap Copy"));
        Assert.Contains("lblInfo Label \"3 shifts copied to 2025-03-04\"", Do("tap Copy"));
        string moved = Do("tap Move to new date");
        Assert.Contains("lblPeriod Label \"Tue 04/03/2025 - Daily Rota\"", moved);
        Assert.Contains("Cleaner allocated: 3", moved);
    }

    [Fact]
    public void ShiftTimesTicksAndNotesAreAuthorisedButNotOnAnotherUsersRows()
    {
        // Dean's holiday row (ABSENCEID 1) is added so that there is an absence to authorise.
        StartServer(Day + "insert into rota (EMPLOYEEID, DATE, SITEID, JOBID, ABSENCEID, LASTUSER) values (74, '2025-03-03', 70, 4, 1, 'jsmith');");
        Start(new() { ["Authorise"] = "1" });
        string day = OpenDay("Authorise");
        Assert.Contains("#26 MySiteLabel \"Holiday \" (tap)\n#27 Label \"Authorise\"", day);
        // John's row, rostered by mbrown, shows 14:00 to 22:00 in light grey.
        Assert.Contains("#34 MyShiftLabel \"14:00\" (tap)\n#35 MyShiftLabel \"22:00\" (tap) (LightGray)", day);

        // Ann: end +15, start -15, seen, a note; Dean's holiday authorised; John's row is another user's
        Do("tap #16", "tap #14", "tap #13", "toggle #12", "toggle #28", "tap #36");
        // A double tap on the row opens the notes page.
        Assert.StartsWith("[rotanotes]", Do("doubletap #10"));
        Do("type tbNote late bus", "tap Save");
        Assert.Contains("MySiteLabel \"West Lane - Cleaner late bus\" (tap) (LightGreen)", Do("tap Save"));
        // Ann's authorised times are 23 (5:45) and 57 (14:15), one quarter hour off each end, with
        // seen set and the note stored. Carl and Dean are authorised with no time changes. John's
        // row stays all zero because another user rostered it.
        Assert.Equal("12:::0:::0:::0:::0:::;;;72:::1:::1:::23:::57:::late bus;;;73:::1:::0:::24:::56:::;;;74:::1:::0:::0:::0:::;;;",
            Server.Rows("select EMPLOYEEID, AUTHORISED, SEEN, STAUTHORISE, ENAUTHORISE, NOTES from rota where DATE='2025-03-03' order by EMPLOYEEID"));
    }

    [Fact]
    public void TheDlaReportShowsTheDaysRotaOfTheUsersWorkGroups()
    {
        // Dean's extra row is in work group 5 (Porter), which the user may not use.
        StartServer(Day + "insert into rota (EMPLOYEEID, DATE, SITEID, JOBID, SHIFTID, STTIME, ENTIME) values (74, '2025-03-03', 70, 5, 2, 56, 88);");
        Start(new() { ["Name"] = "Evretor" });
        LogIn();
        string report = Do("tap View DLA", "date DateOccurred 2025-03-03", "tap OK", "tap Create");
        Assert.Contains("Brown, Ann West Lane - Cleaner Early 6:00 14:00 Cole, Carl Abbey Road - Cleaner Early", report);
        // The report leaves out the Porter row because only the user's work groups are shown.
        Assert.DoesNotContain("Porter", report);
    }
}
