using Microsoft.Maui.Storage;
using Xunit;

namespace MaintenanceLog.Tests;

public class AboutTests : AppTest
{
    [Fact]
    public void ImportSettingsAppliesTheCustomersSettingsAndRefusesAnUnknownId()
    {
        StartServer("update customers set NAME='Bright Cleaning' where ID='DEMO'");
        Start();
        // The unknown ID is submitted with enter, so it is refused without Save being tapped.
        Do("tab 2", "tap Import Settings", "type tbID NOSUCH");
        Assert.Contains("ALERT Customer ID: This customer ID is not recognised [Close]", Do("enter"));
        Do("answer Close", "tap Import Settings", "type tbID DEMO");
        // The known ID goes through the Save button instead. The server renamed that customer
        // beforehand, so the imported name is visible afterwards.
        Assert.Contains("ALERT Customer ID: Customer settings imported successfully [Close]", Do("tap Save"));
        Do("answer Close");
        Assert.Contains("Bright Cleaning.", Phone.Screen());

        // Back on the first tab, the imported company name and the clock-in button show, and after
        // login the rota button appears.
        string home = Do("tab 1");
        Assert.Contains("lblCompany Label \"Bright Cleaning\"", home);
        Assert.Contains("btnClockIn Button", home);
        LogIn();
        Assert.Contains("btnRota Button", Phone.Screen());
    }

    [Fact]
    public void SynchroniseCachesEveryCallAndItsChainedOnesAndCompletesOnce()
    {
        StartServer(@"insert into template_1005 (DOC_ID, CAREROOMSNAME) values (5, 'Town Hall');
            insert into template_60170 (DOC_ID, ClnLocationDescription, ClnLocationProfileID, ClnLocationClientID) values (50, 'Foyer', 3, 5);
            insert into template_60171 (ClnItemDescription, ClnItemProfileID) values ('Floor', 3);
            insert into template_60173 (ClnLocationPictureImage, ClnLocationPictureRefId) values ('AAAA', 50);
            insert into inspection_types (ID, NAME) values (8, 'Fire Safety');
            insert into inspection_items (TYPEID, DESCRIPTION) values (8, 'Exits clear');
            insert into estimation_cards (REF, NAME) values (9, 'Office');");
        Start();
        string sync = Do("tab 2", "tap Synchronise for Off-line Use");
        // A single dialog means the completion alert is raised once, however many calls the
        // synchronisation makes.
        Assert.Single(Phone.Dialogs);
        Assert.Contains("ALERT Synchronisation: Synchronisation Complete [OK]", sync);
        // Each fixed call caches its result under a preference key of its own.
        foreach (string key in new[] { "TGetVersion", "TW8NFCUsersByName", "TSBUsersByName", "T1004", "T1006", "T20021", "T60135", "TSetting", "TCMSiteData",
            "TCMInspectionFilter", "TCMInspections", "TCMEstimations", "TCMFullData" })
            Assert.True(Preferences.Default.ContainsKey(key), key);
        // Chained calls are keyed by an ID from the parent row. Site DOC_ID 5 gives its location
        // data, the location's profile 3 gives item data, location DOC_ID 50 its photos,
        // inspection type 8 its items and estimation card REF 9 its items.
        Assert.Contains("Foyer", Preferences.Default.Get("TCMLocationData5", ""));
        Assert.Contains("Floor", Preferences.Default.Get("TCMItemData3", ""));
        Assert.Contains("AAAA", Preferences.Default.Get("TCMPhotoData50", ""));
        Assert.Contains("Exits clear", Preferences.Default.Get("TCMInspectionItemsFilled8", ""));
        Assert.StartsWith("<ITEMS>", Preferences.Default.Get("TCMEstimationItems9", ""));
    }
}
