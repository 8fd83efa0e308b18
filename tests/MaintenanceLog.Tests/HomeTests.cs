/*
 * Tests of the home and About pages. The preferences passed to Start brand the home page and show
 * or hide the clock buttons. Values saved in the app, such as the staff ID and server settings,
 * survive a later Start. Settings open only after the right PIN. Clocking in is refused until a
 * staff ID is stored.
 */
using Xunit;

namespace MaintenanceLog.Tests;

public class HomeTests : AppTest
{
    [Fact]
    public void StartsOnHomeBrandedFromPreferencesAndAboutShowsTheVersion()
    {
        Start(new() { ["Name"] = "Acme Cleaning", ["Clocking"] = "1" });
        string home = Phone.Screen();
        Assert.StartsWith("[home]", home);
        Assert.Contains("lblCompany Label \"Acme Cleaning\"", home);
        Assert.Contains("btnClockIn Button \"Clock In\"", home);
        Assert.Contains("btnClockOut Button \"Clock Out\"", home);
        // The About tab shows the app name and its version.
        Assert.Contains("Site Supervisor 2.49", Do("tab 2"));

        // Restarting with Clocking set to 0 removes both clock buttons.
        Start(new() { ["Clocking"] = "0" });
        Assert.DoesNotContain("Clock In", Phone.Screen());
    }

    [Fact]
    public void StaffIdIsKeptAfterARestart()
    {
        Start(new() { ["Clocking"] = "1" });
        Do("tap Staff ID", "type tbUnit 4711", "tap Save");
        Assert.StartsWith("[home]", Phone.Screen());

        // Start without preferences reopens the app, keeping what Save stored.
        Start();
        Assert.Contains("tbUnit Entry \"4711\"", Do("tap Staff ID"));
    }

    [Fact]
    public void SettingsRefuseAWrongPinAndStoreTheServerAddress()
    {
        Start();
        Do("tab 2", "tap Settings", "type tbPIN 1234");
        Assert.Contains("ALERT Settings: The PIN is not correct [Close]", Do("tap OK"));
        Assert.DoesNotContain("tbServer", Do("answer Close"));

        // PIN 0000 is accepted. The server address and project are then entered and saved.
        Do("type tbPIN 0000", "tap OK", "type tbServer 127.0.0.1:5000", "type tbProject 3", "tap Save");
        // Saving settings returns to the About page.
        Assert.StartsWith("[AboutPage]", Phone.Screen());

        Start();
        string settings = Do("tab 2", "tap Settings", "type tbPIN 0000", "tap OK");
        Assert.Contains("tbServer Entry \"127.0.0.1:5000\"", settings);
        Assert.Contains("tbProject Entry \"3\"", settings);
    }

    [Fact]
    public void ClockInWithoutAStaffIdIsRefused()
    {
        Start(new() { ["Clocking"] = "1" });
        // The alert is shown and the app stays on the home page.
        Assert.Contains("ALERT Clock In / Out: Please fill in your Staff ID before using this feature [Close]", Do("tap Clock In"));
        Assert.StartsWith("[home]", Phone.Screen());
    }
}
