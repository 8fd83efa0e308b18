/*
 * Holds the app-wide settings and the client side of the server link. The constructor copies saved
 * settings from the legacy property store into Preferences once, loads them into fields, and then
 * builds the tabbed main page, whose bar colour on non-iOS platforms comes from those fields.
 * CallServerFunctionRetry posts a function call to the configured server and keeps only the reply
 * text between the outer ';;;' markers. It can decrypt that text with Decrypt, cache it under a
 * save name, and queue some failed calls in Preferences. getReturnedRows splits such text into
 * rows on ';;;' and columns on ':::'. The static mp points at the instance, so static methods and
 * other code can reach these fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using Microsoft.Maui.Graphics;
using System.Security.Cryptography;
using System.Text;
using System.Security;
using System.Xml.Serialization;
using Microsoft.Maui.Layouts;


namespace MaintenanceLog
{
    public partial class App : Application
    {
        public App()
        {
            // mp has to be set first because the Int32Parse calls below go through it and
            // SetMainPage reads mp.m_szColour.
            mp = this;
            // The failure list starts empty each time the application object is constructed.
            App.fds = new List<FailData>();
            InitializeComponent();

            // Migration runs only while Preferences has no IPAddress key. Once IPAddress is
            // stored, the legacy properties are never read again. Each key is copied only if it is
            // present, and its value is cast to string.
            if (!Preferences.Default.ContainsKey("IPAddress"))
            {
                if (LegacyApplication.Current.Properties.ContainsKey("Ver"))
                {
                    Preferences.Set("Ver", (string)LegacyApplication.Current.Properties["Ver"]);
                }
                if (LegacyApplication.Current.Properties.ContainsKey("IPAddress"))
                {
                    Preferences.Set("IPAddress", (string)LegacyApplication.Current.Properties["IPAddress"]);
                }
                if (LegacyApplication.Current.Properties.ContainsKey("User"))
                {
                    Preferences.Set("User", (string)LegacyApplication.Current.Properties["User"]);
                }
                if (LegacyApplication.Current.Properties.ContainsKey("Project"))
                {
                    Preferences.Set("Project", (string)LegacyApplication.Current.Properties["Project"]);
                }
                if (LegacyApplication.Current.Properties.ContainsKey("Unit"))
                {
                    Preferences.Set("Unit", (string)LegacyApplication.Current.Properties["Unit"]);
                }
                if (LegacyApplication.Current.Properties.ContainsKey("TimeOut"))
                {
                    Preferences.Set("TimeOut", (string)LegacyApplication.Current.Properties["TimeOut"]);
                }
                if (LegacyApplication.Current.Properties.ContainsKey("PIN"))
                {
                    Preferences.Set("PIN", (string)LegacyApplication.Current.Properties["PIN"]);
                }
                if (LegacyApplication.Current.Properties.ContainsKey("Name"))
                {
                    Preferences.Set("Name", (string)LegacyApplication.Current.Properties["Name"]);
                }
                if (LegacyApplication.Current.Properties.ContainsKey("Colour"))
                {
                    Preferences.Set("Colour", (string)LegacyApplication.Current.Properties["Colour"]);
                }
                if (LegacyApplication.Current.Properties.ContainsKey("FrontText"))
                {
                    Preferences.Set("FrontText", (string)LegacyApplication.Current.Properties["FrontText"]);
                }
                if (LegacyApplication.Current.Properties.ContainsKey("TextColour"))
                {
                    Preferences.Set("TextColour", (string)LegacyApplication.Current.Properties["TextColour"]);
                }
                if (LegacyApplication.Current.Properties.ContainsKey("Maintenance"))
                {
                    Preferences.Set("Maintenance", (string)LegacyApplication.Current.Properties["Maintenance"]);
                }
                if (LegacyApplication.Current.Properties.ContainsKey("Inspect"))
                {
                    Preferences.Set("Inspect", (string)LegacyApplication.Current.Properties["Inspect"]);
                }
                if (LegacyApplication.Current.Properties.ContainsKey("Estimate"))
                {
                    Preferences.Set("Estimate", (string)LegacyApplication.Current.Properties["Estimate"]);
                }
                if (LegacyApplication.Current.Properties.ContainsKey("Action"))
                {
                    Preferences.Set("Action", (string)LegacyApplication.Current.Properties["Action"]);
                }
                if (LegacyApplication.Current.Properties.ContainsKey("Clocking"))
                {
                    Preferences.Set("Clocking", (string)LegacyApplication.Current.Properties["Clocking"]);
                }
                if (LegacyApplication.Current.Properties.ContainsKey("Rota"))
                {
                    Preferences.Set("Rota", (string)LegacyApplication.Current.Properties["Rota"]);
                }
                if (LegacyApplication.Current.Properties.ContainsKey("Authorise"))
                {
                    Preferences.Set("Authorise", (string)LegacyApplication.Current.Properties["Authorise"]);
                }
                if (LegacyApplication.Current.Properties.ContainsKey("Unique"))
                {
                    Preferences.Set("Unique", (string)LegacyApplication.Current.Properties["Unique"]);
                }
                if (LegacyApplication.Current.Properties.ContainsKey("Image"))
                {
                    Preferences.Set("Image", (string)LegacyApplication.Current.Properties["Image"]);
                }
                if (LegacyApplication.Current.Properties.ContainsKey("FrontImage"))
                {
                    Preferences.Set("FrontImage", (string)LegacyApplication.Current.Properties["FrontImage"]);
                }
            }

            // Each field is overwritten only if its key exists, so a fresh install keeps the
            // defaults declared below, such as TimeOut 300 and Colour #930909.
            if (Preferences.Default.ContainsKey("Ver"))
            {
                m_szServiceVer = Preferences.Default.Get("Ver", "");
            }
            if (Preferences.Default.ContainsKey("IPAddress"))
            {
                m_szServer = Preferences.Default.Get("IPAddress", "");
            }
            if (Preferences.Default.ContainsKey("User"))
            {
                m_szLastUser = Preferences.Default.Get("User", "");
            }
            if (Preferences.Default.ContainsKey("Project"))
            {
                // Int32Parse turns a malformed value into 0, so a stored Project of "abc" gives
                // project 0 instead of an exception.
                m_nProject = mp.Int32Parse(Preferences.Default.Get("Project", ""));
            }
            if (Preferences.Default.ContainsKey("Unit"))
            {
                m_szUnit = Preferences.Default.Get("Unit", "");
            }
            if (Preferences.Default.ContainsKey("TimeOut"))
            {
                // The same parsing applies here: an empty or non-numeric TimeOut becomes 0, not
                // the default of 300.
                m_nTimeOut = mp.Int32Parse(Preferences.Default.Get("TimeOut", ""));
            }
            if (Preferences.Default.ContainsKey("PIN"))
            {
                m_szPIN = Preferences.Default.Get("PIN", "");
            }
            if (Preferences.Default.ContainsKey("Name"))
            {
                m_szName = Preferences.Default.Get("Name", "");
            }
            if (Preferences.Default.ContainsKey("Colour"))
            {
                m_szColour = Preferences.Default.Get("Colour", "");
            }
            if (Preferences.Default.ContainsKey("FrontText"))
            {
                m_szfronttext = Preferences.Default.Get("FrontText", "");
            }
            if (Preferences.Default.ContainsKey("TextColour"))
            {
                m_szTextColour = Preferences.Default.Get("TextColour", "");
            }
            if (Preferences.Default.ContainsKey("Maintenance"))
            {
                m_szMaintenance = Preferences.Default.Get("Maintenance", "");
            }
            if (Preferences.Default.ContainsKey("Inspect"))
            {
                m_szInspect = Preferences.Default.Get("Inspect", "");
            }
            if (Preferences.Default.ContainsKey("Estimate"))
            {
                m_szEstimate = Preferences.Default.Get("Estimate", "");
            }
            if (Preferences.Default.ContainsKey("Action"))
            {
                m_szAction = Preferences.Default.Get("Action", "");
            }
            if (Preferences.Default.ContainsKey("Clocking"))
            {
                m_szClocking = Preferences.Default.Get("Clocking", "");
            }
            if (Preferences.Default.ContainsKey("Rota"))
            {
                m_szRota = Preferences.Default.Get("Rota", "");
            }
            if (Preferences.Default.ContainsKey("Authorise"))
            {
                m_szAuthorise = Preferences.Default.Get("Authorise", "");
            }
            if (Preferences.Default.ContainsKey("Unique"))
            {
                m_szUnique = Preferences.Default.Get("Unique", "");
            }
            if (Preferences.Default.ContainsKey("Image"))
            {
                m_szImage = Preferences.Default.Get("Image", "");
            }
            if (Preferences.Default.ContainsKey("FrontImage"))
            {
                m_szfrontimage = Preferences.Default.Get("FrontImage", "");
            }


            // Registers a handler that ignores its input and returns the platform cache directory,
            // so anything calling m_HandleOutput gets that path.
            PassFunction(szIn => FileSystem.CacheDirectory);

            // This must run after the settings load, because the non-iOS branch colours the tab
            // bar from m_szColour.
            SetMainPage();
        }
        /// <summary>
        /// Static, and restored from the Unique preference in the constructor. It keeps its empty
        /// default until that key exists or CreateUniqueIdentifier runs.
        /// </summary>
        public static string m_szUnique = "";

        public void CreateUniqueIdentifier()
        {
            // The identifier is the current local time in ticks, written as a decimal string. It
            // is persisted under Unique, so the constructor restores the same value on later
            // starts.
            App.m_szUnique = DateTime.Now.Ticks.ToString();
            Preferences.Default.Set("Unique", App.m_szUnique);
        }

        /// <summary>
        /// Replaces the whole main page, so any navigation inside the old tabs is discarded. Both
        /// branches build the same two tabs and differ only in the bar colour.
        /// </summary>
        public static void SetMainPage()
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Application.Current.MainPage = new TabbedPage
                {
                    Children =
                    {
                        new NavigationPage(new Views.home()){ Title="Home", IconImageSource="tab_feed.png" },
                        new NavigationPage(new AboutPage()){ Title="About", IconImageSource="tab_about.png" }
                    },
                    BarBackgroundColor = Colors.White
                };
            }
            else
            {
                // Color.FromArgb parses a hex colour string, so m_szColour must hold a value in
                // that form, like the default #930909.
                Application.Current.MainPage = new TabbedPage
                {
                    Children =
                    {
                        new NavigationPage(new Views.home()){ Title="Home", IconImageSource="tab_feed.png" },
                        new NavigationPage(new AboutPage()){ Title="About", IconImageSource="tab_about.png" }
                    },
                    BarBackgroundColor = Color.FromArgb(mp.m_szColour)
                };

            }
        }

        /// <summary>
        /// Hooks the Activated event on each window the base class creates, before the window is
        /// returned to the framework.
        /// </summary>
        protected override Microsoft.Maui.Controls.Window CreateWindow(IActivationState activationState)
        {
            var window = base.CreateWindow(activationState);
            window.Activated += Window_Activated;
            return window;
        }

        private async void Window_Activated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Catching every parse failure means null, empty, non-numeric and out-of-range input all
        /// yield 0. Callers cannot tell a stored 0 from a bad value.
        /// </summary>
        public int Int32Parse(string szIn)
        {
            int nOut = 0;
            try
            {
                nOut = Int32.Parse(szIn);
            }
            catch
            {
                nOut = 0;
            }
            return nOut;
        }

        /// <summary>
        /// Reverses Encrypt. The input is read as pairs of hex digits, one byte per pair, then
        /// AES-decrypted in ECB mode with zero padding under the same key, and the bytes are
        /// decoded as UTF-8. Only digits and uppercase A-F are recognised, which matches the
        /// uppercase output of Convert.ToHexString in Encrypt. A trailing odd character is ignored
        /// because the loop runs Length / 2 times.
        /// </summary>
        public string Decrypt(string szInput)
        {
            string enc_key = "YOUR-32-CHARACTER-AES-KEY-HERE!!";

            byte[] encryptedBytes = new byte[szInput.Length / 2];
            int n = 0;
            for (n = 0; n < szInput.Length / 2; n++)
            {
                uint highChar = szInput[n * 2];
                uint lowChar = szInput[n * 2 + 1];
                uint byteValue = 0;

                // Worked pair: "3F" gives (0x33 - 0x30) * 16 = 48 for the high digit, plus 0x46 -
                // 0x41 + 10 = 15 for the low digit, so the byte is 63.
                if (highChar >= 0x41 && highChar <= 0x46)
                {
                    byteValue = (highChar - 0x41 + 10) * 16;
                }
                else if (highChar >= 0x30 && highChar <= 0x39)
                {
                    byteValue = (highChar - 0x30) * 16;
                }
                else
                {
                    byteValue = 0;
                }
                if (lowChar >= 0x41 && lowChar <= 0x46)
                {
                    byteValue += lowChar - 0x41 + 10;
                }
                else if (lowChar >= 0x30 && lowChar <= 0x39)
                {
                    byteValue += lowChar - 0x30;
                }
                else
                {
                    byteValue = 0;
                }
                encryptedBytes[n] = (byte)byteValue;
            }
            byte[] textBytesDecrypted;

            // Mode, padding and key are set the same way as in Encrypt, which is what lets
            // Encrypt's output come back through here.
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.Zeros;
                aes.Key = Encoding.UTF8.GetBytes(enc_key);
                byte[] iv = new byte[16];
                using (MemoryStream ms = new MemoryStream(encryptedBytes))
                using (var decryptor = aes.CreateDecryptor(aes.Key, iv))
                using (var decryptStream = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                {
                    // The output buffer is sized to the ciphertext, since block decryption never
                    // yields more bytes than it reads. It is then trimmed to the count that Read
                    // actually returned.
                    textBytesDecrypted = new byte[encryptedBytes.Length];
                    var decryptedByteCount = decryptStream.Read(textBytesDecrypted, 0, textBytesDecrypted.Length);
                    textBytesDecrypted = textBytesDecrypted.Take(decryptedByteCount).ToArray();
                }
            }
            // With zero padding, the decoded text keeps whatever zero bytes filled the last block
            // in Encrypt.
            return Encoding.UTF8.GetString(textBytesDecrypted);

       }


        /// <summary>
        /// Produces the uppercase hex text that Decrypt reads back. Each character is stored as its
        /// low byte. The buffer is zero-filled up to a multiple of 32 with at least one extra
        /// 32-byte block, then encrypted with AES in ECB mode. Any exception leaves the result as
        /// an empty string.
        /// </summary>
        public static string Encrypt(string Data)
        {
            string szOut = "";

            try
            {
                // Integer division rounds down before the extra 32 is added. Length 5 gives
                // 0*32+32 = 32, length 32 gives 32+32 = 64, and length 40 also gives 64.
                int data_length = Data.Length / 32 * 32 + 32;
                int n = 0;

                byte[] data_bytes = new byte[data_length];

                for (n = 0; n < Data.Length; n++)
                {
                    uint charValue = Data[n];

                    data_bytes[n] = (byte)charValue;
                }
                // These trailing zero bytes are the padding that takes the buffer up to
                // data_length.
                for (n = Data.Length; n < data_length; n++)
                {
                    data_bytes[n] = 0;
                }

                String enc_key = "YOUR-32-CHARACTER-AES-KEY-HERE!!";
                byte[] encryptedBytes;
                using (Aes aes = Aes.Create())
                {
                    aes.Mode = CipherMode.ECB;
                    aes.Padding = PaddingMode.Zeros;
                    aes.Key = Encoding.UTF8.GetBytes(enc_key);
                    ICryptoTransform transform = aes.CreateEncryptor(aes.Key, aes.IV);

                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                        {
                            // Closing the CryptoStream before ms.ToArray completes the final
                            // block, so the array holds the whole ciphertext.
                            cs.Write(data_bytes, 0, data_bytes.Length);
                        }
                        encryptedBytes = ms.ToArray();
                    }
                    // Each byte becomes two hex characters, so a 32-byte buffer becomes 64
                    // characters.
                    szOut = Convert.ToHexString(encryptedBytes);
                }
            }
            catch (Exception ex)
            {

            }

            return szOut;
        }
        /// <summary>
        /// Encodes one byte per character for the POST body. Any character above 0x7F becomes '?',
        /// so "café" is sent as "caf?".
        /// </summary>
        public byte[] StringToAscii(string s)
        {
            byte[] retval = new byte[s.Length];
            for (int ix = 0; ix < s.Length; ++ix)
            {
                char ch = s[ix];
                if (ch <= 0x7f) retval[ix] = (byte)ch;
                else retval[ix] = (byte)'?';
            }
            return retval;
        }


        /// <summary>
        /// Splits a reply into a jagged array, with rows ended by ';;;' and values separated by
        /// ':::'. For example, "a:::b;;;c:::d;;;" gives two rows, {a,b} and {c,d}. An empty string,
        /// or one with no ';;;', gives an empty array.
        /// </summary>
        public string[][] getReturnedRows(string szResponse)
        {
            int nPos = 0, nOldPos = 0;
            int nRows = 0;
            int nMaxColumns = 1;
            int nCol = 0;

            // First pass: each ';;;' ends one row, and text after the last marker is not counted.
            // Columns are counted from the first row only, as one more than its number of ':::'
            // separators.
            while ((nPos = szResponse.IndexOf(";;;", nOldPos)) != -1)
            {
                string szValues = szResponse.Substring(nOldPos, nPos - nOldPos);

                // see if we have more data in this row

                if (nRows == 0)
                {
                    int nPosIgnore = 0, nOldPosIgnore = 0;

                    while ((nPosIgnore = szValues.IndexOf(":::", nOldPosIgnore)) != -1)
                    {
                        nOldPosIgnore = nPosIgnore + 3;
                        nMaxColumns++;
                    }
                }

                nOldPos = nPos + 3;
                nRows++;
            }

            // Second pass walks the same markers, so it visits the same number of rows that the
            // first pass counted.
            string[][] szRows = new string[nRows][];
            nPos = 0;
            nOldPos = 0;
            nRows = 0;

            while ((nPos = szResponse.IndexOf(";;;", nOldPos)) != -1)
            {
                string szValues = szResponse.Substring(nOldPos, nPos - nOldPos);
                int nPosValue = 0, nOldPosValue = 0;
                int nValue = 0;
                // Every row gets nMaxColumns slots. A row with fewer values leaves the remaining
                // slots null.
                string[] szValuesArray = new string[nMaxColumns];

                // see if we have more data in this row
                while ((nPosValue = szValues.IndexOf(":::", nOldPosValue)) != -1)
                {
                    string szValue = szValues.Substring(nOldPosValue, nPosValue - nOldPosValue);

                    szValuesArray[nValue] = szValue;
                    nOldPosValue = nPosValue + 3;
                    nValue++;
                }
                // The text after the row's last ':::', or the whole row if it has none, is its
                // final value.
                string szValue1 = szValues.Substring(nOldPosValue, szValues.Length - nOldPosValue);

                // With two columns, "x:::y:::z" keeps x and y and drops z.
                if (nValue < szValuesArray.Length)  // Prevent overload (trying to store extra meta data sometimes)
                {
                    szValuesArray[nValue] = szValue1;
                }

                // Check for overloads
                if (nRows < szRows.Length)
                {
                    szRows[nRows] = szValuesArray;
                }
                nOldPos = nPos + 3;
                nRows++;
            }
            return szRows;
        }


        /// <summary>
        /// Posts szFunction to the server and hands the extracted reply to HandleOutput. It is
        /// async void, so callers cannot await it. Results arrive only through HandleOutput, and
        /// failures show up as alerts or as entries queued in Preferences.
        /// </summary>
        public async void CallServerFunctionRetry(string szFunction, bool bSend, Func<string, bool> HandleOutput, bool bDecrypt = false, string SaveName = null, bool offline = false)
        {
            bool bFail = false;
            // Not strictly offline but if the phone is pretty much offline we wish to go ahead and avoid the connection timeout it doesn't actuallt know anything about
            if (offline && SaveName != null)
            {
                if (Preferences.Default.ContainsKey(SaveName))
                {
                    // Skip server call and go straight to response with the locally stored data
                    HandleOutput(Preferences.Default.Get(SaveName, ""));
                    return;
                }
                else
                {
                    // Skip server call but in this case we have never had a response stored so notify the user of an error
                    HandleOutput("");
                    return;
                }
            }
            else if (offline)
            {
                // Skip server call, notify the user of an error
                HandleOutput("");
                return;
            }
            WebResponse response = null;
            Stream dataStream = null;
            StreamReader reader = null;
            try
            {
                // Example: with project 3, szFunction "GetUnits?szUnit=5" posts to
                // .../Service1.asmx/GetUnitsIncludeProject with the body "szUnit=5&nProject=3".
                // Without a '?', the body is just "nProject=3". Every call goes to the
                // IncludeProject form of the named function.
                string szURL = "http://" + m_szServer + "/GPSService/Service1.asmx/" + szFunction;
                int nPos = szURL.IndexOf('?');
                string szURL1 = szURL;
                string szParams = "";
                if (nPos != -1)
                {
                    szURL1 = szURL.Substring(0, nPos) + "IncludeProject";
                    szParams = szURL.Substring(nPos + 1, szURL.Length - nPos - 1) + "&nProject=" + m_nProject.ToString();
                }
                else
                {
                    szURL1 = szURL + "IncludeProject";
                    szParams = "nProject=" + m_nProject.ToString();
                }
                WebRequest request = WebRequest.Create(szURL1);
                // Set the Method property of the request to POST.
                request.ContentType = "application/x-www-form-urlencoded";
                request.Method = "POST";
                // Convert the string into an array of bytes.
                byte[] bytes = StringToAscii(szParams);
                Stream stream = null;

                try
                {
                    // Get the request stream.
                    stream = await request.GetRequestStreamAsync();

                    // Write the bytes into the stream
                    if (bytes.Length > 0)
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
                catch (WebException ex)
                {
                    // A WebException while opening or writing the request stream is handled here
                    // and returns at once, so the bFail handling at the end is not reached. Each
                    // prefix test checks the length first, so Substring cannot throw on short
                    // names.
                    if ((szFunction.Length >= 16 && szFunction.Substring(0, 16) == "AddMaintenanceEx") ||
                        (szFunction.Length >= 16 && szFunction.Substring(0, 16) == "AddAuthorisation") ||
                        (szFunction.Length >= 21 && szFunction.Substring(0, 21) == "AddMaintenanceSigning") ||
                        (szFunction.Length >= 11 && szFunction.Substring(0, 11) == "AddJobSheet"))
                    {
                        String szString = "";
                        if (Preferences.Default.ContainsKey("AddIncident"))
                        {
                            szString = Preferences.Default.Get("AddIncident", "");
                        }
                        // The full call text, including its query part, is appended to the
                        // AddIncident entry.
                        szString += szFunction;
                        Preferences.Default.Set("AddIncident", szString);
                        await Views.home.ip.DisplayAlert("Communications", "There has been a communications problem. Data has been saved off-line. Please upload data when communications are restored.", "Close");
                    }
                    else if (szFunction.Length >= 14 && szFunction.Substring(0, 14) == "RotaChangeData")
                    {
                        // Rota changes are appended with a trailing ';;;'. HandleOutput then
                        // receives null instead of reply text.
                        Preferences.Default.Set("AddRota", Preferences.Default.Get("AddRota", "") + szFunction + ";;;");
                        HandleOutput(null);
                    }
                    else
                    {
                        await Views.home.ip.DisplayAlert("Communications", "There has been a communications problem", "Close");
                    }
                    if (dataStream != null)
                        dataStream.Dispose();
                    if (reader != null)
                        reader.Dispose();
                    if (response != null)
                        response.Dispose();
                    return;
                }
                finally
                {
                    // The request stream is disposed whether the write succeeded or not, including
                    // on the early return above.
                    if (stream != null)
                        stream.Dispose();
                }

                // The response is awaited only after the request body has been written and its
                // stream closed.
                response = await request.GetResponseAsync();
                dataStream = response.GetResponseStream();

                reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                string szDecodedResponse = "";
                // The payload is the text between the first and last ';;;'. For example,
                // "x;;;a:::b;;;c;;;y" gives "a:::b;;;c". A reply with only one marker, or none,
                // sets bFail.
                int nStart = responseFromServer.IndexOf(";;;", 0);
                if (nStart != -1)
                {
                    int nEnd = responseFromServer.LastIndexOf(";;;");
                    if (nEnd > nStart)
                    {
                        szDecodedResponse = responseFromServer.Substring(nStart + 3, nEnd - nStart - 3);
                    }
                    else
                    {
                        bFail = true;
                    }
                }
                else
                {
                    bFail = true;
                }
                string decResponse = szDecodedResponse;
                // When bDecrypt is set, the extracted payload is treated as hex text in Encrypt's
                // format and decrypted before caching, so the cache holds plain text.
                if (bDecrypt)
                {
                    decResponse = Decrypt(szDecodedResponse);
                }
                if (!bFail) // a reply without its markers is a failure, answered below: it neither replaces the stored data nor reaches the handler
                {
                    // This cached copy is what an offline call with the same SaveName passes to
                    // HandleOutput.
                    if (SaveName != null && !offline)
                    {
                        // Save the current state of the servers data for this particular function
                        Preferences.Default.Set(SaveName, decResponse);
                    }
                    HandleOutput(decResponse);
                }

                if (dataStream != null)
                    dataStream.Dispose();
                if (reader != null)
                    reader.Dispose();
                if (response != null)
                    response.Dispose();
            }
            catch (Exception e)
            {
                if (dataStream != null)
                    dataStream.Dispose();
                if (reader != null)
                    reader.Dispose();
                if (response != null)
                    response.Dispose();
                bFail = true;
            }
            // Reached both for replies without markers and for exceptions. The four Add prefixes
            // go to the AddIncident entry and RotaChangeData goes to AddRota. Any other function
            // only shows an alert and never calls HandleOutput.
            if (bFail)
            {
                if ((szFunction.Length >= 16 && szFunction.Substring(0, 16) == "AddMaintenanceEx") ||
                    (szFunction.Length >= 16 && szFunction.Substring(0, 16) == "AddAuthorisation") ||
                    (szFunction.Length >= 21 && szFunction.Substring(0, 21) == "AddMaintenanceSigning") ||
                    (szFunction.Length >= 11 && szFunction.Substring(0, 11) == "AddJobSheet"))
                {
                    String szString = "";
                    if (Preferences.Default.ContainsKey("AddIncident"))
                    {
                        szString = Preferences.Default.Get("AddIncident", "");
                    }
                    szString += szFunction;
                    Preferences.Default.Set("AddIncident", szString);
                    await Views.home.ip.DisplayAlert("Communications", "There has been a communications problem. Data has been saved off-line. Please upload data when communications are restored.", "Close");
                }
                else if (szFunction.Length >= 14 && szFunction.Substring(0, 14) == "RotaChangeData")
                {
                    Preferences.Default.Set("AddRota", Preferences.Default.Get("AddRota", "") + szFunction + ";;;");
                    HandleOutput(null);
                }
                else
                {
                    await Views.home.ip.DisplayAlert("Communications", "There has been a communications problem", "Close");
                }
            }
        }

        /// <summary>
        /// Replaces any handler stored before. The constructor uses it to register the
        /// cache-directory lookup.
        /// </summary>
        public void PassFunction(Func<String, String> HandleOutput)
        {
            m_HandleOutput = HandleOutput;
        }
        public Func<String, String> m_HandleOutput;
        public string m_szServer = "";
        public string m_szLastUser = "";
        public static string m_szServiceVer = "";
        public string m_szID = "2.49";
        /// <summary>
        /// Sent as nProject with every server request. Stored values that cannot be parsed become
        /// 0.
        /// </summary>
        public int m_nProject = 1;
        public string m_szUnit = "";
        /// <summary>
        /// Defaults to 300 and is replaced from the TimeOut preference when that key exists.
        /// </summary>
        public int m_nTimeOut = 300;
        public string m_szPIN = "0000";
        public string m_szName = "Sample Services Co";
        public string m_szColour = "#930909";
        public string m_szImage = "";
        public string m_szTextColour = "FFFFFF";
        public string m_szfrontimage = "";
        public string m_szfronttext = "";
        /// <summary>
        /// These flag strings default to "0" and are replaced from Preferences keys of the same
        /// name when present.
        /// </summary>
        public string m_szMaintenance = "0";
        public string m_szInspect = "0";
        public string m_szEstimate = "0";
        public string m_szAction = "0";
        public string m_szClocking = "0";
        public string m_szRota = "0";
        public string m_szAuthorise = "0";
        public List<String> szAreaRows = new List<string>();

        public int m_nMaximised = 0; // want last state of maximise but need two states since we reopen each time

        public Views.User currentUser = new Views.User();



        public int m_nDefaultWidth = 1024;
        public int m_nDefaultHeight = 800;

        public String szLogID = "0";
        public String szUserID = "0";

        /// <summary>
        /// Set in the constructor. Static code such as SetMainPage reaches the instance fields
        /// through it.
        /// </summary>
        public static App mp = null;

        /// <summary>
        /// The failure alerts in CallServerFunctionRetry are shown on this page, so it must refer
        /// to a page before any request can fail.
        /// </summary>
        public static Views.home ip;
        public static Views.TapImageAC apg;

        /// <summary>
        /// Created empty by the constructor and shared through the class rather than the instance.
        /// </summary>
        public static System.Collections.Generic.List<FailData> fds;
    }
}
