/*
 * Shows a branded start page with buttons for login, staff ID and clock in/out, and sends clocking
 * scans to a web service. Clock pushes a QRReader page for a direction. ScanResult takes a scanned
 * code and a direction, adds a device position when one is found, and posts an encrypted request
 * through CallServerFunctionRetry. That method reports only through callbacks: the ";;;"-delimited
 * reply payload goes to HandleOutput, and errors go to HandleFail. Failed clocking calls are
 * appended to App.fds and saved in Preferences under "FailData". After the next clocking that
 * succeeds, the saved list is reloaded and resent one entry at a time, each success removing its
 * entry and starting the next.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Devices.Sensors;
using System.Net;

namespace MaintenanceLog.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class home : ContentPage
    {
        /// <summary>
        /// When set, the next ActivityOccurred call pops navigation back to the root page and
        /// clears the flag.
        /// </summary>
        public bool m_bLogOut;
        /// <summary>
        /// Refreshed by every ActivityOccurred call; until the first call it holds the time the
        /// page was constructed.
        /// </summary>
        public DateTime m_dtLastAction = DateTime.Now;
        /// <summary>
        /// Set by the constructor, so it always refers to the most recently constructed page.
        /// </summary>
        public static MaintenanceLog.Views.home ip;

        public home()
        {
            InitializeComponent();

            // Each new construction overwrites both static references.
            ip = this;
            App.ip = this;

            // Must follow InitializeComponent, because BrandPage sets properties on the named XAML
            // controls that InitializeComponent creates.
            BrandPage();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            m_bLogOut = false;

            Waiter waiter = new Waiter();
            // Waiter.run is started as a static method on a background task, so the constructor
            // returns without waiting for it.
            Task.Factory.StartNew(Waiter.run);
        }

        public ImageSource LoadImage()
        {
            // Only strings longer than three characters are decoded, so empty or short values give
            // null and the image is hidden. A longer string that is not valid Base64 makes
            // Convert.FromBase64String throw.
            if (App.mp.m_szfrontimage.Length > 3)
            {
                byte[] image = Convert.FromBase64String(App.mp.m_szfrontimage);
                // The factory builds a new MemoryStream over the same decoded bytes on each call,
                // so the image source can be read more than once.
                return ImageSource.FromStream(() => new MemoryStream(image));
            }

            return null;
        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;

            // The colours are hex strings from App.mp, parsed by Color.FromHex. The same pair is
            // applied to all four buttons.
            this.btnLogin.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            this.btnLogin.TextColor = Color.FromHex(App.mp.m_szTextColour);

            // Only the exact value "1" shows the three clocking buttons; any other value hides
            // them.
            if (App.mp.m_szClocking == "1")
            {
                btnClockIn.IsVisible = true;
                btnClockOut.IsVisible = true;
                btnStaffID.IsVisible = true;
            }
            else
            {
                btnClockIn.IsVisible = false;
                btnClockOut.IsVisible = false;
                btnStaffID.IsVisible = false;
            }

            this.btnClockIn.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            this.btnClockIn.TextColor = Color.FromHex(App.mp.m_szTextColour);

            this.btnClockOut.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            this.btnClockOut.TextColor = Color.FromHex(App.mp.m_szTextColour);

            this.btnStaffID.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            this.btnStaffID.TextColor = Color.FromHex(App.mp.m_szTextColour);

            if (LoadImage() != null)
            {
                // LoadImage decodes the Base64 string again here, apart from the check above.
                this.img.Source = LoadImage();
                this.img.IsVisible = true;
            }
            else
                this.img.IsVisible = false;

            if (App.mp.m_szfronttext.Length>3)
            {
                this.lblText.Text = App.mp.m_szfronttext;
                this.lblText.IsVisible = true;
            }
            else
                this.lblText.IsVisible = false;
        }

        private void Login_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new login());
        }

        public void ActivityOccurred()
        {
            if (m_bLogOut)
            {
                // The pop is not awaited, so the flag is cleared and the time updated before
                // navigation finishes.
                Navigation.PopToRootAsync();

                m_bLogOut = false;
            }

            m_dtLastAction = DateTime.Now;
        }

        private void btnStaffID_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new staffid(this));
        }

        public async void CallServerFunctionRetry(string szFunction, bool bSend, Func<string, bool> HandleOutput, Func<FailData, bool> HandleFail, bool bDecrypt)
        {
            System.Net.WebResponse response = null;
            Stream dataStream = null;
            StreamReader reader = null;
            try
            {
                string proj = "http://" + App.mp.m_szServer + "/GPSService/Service1.asmx/" + szFunction;

                int qmark = proj.IndexOf('?');
                string urlProj = proj;
                string dataProj = "";

                if (qmark != -1)
                {
                    urlProj = proj.Substring(0, qmark) + "IncludeProject";
                    dataProj = proj.Substring(qmark + 1, proj.Length - qmark - 1) + "&nProject=" + App.mp.m_nProject;
                }
                else
                {
                    urlProj = proj + "IncludeProject";
                    dataProj = "nProject=" + App.mp.m_nProject;
                }

                // This line alone wont give the response 
                System.Net.WebRequest request = System.Net.WebRequest.Create(urlProj);

                // You have to set the content type like this
                request.ContentType = "application/x-www-form-urlencoded";

                // Then you have to specify the type of request 
                request.Method = "POST";

                // Then last but not least you have to specify the data you want to send

                byte[] bytes = App.mp.StringToAscii(dataProj);

                // Declared outside the try so the finally block can dispose the stream on every
                // path.
                Stream os = null;

                try
                { // send the Post
                    // Only a WebException is handled here. Any other exception reaches the outer
                    // catch.
                    os = await request.GetRequestStreamAsync();

                    // If there are bytes to send, write the data to the request stream
                    if (bytes.Length != 0)
                        os.Write(bytes, 0, bytes.Length);
                }
                catch (WebException ex)
                { // Exception Handling
                    // fd.function keeps the full szFunction, query included, so a stored record
                    // replays the same call when resent.
                    FailData fd = new FailData();

                    fd.function = szFunction;
                    fd.error = ex.Message;

                    HandleFail(fd);

                    return;
                }
                finally
                {
                    //Close the Stream object.
                    if (os != null)
                        os.Dispose();
                }

                //After this you need to get the response
                response = await request.GetResponseAsync();

                //After this you can do several things, first you can get the stream containing the response
                dataStream = response.GetResponseStream();

                // Open the stream using a StreamReader for easy access.
                reader = new StreamReader(dataStream);

                // Read the content. 
                string responseFromServer = reader.ReadToEnd();

                string responseData = "";
                // Example: the reply "abc;;;OK 12;;;def" gives markers at 3 and 11 and the payload
                // "OK 12". The second search starts three characters past the first marker, so the
                // same marker is not matched twice.
                int posMarker1 = responseFromServer.IndexOf(";;;", 0);
                if (posMarker1 != -1)
                {
                    int posMarker2 = responseFromServer.IndexOf(";;;", posMarker1 + 3);

                    if (posMarker2 != -1)
                        responseData = responseFromServer.Substring(posMarker1 + 3, posMarker2 - posMarker1 - 3);
                    else
                    {
                        //Clean up the streams and the response.
                        if (dataStream != null)
                            dataStream.Dispose();

                        if (reader != null)
                            reader.Dispose();

                        if (response != null)
                            response.Dispose();

                        // A reply with only one marker is reported as a failure, the same as one
                        // with no marker.
                        FailData fd = new FailData();

                        fd.function = szFunction;
                        fd.error = "No return data";

                        HandleFail(fd);

                        return;
                    }
                }
                else
                {
                    //Clean up the streams and the response.
                    if (dataStream != null)
                        dataStream.Dispose();

                    if (reader != null)
                        reader.Dispose();

                    if (response != null)
                        response.Dispose();

                    FailData fd = new FailData();

                    fd.function = szFunction;
                    fd.error = "No return data";

                    HandleFail(fd);

                    return;
                }

                string ret = responseData;
                // Every call in this file passes true, so replies are always decrypted before the
                // handler sees them.
                if (bDecrypt)
                    ret = App.mp.Decrypt(responseData);

                // If HandleOutput throws, the outer catch disposes the resources and also calls
                // HandleFail.
                HandleOutput(ret);

                //Clean up the streams and the response.
                if (dataStream != null)
                    dataStream.Dispose();

                if (reader != null)
                    reader.Dispose();

                if (response != null)
                    response.Dispose();
            }
            catch (Exception ex)
            {
                //Clean up the streams and the response.
                if (dataStream != null)
                    dataStream.Dispose();

                if (reader != null)
                    reader.Dispose();

                if (response != null)
                    response.Dispose();

                // Catches everything else, for example a WebException from GetResponseAsync or an
                // exception from Decrypt, and reports its message.
                FailData fd = new FailData();

                fd.function = szFunction;
                fd.error = ex.Message;

                HandleFail(fd);
            }
        }

        public bool HandleClock1(string szIn, string szSent)
        {
            // the record this reply is for; when another chain of resends has taken it, that chain goes on with the rest
            if (!App.fds.Remove(App.fds.Find(fd => fd.function == szSent)))
                return true;

            // The shortened list is saved before the next send, so a stop partway through does not
            // resend entries already confirmed.
            SaveFailData();

            // The reply text is not inspected, so any reply that reaches here counts as delivered.
            // Example: with [A, B], A's reply saves "B+++" and sends B; B's reply saves "" and the
            // chain ends.
            if (App.fds.Count > 0)
            {
                FailData frdt = App.fds[0];

                CallServerFunctionRetry(frdt.function, false, szReply => HandleClock1(szReply, frdt.function), HandleClockFail1, true);
            }

            return true;
        }

        /// <summary>
        /// On a failed resend the entry stays in memory and in Preferences, and the chain stops
        /// until HandleClock restarts it.
        /// </summary>
        public bool HandleClockFail1(FailData fd)
        {
            return true;
        }

        /// <summary>
        /// Only the first entry is sent here; the rest follow one at a time from HandleClock1.
        /// </summary>
        public bool SendFailData()
        {
            if (App.fds.Count > 0)
            {
                FailData frdt = App.fds[0];

                CallServerFunctionRetry(frdt.function, false, szReply => HandleClock1(szReply, frdt.function), HandleClockFail1, true);
            }

            return true;
        }

        /// <summary>
        /// Example: entries A and B are saved as "A+++B+++". An empty list saves "". Only function
        /// strings are kept; error messages are lost.
        /// </summary>
        public void SaveFailData()
        {
            string szT = "";
            foreach (FailData frst in App.fds)
            {
                szT += frst.function + "+++";
            }

            Preferences.Default.Set("FailData", szT);
        }

        public void LoadFailData()
        {
            // If the key is absent, the list in memory is left unchanged.
            if (Preferences.Default.ContainsKey("FailData"))
            {
                string szT = Preferences.Default.Get<string>("FailData", "");

                int nLast = 0;
                int nPos = 0;

                App.fds.Clear();

                // Parsing "A+++B+++" finds "+++" at 1, which gives "A" and moves nLast to 4, then
                // at 5, which gives "B" and moves nLast to 8. Text after the last "+++" is
                // ignored.
                while ((nPos = szT.IndexOf("+++", nLast)) != -1)
                {
                    string szD = szT.Substring(nLast, nPos-nLast);

                    FailData frdt = new FailData();

                    frdt.function = szD;

                    App.fds.Add(frdt);

                    nLast = nPos + 3;
                }
            }
        }

        public bool HandleClock(string szIn)
        {
            // Only a reply starting with "OK" counts as success. Any other reply changes neither
            // the message nor the queue.
            if ((szIn.Length >= 2) && (szIn.Substring(0, 2) == "OK"))
            {
                lblMessage.Text += "Sent successfully\r\n";

                // The queue is reloaded from Preferences before resending, so the list sent
                // matches the last saved state.
                LoadFailData();
                SendFailData();
            }

            return true;
        }

        public bool HandleClockFail(FailData fd)
        {
            // The record is saved at once, so it can be resent after a restart.
            App.fds.Add(fd);

            SaveFailData();

            // The alert is not awaited.
            DisplayAlert("Send Failure", fd.error, "OK");
            return true;
        }

        public async void ScanResult(string result, string dirn)
        {
            lblMessage.Text = "";

            // The time is taken before the position lookup, so wandtime is the scan time rather
            // than the time of the fix.
            DateTime dt = DateTime.Now;

            // A null result only clears the message label.
            if (result != null)
            {
                lblMessage.Text += "Scanned Barcode: " + result + "\r\n";

                try
                {
                    // a position refused or switched off throws, and the scan is sent without one below
                    Location location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.High, TimeSpan.FromSeconds(10)));

                    if (location != null)
                    {
                        // The fix time is converted to local time to match the format of wandtime.
                        DateTime dtGeo = location.Timestamp.DateTime.ToLocalTime();

                        lblMessage.Text += "Latitude: " + location.Latitude.ToString() + ", Longitude: " + location.Longitude.ToString() + "\r\n";

                        // Each value is encrypted on its own by App.Encrypt, while the parameter
                        // names stay plain.
                        string szGeo = "MultiQRAndLocate?" +
                             "wandtime=" + App.Encrypt(dt.ToString("yyyy-MM-dd HH:mm:ss")) + "&wandID=" + App.Encrypt(result) + "&buttonID=" + App.Encrypt(App.mp.m_szUnit)
                             + "&direction=" + App.Encrypt(dirn) + "&latitude=" + App.Encrypt(location.Latitude.ToString())
                             + "&longitude=" + App.Encrypt(location.Longitude.ToString()) + "&geotime=" + App.Encrypt(dtGeo.ToString("yyyy-MM-dd HH:mm:ss")) + "&appid=" + App.Encrypt(App.mp.m_szID + " - " + App.m_szUnique) + "&rotaid=" + App.Encrypt("-1");

                        // Failures go to HandleClockFail, which queues the call for resend.
                        CallServerFunctionRetry(szGeo, false, HandleClock, HandleClockFail, true);
                    }
                    else
                    {
                        // no position found in time: sent without one, as when it is refused
                        throw new FeatureNotEnabledException("No position");
                    }
                }
                catch (Exception)
                {
                    // This is the same request with an encrypted single space in place of
                    // latitude, longitude and geotime.
                    string sz1 = "MultiQRAndLocate?" +
                    "wandtime=" + App.Encrypt(dt.ToString("yyyy-MM-dd HH:mm:ss")) + "&wandID=" + App.Encrypt(result) + "&buttonID=" + App.Encrypt(App.mp.m_szUnit)
                    + "&direction=" + App.Encrypt(dirn) + "&latitude=" + App.Encrypt(" ")
                    + "&longitude=" + App.Encrypt(" ") + "&geotime=" + App.Encrypt(" ") + "&appid=" + App.Encrypt(App.mp.m_szID + " - " + App.m_szUnique) + "&rotaid=" + App.Encrypt("-1");

                    CallServerFunctionRetry(sz1, false, HandleClock, HandleClockFail, true);
                }
            }
        }

        async void Clock(string dirn)
        {
            // An empty m_szUnit stops clocking with an alert, because the request's buttonID comes
            // from it.
            if (App.mp.m_szUnit == "")
                await DisplayAlert("Clock In / Out", "Please fill in your Staff ID before using this feature", "Close");
            else
            {
                try
                {
                    // The direction passed here is "In" or "Out". Exceptions thrown while pushing
                    // the page are shown in an alert.
                    await Navigation.PushAsync(new QRReader(dirn));
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Clock In / Out", "Clocking error - " + ex.Message, "Close");
                }
            }
        }

        private void btnClockIn_Clicked(object sender, EventArgs e)
        {
            Clock("In");
        }

        private void btnClockOut_Clicked(object sender, EventArgs e)
        {
            Clock("Out");
        }
    }
}
