/*
 * Shows a page branded with the name, colours, image and ID held on App.mp, and drives two bulk
 * operations. Synchronise queues thirteen server requests through App.mp.CallServerFunctionRetry.
 * Several of their callbacks queue further per-row requests. nSyncCount counts the thirteen
 * replies down and re-enables the buttons when it reaches zero. Send offline data reads queued
 * request strings from Preferences, clears each key, splits the text on its delimiter and sends
 * each piece, with HandleSave counting the replies down in nUpCount. Both counters are fields that
 * the tap handlers set and the callbacks decrement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using System.IO;


namespace MaintenanceLog
{
    public partial class AboutPage : ContentPage
    {
        /// <summary>
        /// Set in the constructor to the most recently constructed instance, giving static access
        /// to the page.
        /// </summary>
        public static AboutPage ap;
        /// <summary>
        /// nSyncCount counts outstanding top-level synchronise replies and nUpCount outstanding
        /// upload replies; each tap handler sets its counter before queuing calls, and the matching
        /// callbacks decrement it.
        /// </summary>
        int nSyncCount, nUpCount;
        public AboutPage()
        {
            // InitializeComponent must run first, because it creates lblVer, lblCompany, img and
            // the buttons that BrandPage and the following lines assign.
            InitializeComponent();
            ap = this;
            BrandPage();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            lblVer.Text = App.mp.m_szID;
        }
  
        /// <summary>
        /// Decodes the Base64 text in App.mp.m_szImage once; the stream factory wraps the same byte
        /// array in a new MemoryStream each time the image source asks for a stream, so it can be
        /// read more than once. Text that is not valid Base64 makes Convert.FromBase64String throw
        /// FormatException.
        /// </summary>
        public ImageSource LoadImage()
        {
            byte[] imageBytes = Convert.FromBase64String(App.mp.m_szImage);
            return ImageSource.FromStream(() => new MemoryStream(imageBytes));
        }

        public void BrandPage() // hard-wire colours and image to what is currently being used
        {
            // Each colour string goes through Color.FromHex, so m_szColour and m_szTextColour must
            // hold hex colour strings such as "#1E90FF"; every button gets the same pair.
            lblCompany.Text = App.mp.m_szName;
            btnSetting.BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szColour);
            btnSetting.TextColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szTextColour);
            btnImport.BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szColour);
            btnImport.TextColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szTextColour);
            btnSynchronise.BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szColour);
            btnSynchronise.TextColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szTextColour);
            btnSendOfflineData.BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szColour);
            btnSendOfflineData.TextColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szTextColour);
            // With no stored image text the bundled PNG is shown; otherwise the Base64 image is
            // decoded by LoadImage.
            if (App.mp.m_szImage != "")
                img.Source = LoadImage();
            else
                img.Source = ImageSource.FromFile("sytavan_transp160x80.png");
        }
        // pulsef synchro to get all Wx8 records down for offline use - all staff, site users
        void Synchronise_Tapped(object sender, EventArgs e)
        {
            // 13 equals the number of calls below whose callback decrements nSyncCount: ten use
            // HandleReturn, plus HandleInspections, HandleEstimations and HandleSite. Adding or
            // removing such a call means changing this number, otherwise the completion alert
            // shows early or not at all.
            nSyncCount = 13;
            App.mp.CallServerFunctionRetry("GetVersion", false, HandleReturn, true, "TGetVersion", false);
            // Names and SQL text are passed through App.Encrypt before being placed in the query
            // string; each request carries its own tag as the fifth argument.
            App.mp.CallServerFunctionRetry("W8NFCUsersByName?szName=" + App.Encrypt("AllUsers"), false, HandleReturn, true, "TW8NFCUsersByName", false);
            App.mp.CallServerFunctionRetry("SBUsersByName?szName=" + App.Encrypt("AllUsers"), false, HandleReturn, true, "TSBUsersByName", false);
            String szWhere = "select DOC_ID, AREASDESCRIPTION from template_1004 order by AREASDESCRIPTION ";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=1004&szSQL=" + App.Encrypt(szWhere), false, HandleReturn, true, "T1004", false);
            String szWhereU = "select DOC_ID, CARERSSurname, CARERSFirstName, CARERSPOVA from template_1006 where CARERSFormerResident=0 and DOC_ID>0 order by CARERSSurname, CARERSFirstName ";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=1006&szSQL=" + App.Encrypt(szWhereU), false, HandleReturn, true, "T1006", false);
            szWhere = "select DOC_ID, LocationDescription from template_20021 order by LocationDescription ";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=20021&szSQL=" + App.Encrypt(szWhere), false, HandleReturn, true, "T20021", false);
            szWhere = "select DOC_ID, SpPriorityDescription from template_60135 order by SpPriorityDescription ";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=60135&szSQL=" + App.Encrypt(szWhere), false, HandleReturn, true, "T60135", false);
            szWhere = "select AlarmsEmailSettingType, AlarmsEmailSettingAlarm, AlarmsEmailSettingArea, AlarmsEmailSettingTo from template_60029";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=60029&szSQL=" + App.Encrypt(szWhere), false, HandleReturn, true, "TSetting", false);
            // cleaning
            App.mp.CallServerFunctionRetry("CMSiteData", false, HandleReturn, true, "TCMSiteData", false);
            App.mp.CallServerFunctionRetry("CMInspectionFilter", false, HandleReturn, true, "TCMInspectionFilter", false);
            // HandleInspections and HandleEstimations count towards the total and then queue one
            // follow-up request per returned row.
            App.mp.CallServerFunctionRetry("CMInspections?nID=0", false, HandleInspections, true, "TCMInspections", false);
            App.mp.CallServerFunctionRetry("CMEstimations", false, HandleEstimations, true, "TCMEstimations", false);
            szWhere = "select DOC_ID, CAREROOMSNAME, 'Address' as ITEM1, CAREROOMSContact1Address1, CAREROOMSContact1Address2, CAREROOMSContact1Town, CAREROOMSContact1County, " +
                "CAREROOMSContact1Postcode, 'Contact' as ITEM2, CAREROOMSContact1Name, CAREROOMSContact1Telephone, CAREROOMSContact1Mobile, 'Notes' as ITEM3, CAREROOMSAllergy from template_1005 " +
                "where CAREROOMSFORMERRESIDENT<>1 and DOC_ID>0 order by CAREROOMSNAME ";
            // HandleSite counts once, then queues a location query for each client row, and
            // HandleActions then queues item and photo queries. None of those nested calls touch
            // nSyncCount, so the completion alert can show before they return.
            App.mp.CallServerFunctionRetry("GetSQLData?TID=1005&szSQL=" + App.Encrypt(szWhere), false, HandleSite, true, "TCMFullData", false);
            // Disabled only after all calls are queued; whichever handler brings nSyncCount to
            // zero enables it again.
            this.btnSynchronise.IsEnabled = false;
        }
        /// <summary>
        /// Counts one reply down without using its text. The alert and button re-enabling run on
        /// the reply that brings the count to exactly zero.
        /// </summary>
        public bool HandleReturn(string szIn)
        {
            nSyncCount--;
            if (nSyncCount == 0)
            {
                DisplayAlert("Synchronisation", "Synchronisation Complete", "OK");
                this.btnSynchronise.IsEnabled = true;
                this.btnSendOfflineData.IsEnabled = true; // just in case emptying calls failed or offline in meantime
            }
            return true;
        }
        /// <summary>
        /// Callback for follow-up requests that are not counted, so their replies affect neither
        /// completion alert.
        /// </summary>
        public bool HandleNothing(string szIn)
        {
            return true;
        }
        /// <summary>
        /// The count is decremented before szIn is checked, so a null reply still counts as
        /// finished but queues no location queries.
        /// </summary>
        public bool HandleSite(string szIn)
        {
            nSyncCount--;
            if (nSyncCount == 0)
            {
                DisplayAlert("Synchronisation", "Synchronisation Complete", "OK");
                this.btnSynchronise.IsEnabled = true;
                this.btnSendOfflineData.IsEnabled = true; // just in case emptying calls failed or offline in meantime
            }           
            if (szIn != null)
            {
                string[][] myRows = App.mp.getReturnedRows(szIn);
                foreach (string[] ar in myRows)
                {
                    // ar[0] is DOC_ID from the template_1005 query, and a row whose first column
                    // is not a whole number is skipped. For example, DOC_ID "42" queries locations
                    // with ClnLocationClientID= 42, tagged TCMLocationData42.
                    if (!long.TryParse(ar[0], out long nClientID))
                        continue;
                    String szRecWhere = "select ClnLocationDescription, DOC_ID, ClnLocationNotes, ClnLocationProfileID from TEMPLATE_60170 where ClnLocationClientID= " + nClientID + " order by ClnLocationDescription";
                    App.mp.CallServerFunctionRetry("GetSQLData?TID=60170&szSQL=" + App.Encrypt(szRecWhere), false, HandleActions, true, "TCMLocationData" + ar[0], false);
                }
            }
            return true;
        }
        /// <summary>
        /// Receives rows of the TEMPLATE_60170 query, so ar[1] is the location DOC_ID and ar[3] the
        /// profile ID. Each ID that parses queues its own query, so a row with an unparsable
        /// profile ID still gets its photo query.
        /// </summary>
        public bool HandleActions(string szIn)
        {            
            if (szIn != null)
            {
                string[][] myRows = App.mp.getReturnedRows(szIn);
                foreach (string[] ar in myRows)
                {
                    String szRecWhere;
                    if (long.TryParse(ar[3], out long nProfileID))
                    {
                        szRecWhere = "select ClnItemDescription, DOC_ID, ClnItemNotes, ClnItemPeriod, ClnItemPeriodUnit from TEMPLATE_60171 where ClnItemProfileID= " + nProfileID + " order by ClnItemWeight";
                        App.mp.CallServerFunctionRetry("GetSQLData?TID=60171&szSQL=" + App.Encrypt(szRecWhere), false, HandleNothing, true, "TCMItemData" + ar[3], false);
                    }
                    if (long.TryParse(ar[1], out long nLocationID))
                    {
                        szRecWhere = "select ClnLocationPictureImage, DOC_ID from TEMPLATE_60173 where ClnLocationPictureRefId= " + nLocationID + " order by DOC_ID";
                        App.mp.CallServerFunctionRetry("GetSQLData?TID=60173&szSQL=" + App.Encrypt(szRecWhere), false, HandleNothing, true, "TCMPhotoData" + ar[1], false);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// ar[1], the second column of each returned inspection row, goes into the request as
        /// nEvalID and is appended to its tag. A null reply still counts down.
        /// </summary>
        public bool HandleInspections(string szIn)
        {
            nSyncCount--;
            if (nSyncCount == 0)
            {
                DisplayAlert("Synchronisation", "Synchronisation Complete", "OK");
                this.btnSynchronise.IsEnabled = true;
                this.btnSendOfflineData.IsEnabled = true; // just in case emptying calls failed or offline in meantime
            }
            if (szIn != null)
            {
                string[][] myRows = App.mp.getReturnedRows(szIn);
                foreach (string[] ar in myRows)
                {
                    App.mp.CallServerFunctionRetry("CMInspectionItemsFilled?nID=0&nEvalID=" + ar[1], false, HandleNothing, true, "TCMInspectionItemsFilled" + ar[1], false);
                }
            }
            return true;
        }
        /// <summary>
        /// Same pattern as HandleInspections. It counts one reply, then queues an estimation items
        /// request per row, keyed by the row's second column.
        /// </summary>
        public bool HandleEstimations(string szIn)
        {
            nSyncCount--;
            if (nSyncCount == 0)
            {
                DisplayAlert("Synchronisation", "Synchronisation Complete", "OK");
                this.btnSynchronise.IsEnabled = true;
                this.btnSendOfflineData.IsEnabled = true; // just in case emptying calls failed or offline in meantime
            }
            if (szIn != null)
            {
                string[][] myRows = App.mp.getReturnedRows(szIn);
                foreach (string[] ar in myRows)
                {
                    App.mp.CallServerFunctionRetry("CMEstimationItems?nID=0&nEvalID=" + ar[1], false, HandleNothing, true, "TCMEstimationItems" + ar[1], false);
                }
            }
            return true;
        }
        /// <summary>
        /// Each Preferences key is read and cleared before its pieces are sent. AddIncident pieces
        /// keep their trailing ";;;" (length nInd - nLast + 3). AddRota pieces drop it, and the
        /// three Save keys split on "%%%" and drop it. For "a;;;b;;;", AddIncident sends "a;;;"
        /// then "b;;;". Any text after the last delimiter is not sent.
        /// </summary>
        void SendOfflineData_Tapped(Object sender, EventArgs e)
        {
            bool bNothing = true;         
            // Reset to zero here and increased once per queued piece; HandleSave decrements it.
            nUpCount = 0;
            if (Preferences.Default.ContainsKey("AddIncident") && Preferences.Default.Get<String>("AddIncident", "") != "")
            {
                bNothing = false;
                // get the individual appointment sets
                String szAddIncident = Preferences.Default.Get<String>("AddIncident", "");
                Preferences.Default.Set<String>("AddIncident", ""); // a record that fails again is queued again by CallServerFunctionRetry
                int nInd = 0, nLast = 0;
                while ((nInd = szAddIncident.IndexOf(";;;", nLast)) != -1) // appointments stored as ;;; only in case the user wishes to use this character as part of text in a special expense
                {
                    // The send button is disabled only inside this loop; HandleSave enables it
                    // when nUpCount returns to zero.
                    btnSendOfflineData.IsEnabled = false;
                    String szRecord = szAddIncident.Substring(nLast, nInd - nLast + 3);
                    // Here nUpCount is increased after the call is queued, whereas the later
                    // blocks increase it before queuing. AddIncident calls also pass false and
                    // null where the others pass true and null.
                    App.mp.CallServerFunctionRetry(szRecord, false, HandleSave, false, null, false);
                    nUpCount++;
                    nLast = nInd + 3;
                }
            }
            if (Preferences.Default.ContainsKey("AddRota") && Preferences.Default.Get<String>("AddRota", "") != "")
            {
                bNothing = false;
                // get the individual appointment sets
                String szAddRota = Preferences.Default.Get<String>("AddRota", "");
                // Pieces are collected in a list first so that the key is cleared before any
                // request is queued.
                int nInd = 0, nLast = 0;
                List<String> myMessages = new List<String>();
                while ((nInd = szAddRota.IndexOf(";;;", nLast)) != -1) // appointments stored as ;;; only in case the user wishes to use this character as part of text in a special expense
                {
                    myMessages.Add(szAddRota.Substring(nLast, nInd - nLast));
                    nLast = nInd + 3;
                }
                Preferences.Default.Set<String>("AddRota", "");
                foreach (String s in myMessages) // note download will still get real ID of created event so will be a replacement for the local copy of the rota
                {
                    nUpCount++;
                    App.mp.CallServerFunctionRetry(s, false, HandleSave, true, null, false);
                }
            }
            // The SaveInspection, SaveEstimation and SaveAction blocks share one pattern: split on
            // "%%%", clear the key, then count and queue each piece with HandleSave.
            if (Preferences.Default.ContainsKey("SaveInspection") && Preferences.Default.Get<String>("SaveInspection", "") != "")
            {
                bNothing = false;
                String szSaveInspection = Preferences.Default.Get<String>("SaveInspection", "");
                int nInd = 0, nLast = 0;
                List<String> myMessages = new List<String>();
                while ((nInd = szSaveInspection.IndexOf("%%%", nLast)) != -1)
                {
                    myMessages.Add(szSaveInspection.Substring(nLast, nInd - nLast));
                    nLast = nInd + 3;
                }
                Preferences.Default.Set<String>("SaveInspection", "");
                foreach (String s in myMessages)
                {
                    nUpCount++;
                    App.mp.CallServerFunctionRetry(s, false, HandleSave, true, null, false);
                }
            }
            if (Preferences.Default.ContainsKey("SaveEstimation") && Preferences.Default.Get<String>("SaveEstimation", "") != "")
            {
                bNothing = false;
                String szSaveEstimation = Preferences.Default.Get<String>("SaveEstimation", "");
                int nInd = 0, nLast = 0;
                List<String> myMessages = new List<String>();
                while ((nInd = szSaveEstimation.IndexOf("%%%", nLast)) != -1)
                {
                    myMessages.Add(szSaveEstimation.Substring(nLast, nInd - nLast));
                    nLast = nInd + 3;
                }
                Preferences.Default.Set<String>("SaveEstimation", "");
                foreach (String s in myMessages)
                {
                    nUpCount++;
                    App.mp.CallServerFunctionRetry(s, false, HandleSave, true, null, false);
                }
            }
            if (Preferences.Default.ContainsKey("SaveAction") && Preferences.Default.Get<String>("SaveAction", "") != "")
            {
                bNothing = false;
                String szSaveAction = Preferences.Default.Get<String>("SaveAction", "");
                int nInd = 0, nLast = 0;
                List<String> myMessages = new List<String>();
                while ((nInd = szSaveAction.IndexOf("%%%", nLast)) != -1)
                {
                    myMessages.Add(szSaveAction.Substring(nLast, nInd - nLast));
                    nLast = nInd + 3;
                }
                Preferences.Default.Set<String>("SaveAction", "");
                foreach (String s in myMessages)
                {
                    nUpCount++;
                    App.mp.CallServerFunctionRetry(s, false, HandleSave, true, null, false);
                }
            }
            // bNothing stays true only when none of the five keys held non-empty text. A key
            // holding text with no delimiter still counts as data but sends nothing.
            if (bNothing == true)
                DisplayAlert("Upload", "There is no data to upload", "Close");
        }
        /// <summary>
        /// Counts one upload reply down. The button re-enabling and the alert happen on the reply
        /// that brings nUpCount to exactly zero.
        /// </summary>
        public bool HandleSave(string szIn)
        {
            nUpCount--;
            if (nUpCount == 0)
            {
                btnSendOfflineData.IsEnabled = true; // just in case emptying calls failed or offline in meantime
                DisplayAlert("Maintenance Upload", "Upload Complete", "OK");
            }
            return true;
        }
        private void Web_Tapped(object sender, EventArgs e)
        {
            
        }
        private void Settings_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Views.PIN());
        }
        private void Import_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Views.import());
        }
    }
}
