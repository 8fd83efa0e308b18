/*
 * Shows one day's rota for a chosen site, shift and work group, and lets the user change who is on
 * it before sending the changes to the server. The constructor copies the filter lists from the
 * parent rotaselect page and calls Refresh, which posts an encrypted XML request. HandleReturn
 * parses the XML reply and builds one grid row per employee through CustomCell. Tapping a row's
 * labels runs ChangeState, which moves the row through assigned, cleared, split and absence states
 * and colours it green for a change or red for a removal. Modify reads those colours back from the
 * row controls and posts only the changed rows; the reply again goes to HandleReturn.
 */
using System.Xml.Linq;

namespace MaintenanceLog.Views;

public partial class rotadisplay : ContentPage
{
    /// <summary>
    /// The rotaselect page that opened this one. Its combo boxes and id lists are read by position,
    /// in step with this page's combo boxes.
    /// </summary>
    private rotaselect m_parent;
    /// <summary>
    /// The current filters are static so that CustomCell, a nested class with no page reference,
    /// can read them. The id fields go to the server, and the name fields build the "site - job"
    /// text that ChangeState compares against.
    /// </summary>
    public static string m_siteid = "";
    public static string m_shiftid = "";
    public static string m_jobid = "";
    public static string m_shift = "";
    public static string m_site = "";
    public static string m_job = "";
    public static string m_sort = "Employee";
    /// <summary>
    /// The most recently built page. CustomCell uses it to reach slscrl and cbShift.
    /// </summary>
    public static rotadisplay rd = null;
    public DateTime m_dt;
    private string m_period = "";
    private string m_staffcriteria = "";
    /// <summary>
    /// Absence types from the last reply. "On Site" is always first, at index 0, so an absence
    /// index of 0 means the employee is not absent.
    /// </summary>
    public static List<Absence> Absences = new List<Absence>();
    /// <summary>
    /// Stays false until the first Refresh, so the selection-changed handlers ignore the
    /// SelectedIndex assignments the constructor makes.
    /// </summary>
    bool init = false;

    /// <summary>
    /// The order matters here: the statics and branding come first, then the combo boxes are filled
    /// from the parent at matching positions, and Refresh runs last and sets init. As a result,
    /// none of the change handlers act during setup.
    /// </summary>
    public rotadisplay(string site,string job,string siteid,string shiftid,string jobid,string period,string staffcriteria,DateTime dt,rotaselect parent,int sort)
	{
		InitializeComponent();

        this.m_parent = parent;
        m_siteid = siteid;
        m_shiftid = shiftid;
        m_jobid = jobid;
        m_period = period;
        m_staffcriteria = staffcriteria;
        m_dt = dt;
        m_site = site;
        m_job = job;
        rd = this;
        BrandPage();

        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);

        lblCriteria.Text = staffcriteria;
        lblJob.Text = "Work Group: ";
        lblSite.Text = "Site: ";
        cbSite.Items.Clear();
        foreach (string s in m_parent.cbSite.Items)
        {
            cbSite.Items.Add(s);
        }
        cbSite.SelectedIndex = m_parent.cbSite.SelectedIndex;
        cbShift.Items.Clear();
        int nn = 0;
        // The parent's first shift entry is skipped, so every local shift index is one less than
        // the parent's. The SelectedIndex below is set to match that offset.
        foreach (string s in m_parent.cbShift.Items)
        {
            if(nn>0) cbShift.Items.Add(s);
            nn++;
        }
        cbShift.SelectedIndex = m_parent.cbShift.SelectedIndex - 1;
        // ChangeState writes this shift name into a row when it assigns the current shift.
        m_shift = cbShift.Items[cbShift.SelectedIndex];
        cbJob.Items.Clear();
        foreach (string s in m_parent.cbJob.Items)
        {
            cbJob.Items.Add(s);
        }
        cbJob.SelectedIndex = m_parent.cbJob.SelectedIndex;
        cbSort.Items.Add("Employee");
        cbSort.Items.Add("Site");
        // An out-of-range sort shows the first entry on screen but leaves m_sort at its previous
        // static value, which starts as "Employee".
        if (sort > -1 && sort < cbSort.Items.Count) {
            cbSort.SelectedIndex = sort;
            m_sort = cbSort.Items[cbSort.SelectedIndex];
        } else
        {
            cbSort.SelectedIndex = 0;
        }
        lblAllocated.Text = "";

        Refresh();
    }

    /// <summary>
    /// Builds the ROTASETUP request from the current filters and the last user, encrypts it, and
    /// asks the server for the rota. The reply arrives in HandleReturn, which rebuilds every row.
    /// Setting init here enables the change handlers from the first call onward.
    /// </summary>
    public void Refresh()
    {
        init = true;
        XDocument myDoc = new XDocument();
        XElement r = new XElement("ROTASETUP", "");
        myDoc.Add(r);
        XElement s = new XElement("SITEID", m_siteid);
        r.Add(s);
        s = new XElement("SITESHIFTID", m_shiftid);
        r.Add(s);
        s = new XElement("JOBID", m_jobid);
        r.Add(s);
        s = new XElement("PERIOD", m_period);
        r.Add(s);
        s = new XElement("STAFFCRITERIA", m_staffcriteria);
        r.Add(s);
        s = new XElement("DATE", m_dt.ToString("yyyy-MM-dd"));
        r.Add(s);
        s = new XElement("SORT", m_sort);
        r.Add(s);
        XElement lu = new XElement("LASTUSER");
        lu.Value = App.mp.m_szLastUser;
        r.Add(lu);
        // The header reads the weekday and date, then the period; for example, period "Day" ends
        // the text with " - Day Rota".
        lblPeriod.Text = m_dt.ToString("ddd dd/MM/yyyy") + " - " + m_period + " Rota";
        App.mp.CallServerFunctionRetry("RotaDisplayData?data=" + App.Encrypt(myDoc.ToString()), false, HandleReturn, true, "", false);
    }

    /// <summary>
    /// Sends the same header as Refresh plus a MODIFY element that holds one SHIFT per changed row.
    /// A row counts as changed only when its site label is red or green, the colours ChangeState
    /// leaves on it.
    /// </summary>
    void Modify()
    {
        XDocument myDoc = new XDocument();
        XElement r = new XElement("ROTASETUP", "");
        myDoc.Add(r);
        XElement s = new XElement("SITEID", m_siteid);
        r.Add(s);
        s = new XElement("SITESHIFTID", m_shiftid);
        r.Add(s);
        s = new XElement("JOBID", m_jobid);
        r.Add(s);
        s = new XElement("PERIOD", m_period);
        r.Add(s);
        s = new XElement("STAFFCRITERIA", m_staffcriteria);
        r.Add(s);
        s = new XElement("DATE", m_dt.ToString("yyyy-MM-dd"));
        r.Add(s);
        s = new XElement("SORT", m_sort);
        r.Add(s);
        XElement lu = new XElement("LASTUSER");
        lu.Value = App.mp.m_szLastUser;
        r.Add(lu);
        XElement m1 = new XElement("MODIFY");
        r.Add(m1);
        // Each employee row is a Grid built by CreateCustomCell. Its StackLayouts hold the site
        // label, the shift label and the absence entry, which are found here by exact type.
        foreach (var myList in slEmployees.Children)
        {
            if (myList.GetType() == typeof(Grid))
            {
                var m = (Grid)myList;
                bool changed = false;
                List<string> siteID = new List<string>();
                string employeeID = "";
                string shiftID = "";
                List<string> jobID = new List<string>();
                List<string> docID = new List<string>();
                string szDelete = "0";
                string absence = "";
                string absencereason = "";

                foreach (var myChild in m.Children)
                {
                    if (myChild.GetType() == typeof(StackLayout))
                    {
                        StackLayout sl = (StackLayout)myChild;
                        foreach (var precast in sl.Children.ToList())
                        {
                            if (precast.GetType() == typeof(MySiteLabel))
                            {
                                MySiteLabel l = (MySiteLabel)precast;
                                siteID = l.siteID;
                                jobID = l.jobID;
                                employeeID = l.employeeID;
                                // Green marks an added or altered assignment and red marks a saved
                                // one being removed, so red also sets DELETE to "1".
                                if (l.BackgroundColor == Colors.Red || l.BackgroundColor == Colors.LightGreen)
                                {
                                    changed = true;
                                }
                                if (l.BackgroundColor == Colors.Red)
                                {
                                    szDelete = "1";
                                }
                                // A nonzero absence index means the site label shows an absence
                                // name, and that name is sent as ABSENCE.
                                if (l.myID > 0)
                                {
                                    absence = l.Text;
                                }
                            }
                            if (precast.GetType() == typeof(MyShiftLabel))
                            {
                                MyShiftLabel l = (MyShiftLabel)precast;
                                shiftID = l.standardShiftID;
                                docID = l.shiftID;                                
                            }
                            if (precast.GetType() == typeof(MyAbsenceEntry))
                            {
                                absencereason = ((MyAbsenceEntry)precast).Text;
                            }
                        }
                    }
                }
                if (changed)
                {
                    XElement shifts = new XElement("SHIFT");                    
                    XAttribute date = new XAttribute("DATE", m_dt.ToString("yyyy-MM-dd HH:mm:ss"));
                    shifts.Add(date);
                    // jobID and siteID are read as parallel lists: job i pairs with site i, so
                    // siteID needs at least as many entries as jobID.
                    for (int i = 0; i < jobID.Count; i++)
                        {
                            XElement sj = new XElement("SITEJOBID", "");
                            XElement j = new XElement("JOBID", jobID[i]);
                            sj.Add(j);
                            XElement sk = new XElement("SITEID", siteID[i]);
                            sj.Add(sk);
                            shifts.Add(sj);
                        }
                    // Adds one DOCIDS element for each shift id held on the shift label.
                    for (int i = 0; i < docID.Count; i++)
                    {
                        XElement sj = new XElement("DOCIDS", "");
                        XElement j = new XElement("DOCID", docID[i]);
                        sj.Add(j);
                        shifts.Add(sj);
                    }

                    XAttribute shiftid = new XAttribute("SHIFTID", shiftID);
                    shifts.Add(shiftid);
                    XAttribute empid = new XAttribute("EMPLOYEEID", employeeID);
                    shifts.Add(empid);
                    XAttribute del = new XAttribute("DELETE", szDelete);
                    shifts.Add(del);
                    XAttribute abs = new XAttribute("ABSENCE", absence);
                    shifts.Add(abs);
                    XAttribute absr = new XAttribute("ABSENCEREASON", absencereason);
                    shifts.Add(absr);

                    m1.Add(shifts);                    
                }
            }
        }
        // Save stays off until HandleReturn handles the reply, and HandleReturn turns it back on
        // whether or not a reply came.
        btnSave.IsEnabled = false;
        App.mp.CallServerFunctionRetry("RotaChangeData?data=" + App.Encrypt(myDoc.ToString()), false, HandleReturn, true, "", false);
    }

    /// <summary>
    /// Sets the company name and colours the four buttons from settings held on App.mp.
    /// </summary>
    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnReload.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnReload.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnCopy.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnCopy.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }

    /// <summary>
    /// Callback for both Refresh and Modify. A null reply leaves the current rows untouched; any
    /// other reply rebuilds the rows and the absence list from scratch. It re-enables Save and
    /// returns true in every case.
    /// </summary>
    public bool HandleReturn(string szIn)
    {
        if (szIn != null)
        {
            // The rows are cleared before the reply is read, so a reply without the closing tag
            // leaves an empty list and a count of 0.
            slEmployees.Children.Clear();
            Absences.Clear();
            // "On Site" goes first, so index 0 in ChangeState means not absent, and tapping past
            // the last absence wraps back to it.
            Absence onsite = new Absence();
            onsite.Name = "On Site";
            onsite.ID = "0";
            Absences.Add(onsite);

            List<AreaDisplay> AreaList = new List<AreaDisplay>();
            string szRosta = szIn;
            // n counts the employees with at least one shift, and lblAllocated shows it.
            int nn = szRosta.IndexOf("</ROTADISPLAY>");
            int n = 0;
            if (nn != -1)
            {
                // 14 is the length of "</ROTADISPLAY>", so the text is cut just after the closing
                // tag and anything after it never reaches XDocument.Parse.
                szRosta = szRosta.Substring(0, nn + 14);

                XDocument myDoc = XDocument.Parse(szRosta);
                // This is the first element in document order, the root; Descendants then scans
                // every level beneath it.
                XElement pr = myDoc.Descendants().ElementAt(0);
                foreach (XElement el in pr.Descendants())
                {
                    if (el.Name == "ABSENCES")
                    {
                        foreach (XElement el1 in el.Descendants())
                        {
                            if (el1.Name == "ABSENCE")
                            {
                                Absence a = new Absence();
                                Absences.Add(a);
                                foreach (XAttribute at in el1.Attributes())
                                {
                                    if (at.Name == "ABSENCENAME")
                                    {
                                        a.Name = at.Value;
                                    }
                                    if (at.Name == "ABSENCEID")
                                    {
                                        a.ID = at.Value;
                                    }
                                }
                            }
                        }
                    }
                    if (el.Name == "EMPLOYEES")
                    {
                        foreach (XElement e in el.Descendants())
                        {
                            if (e.Name == "EMPLOYEE")
                            {
                                // Collects one employee. Each SHIFT adds to a list only for the
                                // attributes it carries, so list positions line up only while
                                // every SHIFT carries the same attributes.
                                AreaDisplay a = new AreaDisplay();
                                a.Absence = false;
                                foreach (XElement e1 in e.Descendants())
                                {
                                    if (e1.Name == "SHIFTS")
                                    {
                                        foreach (XElement e2 in e1.Descendants())
                                        {
                                            if (e2.Name == "SHIFT")
                                            {
                                                foreach (XAttribute rr in e2.Attributes())
                                                {
                                                    if (rr.Name == "EMPLOYEEDESCRIPTION")
                                                    {
                                                        // A description containing "***" is treated as an
                                                        // absence. The first three and last six characters
                                                        // are dropped; for example, a 15-character value
                                                        // keeps the 6 characters starting at index 3. The
                                                        // row then opens with the absence entry visible.
                                                        if (rr.Value.IndexOf("***") >= 0)
                                                        {
                                                            a.RosteredJob.Add(rr.Value.Substring(3, rr.Value.Length - 9));
                                                            a.Absence = true;
                                                        }
                                                        else
                                                        {
                                                            a.RosteredJob.Add(rr.Value);
                                                        }
                                                    }
                                                    else if (rr.Name == "EMPLOYEESHIFT")
                                                    {
                                                        a.Shift.Add(rr.Value);
                                                    }
                                                    else if (rr.Name == "EMPLOYEESHIFTID")
                                                    {
                                                        a.ShiftID.Add(rr.Value);
                                                    }
                                                    else if (rr.Name == "SITEID")
                                                    {
                                                        a.SiteID.Add(rr.Value);
                                                    }
                                                    else if (rr.Name == "JOBID")
                                                    {
                                                        a.JobID.Add(rr.Value);
                                                    }
                                                    else if (rr.Name == "ABSENCEREASON")
                                                    {
                                                        a.AbsenceReason.Add(rr.Value);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // The name and id come from the EMPLOYEE element's own attributes,
                                // after its shifts have been read.
                                foreach (XAttribute rr in e.Attributes())
                                {
                                    if (rr.Name == "EMPLOYEENAME")
                                    {
                                        a.Name = rr.Value;
                                    }
                                    else if (rr.Name == "EMPLOYEEID")
                                    {
                                        a.ID = rr.Value;
                                    }
                                }
                                if (a.Shift.Count > 0) n++;
                                a.Clr = Colors.Black;
                                a.Clrb = Colors.White;
                                a.Clrt = Colors.Black;
                                AreaList.Add(a);
                            }
                        }
                    }
                }
            }

            // Each CustomCell instance owns one row's controls, and that row's tap handlers act on
            // them later.
            foreach (AreaDisplay a in AreaList)
            {
                CustomCell customCell = new CustomCell();
                slEmployees.Children.Add(customCell.CreateCustomCell(a));
            }

            // For example, five employees with shifts give the work group name followed by "
            // allocated: 5".
            lblAllocated.Text = m_job + " allocated: " + n;
            // Makes the scroll view measure again after the set of rows changes.
            slscrl.InvalidateMeasure();
        }
        btnSave.IsEnabled = true;
        return true;
    }

    /// <summary>
    /// Scans every row for a red or green site or shift label. It returns true only when changes
    /// exist and the user picks Cancel, which tells the caller to stop. With no changes, or after
    /// Continue, it returns false, and the caller's next step discards the edits.
    /// </summary>
    private async Task<bool> SaveNotOkay()
    {
        bool changed = false;
        foreach (var myChild in slEmployees.Children.ToList())
        {
            if (myChild.GetType() == typeof(Grid))
            {
                var m = (Grid)myChild;
                foreach (var myChild1 in m.Children.ToList())
                {
                    if (myChild1.GetType() == typeof(StackLayout))
                    {
                        StackLayout sl = (StackLayout)myChild1;
                        foreach (var precast in sl.Children.ToList())
                        {
                            if (precast.GetType() == typeof(MySiteLabel))
                            {
                                MySiteLabel l = (MySiteLabel)precast;                                                              
                                if (l.BackgroundColor == Colors.Red || l.BackgroundColor == Colors.LightGreen)
                                {
                                    changed = true;
                                }
                            }
                            if (precast.GetType() == typeof(MyShiftLabel))
                            {
                                MyShiftLabel l = (MyShiftLabel)precast;
                                if (l.BackgroundColor == Colors.Red || l.BackgroundColor == Colors.LightGreen)
                                {
                                    changed = true;
                                }
                            }
                        }
                    }
                }
            }
        }
        if (changed)
        {
            if (await DisplayAlert("Items Not Saved", "There are items that have not been saved. If you continue these changes will be lost", "Continue", "Cancel"))
            {
                changed = false;
            }
        }
        return changed;
    }

    /// <summary>
    /// Leaves only when there are no unsaved changes or the user agrees to lose them.
    /// </summary>
    private async void btnBack_Clicked(object sender, EventArgs e)
    {
        if (await SaveNotOkay())
        {
            return;
        }
        // Pops this page and tells the parent to step back as well.
        Navigation.PopAsync();
        m_parent.Back();
    }
    /// <summary>
    /// Does the same as the back button but skips the unsaved-changes prompt.
    /// </summary>
    public void ForceBack()
    {
        Navigation.PopAsync();
        m_parent.Back();
    }

    private async void btnSave_Clicked(object sender, EventArgs e)
    {
        Modify();
    }

    /// <summary>
    /// Also fires for the reset on the cancel path, but that reset sets the parent's index and so
    /// returns at the equality check. When it goes ahead, the new index is looked up in the
    /// parent's jobid list, stored under "RotaJob", copied to the parent combo, and the rota is
    /// reloaded.
    /// </summary>
    async void Job_Changed(Object sender, EventArgs e)
    {
        if (!init) return;
        if (m_parent.cbJob.SelectedIndex == cbJob.SelectedIndex) {
            return;
        }
        if (await SaveNotOkay())
        {
            // Putting the index back re-enters this handler, which then returns early because the
            // index matches the parent's.
            cbJob.SelectedIndex = m_parent.cbJob.SelectedIndex;
            return;
        }
        m_jobid = m_parent.jobid[cbJob.SelectedIndex];
        m_job = cbJob.Items[cbJob.SelectedIndex];
        Preferences.Default.Set("RotaJob", cbJob.SelectedIndex.ToString());
        m_parent.cbJob.SelectedIndex = cbJob.SelectedIndex;
        Refresh();
    }
    /// <summary>
    /// Works like Job_Changed for the site, saving the index under "RotaSite" and looking up the id
    /// in the parent's siteid list.
    /// </summary>
    async void Site_Changed(Object sender, EventArgs e)
    {
        if (!init) return;
        if (m_parent.cbSite.SelectedIndex == cbSite.SelectedIndex)
        {
            return;
        }
        if (await SaveNotOkay())
        {
            // Restores the parent's choice; the handler fires again and stops at the equality
            // check.
            cbSite.SelectedIndex = m_parent.cbSite.SelectedIndex;
            return;
        }
        m_siteid = m_parent.siteid[cbSite.SelectedIndex];
        m_site = cbSite.Items[cbSite.SelectedIndex];
        Preferences.Default.Set("RotaSite", cbSite.SelectedIndex.ToString());
        m_parent.cbSite.SelectedIndex = cbSite.SelectedIndex;
        Refresh();
    }

    /// <summary>
    /// Changing the shift neither prompts nor reloads. The new id and name are used only by later
    /// ChangeState calls that assign or split a row.
    /// </summary>
    void Shift_Changed(Object sender, EventArgs e)
    {
        if (!init) return;
        m_shiftid = m_parent.shiftid[cbShift.SelectedIndex];
        m_shift = cbShift.Items[cbShift.SelectedIndex];
    }

    /// <summary>
    /// Works like Job_Changed for the sort order, saving the index under "Sort"; m_sort goes into
    /// the next request's SORT element.
    /// </summary>
    async void OnToggle(Object sender, EventArgs e)
    {
        if (!init) return;
        if (m_parent.cbSort.SelectedIndex == cbSort.SelectedIndex)
        {
            return;
        }
        if (await SaveNotOkay())
        {
            cbSort.SelectedIndex = m_parent.cbSort.SelectedIndex;
            return;
        }
        m_sort = cbSort.Items[cbSort.SelectedIndex];
        Preferences.Default.Set("Sort", cbSort.SelectedIndex.ToString());
        m_parent.cbSort.SelectedIndex = cbSort.SelectedIndex;
        Refresh();
    }

    /// <summary>
    /// Returns to the previous page without calling the parent's Back, unlike the back button.
    /// </summary>
    async private void btnReload_Clicked(object sender, EventArgs e)
    {
        if (await SaveNotOkay())
        {
            return;
        }
        Navigation.PopAsync();
    }

    /// <summary>
    /// Opens rotacopy for the selected work group, passing this page's date and the day after it.
    /// </summary>
    async private void btnCopy_Clicked(object sender, EventArgs e)
    {
        if (await SaveNotOkay())
        {
            return;
        }
        Navigation.PushAsync(new rotacopy(m_parent.jobid[cbJob.SelectedIndex], cbJob.Items[cbJob.SelectedIndex], m_dt,m_dt.AddDays(1)));
    }

    /// <summary>
    /// Holds one employee's row data. Each list field gets one entry per SHIFT element carrying
    /// that attribute, in reply order.
    /// </summary>
    private class AreaDisplay
    {
        public string Name { get; set; }
        public bool Selected { get; set; }
        public bool Absence { get; set; }
        public string ID { get; set; }
        public Color Clr { get; set; }
        public Color Clrt { get; set; }
        public Color Clrb { get; set; }
        public List<string> ShiftID = new List<string> ();
        public List<string> Shift = new List<string>();
        public List<string> JobID = new List<string>();
        public List<string> SiteID = new List<string>();
        public List<string> RosteredJob = new List<string>();
        public List<string> AbsenceReason = new List<string>();
    }


    /// <summary>
    /// Builds one row and keeps its controls in fields, so the tap and text handlers wired to them
    /// touch only that row. Current filters come from the page's statics and rd.
    /// </summary>
    class CustomCell
    {
        Label areaText;
        MySiteLabel lastText;
        MyShiftLabel selectedText;
        MyAbsenceEntry editText;

        /// <summary>
        /// tapMode 0 is a tap on the site label, 1 is a tap on the shift label, and 2 is an edit of
        /// the absence reason. lastText.myID indexes Absences. selectedText.myID is the shift
        /// state: 0 shows the saved value, 1 is cleared, 2 is the current shift at the current site
        /// and job, and 3 is "Split", which adds the current site and job to the existing ones.
        /// </summary>
        void ChangeState(int tapMode)
        {
            // The scroll position is saved here and restored at the end, so the text and
            // visibility changes below do not move the list.
            double position = rd.slscrl.ScrollY;
            var st = selectedText;
            var lt = lastText;

            if (tapMode == 1)
            {
                // Shift taps are ignored while an absence is shown.
                if (lt.myID == 0)
                {
                    st.myID++;
                }
            }
            else if (tapMode == 0)
            {
                lt.myID++;
            }
            // Wraps past the last absence back to "On Site"; for example, with three entries a tap
            // at index 2 gives 3, which becomes 0.
            if (lt.myID >= Absences.Count)
            {
                lt.myID = 0;
            }
            // Choosing an absence swaps the shift label for the reason entry.
            if (lt.myID > 0)
            {
                editText.IsVisible = true;
                selectedText.IsVisible = false;
            }
            else
            {
                editText.IsVisible = false;
                selectedText.IsVisible = true;
            }
            // Each pass first copies the shift ids back from their saved list, before the state
            // below changes anything.
            st.shiftID.Clear();
            for (int i = 0; i < st.savedShiftID.Count; i++)
            {
                st.shiftID.Add(st.savedShiftID[i]);
            }
            // The site text goes back to the saved text when the absence index returns to its
            // loaded value, and is blank at "On Site".
            if (lt.myID == lt.savedID)
            {
                lt.Text = lt.savedData;
            }
            else if (lt.myID == 0)
            {
                lt.Text = "";
            }
            else
            {
                lt.Text = Absences[lt.myID].Name;
            }
            // A row with no saved shift alternates between states 2 and 1. From 0, a tap gives 1,
            // which is bumped to 2; from 2, a tap gives 3, which is reset to 1; from 1, a tap
            // gives 2. Choosing an absence also moves 2 to 1.
            if (st.savedData == "")
            {
                if (st.myID == 1)
                {
                    st.myID = 2;
                }
                if (st.myID == 2 && lt.myID > 0)
                {
                    st.myID = 1;
                }
                if (st.myID >= 3)
                {
                    st.myID = 1;
                }
            }
            else if (lt.savedData == rotadisplay.m_site + " - " + rotadisplay.m_job)
            {
                // A row already at the current site and job follows the same two-state cycle as an
                // empty row, so it never reaches Split.
                if (st.myID == 1)
                {
                    st.myID = 2;
                }
                if (st.myID == 2 && lt.myID > 0)
                {
                    st.myID = 1;
                }
                if (st.myID >= 3)
                {
                    st.myID = 1;
                }
            }
            else if (st.myID >= 4)
            {
                // A row saved elsewhere runs 1, 2, 3, and then 4 wraps to 0: cleared, current
                // shift, Split, and back to the saved value.
                st.myID = 0;
            }
            // State 0 shows the saved shift unless the absence index has moved away from its
            // loaded value.
            if (st.myID == 0)
            {
                if (lt.myID != lt.savedID)
                {
                    st.Text = "";
                }
                else
                {
                    st.Text = st.savedData;
                }
            }
            else if (st.myID == 1)
            {
                st.Text = "";
                st.shiftID.Clear();
                for (int i = 0; i < st.savedShiftID.Count; i++)
                {
                    st.shiftID.Add(st.savedShiftID[i]);
                }
            }
            else if (lt.myID > 0)
            {
                // While an absence is chosen, the shift label stays blank whatever its state.
                st.Text = "";
            }
            else if (st.myID > 2)
            {
                st.Text = "Split";
                st.standardShiftID = rotadisplay.m_shiftid;
            }
            else
            {                
                // State 2 takes the selected shift name, which is also stored in m_shift, and
                // shows the current site and job.
                st.Text = rotadisplay.m_shift = rd.cbShift.Items[rd.cbShift.SelectedIndex];
                st.standardShiftID = rotadisplay.m_shiftid;
                lt.Text = rotadisplay.m_site + " - " + rotadisplay.m_job;
            }

            // The row turns green when the absence reason was edited or when either label differs
            // from what was loaded.
            if (lt.myID > 0 && editText.savedData != editText.Text)
            {
                editText.BackgroundColor = Colors.LightGreen;
                st.BackgroundColor = Colors.LightGreen;
                lt.BackgroundColor = Colors.LightGreen;
            }
            else if (st.Text != st.savedData || lt.Text != lt.savedData)
            {
                editText.BackgroundColor = Colors.LightGreen;
                st.BackgroundColor = Colors.LightGreen;
                lt.BackgroundColor = Colors.LightGreen;
                // For a plain assignment, the site and job ids are replaced by the current pair,
                // which Modify sends.
                if (st.Text.Length > 0 && lt.myID == 0 && st.myID < 3)
                {
                    lt.Text = rotadisplay.m_site + " - " + rotadisplay.m_job;
                    lt.siteID.Clear();
                    lt.siteID.Add(rotadisplay.m_siteid);
                    lt.jobID.Clear();
                    lt.jobID.Add(rotadisplay.m_jobid);
                }
                else if (st.Text.Length > 0 && lt.myID == 0 && st.myID == 3)
                {
                    // For Split, the saved pairs are kept and the current pair is appended unless
                    // it is already among them; for example, saved "A - X" becomes "A - X / B -
                    // Y".
                    bool dualjob = false;
                    lt.siteID.Clear();
                    lt.jobID.Clear();
                    for (int i = 0; i < lt.savedSiteID.Count; i++)
                    {
                        lt.siteID.Add(lt.savedSiteID[i]);
                        lt.jobID.Add(lt.savedJobID[i]);
                        if (lt.savedSiteID[i] == rotadisplay.m_siteid && lt.savedJobID[i] == rotadisplay.m_jobid)
                        {
                            dualjob = true;
                        }
                    }
                    if (!dualjob) {
                        lt.Text = lt.savedData + " / " + rotadisplay.m_site + " - " + rotadisplay.m_job;
                        lt.siteID.Add(rotadisplay.m_siteid);
                        lt.jobID.Add(rotadisplay.m_jobid);
                    }
                }
            }
            else
            {
                editText.BackgroundColor = Colors.White;
                st.BackgroundColor = Colors.White;
                lt.BackgroundColor = Colors.White;
            }
            // Clearing a row that had a saved assignment, with no absence chosen, turns it red and
            // puts the saved text back, so the user still sees what will be removed.
            if (lt.savedData.Length > 0 && st.Text == "" && lt.myID == 0)
            {
                editText.BackgroundColor = Colors.Red;
                lt.BackgroundColor = Colors.Red;
                st.BackgroundColor = Colors.Red;
                st.Text = st.savedData;
                lt.Text = lt.savedData;
            }

            // Restores the position saved at the start without animating.
            rd.slscrl.ScrollToAsync(0, position, false);
        }

        /// <summary>
        /// Builds a three-column row: the name, the site and job label, and a column that holds the
        /// shift label and the absence reason entry, only one of which is visible. The saved values
        /// record what was loaded, so ChangeState can compare against them and restore them.
        /// </summary>
        public Grid CreateCustomCell(AreaDisplay area)
        {
            areaText = new Label();
            areaText.VerticalTextAlignment = TextAlignment.Center;
            areaText.HorizontalTextAlignment = TextAlignment.Start;
            areaText.Text = area.Name;
            areaText.TextColor = area.Clr;

            StackLayout m_sl = new StackLayout();
            m_sl.Orientation = StackOrientation.Vertical;
            // The black background with 1 unit of padding shows as a thin border around the white
            // label.
            m_sl.BackgroundColor = Colors.Black;
            m_sl.Padding = 1;
            m_sl.Margin = 1;
            m_sl.VerticalOptions = LayoutOptions.FillAndExpand;

            lastText = new MySiteLabel();
            lastText.myID = 0;
            lastText.savedID = 0;
            lastText.VerticalTextAlignment = TextAlignment.Center;
            lastText.HorizontalTextAlignment = TextAlignment.Start;
            lastText.VerticalOptions = LayoutOptions.FillAndExpand;
            lastText.BackgroundColor = Colors.White;
            lastText.Text = "";
            // Several rostered jobs are joined with " / "; for example, "A - X" and "B - Y" become
            // "A - X / B - Y".
            foreach (string jb in area.RosteredJob)
            {
                if (lastText.Text == "")
                {
                    lastText.Text = jb;
                }
                else
                {
                    lastText.Text += " / " + jb;
                }
            }
            lastText.TextColor = area.Clr;
            lastText.employeeID = area.ID;
            lastText.savedData = lastText.Text;
            // After Clear, the saved id lists are replaced by the AreaDisplay lists themselves, so
            // both names refer to the same list objects.
            lastText.savedJobID.Clear();
            lastText.savedJobID = area.JobID;
            lastText.savedSiteID.Clear();
            lastText.savedSiteID = area.SiteID;
            var lastTextClick = new TapGestureRecognizer();
            lastTextClick.Tapped += (s, e) =>
            {
                ChangeState(0);
            };            
            lastText.GestureRecognizers.Add(lastTextClick);
            m_sl.Children.Add(lastText);


            StackLayout n_sl = new StackLayout();
            n_sl.Orientation = StackOrientation.Vertical;
            n_sl.BackgroundColor = Colors.Black;
            n_sl.Padding = 1;
            n_sl.Margin = 1;
            n_sl.VerticalOptions = LayoutOptions.FillAndExpand;

            selectedText = new MyShiftLabel();
            selectedText.myID = 0;
            selectedText.VerticalTextAlignment = TextAlignment.Center;
            selectedText.HorizontalTextAlignment = TextAlignment.Start;
            selectedText.VerticalOptions = LayoutOptions.FillAndExpand;
            selectedText.BackgroundColor = Colors.White;
            selectedText.TextColor = area.Clrt;
            selectedText.BackgroundColor = area.Clrb;
            selectedText.Text = "";
            foreach (string sti in area.Shift)
            {
                if (selectedText.Text == "")
                {
                    selectedText.Text = sti;
                }
                else
                {
                    selectedText.Text += " / " + sti;
                }
            }
            selectedText.savedData = selectedText.Text;
            selectedText.savedShiftID.Clear();
            selectedText.savedShiftID = area.ShiftID;
            var tapClick = new TapGestureRecognizer();
            tapClick.Tapped += (s, e) => {
                ChangeState(1);
            };
            selectedText.GestureRecognizers.Add(tapClick);

            editText = new MyAbsenceEntry();            
            editText.VerticalTextAlignment = TextAlignment.Center;
            editText.HorizontalTextAlignment = TextAlignment.Start;
            editText.VerticalOptions = LayoutOptions.FillAndExpand;
            editText.BackgroundColor = Colors.White;
            editText.TextColor = area.Clrt;
            editText.BackgroundColor = area.Clrb;
            if (area.AbsenceReason.Count > 0)
            {
                editText.Text = area.AbsenceReason[0];
                editText.savedData = area.AbsenceReason[0];
            }
            else
            { 
                editText.Text = ""; 
                editText.savedData = ""; 
            }
            editText.FontSize = 12;
            editText.TextChanged += Msl_TextChanged;
            if (area.Absence)
            {
                editText.IsVisible = true;
                selectedText.IsVisible = false;
            }
            else
            {
                editText.IsVisible = false;
                selectedText.IsVisible = true;
            }


            n_sl.Children.Add(selectedText);
            n_sl.Children.Add(editText);

            // If the site text matches an absence name, the row starts at that absence index with
            // a blank shift, so ChangeState treats the absence as the saved state.
            int n = 0;
            foreach (Absence a in rotadisplay.Absences)
            {
                if (a.Name == lastText.Text)
                {
                    lastText.myID = n;
                    lastText.savedID = n;
                    selectedText.Text = "";
                    selectedText.savedData = "";
                }
                n++;
            }
            // A row already at the current site and job starts in state 2. Its first shift tap
            // moves to 3, which is reset to 1, and that marks the row red for removal.
            if (lastText.savedData == rotadisplay.m_site + " - " + rotadisplay.m_job)
            {
                selectedText.myID = 2;
            }
            selectedText.btnLink = lastText;
            lastText.btnLink = selectedText;


            // One row with three equal-width columns.
            Grid grid = new Grid
            {
                RowDefinitions =
                {
                new RowDefinition()
                },
                ColumnDefinitions =
                {
                new ColumnDefinition { Width = GridLength.Star},
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Star }
                }

            };
            grid.Children.Add(areaText);
            Grid.SetColumn(areaText, 0);
            Grid.SetRow(areaText, 0);

            grid.Children.Add(m_sl);
            Grid.SetColumn(m_sl, 1);
            Grid.SetRow(m_sl, 0);

            grid.Children.Add(n_sl);
            Grid.SetColumn(n_sl, 2);
            Grid.SetRow(n_sl, 0);
            return grid;
        }

        /// <summary>
        /// Re-checks the colours after the reason is edited; mode 2 changes neither index.
        /// </summary>
        private void Msl_TextChanged(object sender, TextChangedEventArgs e)
        {
            ChangeState(2);
        }
    }
}
