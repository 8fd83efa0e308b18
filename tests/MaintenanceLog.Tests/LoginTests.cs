using Xunit;

namespace MaintenanceLog.Tests;

public class LoginTests : AppTest
{
    [Fact]
    public void TheRightPasswordOpensTheMenuOfTheModulesAllowedAndAWrongOneIsRefused()
    {
        StartServer();
        Start(new() { ["Maintenance"] = "1", ["Estimate"] = "1" });
        Assert.Contains("ALERT Password Authority: Either your username or password has not been recognised", LogIn("Wrong12345"));
        Do("answer OK");
        Assert.Contains("tbName Entry \"jsmith\"", Phone.Screen());
        Assert.DoesNotContain("[off]", Phone.Screen());

        string menu = Do("type tbPassword Sample1234", "enter");
        Assert.StartsWith("[mainscreen]", Phone.Screen());
        Assert.Contains("btnMaintenance Button", menu);
        Assert.Contains("btnEstimations Button", menu);
        Assert.DoesNotContain("btnInspections", menu);
        Assert.DoesNotContain("btnChangePassword", menu);
    }

    [Fact]
    public void LogInOfflineUsesWhatSynchroniseCachedAndTakesTheRightPasswordAfterAWrongOne()
    {
        StartServer();
        Start(new() { ["Action"] = "1" });
        Do("tab 2", "tap Synchronise for Off-line Use", "answer OK", "tab 1");
        Server.Dispose();
        Server = null;

        Assert.Contains("ALERT Password Authority", Do("tap Login", "type tbName jsmith", "type tbPassword Wrong12345", "tap Login Off-line"));
        string menu = Do("answer OK", "type tbPassword Sample1234", "tap Login Off-line");
        Assert.StartsWith("[mainscreen]", Phone.Screen());
        Assert.Contains("btnActions Button", menu);
    }

    [Fact]
    public void ChangePasswordStoresTheNewOneAndRefusesAWrongOrWeakOne()
    {
        StartServer();
        Start(new() { ["Maintenance"] = "0" });
        LogIn();
        Do("tap Change Password", "type tbOld Wrong12345", "type tbNew NewPass2026", "type tbRepeat NewPass2026");
        Assert.Contains("ALERT Password: Current password is incorrect", Do("tap Save"));
        Do("answer Close", "type tbOld Sample1234", "type tbNew weakpass12", "type tbRepeat weakpass12");
        Assert.Contains("ALERT Password: Password must include upper case, lower case, numbers", Do("tap Save"));
        Do("answer Close", "type tbNew NewPass2026", "type tbRepeat NewPass2026");
        Do("tap Save");
        Assert.StartsWith("[mainscreen]", Phone.Screen());

        Do("tap Log Out");
        Assert.Contains("ALERT Password Authority", LogIn());
        Do("answer OK");
        Do("type tbPassword NewPass2026", "enter");
        Assert.StartsWith("[mainscreen]", Phone.Screen());
    }

    [Fact]
    public void AfterTheTimeOutWithoutActivityTheUserIsReturnedHome()
    {
        StartServer();
        Start(new() { ["TimeOut"] = "2" });
        LogIn();
        Assert.StartsWith("[mainscreen]", Phone.Screen());
        Thread.Sleep(3500);
        Phone.Wait();
        Assert.StartsWith("[home]", Phone.Screen());
    }
}
