/*
 * Fetches customer settings from a registration server for an ID typed by the user, then applies
 * them across the app. Pressing Enter in tbID or tapping Save calls CallServerFunctionRetry, which
 * POSTs the ID and keeps only the text between the first two ";;;" markers of the reply.
 * HandleReturn parses that text into rows and passes selected columns of the first row to
 * ForceSettings. ForceSettings writes each value both to Preferences and to the shared App.mp
 * object, then rebrands other pages. Network errors or a reply with no marker go to HandleFail,
 * which leaves the page open for another try.
 */
using MaintenanceLog;
using System.Net;
using System;

namespace MaintenanceLog.Views;

public partial class import : ContentPage
{
    /// <summary>
    /// Brands the page from App.mp as soon as it is built, so the controls show the settings
    /// already loaded.
    /// </summary>
    public import()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);  // hide the NavigationPage navigation bar
        NavigationPage.SetHasBackButton(this, false);
        BrandPage();
        // Enter disables the entry so a second request cannot be started while one is running;
        // only HandleFail turns it back on. A null text is sent as an empty code.
        tbID.Completed += (sender, e) =>
        {
            tbID.IsEnabled = false;
            string szRegistrationCode = "";
            if (tbID.Text != null)
            {
                szRegistrationCode = tbID.Text.Trim();
            }       
            CallServerFunctionRetry(szRegistrationCode);
        };

    } 

    /// <summary>
    /// Takes the name and colours from App.mp; Color.FromHex parses the stored colour strings.
    /// ForceSettings fills these fields with fallbacks when the imported values are empty.
    /// </summary>
    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnCancel.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }

   private void Save_Tapped(object sender, EventArgs e)
   {
        // Unlike the Enter path, this sends the text untrimmed and leaves the entry enabled; a
        // null text concatenates into the URL as empty.
        CallServerFunctionRetry(tbID.Text);
   }

    private void Cancel_Tapped(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }

    /// <summary>
    /// Always returns true, and the shown callers ignore the result; this path does not close the
    /// page.
    /// </summary>
    public bool HandleFail()
    {
        tbID.IsEnabled = true; // Enter turned it off; the page stays open for another try
        DisplayAlert("Communications Problem", "Customer server not found", "Close");
        return (true);
    }

    /// <summary>
    /// When szIn is null, no alert is shown and the page still closes. The import and
    /// not-recognised outcomes also close the page.
    /// </summary>
    public bool HandleReturn(string szIn)
    {
        if (szIn!=null)
        {
            // The ";;;" terminator is appended before App.mp.getReturnedRows splits the text into
            // rows; an empty szIn is reported as not recognised even if rows come back.
            string[][] result = App.mp.getReturnedRows(szIn + ";;;");
            if ((result.Length != 0) && (szIn !=""))
            {
                // Only the first row is used, and its columns map by position to the ForceSettings
                // parameters. Indexing column 38 means a row with fewer than 39 columns throws.
                ForceSettings(result[0][0], result[0][1], result[0][2], result[0][4], result[0][5], result[0][6], result[0][10], result[0][14], result[0][15], result[0][22], result[0][31], result[0][32], result[0][33], result[0][34], result[0][35], result[0][37], result[0][38]);
                DisplayAlert("Customer ID", "Customer settings imported successfully", "Close");
            }
            else
            {
                DisplayAlert("Customer ID", "This customer ID is not recognised", "Close");
            }

        }         
        Navigation.PopAsync();
        return (true);
    }

    /// <summary>
    /// Every value is stored under its own Preferences key so it survives restarts, and copied into
    /// App.mp so it takes effect now. Project and timeout are parsed to integers for App.mp, but
    /// the raw strings are what get saved.
    /// </summary>
    public void ForceSettings(string szIP, string szProject, string szTimeout, string szName, string szColour, string szImage, string pin, string frontimage, string fronttext, string szTextColour, string szMaintenance, string szInspect, string szEstimate, string szAction, string szClocking, string szRota, string szAuthorise)
    {
        App.mp.m_szServer = szIP;
        App.mp.m_nProject = App.mp.Int32Parse(szProject);
        App.mp.m_nTimeOut = App.mp.Int32Parse(szTimeout);
        Microsoft.Maui.Storage.Preferences.Default.Set<string>("IPAddress", App.mp.m_szServer);
        Microsoft.Maui.Storage.Preferences.Default.Set<string>("Project", szProject);
        Microsoft.Maui.Storage.Preferences.Default.Set<string>("TimeOut", szTimeout);

        // An empty name or colour falls back to a built-in default before it is saved, so
        // BrandPage never parses an empty colour.
        if (szName == "") szName = "sytaVan Ltd";
        App.mp.m_szName = szName;
        Microsoft.Maui.Storage.Preferences.Default.Set<string>("Name", szName);

        Microsoft.Maui.Storage.Preferences.Default.Set<string>("PIN", pin);
        App.mp.m_szPIN = pin;

        if (szColour == "") szColour = "#930909";
        App.mp.m_szColour = szColour;
        Microsoft.Maui.Storage.Preferences.Default.Set<string>("Colour", szColour);
        if (szTextColour == "") szTextColour = "#FFFFFF"; 
        App.mp.m_szTextColour = szTextColour;
        Microsoft.Maui.Storage.Preferences.Default.Set<string>("TextColour", szTextColour);

        Microsoft.Maui.Storage.Preferences.Default.Set<string>("Image", szImage);
        App.mp.m_szImage = szImage;

        Microsoft.Maui.Storage.Preferences.Default.Set<string>("FrontImage", frontimage);
        App.mp.m_szfrontimage = frontimage;

        Microsoft.Maui.Storage.Preferences.Default.Set<string>("FrontText", fronttext);
        App.mp.m_szfronttext = fronttext;

        Microsoft.Maui.Storage.Preferences.Default.Set<string>("Maintenance", szMaintenance);
        App.mp.m_szMaintenance = szMaintenance;
        Microsoft.Maui.Storage.Preferences.Default.Set<string>("Inspect", szInspect);
        App.mp.m_szInspect = szInspect;
        Microsoft.Maui.Storage.Preferences.Default.Set<string>("Estimate", szEstimate);
        App.mp.m_szEstimate = szEstimate;
        Microsoft.Maui.Storage.Preferences.Default.Set<string>("Action", szAction);
        App.mp.m_szAction = szAction;
        Microsoft.Maui.Storage.Preferences.Default.Set<string>("Clocking", szClocking);
        App.mp.m_szClocking = szClocking;
        Microsoft.Maui.Storage.Preferences.Default.Set<string>("Rota", szRota);
        App.mp.m_szRota = szRota;
        Microsoft.Maui.Storage.Preferences.Default.Set<string>("Authorise", szAuthorise);
        App.mp.m_szAuthorise = szAuthorise;

        // Accessing these static page instances throws if they are null; this page itself is not
        // rebranded because HandleReturn closes it next.
        home.ip.BrandPage();
        AboutPage.ap.BrandPage();
        // MainPage must be a TabbedPage or the cast throws; iOS gets a white bar, other platforms
        // get the brand colour.
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            ((TabbedPage)Application.Current.MainPage).BarBackgroundColor = Colors.White;
        }
        else
        {
            ((TabbedPage)Application.Current.MainPage).BarBackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        return;
    }

    /// <summary>
    /// The method is async void, so callers cannot await it; every exception path ends in
    /// HandleFail or HandleReturn, and each disposes the response objects it opened.
    /// </summary>
    public async void CallServerFunctionRetry(string szCode)
    {
        {
            WebResponse response = null;
            Stream dataStream = null;
            System.IO.StreamReader reader = null;

            try
            {
                // The server host comes from the RegistrationServer preference, with a built-in
                // default. The code is appended without encoding.
                string url = "http://" + Preferences.Default.Get("RegistrationServer", "ftp1.sytavan.co.uk") + "/RegistrationService/Customer.asmx/GetTabletSetupEx?ID=" + szCode;
                int pos = url.IndexOf('?');
                string requestUrl = url;
                string reqParams = "";
                // The query after '?' becomes the POST body. For example, code 42 gives the
                // request URL up to the path and the body "ID=42".
                if (pos != -1)
                {
                    requestUrl = url.Substring(0, pos);
                    reqParams = url.Substring(pos + 1, url.Length - pos - 1);
                }
                WebRequest request = WebRequest.Create(requestUrl);
                request.ContentType = "application/x-www-form-urlencoded";
                request.Method = "POST";
                // The bytes come from App.mp.StringToAscii and are written only when there are
                // any.
                byte[] requestBytes = App.mp.StringToAscii(reqParams);
                Stream requestStream = null;
                try
                {
                    requestStream = await request.GetRequestStreamAsync();
                    if (requestBytes.Length > 0)
                    {
                        requestStream.Write(requestBytes, 0, requestBytes.Length);
                    }

                }
                catch (WebException)
                {
                   
                    // A WebException while sending the body ends the attempt here; the finally
                    // block still disposes the request stream.
                    HandleFail();
                    return;
                }
                finally
                {
                    if (requestStream != null)
                    {
                        requestStream.Dispose();
                    }
                }

                // An error status or connection failure here throws and lands in the outer catch,
                // which calls HandleFail.
                response = await request.GetResponseAsync();
                dataStream = response.GetResponseStream();
                reader = new System.IO.StreamReader(dataStream);
                string result = reader.ReadToEnd();
                string trimmedxml = "";
                // The payload lies between two ";;;" markers. In "x;;;abc;;;y", pos1 is 1 and pos2
                // is 7, so Substring(4, 3) yields "abc".
                int pos1 = result.IndexOf(";;;", 0);
                if (pos1 != -1)
                {
                    int pos2 = result.IndexOf(";;;", pos1 + 3);
                    if (pos2 != -1)
                    {
                        trimmedxml = result.Substring(pos1 + 3, pos2 - pos1 - 3);
                    }
                    else
                    {
                        // With only one marker, trimmedxml is still empty, so HandleReturn reports
                        // the ID as not recognised instead of as a communications failure.
                        HandleReturn(trimmedxml);
                        if (dataStream != null)
                        {
                            dataStream.Dispose();
                        }
                        if (reader != null)
                        {
                            reader.Dispose();
                        }
                        if (response != null)
                        {
                            response.Dispose();
                        }
                        return;
                    }
                }
                else
                {
                    // With no marker at all, the reply is treated as a server failure rather than
                    // an unknown ID.
                    if (dataStream != null)
                    {
                        dataStream.Dispose();
                    }
                    if (reader != null)
                    {
                        reader.Dispose();
                    }
                    if (response != null)
                    {
                        response.Dispose();
                    }
                    HandleFail();
                    return;
                }
                HandleReturn(trimmedxml);
                if (dataStream != null)
                {
                    dataStream.Dispose();
                }
                if (reader != null)
                {
                    reader.Dispose();
                }
                if (response != null)
                {
                    response.Dispose();
                }
                return;
            }
            catch (Exception)
            {
                // Any other exception, including parse errors thrown inside HandleReturn or
                // ForceSettings, ends up here. Only the objects created before the throw are
                // non-null and get disposed.
                if (dataStream != null)
                {
                    dataStream.Dispose();
                }
                if (reader != null)
                {
                    reader.Dispose();
                }
                if (response != null)
                {
                    response.Dispose();
                }
                HandleFail();
                return;
            }
        }
    }
}
