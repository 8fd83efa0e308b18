/*
 * Runs the sign-in screen. The password field's Completed event, the log-in button and the
 * off-line button each set m_bOffline, disable the inputs and request "GetVersion" with HandleVer
 * as the callback. HandleVer takes the text between the first two ";;;" markers as the service
 * version, stores it, picks a user-list call from the maintenance flag and that version, and
 * records the choice in m_sbPermissions. HandleReturn parses the reply, refills the static
 * UserRows through GetData or GetDataSB according to that flag, and signs in the first row whose
 * name and password both match. The inputs are enabled again only when a reply yields no version
 * or no matching row, and m_bOffline is passed to every later call and to mainscreen.
 */
using MaintenanceLog;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;

namespace MaintenanceLog.Views;
using System;
using Microsoft.Maui.Controls;
using System.Collections.Generic;
using Microsoft.Maui.Graphics;
using System.Xml.Linq;
using System.Linq;

public partial class login : ContentPage
{
    /// <summary>
    /// Static, so it is shared by every instance of this page and outlives it; HandleReturn clears
    /// it before each parse, and it then holds only rows whose name matches the typed name.
    /// </summary>
    public static List<User> UserRows = new List<User>();
    /// <summary>
    /// Set by the button that started the attempt and passed unchanged to the version call, the
    /// user-list call and the mainscreen constructor, so one attempt is either wholly on-line or
    /// wholly off-line.
    /// </summary>
    private bool m_bOffline = false;
    /// <summary>
    /// Chosen in HandleVer when the user-list call is made, and read in HandleReturn to pick the
    /// parser that matches that reply's layout; true means GetDataSB, false means GetData.
    /// </summary>
    private bool m_sbPermissions = false;

    public login()
	{
		// Must run first, because the named controls (tbName, tbPassword, btnLogin, btnBack,
		// lblCompany) are only created here and BrandPage uses them straight after.
		InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);
        BrandPage();

        // Restores the name saved under "User" by the last successful sign-in in HandleReturn, so
        // the name field is filled in again on the next start.
        if (Preferences.Default.ContainsKey("User"))
        {
            App.mp.m_szLastUser = Preferences.Default.Get("User", "");
        }
        tbName.Text = App.mp.m_szLastUser;
        // Pressing return in the password field starts the same sequence as Login_Tapped: an
        // on-line version request with the inputs disabled until a reply comes back.
        tbPassword.Completed += (s, e) =>
        {
            m_bOffline = false;
            App.mp.CallServerFunctionRetry("GetVersion", false, HandleVer, true, "TGetVersion", m_bOffline);
            tbName.IsEnabled = false;
            tbPassword.IsEnabled = false;
            btnLogin.IsEnabled = false;
        };
    }
    /// <summary>
    /// Applies the stored company name and button colours; the colour strings go through
    /// Color.FromHex, so they must be hex colour text.
    /// </summary>
    public void BrandPage()
    {

        lblCompany.Text = App.mp.m_szName;
        btnLogin.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnLogin.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }
    /// <summary>
    /// Returns to the previous page; the pop is not awaited, so this handler finishes before the
    /// navigation does.
    /// </summary>
    private void Back_Tapped(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }

    /// <summary>
    /// Compares the typed password with the stored one in one of two ways, chosen by whether
    /// Decrypt throws. If Decrypt succeeds, the trimmed input must be longer than eight characters
    /// and equal the decrypted text, so an exact eight-character match such as "abcdefgh" is still
    /// refused. If Decrypt succeeds but the texts differ, the result is false and the fallback
    /// below is not tried.
    /// </summary>
    public static bool checkPassword(string txtPassword, string dbPassword)
    {
        // A null input becomes empty text, so the length test and the checksum loop below never
        // see null.
        if (txtPassword != null)
        {
            txtPassword = txtPassword.Trim();
        }
        else
        {
            txtPassword = "";
        }
        try
        {
            string dbPass = App.mp.Decrypt(dbPassword);
            // the stored password comes back padded with NULs to the cipher's block size
            if (txtPassword.Length > 8 && txtPassword == dbPass.TrimEnd('\0'))
            {
                return (true);
            }
        }
        catch
        {
            // Fallback rule when Decrypt throws: sums each character code times its 1-based
            // position and compares the decimal text of that sum with the stored value. For
            // example, "ab" gives 97*1 + 98*2 = 293, so it matches a stored "293". This path has
            // no minimum length.
            int total = 0;
            for (int x = 0; x < txtPassword.Length; x++)
            {
                char ch = txtPassword[x];
                total = total + ((int)ch * (x + 1));
            }
            if (total.ToString() == dbPassword)
            {
                return (true);
            }
        }
        // Reached when the decrypted text differs, or when the fallback sum does not equal the
        // stored text.
        return (false);
    }
    /// <summary>
    /// Called only from HandleReturn after a match; the flag passed on tells mainscreen which mode
    /// the sign-in used. The push is not awaited.
    /// </summary>
    public void SetMainPage()
    {
        Navigation.PushAsync(new mainscreen(m_bOffline) { Title = "Home", IconImageSource = "tab_feed.png" });
    }
    /// <summary>
    /// Starts an on-line attempt. The inputs stay disabled until HandleVer or HandleReturn turns
    /// them back on after a failed step.
    /// </summary>
    private void Login_Tapped(object sender, EventArgs e)
    {
        m_bOffline = false;
        App.mp.CallServerFunctionRetry("GetVersion", false, HandleVer, true, "TGetVersion", m_bOffline);
        tbName.IsEnabled = false;
        tbPassword.IsEnabled = false;
        btnLogin.IsEnabled = false;
    }

    /// <summary>
    /// Starts an off-line attempt through the same version call and callback as the on-line path;
    /// only the flag passed along differs.
    /// </summary>
    private void LoginOffline_Tapped(object sender, EventArgs e)
    {
        m_bOffline = true;
        tbName.IsEnabled = false;
        tbPassword.IsEnabled = false;
        btnLogin.IsEnabled = false;
        App.mp.CallServerFunctionRetry("GetVersion", false, HandleVer, true, "TGetVersion", m_bOffline);
    }

    /// <summary>
    /// Callback for the "GetVersion" request. The version is the text between the first ";;;" and
    /// the next ";;;" after it. For example, with "x;;;1030;;;y" the markers are at 1 and 8, so the
    /// version is Substring(4, 4) = "1030". That is stored in App.m_szServiceVer and the "Ver"
    /// preference before the user list is requested. The method returns true on every path.
    /// </summary>
    public bool HandleVer(string szIn)
    {
        if (szIn != null)
        {
            int startIndex = szIn.IndexOf(";;;");
            if (startIndex >= 0)
            {

                // Searching from startIndex + 3 skips the opening marker itself, so ";;;;;;" gives
                // an empty version and not a match on overlapping semicolons.
                int endIndex = szIn.IndexOf(";;;", startIndex + 3);
                if (endIndex >= 0)
                {
                    szIn = szIn.Substring(startIndex + 3, endIndex - startIndex - 3);
                    App.m_szServiceVer = szIn;
                    Preferences.Default.Set("Ver", App.m_szServiceVer);
                    // The maintenance flag "1" always selects the W8NFC call and GetData, whatever
                    // the version. Otherwise a version above 1029 selects SBUsersByName and
                    // GetDataSB, so "1030" takes the SB path and "1029" does not.
                    if (App.mp.m_szMaintenance == "1")
                    {
                        m_sbPermissions = false;
                        // The name is trimmed and lower-cased before Encrypt, so the lookup does
                        // not depend on case or surrounding spaces. HandleReturn repeats the same
                        // normalisation when it matches rows.
                        App.mp.CallServerFunctionRetry("W8NFCUsersByName?szName=" + App.Encrypt(tbName.Text.Trim().ToLower()), false, HandleReturn, true, "TW8NFCUsersByName", m_bOffline);
                    }
                    else
                    {
                        if (App.mp.Int32Parse(App.m_szServiceVer) > 1029)
                        {
                            m_sbPermissions = true;
                            App.mp.CallServerFunctionRetry("SBUsersByName?szName=" + App.Encrypt(tbName.Text.Trim().ToLower()), false, HandleReturn, true, "TSBUsersByName", m_bOffline);
                        }
                        else
                        {
                            m_sbPermissions = false;
                            App.mp.CallServerFunctionRetry("W8NFCUsersByName?szName=" + App.Encrypt(tbName.Text.Trim().ToLower()), false, HandleReturn, true, "TW8NFCUsersByName", m_bOffline);
                        }
                    }
                    // The inputs stay disabled here because HandleReturn re-enables them if the
                    // user-list reply fails to match.
                    return true;
                }
            }
        }
        // no version came (none stored for an off-line log in): the user may try again
        tbName.IsEnabled = true;
        // Unlike HandleReturn, this path shows no message; the fields simply become usable again.
        tbPassword.IsEnabled = true;
        btnLogin.IsEnabled = true;
        return true;
    }
    /// <summary>
    /// Shows a fixed "Server not found" alert without awaiting it and always returns true. It does
    /// not re-enable the inputs.
    /// </summary>
    public bool HandleFail(FailData fd)
    {
        DisplayAlert("Communications Problem", "Server not found", "Close");
        return true;
    }
    /// <summary>
    /// Callback for the user-list request. Anything after the first "&lt;/USERS&gt;" is cut off
    /// before parsing; the "+ 8" keeps the closing tag itself. A null reply, a reply without that
    /// tag, or no matching row all end at the same alert, and the inputs are re-enabled.
    /// </summary>
    public bool HandleReturn(string szIn)
    {
        if (szIn != null)
        {
            string szRx = szIn;
            int endIndex = szRx.IndexOf("</USERS>");
            if (endIndex != -1)
            {
                szRx = szRx.Substring(0, endIndex + 8);
                XDocument xd = XDocument.Parse(szRx);
                // Cleared before either parser runs, so rows from an earlier attempt can never
                // satisfy this one.
                UserRows.Clear();
                if (m_sbPermissions)
                    GetDataSB(xd);
                else
                    GetData(xd);
                if ((UserRows != null))
                {
                    foreach (User ju in UserRows)
                    {
                        // Both the name and the password must match, so two rows with the same
                        // name but different passwords are tried in document order and the first
                        // one that passes checkPassword wins.
                        if (ju.Name.Trim().ToLower() == tbName.Text.Trim().ToLower() && (checkPassword(tbPassword.Text, ju.Password.ToString())))
                        {
                            // DID and ID are ints parsed by this page's Int32Parse, so a missing
                            // or non-numeric attribute arrives here as "0".
                            App.mp.szLogID = ju.DID.ToString();
                            App.mp.szUserID = ju.ID.ToString();
                            App.mp.m_szLastUser = ju.Name.ToString();
                            // Saves the name under the preference key the constructor reads back
                            // on the next start.
                            Preferences.Default.Set("User", ju.Name);
                            App.mp.currentUser = ju;
                            // The password is cleared and the inputs stay disabled before
                            // navigating, so going back to this page shows an empty password
                            // field.
                            tbPassword.Text = "";
                            Waiter.start();
                            tbName.IsEnabled = false;
                            tbPassword.IsEnabled = false;
                            btnLogin.IsEnabled = false;
                            SetMainPage();

                            return (true);
                        }
                    }
                }
            }
        }
        // Shown for every failed outcome, including a reply that has no "</USERS>" tag; it is not
        // awaited.
        DisplayAlert("Password Authority", "Either your username or password has not been recognised - Please check your details are correct and try again", "OK");
        tbName.IsEnabled = true;
        tbPassword.IsEnabled = true;
        btnLogin.IsEnabled = true;
        return (true);
    }

    /// <summary>
    /// Turns any text that int.Parse rejects into 0, including null, empty text, letters and
    /// out-of-range numbers. Every numeric attribute the parsers read goes through here, so a
    /// missing value and a literal "0" cannot be told apart.
    /// </summary>
    private int Int32Parse(string szIn)
    {
        try { return (int.Parse(szIn)); }
        catch { return (0); }
    }

    /// <summary>
    /// Parser for the W8NFC reply, in two passes over every element under the root. The first pass
    /// builds a User from each USER element's attributes and keeps only those whose name matches
    /// the typed name. The second pass walks each SET element and, for every kept user whose SETID
    /// list names that set, copies in the set's areas, job functions and PDA values.
    /// </summary>
    private void GetData(XDocument xd)
    {
        List<string> sortBuffer = new List<string>();
        // Cleared at the start of each parse; it is refilled below with the name of every area
        // permission whose value is "true".
        App.mp.szAreaRows.Clear();
        int num = 0;
        // The first descendant of the document is its root element, and Descendants() on it
        // returns every element at any depth, so USER and SET elements are found however deeply
        // they are nested.
        var rot = xd.Descendants().ElementAt(0).Descendants();
        foreach (XElement xe in rot.ToList())
        {
            if (xe.Name == "USER")
            {
                User o = new User();
                foreach (XAttribute xa in xe.Attributes())
                {
                    if (xa.Name == "NAME")
                    {
                        o.Name = xa.Value;
                        bool used = false;
                        for (int r = 0; r < sortBuffer.Count; r++)
                        {
                            if (o.Name.CompareTo(sortBuffer[r]) < 0)
                            {
                                sortBuffer.Insert(r, xa.Value);
                                used = true;
                                break;
                            }
                        }
                        if (used == false)
                            sortBuffer.Add(xa.Value);
                        num++;
                    }
                    else if (xa.Name == "PASSWORD")
                    {
                        o.Password = xa.Value;
                    }
                    else if (xa.Name == "ID")
                    {
                        o.ID = Int32Parse(xa.Value);
                    }
                    else if (xa.Name == "SETID")
                    {
                        o.SETID = xa.Value;
                    }
                    else if (xa.Name == "DID")
                    {
                        o.DID = Int32Parse(xa.Value);
                    }
                    else if (xa.Name == "Online")
                    {
                        o.Online = xa.Value;
                    }

                }
                // Rows whose name differs from the typed name, compared trimmed and
                // case-insensitively, are dropped here, so the SET pass below only fills rows that
                // HandleReturn can match.
                if (o.Name.Trim().ToLower() == tbName.Text.Trim().ToLower())
                    UserRows.Add(o);
            }
        }
        // The second pass starts only after every USER has been read, so a SET that appears before
        // its users in the document is still applied.
        foreach (XElement xe in rot.ToList())
        {
            if (xe.Name == "SET")
            {
                foreach (XAttribute xa in xe.Attributes())
                {
                    if (xa.Name == "ID")
                    {
                        string v = xa.Value;
                        // A user's SETID is a comma-separated list compared number by number;
                        // "3,7" takes both set 3 and set 7. Both sides go through Int32Parse, so
                        // any piece that does not parse counts as 0.
                        for (int c = 0; c < UserRows.Count; c++)
                        {
                            string[] sets = UserRows[c].SETID.Split(',');
                            for (int n = 0; n < sets.Length; n++)
                            {
                                if (Int32Parse(sets[n]) == Int32Parse(v))
                                {
                                    // Descendants() here walks every depth inside the SET, so the
                                    // AREA, JOBFUNCTION and PDA tests below also match elements
                                    // nested inside other elements of the set.
                                    foreach (XElement xe2 in xe.Descendants())
                                    {
                                        if (xe2.Name == "AREA")
                                        {
                                            foreach (XElement xe3 in xe2.Descendants())
                                            {
                                                if (xe3.Name == "PERMISSION")
                                                {
                                                    string n1 = "";
                                                    string v1 = "";
                                                    foreach (XAttribute xa2 in xe3.Attributes())
                                                    {
                                                        if (xa2.Name == "NAME")
                                                        {
                                                            n1 = xa2.Value;
                                                        }
                                                        if (xa2.Name == "VALUE")
                                                        {
                                                            v1 = xa2.Value;
                                                        }
                                                    }
                                                    // Area entries are unique by name per user. When
                                                    // sets overlap, or a set is named twice in SETID,
                                                    // the first value seen is kept and later ones are
                                                    // ignored.
                                                    bool exists = false;
                                                    for (int k = 0; k < UserRows[c].Area.Count; k++)
                                                    {
                                                        if (UserRows[c].Area[k].Name == n1)
                                                            exists = true;
                                                    }
                                                    if (exists == false)
                                                    {
                                                        Permission2 p2 = new Permission2();
                                                        UserRows[c].Area.Add(p2);
                                                        p2.Name = n1;
                                                        // Only the text "true", trimmed and in any case,
                                                        // turns an area on; any other value, including a
                                                        // missing one, leaves it off and out of szAreaRows.
                                                        if (v1.ToLower().Trim() == "true")
                                                        {
                                                            p2.State = true;
                                                            App.mp.szAreaRows.Add(n1);
                                                        }
                                                        else
                                                            p2.State = false;
                                                        foreach (XElement xe4 in xe3.Descendants())
                                                        {
                                                            if (xe4.Name == "JOBFUNCTION")
                                                            {

                                                                // Job functions inside an area go to that area's own
                                                                // JF list, unique by name within that area; State
                                                                // and ID are ints, and anything that does not parse
                                                                // becomes 0.
                                                                foreach (XElement xe6 in xe4.Descendants())
                                                                {
                                                                    if (xe6.Name == "PERMISSION")
                                                                    {
                                                                        string n3 = "";
                                                                        string v3 = "";
                                                                        string id2 = "";
                                                                        foreach (XAttribute xa2 in xe6.Attributes())
                                                                        {
                                                                            if (xa2.Name == "NAME")
                                                                            {
                                                                                n3 = xa2.Value;
                                                                            }
                                                                            if (xa2.Name == "VALUE")
                                                                            {
                                                                                v3 = xa2.Value;
                                                                            }
                                                                            if (xa2.Name == "ID")
                                                                            {
                                                                                id2 = xa2.Value;
                                                                            }
                                                                        }
                                                                        bool exists2 = false;
                                                                        for (int k = 0; k < p2.JF.Count; k++)
                                                                        {
                                                                            if (p2.JF[k].Name == n3)
                                                                                exists2 = true;
                                                                        }
                                                                        if (exists2 == false)
                                                                        {

                                                                            Permission3 p3 = new Permission3();
                                                                            p2.JF.Add(p3);
                                                                            p3.Name = n3;
                                                                            p3.State = Int32Parse(v3);
                                                                            p3.ID = Int32Parse(id2);

                                                                        }
                                                                    }

                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // Job functions found anywhere in the set are added to the
                                        // user's own JF list, keeping the first entry for each
                                        // name. Because the search covers every depth, one that
                                        // sits inside an AREA is also collected here.
                                        if (xe2.Name == "JOBFUNCTION")
                                        {

                                            foreach (XElement xe6 in xe2.Descendants())
                                            {
                                                if (xe6.Name == "PERMISSION")
                                                {
                                                    string n3 = "";
                                                    string v3 = "";
                                                    string id2 = "";
                                                    foreach (XAttribute xa2 in xe6.Attributes())
                                                    {
                                                        if (xa2.Name == "NAME")
                                                        {
                                                            n3 = xa2.Value;
                                                        }
                                                        if (xa2.Name == "VALUE")
                                                        {
                                                            v3 = xa2.Value;
                                                        }
                                                        if (xa2.Name == "ID")
                                                        {
                                                            id2 = xa2.Value;
                                                        }
                                                    }
                                                    bool exists2 = false;
                                                    for (int k = 0; k < UserRows[c].JF.Count; k++)
                                                    {
                                                        if (UserRows[c].JF[k].Name == n3)
                                                            exists2 = true;
                                                    }
                                                    if (exists2 == false)
                                                    {

                                                        Permission3 p3 = new Permission3();
                                                        UserRows[c].JF.Add(p3);
                                                        p3.Name = n3;
                                                        p3.State = Int32Parse(v3);
                                                        p3.ID = Int32Parse(id2);
                                                    }
                                                }

                                            }
                                        }
                                        // PDA permissions are looked up by exact, case-sensitive
                                        // name, and names not listed below are ignored.
                                        if (xe2.Name == "PDA")
                                        {
                                            foreach (XElement xe4 in xe2.Descendants())
                                            {
                                                if (xe4.Name == "PERMISSION")
                                                {
                                                    string n1 = "";
                                                    string v1 = "";
                                                    foreach (XAttribute xa3 in xe4.Attributes())
                                                    {
                                                        if (xa3.Name == "NAME")
                                                        {
                                                            n1 = xa3.Value;
                                                        }
                                                        if (xa3.Name == "VALUE")
                                                        {
                                                            v1 = xa3.Value;
                                                        }
                                                    }
                                                    // Unlike areas and job functions, these fields are
                                                    // assigned with no existence check, so when several
                                                    // matching sets carry the same name, the last one in
                                                    // document order wins.
                                                    if (n1 == "Care Plans")
                                                    {
                                                        UserRows[c].CarePlans = Int32Parse(v1);
                                                    }
                                                    if (n1 == "Risk Assessments")
                                                    {
                                                        UserRows[c].RiskAssessments = Int32Parse(v1);
                                                    }
                                                    if (n1 == "Health Assessments")
                                                    {
                                                        UserRows[c].HealthAssessments = Int32Parse(v1);
                                                    }
                                                    if (n1 == "Body Map")
                                                    {
                                                        UserRows[c].BodyMap = Int32Parse(v1);
                                                    }
                                                    if (n1 == "Social Care")
                                                    {
                                                        UserRows[c].SocialCare = Int32Parse(v1);
                                                    }
                                                    if (n1 == "Readings")
                                                    {
                                                        UserRows[c].Readings = Int32Parse(v1);
                                                    }
                                                    if (n1 == "Staff Details")
                                                    {
                                                        UserRows[c].StaffDetails = Int32Parse(v1);
                                                    }
                                                    if (n1 == "DCM")
                                                    {
                                                        UserRows[c].DCM = Int32Parse(v1);
                                                    }
                                                    if (n1 == "Rota")
                                                    {
                                                        UserRows[c].Rota = Int32Parse(v1);
                                                    }
                                                    if (n1 == "Evaluations")
                                                    {
                                                        UserRows[c].Evaluations = Int32Parse(v1);
                                                    }
                                                    if (n1 == "Messages")
                                                    {
                                                        UserRows[c].Messages = Int32Parse(v1);
                                                    }
                                                    if (n1 == "Optimised")
                                                    {
                                                        UserRows[c].Optimised = Int32Parse(v1);
                                                    }
                                                    if (n1 == "Clients")
                                                    {
                                                        UserRows[c].Clients = Int32Parse(v1);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Parser for the SBUsersByName reply. The first pass is the same as in GetData. The second
    /// pass reads only JOBFUNCTION permissions, so no areas or PDA values are filled, and
    /// szAreaRows stays empty after the Clear below.
    /// </summary>
    private void GetDataSB(XDocument xd)
    {
        List<string> sortBuffer = new List<string>();
        App.mp.szAreaRows.Clear();
        int num = 0;
        var rot = xd.Descendants().ElementAt(0).Descendants();
        foreach (XElement xe in rot.ToList())
        {
            if (xe.Name == "USER")
            {
                User o = new User();
                foreach (XAttribute xa in xe.Attributes())
                {
                    if (xa.Name == "NAME")
                    {
                        o.Name = xa.Value;
                        bool used = false;
                        for (int r = 0; r < sortBuffer.Count; r++)
                        {
                            if (o.Name.CompareTo(sortBuffer[r]) < 0)
                            {
                                sortBuffer.Insert(r, xa.Value);
                                used = true;
                                break;
                            }
                        }
                        if (used == false)
                            sortBuffer.Add(xa.Value);
                        num++;
                    }
                    else if (xa.Name == "PASSWORD")
                    {
                        o.Password = xa.Value;
                    }
                    else if (xa.Name == "ID")
                    {
                        o.ID = Int32Parse(xa.Value);
                    }
                    else if (xa.Name == "SETID")
                    {
                        o.SETID = xa.Value;
                    }
                    else if (xa.Name == "DID")
                    {
                        o.DID = Int32Parse(xa.Value);
                    }
                    else if (xa.Name == "Online")
                    {
                        o.Online = xa.Value;
                    }

                }
                if (o.Name.Trim().ToLower() == tbName.Text.Trim().ToLower())
                    UserRows.Add(o);
            }
        }
        // Each SET is applied to every kept row, with no check against the row's SETID, so every
        // matching user gets the job functions of all sets in the reply.
        foreach (XElement xe in rot.ToList())
        {
            if (xe.Name == "SET")
            {
                for (int c = 0; c < UserRows.Count; c++)
                {
                    foreach (XElement xe2 in xe.Descendants())
                    {
                        if (xe2.Name == "JOBFUNCTION")
                        {
                            foreach (XElement xe3 in xe2.Descendants())
                            {
                                if (xe3.Name == "PERMISSION")
                                {
                                    string n1 = "";
                                    string v1 = "";
                                    string id1 = "";
                                    foreach (XAttribute xa in xe3.Attributes())
                                    {
                                        if (xa.Name == "NAME")
                                        {
                                            n1 = xa.Value;
                                        }
                                        if (xa.Name == "VALUE")
                                        {
                                            v1 = xa.Value;
                                        }
                                        if (xa.Name == "ID")
                                        {
                                            id1 = xa.Value;
                                        }
                                    }
                                    // A name already in the user's JF list is skipped, so the
                                    // first set in document order fixes the State and ID for that
                                    // name.
                                    bool exists2 = false;
                                    for (int k = 0; k < UserRows[c].JF.Count; k++)
                                    {
                                        if (UserRows[c].JF[k].Name == n1)
                                            exists2 = true;
                                    }
                                    if (exists2 == false)
                                    {
                                        Permission3 p3 = new Permission3();
                                        UserRows[c].JF.Add(p3);
                                        p3.Name = n1;
                                        // VALUE and ID are parsed as ints, and missing or
                                        // non-numeric text becomes 0.
                                        p3.State = Int32Parse(v1);
                                        p3.ID = Int32Parse(id1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
