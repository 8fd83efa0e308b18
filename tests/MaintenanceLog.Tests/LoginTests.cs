/*
 * Tests of on-line and off-line log in, password changes and the inactivity timeout, driven
 * through the phone. Off-line log in relies on data cached by an earlier Synchronise. Portal
 * stands up a local HTTP listener whose answers lack the markers the service's own replies carry,
 * so an on-line log in through it fails as a communications problem. The tests check that this
 * failure leaves the cached data usable.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace MaintenanceLog.Tests;

public class LoginTests : AppTest
{
    [Fact]
    public void TheRightPasswordOpensTheMenuOfTheModulesAllowedAndAWrongOneIsRefused()
    {
        StartServer();
        Start(new() { ["Maintenance"] = "1", ["Estimate"] = "1" });
        // The refused log in keeps the typed name, and no field is left disabled.
        Assert.Contains("ALERT Password Authority: Either your username or password has not been recognised", LogIn("Wrong12345"));
        Do("answer OK");
        Assert.Contains("tbName Entry \"jsmith\"", Phone.Screen());
        Assert.DoesNotContain("[off]", Phone.Screen());
        // Sample123 is one character short of the right password. Enter submits the form like the
        // Login button.
        Assert.Contains("ALERT Password Authority", Do("type tbPassword Sample123", "enter"));

        // the name as the user may type it, with a space before it
        string menu = Do("answer OK", "type tbName  jsmith", "type tbPassword Sample1234", "enter");
        // The menu shows only the modules switched on in the preferences: Maintenance and
        // Estimations, with no Inspections or Change Password button.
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
        // The real server is stopped before the app is pointed at the portal.
        Server.Dispose();
        Server = null;
        // a network that answers with a page of its own: the log in fails and what Synchronise stored stays
        using (HttpListener portal = Portal(out string address))
        {
            // The IPAddress preference sends the app's requests to the portal's port.
            Start(new() { ["IPAddress"] = address });
            Assert.Contains("ALERT Communications: There has been a communications problem", Do("tap Login", "type tbName jsmith", "type tbPassword Sample1234", "tap btnLogin"));
            Do("answer Close", "tap Back");
        }

        // Off-line, the cached password is checked: a wrong one is refused, and the right one then
        // opens the menu.
        Assert.Contains("ALERT Password Authority", Do("tap Login", "type tbName jsmith", "type tbPassword Wrong12345", "tap Login Off-line"));
        string menu = Do("answer OK", "type tbPassword Sample1234", "tap Login Off-line");
        Assert.StartsWith("[mainscreen]", Phone.Screen());
        Assert.Contains("btnActions Button", menu);
    }

    // answers every request with a page, without the service's markers
    static HttpListener Portal(out string address)
    {
        // Binding port 0 makes the system choose a free port. The listener is stopped at once so
        // that HttpListener can take that port.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        address = "127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        HttpListener portal = new HttpListener();
        portal.Prefixes.Add("http://" + address + "/");
        portal.Start();
        // The loop answers every request with the same HTML page. When the test's using block
        // disposes the listener, the pending GetContextAsync throws and the loop ends.
        Task.Run(async () =>
        {
            while (true)
            {
                HttpListenerContext request = await portal.GetContextAsync();
                request.Response.OutputStream.Write(Encoding.ASCII.GetBytes("<html>Please sign in to the network</html>"));
                request.Response.Close();
            }
        });
        return portal;
    }

    [Fact]
    public void ChangePasswordStoresTheNewOneAndRefusesAWrongOrWeakOne()
    {
        StartServer();
        Start(new() { ["Maintenance"] = "0" });
        LogIn();
        // The steps are: a wrong current password is refused, then weakpass12 is refused for
        // having no upper case, and then a valid change returns to the menu.
        Do("tap Change Password", "type tbOld Wrong12345", "type tbNew NewPass2026", "type tbRepeat NewPass2026");
        Assert.Contains("ALERT Password: Current password is incorrect", Do("tap Save"));
        Do("answer Close", "type tbOld Sample1234", "type tbNew weakpass12", "type tbRepeat weakpass12");
        Assert.Contains("ALERT Password: Password must include upper case, lower case, numbers", Do("tap Save"));
        Do("answer Close", "type tbNew NewPass2026", "type tbRepeat NewPass2026");
        Do("tap Save");
        Assert.StartsWith("[mainscreen]", Phone.Screen());

        Do("tap Log Out");
        // After the change, the old password is refused.
        Assert.Contains("ALERT Password Authority", LogIn());
        Do("answer OK");
        // The name is still filled in from LogIn, so only the new password is typed.
        Do("type tbPassword NewPass2026", "enter");
        Assert.StartsWith("[mainscreen]", Phone.Screen());
    }

    [Fact]
    public void AfterTheTimeOutWithoutActivityTheUserIsReturnedHome()
    {
        StartServer();
        // The wait of 3.5 seconds runs past the TimeOut of 2, after which the app should have gone
        // back to the home page.
        Start(new() { ["TimeOut"] = "2" });
        LogIn();
        Assert.StartsWith("[mainscreen]", Phone.Screen());
        Thread.Sleep(3500);
        Phone.Wait();
        Assert.StartsWith("[home]", Phone.Screen());
    }
}
