using Xunit;

namespace MaintenanceLog.Tests;

public class ClockingTests : AppTest
{
    [Fact]
    public void AWeeksClockingsAreConfirmedOnlyFromAMondayUntilNoDayIsLeft()
    {
        // Site 70 has an in and an out for employee 12 on that week's Monday, and only an in on
        // the Tuesday.
        StartServer(@"insert into template_1005 (DOC_ID, CAREROOMSNAME) values (70, 'Abbey Road');
            insert into template_1001 (CARECLOCKACTUALCLOCK, CARECLOCKRESIDENT, CARECLOCKClientID, CARECLOCKEmployeeID) values
                ('2025-03-03 08:00:00', 'Abbey Road - In', 70, 12), ('2025-03-03 16:30:00', 'Abbey Road - Out', 70, 12), ('2025-03-04 09:00:00', 'Abbey Road - In', 70, 12);");
        Start(new() { ["Name"] = "Evretor" });
        LogIn();
        // A Tuesday is refused as the week-commencing date. The same week's Monday is accepted and
        // lists its clockings.
        Do("tap Confirm Timesheet", "date DateOccurred 2025-03-04");
        Assert.Contains("ALERT Date: Please select a Monday for week commencing date [Close]", Do("tap OK"));
        string week = Do("answer Close", "date DateOccurred 2025-03-03", "tap OK");
        // Monday shows both times with the site between them. Tuesday has only its in time, so its
        // out is set by hand.
        Assert.Contains("FromTimeMo MyTimePicker \"08:00\"\n#10 lblMoIn MyLabel \"Abbey Road\"\n#11 ToTimeMo MyTimePicker \"16:30\"", week);
        Assert.Contains("FromTimeTu MyTimePicker \"09:00\"", week);

        // Wednesday to Saturday get a status but Sunday is left out, so the first Confirm is
        // refused. The days already settled then show as [off].
        Do("time ToTimeTu 17:15", "pick cbWe Holiday", "pick cbTh Sick", "pick cbFr Not Working", "pick cbSa Not Working");
        Assert.Contains("ALERT Save: There are days that still require confirmation [Close]", Do("tap Confirm"));
        Assert.Contains("ToTimeTu MyTimePicker \"17:15\" [off]", Phone.Screen());
        Assert.Contains("cbWe MyPicker \"Holiday\" {Working | Not Working | Holiday | Sick | WGC} [off]", Phone.Screen());
        Do("answer Close", "pick cbSu Not Working");
        Assert.Contains("ALERT Save: Clockings successfully confirmed [Close]", Do("tap Confirm"));
        // Confirmed entries after Tuesday's in carry CARECLOCKLINKNO=1. Tuesday's out is at the
        // chosen time with no note, and each status day is at midnight with its status as the
        // note. Columns are joined by ::: and rows by ;;;.
        Assert.Equal("2025-03-04 17:15:00:::;;;2025-03-05 00:00:00:::Holiday;;;2025-03-06 00:00:00:::Sick;;;2025-03-07 00:00:00:::Not Working;;;" +
            "2025-03-08 00:00:00:::Not Working;;;2025-03-09 00:00:00:::Not Working;;;",
            Server.Rows("select CARECLOCKACTUALCLOCK, CARECLOCKNOTES from template_1001 where CARECLOCKLINKNO=1 and CARECLOCKACTUALCLOCK>'2025-03-04 09:00:00' order by CARECLOCKACTUALCLOCK"));
    }

    [Fact]
    public void AClockingIsSentWithThePositionAndOneThatFailedIsSentAfterTheNextAndListedInTheTimesheet()
    {
        StartServer();
        // Clocking in while the server is down makes the send fail.
        Start(new() { ["Clocking"] = "1", ["Unit"] = "12" });
        Server.Dispose();
        Do("gps 51.5,-0.12", "tap Clock In");
        Assert.Contains("ALERT Send Failure", Do("scan SITE-1"));

        StartServer();
        // The restarted app, with a live server, sends the clock-out.
        Start(new() { ["Name"] = "Evretor" });
        Do("gps 51.5,-0.12", "tap Clock Out");
        Assert.Contains("Sent successfully", Do("scan SITE-1"));
        // Ordered by DOC_ID, the out comes before the in, so the failed clocking was sent after
        // the next one, both for employee 12.
        Assert.Equal("West Depot - Out:::12;;;West Depot - In:::12;;;", Server.Rows("select CARECLOCKRESIDENT, CARECLOCKEmployeeID from template_1001 order by DOC_ID"));

        // a phone that finds no position sends the clocking without one
        Start();
        Assert.Contains("Sent successfully", Do("tap Clock In", "scan SITE-1"));
        Assert.Equal(3, Server.Query("select DOC_ID from template_1001").Count);
        LogIn();
        // The timesheet lists the site from the clockings just sent.
        Assert.Contains("In MyLabel \"West Depot\"", Do("tap Confirm Timesheet", "tap OK"));
    }
}
