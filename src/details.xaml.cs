/*
 * Shows one maintenance record for viewing, or an empty form for a new one, and on save sends or
 * queues it together with any notification e-mails. The constructor sets the controls' enabled
 * state and requests the record row, and HandleReturn, once that reply arrives, fills the fields
 * and then requests the four lookup tables. Each lookup handler fills one picker and selects the
 * entry matching the loaded record or the constructor's defaults. Saving runs GetValues first,
 * which fills the parallel szCols/szVals lists that SaveData and MaintenanceEmail then read by
 * position.
 */
using MaintenanceLog;

namespace MaintenanceLog.Views;

public partial class details : ContentPage
{
    /// <summary>
    /// Static, so every instance of this page shares one flag, and each constructor call overwrites
    /// it; SaveData reads it to choose between queueing locally and sending.
    /// </summary>
    public static bool m_bOffline = false;
    /// <summary>
    /// Only szSettings gets the initializer; the other three arrays stay null until their handlers
    /// run, which is why the handlers test szDetails for null.
    /// </summary>
    String[][] szDetails, szEmployeeDetails, szLocationDetails, szAreaDetails, szSettings = new String[0][]; // no e-mail settings until their reply has come
    public List<String> szVals;
    public List<String> szCols;


    /// <summary>
    /// m_szDate and m_szStaff are written by GetValues and read later by MaintenanceEmail and
    /// HandleSave, so GetValues must run before either.
    /// </summary>
    String m_szDate = "", m_szStaff = "", m_szArea = "";
    int m_nID = -1;

    /// <summary>
    /// An nID of -1 means a new record: the date, time, location, description and switch are
    /// editable, and the follow-on buttons stay disabled until a record exists; otherwise the form
    /// is read-only and Save is disabled.
    /// </summary>
    public details(int nID, bool bOffline, String szArea)
    {
        InitializeComponent();

        m_bOffline = bOffline;

        m_nID = nID;
        m_szArea = szArea;
        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);

        if (bOffline == true)
        {
            lblOffline.BackgroundColor = Colors.Red;
        }
        else
        {
            lblOffline.BackgroundColor = Colors.White;
        }
        BrandPage();

        if (nID == -1)
        {
            DateOccurred.IsEnabled = true;
            TimeOccurred.IsEnabled = true;

            DateTime dateTime = DateTime.Now;

           DateOccurred.Date = dateTime;
            // Subtracting the midnight value leaves the time of day, e.g. a moment at 14:35:10
            // gives a TimeSpan of 14:35:10 for the time picker.
            TimeOccurred.Time = dateTime - dateTime.Date;

            // Service name and reporting staff are disabled in both branches; their values come
            // only from the lookup handlers' preselection.
            cbServiceName.IsEnabled = false;
            cbReportingStaff.IsEnabled = false;
            cbLocation.IsEnabled = true;
            tbDescription.IsEnabled = true;
            swCQCRequired.IsEnabled = true;

            btnAuthorisation.IsEnabled = false;
            btnJobSheet.IsEnabled = false;
            btnSigning.IsEnabled = false;
        }
        else
        {
            DateOccurred.IsEnabled = false;
            TimeOccurred.IsEnabled = false;

            cbServiceName.IsEnabled = false;
            cbReportingStaff.IsEnabled = false;
            cbLocation.IsEnabled = false;
            tbDescription.IsEnabled = false;
            swCQCRequired.IsEnabled = false;

            btnSave.IsEnabled = false;
        }

        szVals = new List<String>();
        szCols = new List<String>();

        // The row is requested even for a new record (DOC_ID=-1); HandleReturn still runs and is
        // what starts the lookup requests.
        String szSQL = "select SpMaintenanceNameOfService, DOC_ID, SpMaintenanceDate, SpMaintenanceLocation, SpMaintenanceReportingStaff, SpMaintenanceDescription, SpMaintenancePriority, SpMaintenanceCQCRequirement from template_60132 where DOC_ID=" + nID;
        App.mp.CallServerFunctionRetry("GetSQLData?TID=60132&szSQL=" + App.Encrypt(szSQL), false, HandleReturn, true, null, m_bOffline);

    }

    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;

        btnAuthorisation.BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szColour);
        btnAuthorisation.TextColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szTextColour);
        btnJobSheet.BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szColour);
        btnJobSheet.TextColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szTextColour);
        btnSigning.BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szColour);
        btnSigning.TextColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szTextColour);
        btnSave.BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szColour);
        btnSave.TextColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szTextColour);
        btnCancel.BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szColour);
        btnCancel.TextColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szTextColour);
    }

    /// <summary>
    /// SaveData returns true as soon as the request is sent or queued, so the page closes without
    /// waiting for the server's reply.
    /// </summary>
    private void Save_Tapped(Object sender, EventArgs e)
    {
        if (SaveData() == true)
        {
            Navigation.PopAsync();
        }
    }

    private void Cancel_Tapped(Object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }
    private void Authorisation_Tapped(Object sender, EventArgs e)
    {
        Navigation.PushAsync(new MaintenanceLog.Views.authorisation(m_nID, this));
    }
    private void JobSheet_Tapped(Object sender, EventArgs e)
    {
        Navigation.PushAsync(new MaintenanceLog.Views.jobsheet(m_nID, this));
    }
    private void Signing_Tapped(Object sender, EventArgs e)
    {
        Navigation.PushAsync(new MaintenanceLog.Views.signing(m_nID, this));
    }
    /// <summary>
    /// Fields are filled only when the reply contains the ";;;" separator; column indices follow
    /// the select list: 0 service name, 2 date, 3 location, 4 reporting staff, 5 description, 7 the
    /// requirement flag. szDetails is assigned before the lookups are requested so their handlers
    /// can read it.
    /// </summary>
    public bool HandleReturn(string szIn)
    {
        if ((szIn != null) && (szIn.Length > 0) && (szIn.IndexOf(";;;") != -1))
        {
            szDetails = App.mp.getReturnedRows(szIn);

            // The date text is parsed with DateTime.Parse under the current culture and split into
            // the date and time-of-day pickers as in the constructor.
            DateTime dt = DateTime.Parse(szDetails[0][2]);
            DateOccurred.Date = dt;
            TimeOccurred.Time = dt - dt.Date;

            tbDescription.Text = szDetails[0][5];

            if (szDetails[0][7] == "1")
            {
                swCQCRequired.IsToggled = true;
            }
            else
            {
                swCQCRequired.IsToggled = false;
            }
        }

        String szSQL = "select DOC_ID, AREASDESCRIPTION from template_1004 order by AREASDESCRIPTION ";
        App.mp.CallServerFunctionRetry("GetSQLData?TID=1004&szSQL=" + App.Encrypt(szSQL), false, HandleReturn1004, true, "T1004", m_bOffline);

        szSQL = "select DOC_ID, CARERSSurname, CARERSFirstName, CARERSPOVA from template_1006 where CARERSFormerResident=0 and DOC_ID>0 order by CARERSSurname, CARERSFirstName ";
        App.mp.CallServerFunctionRetry("GetSQLData?TID=1006&szSQL=" + App.Encrypt(szSQL), false, HandleReturn1006, true, "T1006", m_bOffline);

        szSQL = "select DOC_ID, LocationDescription from template_20021 order by LocationDescription ";
        App.mp.CallServerFunctionRetry("GetSQLData?TID=20021&szSQL=" + App.Encrypt(szSQL), false, HandleReturn20021, true, "T20021", m_bOffline);

        szSQL = "select AlarmsEmailSettingType, AlarmsEmailSettingAlarm, AlarmsEmailSettingArea, AlarmsEmailSettingTo from template_60029";
        App.mp.CallServerFunctionRetry("GetSQLData?TID=60029&szSQL=" + App.Encrypt(szSQL), false, HandleReturnSettings, true, "TSetting", m_bOffline);

      return true;
    }
    /// <summary>
    /// Selects the loaded record's service name when szDetails holds a row, otherwise the area
    /// passed to the constructor.
    /// </summary>
    public bool HandleReturn1004(string szIn)
    {
        if (szIn != null)
        {
            szAreaDetails = App.mp.getReturnedRows(szIn);
            if ((szDetails != null) && (szDetails.Length > 0))
            {
                FillAreas(szAreaDetails, szDetails[0][0]);
            }
            else
            {
                FillAreas(szAreaDetails, m_szArea);
            }
        }
        return true;
    }
    public bool HandleReturn20021(string szIn)
    {
        if (szIn != null)
        {
            szLocationDetails = App.mp.getReturnedRows(szIn);
            if ((szDetails != null) && (szDetails.Length > 0))
            {
                FillLocations(szLocationDetails, szDetails[0][3]);
            }
            else
            {
                FillLocations(szLocationDetails, "");
            }
        }
        return true;
    }
    /// <summary>
    /// A loaded record selects staff by display text, since the record stores the name; a new
    /// record selects the row whose DOC_ID equals the parsed App.mp.szLogID.
    /// </summary>
    public bool HandleReturn1006(string szIn)
    {
        if (szIn != null)
        {
            szEmployeeDetails = App.mp.getReturnedRows(szIn);
            if ((szDetails != null) && (szDetails.Length > 0))
            {
                FillEmployees(szEmployeeDetails, szDetails[0][4]);
            }
            else
            {
                FillEmployees(szEmployeeDetails, App.mp.Int32Parse(App.mp.szLogID));
            }
        }
        return true;
    }
    /// <summary>
    /// Items are appended without clearing the picker, and the display text is "Surname,
    /// FirstName", e.g. "Smith, Ann"; if several rows match, the last one stays selected because
    /// SelectedIndex is reassigned at each match.
    /// </summary>
    public void FillEmployees(String[][] szEmployeeDetails, String szItem)
    {
        int nPos = 0;
        foreach (string[] e in szEmployeeDetails)
        {
            string sz = e[1] + ", " + e[2];
            cbReportingStaff.Items.Add(sz);
            if (szItem == sz)
            {
                cbReportingStaff.SelectedIndex = nPos;
            }
            nPos++;
        }
    }
    /// <summary>
    /// Same list as the string overload, but the match compares column 0 against the number's
    /// decimal text, e.g. 42 matches "42".
    /// </summary>
    public void FillEmployees(String[][] szEmployeeDetails, int nDID)
    {
        int nPos = 0;
        foreach (string[] e in szEmployeeDetails)
        {
            string sz = e[1] + ", " + e[2];
            cbReportingStaff.Items.Add(sz);
            if (e[0] == nDID.ToString())
            {
                cbReportingStaff.SelectedIndex = nPos;
            }
            nPos++;
        }
    }
    /// <summary>
    /// Each row needs at least two columns; column 1 is both the shown text and the value matched
    /// against szItem.
    /// </summary>
    public void FillAreas(String[][] szAreasDetails, String szItem)
    {
        int nPos = 0;
        foreach (string[] e in szAreasDetails)
        {
            string sz = e[1];
            cbServiceName.Items.Add(sz);
            if (szItem == e[1])
            {
                cbServiceName.SelectedIndex = nPos;
            }
            nPos++;
        }
    }
    public void FillLocations(String[][] szLocationsDetails, String szItem)
    {
        int nPos = 0;
        foreach (string[] e in szLocationsDetails)
        {
            string sz = e[1];
            cbLocation.Items.Add(sz);
            if (szItem == e[1])
            {
                cbLocation.SelectedIndex = nPos;
            }
            nPos++;
        }
    }
    /// <summary>
    /// Always adds all seven column/value pairs in a fixed order, even when a check fails, so both
    /// lists stay aligned; MaintenanceEmail reads szVals[3], [4] and [6] by these positions, so
    /// reordering breaks the e-mail. Description, reporting staff and service name are required;
    /// location may be empty.
    /// </summary>
    public bool GetValues()
    {
        bool bOK = true;

        szCols.Clear();
        szVals.Clear();

        szCols.Add("SpMaintenanceDate");
        // The stored value uses yyyy-MM-dd plus the time, while m_szDate uses dd/MM/yyyy for the
        // e-mail and HandleSave; on a TimeSpan "hh" is the hours part, so 14:35 gives "14:35".
        szVals.Add(DateOccurred.Date.Value.ToString("yyyy-MM-dd ") + TimeOccurred.Time.Value.ToString("hh\\:mm"));
        m_szDate = DateOccurred.Date.Value.ToString("dd/MM/yyyy ") + TimeOccurred.Time.Value.ToString("hh\\:mm");

        szCols.Add("SpMaintenanceDescription");
        szVals.Add(tbDescription.Text);
        if (String.IsNullOrEmpty(tbDescription.Text))
        {
            bOK = false;
        }

        szCols.Add("SpMaintenanceReportingStaff");
        if (cbReportingStaff.SelectedIndex > -1)
        {
            szVals.Add(cbReportingStaff.Items[cbReportingStaff.SelectedIndex].ToString());
            m_szStaff = cbReportingStaff.Items[cbReportingStaff.SelectedIndex].ToString();
        }
        else
        {
            szVals.Add("");
            m_szStaff = "";
            bOK = false;
        }

        szCols.Add("SpMaintenanceLocation");
        if (cbLocation.SelectedIndex > -1)
        {
            szVals.Add(cbLocation.Items[cbLocation.SelectedIndex].ToString());
        }
        else
        {
            szVals.Add("");
        }


        szCols.Add("SpMaintenanceNameOfService");
        if (cbServiceName.SelectedIndex > -1)
        {
            szVals.Add(cbServiceName.Items[cbServiceName.SelectedIndex].ToString());
        }
        else
        {
            szVals.Add("");
            bOK = false;
        }

        // Priority is always saved empty; the form has no control for it.
        szCols.Add("SpMaintenancePriority");
        szVals.Add("");

        szCols.Add("SpMaintenanceCQCRequirement");
        if (swCQCRequired.IsToggled)
        {
            szVals.Add("1");
        }
        else
        {
            szVals.Add("0");
        }
        return (bOK);
    }
    /// <summary>
    /// Fields are joined as "column:::value;;;" pairs, e.g.
    /// "SpMaintenanceDate:::&lt;date&gt;;;;SpMaintenanceDescription:::&lt;text&gt;;;;", then
    /// encrypted into one request that also carries the e-mail segments.
    /// </summary>
    public bool SaveData()
    {
        bool bOK = GetValues();

        if (bOK == true)
        {
            String szSQL = "";

            for (int n = 0; n < szCols.Count; n++)
            {
                szSQL += szCols[n] + ":::" + szVals[n] + ";;;";
            }

            String szRequest = "";
            szRequest += "AddMaintenanceEx?szSQL=" + App.Encrypt(szSQL);
            // SendMaintenanceEmails returns an empty string when no e-mail applies, so the request
            // then ends in just ":::;;;".
            szRequest += SendMaintenanceEmails("", "A maintenance request has been created:<br/><br/>", "Maintenance Request") + ":::" + ";;;";

            if (m_bOffline == true)
            {
                // Offline requests are appended to the string already stored under "AddIncident",
                // so several saves pile up in one preference value; HandleSave is not called in
                // this path.
                String szEXIST = "";

                if (Preferences.Default.ContainsKey("AddIncident") == true)
                {
                    szEXIST = Preferences.Default.Get("AddIncident", "");
                }

                szEXIST += szRequest;

                Preferences.Set("AddIncident", szEXIST);
            }
            else
            {
                App.mp.CallServerFunctionRetry(szRequest, false, HandleSave, false, null, m_bOffline);
            }
            return (true);
        }
        DisplayAlert("Unable to save", "All red fields must be completed", "OK");
        return (false);
    }
    /// <summary>
    /// The reply text is parsed as the new record's number and passed on with the staff name and
    /// display date captured by GetValues.
    /// </summary>
    public bool HandleSave(string szIn)
    {
        services.m_Services.AddIncident(m_szStaff, App.mp.Int32Parse(szIn), m_szDate);
        return (true);
    }
    public bool HandleReturnSettings(string szIn)
    {
        if (szIn != null)
        {
            szSettings = App.mp.getReturnedRows(szIn);
        }
        return (true);
    }
    /// <summary>
    /// Builds an HTML table from the current values; the ID cell holds the literal marker "%%%"
    /// rather than m_nID, and the requirement row shows "Yes" only for the value "1".
    /// </summary>
    public String MaintenanceEmail(String szComment)
    {
        String szHtml = szComment + "<table>";
        szHtml += "<tr>";
        szHtml += "<td>ID:" + "</td>";
        szHtml += "<td>" + "%%%" + "</td>";
        szHtml += "</tr>";
        szHtml += "<tr>";
        szHtml += "<td>Name of Service:" + "</td>";
        szHtml += "<td>" + szVals[4] + "</td>";
        szHtml += "</tr>";
        szHtml += "<tr>";
        szHtml += "<td>Location:" + "</td>";
        szHtml += "<td>" + szVals[3] + "</td>";
        szHtml += "</tr>";
        szHtml += "<tr>";
        szHtml += "<td>CQC Requirement:" + "</td>";
        String szAns = "No";
        if (szVals[6] == "1")
        {
            szAns = "Yes";
        }
        szHtml += "<td>" + szAns + "</td>";
        szHtml += "</tr>";
        szHtml += "<tr>";
        szHtml += "<td>Reporting Staff:" + "</td>";
        szHtml += "<td>" + m_szStaff + "</td>";
        szHtml += "</tr>";
        szHtml += "<tr>";
        szHtml += "<td>Date / Time:" + "</td>";
        szHtml += "<td>" + m_szDate + "</td>";
        szHtml += "</tr>";
        szHtml += "<tr>";
        szHtml += "<td>Description of Request:" + "</td>";
        szHtml += "<td>" + tbDescription.Text + "</td>";
        szHtml += "</tr>";
        szHtml += "</table>";

        return (szHtml);

    }
    /// <summary>
    /// Settings rows are read as [type, alarm, area, recipient]. Any row with an empty type and
    /// alarm "Maintenance Request" turns sending on, wherever it sits in the list; a row of type 5
    /// whose area equals the constructor's area adds one recipient. With no such switch row nothing
    /// is sent, even when recipients match.
    /// </summary>
    public String SendMaintenanceEmails(String info, String comment, String subject)
    {
        String szRVal = "";
        List<EmailQueue> eql = new List<EmailQueue>();

        bool bAdd = false;
        foreach (string[] e in szSettings)
        {
            if (e[0].Length == 0)
            {
                if (e[1] == "Maintenance Request")
                {
                    bAdd = true;
                }
            }
            else
            {
                if ((App.mp.Int32Parse(e[0]) == 5) && (e[2] == m_szArea))
                {
                    EmailQueue eq = new EmailQueue();

                    eq.To = e[3];
                    eq.Status = "New";
                    eq.Subject = subject;
                    // Each recipient gets its own copy of the same body, built from szVals, so
                    // GetValues must already have run.
                    eq.Body = MaintenanceEmail(comment + info);
                    eq.Date = DateTime.Now;
                    eql.Add(eq);
                }
            }
        }
        if (bAdd == true)
        {
            szRVal += SendEmail(eql);
        }
        return (szRVal);
    }
    /// <summary>
    /// Each e-mail becomes ":::60119szSQL=" followed by its encrypted "field:::value;;;" list, and
    /// the segments are joined with no other separator; an empty list returns "".
    /// </summary>
    public String SendEmail(List<EmailQueue> eql)
    {
        String szRVal = "";
        String szParams = "";
        foreach (EmailQueue eq in eql)
        {
            szParams = "";
            // HH gives a 24-hour clock here, unlike the TimeSpan format in GetValues, where hh is
            // already the hours part.
            szParams += "EmailQueueDate:::" + eq.Date.ToString("yyyy-MM-dd HH:mm:ss") + ";;;";
            szParams += "EmailQueueTo:::" + eq.To + ";;;";
            szParams += "EmailQueueSubject:::" + eq.Subject + ";;;";
            szParams += "EmailQueueBody:::" + eq.Body + ";;;";
            szParams += "EmailQueueStatus:::" + eq.Status + ";;;";

            szRVal += ":::" + "60119" + "szSQL=" + App.Encrypt(szParams);
        }
        return(szRVal);
    }

    /// <summary>
    /// A list row holding a horizontal stack with one black, vertically centred label bound to the
    /// item's "Name" property.
    /// </summary>
    private class CustomCell : ViewCell
    {
        public CustomCell()
        {
            Label lblName = new Label();
            lblName.TextColor = Colors.Black;
            lblName.VerticalTextAlignment = TextAlignment.Center;
            lblName.SetBinding(Label.TextProperty, "Name");

            StackLayout stack = new StackLayout() { Orientation = StackOrientation.Horizontal };
            stack.Children.Add(lblName);

            View = stack;
        }
    }

}
