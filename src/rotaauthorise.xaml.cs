/*
 * Shows one day's rota shifts for a chosen site, shift and work group, so a user can authorise
 * absences, mark worked shifts as seen and adjust start and end times in quarter-hour steps.
 * Refresh posts an encrypted ROTASETUP request, and HandleReturn parses the ROTAAUTHORISE reply
 * into AreaDisplay records. HandleReturn then turns each record into a row Grid built by
 * CustomCell. Modify walks those Grids back, reads each control's flags and times, and posts the
 * same request with a MODIFY list; its reply goes through HandleReturn again, which rebuilds every
 * row. Back, reload, job and sort changes first ask SaveNotOkay, and job and sort changes are
 * mirrored into the parent rotaselect page and into Preferences.
 */
namespace MaintenanceLog.Views;
using System.Xml.Linq;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls;
using System.Linq;
using Microsoft.Maui;
using System.Xml.Serialization;
using static Microsoft.Maui.Storage.FileSystem;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls.Shapes;
using System.Timers;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class rotaauthorise : ContentPage
{
	/// <summary>
	/// These request parameters are static, so they outlive this page and keep the last values any
	/// instance set; the constructor overwrites the id, site and job fields each time.
	/// </summary>
	public static string m_siteid = "";
	public static string m_siteshiftid = "";
	public static string m_jobid = "";
	public static string m_shift = "";
	public static string m_site = "";
	public static string m_job = "";
	/// <summary>
	/// Sent as SORT. The constructor replaces it only when its sort index is in range, so an
	/// out-of-range index leaves whatever value an earlier instance stored.
	/// </summary>
	public static string m_sort = "Employee";

	/// <summary>
	/// The parent page: its cbJob and cbSort combos and its jobid list are the reference selection
	/// that Job_Changed and OnToggle compare with and update.
	/// </summary>
	private rotaselect m_parent;
	/// <summary>
	/// The rota day: its date goes into DATE and into every START and END that Modify sends.
	/// </summary>
	public DateTime m_dt;

	string m_period = "";
	string m_staffcriteria = "";

	/// <summary>
	/// Points to the newest instance; the double-tap handler in CustomCell has no page reference of
	/// its own and navigates through it.
	/// </summary>
	public static rotaauthorise rd = null;

	/// <summary>
	/// Rebuilt on every non-null reply: an "On Site" entry with ID "0" first, then each ABSENCE the
	/// server lists.
	/// </summary>
	public static List<Absence> Absences = new List<Absence>();

	/// <summary>
	/// Stays false until the first Refresh, so selection changes made in the constructor are
	/// ignored by Job_Changed and OnToggle.
	/// </summary>
	private bool init = false;

	/// <summary>
	/// sort is an index into the two sort options, Employee (0) and Site (1). All fields are filled
	/// before the final Refresh call, because Refresh reads them to build the request.
	/// </summary>
	public  rotaauthorise(string site, string job, string siteid, string siteshiftid, string jobid, string period, string staffcriteria, DateTime dt, rotaselect parent, int sort)
    {
        InitializeComponent();
		m_parent = parent;
		m_siteid = siteid;
		m_siteshiftid = siteshiftid;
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

        // The job list is copied from the parent item by item and in order, so an index in cbJob
        // also indexes the parent's combo and its jobid list, which Job_Changed relies on.
        cbJob.Items.Clear();
        foreach (string sz in m_parent.cbJob.Items)
        {
            cbJob.Items.Add(sz);
        }
        cbJob.SelectedIndex = m_parent.cbJob.SelectedIndex;

        cbSort.Items.Add("Employee");
        cbSort.Items.Add("Site");
        // Example: sort 1 selects Site and sets m_sort to "Site"; sort -1 or 2 selects Employee
        // but leaves m_sort unchanged.
        if (sort > -1 && sort < cbSort.Items.Count)
        {
            cbSort.SelectedIndex = sort;
            m_sort = cbSort.Items[cbSort.SelectedIndex];
        }
        else
        {
            cbSort.SelectedIndex = 0;
        }

        lblAllocated.Text = "";

        Refresh();
	}

	/// <summary>
	/// Sets init so later combo changes are handled, then builds ROTASETUP from the current fields
	/// and posts it encrypted, handing HandleReturn over to receive the reply and rebuild the rows.
	/// The period label is updated at once, before any reply arrives.
	/// </summary>
	public void Refresh()
    {
       	init = true;

        XDocument xDoc = new XDocument();
        XElement el = new XElement("ROTASETUP", "");
        xDoc.Add(el);
        XElement vv1 = new XElement("SITEID", m_siteid);
        el.Add(vv1);
        XElement vv2 = new XElement("SITESHIFTID", m_siteshiftid);
        el.Add(vv2);
        XElement vv3 = new XElement("JOBID", m_jobid);
        el.Add(vv3);
        XElement vv4 = new XElement("PERIOD", m_period);
        el.Add(vv4);
        XElement vv5 = new XElement("STAFFCRITERIA", m_staffcriteria);
        el.Add(vv5);
        // DATE carries the day only, with no time part.
        XElement vv6 = new XElement("DATE", m_dt.ToString("yyyy-MM-dd"));
        el.Add(vv6);
        XElement vv7 = new XElement("SORT", m_sort);
        el.Add(vv7);

        lblPeriod.Text = m_dt.ToString("ddd dd/MM/yyyy");

       	App.mp.CallServerFunctionRetry("RotaAuthoriseData?data=" + App.Encrypt(xDoc.ToString()), false, HandleReturn, true);
    }

	/// <summary>
	/// Sends the same ROTASETUP fields as Refresh plus a MODIFY element holding one AUTHORISE entry
	/// for each row that may be saved. HandleReturn is reused, so the rows are redrawn from the
	/// reply, and the redraw resets every changed flag.
	/// </summary>
	private void Modify()
    {
        XDocument xDoc = new XDocument();
        XElement el = new XElement("ROTASETUP", "");
        xDoc.Add(el);
        XElement vv1 = new XElement("SITEID", m_siteid);
        el.Add(vv1);
        XElement vv2 = new XElement("SITESHIFTID", m_siteshiftid);
        el.Add(vv2);
        XElement vv3 = new XElement("JOBID", m_jobid);
        el.Add(vv3);
        XElement vv4 = new XElement("PERIOD", m_period);
        el.Add(vv4);
        XElement vv5 = new XElement("STAFFCRITERIA", m_staffcriteria);
        el.Add(vv5);
        XElement vv6 = new XElement("DATE", m_dt.ToString("yyyy-MM-dd"));
        el.Add(vv6);
        XElement vv7 = new XElement("SORT", m_sort);
        el.Add(vv7);

        XElement vv8 = new XElement("MODIFY");
        el.Add(vv8);

        // Each row is a Grid from CustomCell, and types are matched exactly by GetType equality.
        // The walk therefore depends on that layout: the text StackLayout holds the MySiteLabel
        // and a nested StackLayout with the MyCheckBox, while the start and end StackLayouts each
        // hold one MyShiftLabel.
        foreach (var v in slEmployees.Children)
        {
            if (v.GetType() == typeof(Grid))
            {
                // Per-row values. ok stays false unless a MySiteLabel is found, so a Grid without
                // one is not sent.
                bool ok = false;
                string sh = "";
                int stTime = 0;
                int enTime = 0;
                int auth = 0;
                int seen = 0;
                string ntr = "";
                Grid g = (Grid)v;
                foreach (var gr in g.Children)
                {
                    if (gr.GetType() == typeof(StackLayout))
                    {
                        StackLayout sl = (StackLayout)gr;
                        foreach (var slc in sl.Children)
                        {
                            if (slc.GetType() == typeof(MySiteLabel))
                            {
                                MySiteLabel msl = (MySiteLabel)slc;
                                sh = msl.myID.ToString();
                                ok = true;
                                // auth 2 marks a row whose user differs from App.mp.m_szLastUser
                                // (set in CreateCustomCell); such rows are left out of MODIFY.
                                if (msl.auth == 2)
                                {
                                    ok = false;
                                }
                                // auth starts from the label's value and may be overwritten below
                                // by an absence checkbox.
                                auth = msl.auth;
                                ntr = msl.notes;
                            }
                            if (slc.GetType() == typeof(MyShiftLabel))
                            {
                                MyShiftLabel mstl = (MyShiftLabel)slc;
                                // The start label always carries enTime 0 and the end label stTime
                                // 0, so the > 0 tests let each label supply only its own time; a
                                // real slot 0 just leaves the default 0.
                                if (mstl.stTime > 0)
                                {
                                    stTime = mstl.stTime;
                                }
                                if (mstl.enTime > 0)
                                {
                                    enTime = mstl.enTime;
                                }
                            }
                            if (slc.GetType() == typeof(StackLayout))
                            {
                                StackLayout vv = (StackLayout)slc;
                                foreach(var vc in vv.Children)
                                {
                                    // An absence checkbox decides AUTHORISED (checked 1, unchecked
                                    // 0) and forces SEEN to 0. Any other checkbox sets only SEEN
                                    // and leaves auth as read from the label.
                                    if (vc.GetType() == typeof(MyCheckBox))
                                    {
                                        MyCheckBox mcb = (MyCheckBox)vc;
                                        if (mcb.IsChecked == true)
                                        {
                                            if (mcb.absence == true)
                                            {
                                                auth = 1;
                                                seen = 0;
                                            }
                                            else
                                            {
                                                seen = 1; 
                                            }
                                        }
                                        else
                                        {
                                            if (mcb.absence == true)
                                            {
                                                auth = 0;
                                                seen = 0;
                                            }
                                            else
                                            {
                                                seen = 0;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (ok)
                {
                    XElement xEl = new XElement("AUTHORISE");
                    XAttribute xVal = new XAttribute("SHIFTID", sh);
                    xEl.Add(xVal);
                    // Slots are quarter hours: hour = slot / 4 and minute = (slot mod 4) * 15.
                    // Example: stTime 37 gives hour 9 and minute 1 * 15, so START is 09:15:00 on
                    // m_dt's date.
                    DateTime dtf = new DateTime(m_dt.Year, m_dt.Month, m_dt.Day, stTime / 4, ((stTime - (stTime / 4) * 4)) * 15, 0);
                    DateTime dtt;
                    // Slot 96 is midnight at the end of the day, which DateTime cannot hold as
                    // hour 24, so it is sent as 23:59 of the same day. Other slots convert
                    // directly; for example, enTime 70 gives 17:30.
                    if (enTime >= 96)
                    {
                        dtt = new DateTime(m_dt.Year, m_dt.Month, m_dt.Day, 23, 59, 0);
                    }
                    else
                    {
                         dtt = new DateTime(m_dt.Year, m_dt.Month, m_dt.Day, enTime / 4, ((enTime - (enTime / 4) * 4)) * 15, 0);
                    }
                    xVal = new XAttribute("START", dtf.ToString("yyyy-MM-dd HH:mm:ss"));
                    xEl.Add(xVal);
                    xVal = new XAttribute("END", dtt.ToString("yyyy-MM-dd HH:mm:ss"));
                    xEl.Add(xVal);
                    xVal = new XAttribute("AUTHORISED", auth);
                    xEl.Add(xVal);
                    xVal = new XAttribute("SEEN", seen);
                    xEl.Add(xVal);
                    // NOTES is the notes string carried on the site label, or empty if no site
                    // label was found.
                    xVal = new XAttribute("NOTES", ntr);
                    xEl.Add(xVal);
                    vv8.Add(xEl);
                }
            }
        }

       	App.mp.CallServerFunctionRetry("RotaAuthoriseData?data=" + App.Encrypt(xDoc.ToString()), false, HandleReturn, true);
    }

    /// <summary>
    /// Applies the company name and the colours kept on App.mp to the back, save and reload
    /// buttons; the colours are hex strings parsed by Color.FromHex.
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
    }

    /// <summary>
    /// Returns true on every path. A null reply leaves the current rows and absence list untouched.
    /// Any other reply clears both first, so a reply without a closing ROTAAUTHORISE tag leaves no
    /// rows and only the "On Site" absence.
    /// </summary>
    public bool HandleReturn(string szIn)
	{
        if (szIn == null)
        {
            return true;
        }


        slEmployees.Children.Clear();

        Absences.Clear();
        Absence ab = new Absence();
        ab.Name = "On Site";
        ab.ID = "0";
        Absences.Add(ab);

        List<AreaDisplay> al = new List<AreaDisplay>();

        string s = szIn;
        // Anything after the closing tag is cut away. 16 is the length of "</ROTAAUTHORISE>", so
        // the tag itself is kept and the text parses as one document.
        int i_Index = s.IndexOf("</ROTAAUTHORISE>");

        if (i_Index != -1)
        {
            s = s.Substring(0, i_Index + 16);

            // ElementAt(0) of the document's descendants is the root element. Its Descendants()
            // reach every nested level, so the name tests below match at any depth, not only
            // direct children.
            var list = from doc in XDocument.Parse(s).Descendants().ElementAt(0).Descendants() select doc;
            foreach (var v in list)
            {
                if (v.Name == "SITESHIFT")
                {
                    // m_shift keeps the last SITESHIFT value found.
                    m_shift = v.Value;
                }
                if (v.Name == "ABSENCES")
                {
                    foreach (var vz in v.Descendants())
                    {
                        if (vz.Name == "ABSENCE")
                        {
                            // The Absence is added before its attributes are read; a missing
                            // attribute leaves that property at its default.
                            Absence a = new Absence();
                            Absences.Add(a);
                            foreach (var vzv in vz.Attributes())
                            {
                                if (vzv.Name == "ABSENCENAME")
                                {
                                    a.Name = vzv.Value;
                                }
                                if (vzv.Name == "ABSENCEID")
                                {
                                    a.ID = vzv.Value;
                                }
                            }
                        }
                    }
                }
                if (v.Name == "EMPLOYEES")
                {
                    foreach (var vz in v.Descendants())
                    {
                        if (vz.Name == "EMPLOYEE")
                        {
                            foreach (var vzv in vz.Descendants())
                            {
                                if (vzv.Name == "SHIFTS")
                                {
                                    foreach (var vzvv in vzv.Descendants())
                                    {
                                        if (vzvv.Name == "SHIFT")
                                        {
                                            // One AreaDisplay per SHIFT. Attributes missing from
                                            // the SHIFT leave their property null or 0; a null
                                            // AbsenceReason or Authorised compares unequal to "1"
                                            // later, so such a row shows as an unauthorised,
                                            // non-absence shift.
                                            AreaDisplay ad = new AreaDisplay();
                                            ad.Absence = false;
                                            foreach (var vzvx in vzvv.Attributes())
                                            {
                                                if (vzvx.Name == "EMPLOYEEDESCRIPTION")
                                                {
                                                    // A description containing *** loses 3 characters at
                                                    // the front and 6 at the end. For example, a
                                                    // 15-character value keeps its 6 characters starting
                                                    // at index 3. Substring throws for a value shorter
                                                    // than 9 characters.
                                                    if (vzvx.Value.IndexOf("***") >= 0)
                                                    {
                                                        ad.RosteredJob = vzvx.Value.Substring(3, vzvx.Value.Length - 3 - 6);
                                                        ad.Absence = true;
                                                    }
                                                    else
                                                    {
                                                        ad.RosteredJob = vzvx.Value;
                                                    }
                                                }
                                                if (vzvx.Name == "EMPLOYEESHIFT")
                                                {
                                                    ad.Shift = vzvx.Value;
                                                }
                                                if (vzvx.Name == "EMPLOYEESHIFTID")
                                                {
                                                    ad.ShiftID = vzvx.Value;
                                                }
                                                if (vzvx.Name == "SITEID")
                                                {
                                                    ad.SiteID = vzvx.Value;
                                                }
                                                if (vzvx.Name == "JOBID")
                                                {
                                                    ad.JobID = vzvx.Value;
                                                }
                                                if (vzvx.Name == "ABSENCEREASON")
                                                {
                                                    // AbsenceReason is reduced to "1" when the value
                                                    // contains *** and to "0" otherwise. CustomCell uses
                                                    // it to choose between an absence row (Authorise
                                                    // checkbox, times hidden) and a shift row.
                                                    if (vzvx.Value.IndexOf("***") >= 0)
                                                    {
                                                        ad.AbsenceReason = "1";
                                                    }
                                                    else
                                                    {
                                                        ad.AbsenceReason = "0";
                                                    }
                                                }
                                                if (vzvx.Name == "STTIME")
                                                {
                                                    // Times are quarter-hour slot numbers, parsed
                                                    // through App.mp.Int32Parse.
                                                    ad.stTime = App.mp.Int32Parse(vzvx.Value);
                                                }
                                                if (vzvx.Name == "ENTIME")
                                                {
                                                    ad.enTime = App.mp.Int32Parse(vzvx.Value);
                                                }
                                                if (vzvx.Name == "AUTHORISED")
                                                {
                                                    ad.Authorised = vzvx.Value;
                                                }
                                                if (vzvx.Name == "SEEN")
                                                {
                                                    ad.Seen = vzvx.Value;
                                                }
                                                // stAuthorise and enAuthorise are the authorised
                                                // times, which CustomCell shows instead of the
                                                // rostered ones when AUTHORISED is "1".
                                                if (vzvx.Name == "STAUTHORISE")
                                                {
                                                    ad.stAuthorise = App.mp.Int32Parse(vzvx.Value);
                                                }
                                                if (vzvx.Name == "ENAUTHORISE")
                                                {
                                                    ad.enAuthorise = App.mp.Int32Parse(vzvx.Value);
                                                }
                                                if (vzvx.Name == "NOTES")
                                                {
                                                    ad.notes = (vzvx.Value);
                                                }
                                                if (vzvx.Name == "USER")
                                                {
                                                    ad.user = (vzvx.Value);
                                                }
                                            }
                                            // Name and ID come from the enclosing EMPLOYEE
                                            // element, so every shift of one employee carries the
                                            // same name and employee ID.
                                            foreach (var vzvx in vz.Attributes())
                                            {
                                                if (vzvx.Name == "EMPLOYEENAME")
                                                {
                                                    ad.Name = vzvx.Value;
                                                }
                                                if (vzvx.Name == "EMPLOYEEID")
                                                {
                                                    ad.ID = vzvx.Value;
                                                }
                                            }
                                            ad.Clr = Colors.Black;
                                            ad.Clrb = Colors.White;
                                            ad.Clrt = Colors.Black;
                                            al.Add(ad);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }
        // Rows are added in reply order, one Grid each, each built by a fresh CustomCell.
        foreach (AreaDisplay a in al)
        {
            CustomCell customCell = new CustomCell();
            slEmployees.Children.Add(customCell.CreateCustomCell(a));
        }

        // Asks the scroll view to measure again now that its content has been replaced.
        slscrl.InvalidateMeasure();

        return true;
    }

     /// <summary>
     /// Returns true only when some row has unsaved changes and the user chose Cancel. With no
     /// changes, or after Continue, it returns false and the caller goes on. A change is either a
     /// site label with bChanged set (by a tap or a time change) or a checkbox whose myID was set
     /// to 1 by its CheckedChanged handler.
     /// </summary>
     private async Task<bool> SaveNotOkay()
     {
        bool retval = false;
        foreach (var v in slEmployees.Children)
        {
            if (v.GetType() == typeof(Grid))
            {
                Grid g = (Grid)v;
                foreach (var gr in g.Children)
                {
                    if (gr.GetType() == typeof(StackLayout))
                    {
                        StackLayout sl = (StackLayout)gr;
                        foreach (var slc in sl.Children)
                        {
                            if (slc.GetType() == typeof(MySiteLabel))
                            {
                                MySiteLabel msl = (MySiteLabel)slc;
                                if (msl.bChanged == true)
                                {
                                    retval = true;
                                }
                            }
                            // Checkboxes placed directly in the text stack and those nested in its
                            // inner StackLayout are both counted; CreateCustomCell puts them in
                            // the nested one.
                            if (slc.GetType() == typeof(MyCheckBox))
                            {
                                MyCheckBox mcb = (MyCheckBox)slc;
                                if (mcb.myID == 1)
                                {
                                    retval = true;
                                }
                            }
                            if (slc.GetType() == typeof(StackLayout))
                            {
                                foreach (var vc in ((StackLayout)slc).Children)
                                {
                                    if (vc.GetType() == typeof(MyCheckBox) && ((MyCheckBox)vc).myID == 1)
                                    {
                                        retval = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        if (retval == true)
        {
            // DisplayAlert returns true for Continue, which discards the changes by clearing
            // retval.
            if (await DisplayAlert("Items Not Saved", "There are items that have not been saved. If you continue these changes will be lost", "Continue", "Cancel"))
            {
                retval = false;
            }
        }
        return retval;
    }


	/// <summary>
	/// Stays on the page if SaveNotOkay reports that the user kept the changes; otherwise pops this
	/// page and calls the parent's Back.
	/// </summary>
	private async void btnBack_Clicked(object sender, EventArgs e)
    {
        if (await SaveNotOkay())
        {
            return;
        }

		Navigation.PopAsync();
		m_parent.Back();
	}

	/// <summary>
	/// Leaves the page like btnBack_Clicked but without the unsaved-changes prompt.
	/// </summary>
	public void ForceBack()
	{
			Navigation.PopAsync();

		m_parent.Back();
    }

    /// <summary>
    /// Sends all rows through Modify without a prompt; the rebuilt rows arrive through
    /// HandleReturn.
    /// </summary>
    private async void btnSave_Clicked(object sender, EventArgs e)
    {
		Modify();
    }

    /// <summary>
    /// Ignored before the first Refresh and whenever the selection equals the parent's. Reverting
    /// to the parent's index after Cancel fires this handler again, and the equality test ends that
    /// second call.
    /// </summary>
    private async void Job_Changed(object sender, EventArgs e)
    {
        if (init == false)
        {
            return;
        }

        if (m_parent.cbJob.SelectedIndex == cbJob.SelectedIndex)
        {
            return;
        }

        if (await SaveNotOkay())
        {
            cbJob.SelectedIndex = m_parent.cbJob.SelectedIndex;
            return;
        }

        // The job id is looked up in the parent's jobid list by the same index, which works
        // because the items were copied from the parent's combo in order.
        m_jobid = m_parent.jobid[cbJob.SelectedIndex];
        m_job = cbJob.Items[cbJob.SelectedIndex];
        // The index is stored as text under RotaJob and mirrored into the parent's combo, which
        // keeps the next comparison in step; the rota is then reloaded for the new job.
        Preferences.Default.Set("RotaJob", cbJob.SelectedIndex.ToString());

        m_parent.cbJob.SelectedIndex = cbJob.SelectedIndex;

        Refresh();
    }

    /// <summary>
    /// Follows the same flow as Job_Changed, but for the sort combo. The selection is compared with
    /// the parent's cbSort and reverted on Cancel; otherwise m_sort, the Sort preference and the
    /// parent's selection are updated before Refresh.
    /// </summary>
    private async void OnToggle(object sender, EventArgs e)
    {
        if (init == false)
        {
            return;
        }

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
    /// Pops only this page after the unsaved-changes check; unlike btnBack_Clicked, it does not
    /// call the parent's Back.
    /// </summary>
    private async void btnReload_Clicked(object sender, EventArgs e)
    {
        if (await SaveNotOkay())
        {
            return;
        }

        Navigation.PopAsync();
    }

    /// <summary>
    /// Builds one row Grid from an AreaDisplay and wires its gestures. The fields hold the controls
    /// of the latest row built; the handlers reach their own row's controls through the sender and
    /// the links stored on each control (btnLink, other, msl, msl2, msl3).
    /// </summary>
    class CustomCell
    {
        Microsoft.Maui.Controls.Label areaText;
        Microsoft.Maui.Controls.Label labelCheck;
        MySiteLabel lastText;
        MyShiftLabel selectedText;
        MyShiftLabel selectedText2;
        MyChangeButton btnMinus;
        MyChangeButton btnPlus;
        MyCheckBox checkText;


        private Color SetColours(MySiteLabel msl)
        {
            return Colors.White;
        }

        /// <summary>
        /// Lays out the row as name, job text with checkbox, minus, start, end and plus. Modify and
        /// SaveNotOkay read values back by walking these exact control types and this nesting, so a
        /// change here needs the same change there.
        /// </summary>
        public Grid CreateCustomCell(rotaauthorise.AreaDisplay area)
        {

            areaText = new Label();
            areaText.VerticalTextAlignment = TextAlignment.Center;
            areaText.HorizontalTextAlignment = TextAlignment.Start;
            areaText.Text = area.Name;
            areaText.TextColor = area.Clr;

            StackLayout slText = new StackLayout();
            slText.Orientation = StackOrientation.Vertical;
            slText.BackgroundColor = Colors.Black;
            slText.Padding = 1;
            slText.Margin = 1;
            slText.Spacing = 1;
            slText.VerticalOptions = LayoutOptions.FillAndExpand;

            lastText = new MySiteLabel();
            // The shift ID is kept on the site label; Modify sends it as SHIFTID.
            lastText.myID = App.mp.Int32Parse(area.ShiftID);
            lastText.savedID = 0;
            lastText.VerticalTextAlignment = TextAlignment.Center;
            lastText.HorizontalTextAlignment = TextAlignment.Start;
            lastText.VerticalOptions = LayoutOptions.FillAndExpand;
            lastText.BackgroundColor = Colors.White;
            lastText.Text = area.RosteredJob + " " + area.notes;
            lastText.TextColor = area.Clr;
            lastText.employeeID = area.ID;
            lastText.savedData = area.RosteredJob;
            lastText.notes = area.notes;
            lastText.bChanged = false;
            slText.Children.Add(lastText);

            // Rows whose user differs from App.mp.m_szLastUser get auth 2, which makes Modify skip
            // them. Otherwise absence rows start at 0 and shift rows at 1, and Modify sends that
            // value unless an absence checkbox replaces it.
            if (area.user == App.mp.m_szLastUser)
            {
                if (area.AbsenceReason == "1")
                {
                    lastText.auth = 0;
                }
                else
                {
                    lastText.auth = 1;
                }
            }
            else
            {
                lastText.auth = 2;
            }

            // Authorised rows show a light green job label.
            if (area.Authorised == "1")
            {
                lastText.BackgroundColor = Colors.LightGreen;
            }

            StackLayout slAuth = new StackLayout();
            slAuth.Orientation = StackOrientation.Horizontal;
            slAuth.BackgroundColor = Colors.White;
            slAuth.VerticalOptions = LayoutOptions.FillAndExpand;

            labelCheck = new Label();
            if (area.AbsenceReason == "1")
            {
                labelCheck.Text = "Authorise";
            }
            else
            {
                labelCheck.Text = "Seen";
            }
            labelCheck.BackgroundColor = Colors.White;
            labelCheck.TextColor = Colors.Black;
            labelCheck.VerticalOptions = LayoutOptions.Center;
            slAuth.Children.Add(labelCheck);

            checkText = new MyCheckBox();
            checkText.myID = 0;
            checkText.VerticalOptions = LayoutOptions.FillAndExpand;
            checkText.BackgroundColor = Colors.White;
            checkText.Color = Colors.Black;
            // Absence rows bind the checkbox to Authorised and flag it as absence, which makes
            // Modify write AUTHORISED; other rows bind it to Seen.
            if (area.AbsenceReason == "1")
            {

                if (area.Authorised == "1")
                {
                    checkText.IsChecked = true;
                }
                else
                {
                    checkText.IsChecked = false;
                }
                checkText.absence = true;
            }
            else
            {
                if (area.Seen == "1")
                {
                    checkText.IsChecked = true;
                }
                else
                {
                    checkText.IsChecked = false;
                }
                checkText.absence = false;
            }
            // The handler is attached after IsChecked is set, so the initial value does not count
            // as a change; any later toggle sets myID to 1 for SaveNotOkay.
            checkText.CheckedChanged += (s, e) =>
            {
                MyCheckBox mcb = (MyCheckBox)s;
                mcb.myID = 1;
            };
            slAuth.Children.Add(checkText);

            slText.Children.Add(slAuth);

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.NumberOfTapsRequired = 1;
            // A single tap on the job label marks the row as changed.
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                MySiteLabel msl = (MySiteLabel)s;
                msl.bChanged = true;
            };
            lastText.GestureRecognizers.Add(tapGestureRecognizer);

            TapGestureRecognizer tapGestureRecognizer2 = new TapGestureRecognizer();
            tapGestureRecognizer2.NumberOfTapsRequired = 2;
            // A double tap opens the notes page for this label, navigating through the static rd
            // page reference.
            tapGestureRecognizer2.Tapped += (s, e) =>
            {
                MySiteLabel msl = (MySiteLabel)s;
                rotaauthorise.rd.Navigation.PushAsync(new rotanotes(ref msl));
            };
            lastText.GestureRecognizers.Add(tapGestureRecognizer2);

            StackLayout slStart = new StackLayout();
            slStart.Orientation = StackOrientation.Vertical;
            slStart.BackgroundColor = Colors.Black;
            slStart.Padding = 1;
            slStart.Margin = 1;
            slStart.VerticalOptions = LayoutOptions.FillAndExpand;

            selectedText = new MyShiftLabel();
            selectedText.myID = 0;
            selectedText.VerticalTextAlignment = TextAlignment.Center;
            selectedText.HorizontalTextAlignment = TextAlignment.Start;
            selectedText.VerticalOptions = LayoutOptions.FillAndExpand;
            selectedText.BackgroundColor = Colors.White;
            selectedText.TextColor = area.Clrt;
            selectedText.savedData = selectedText.Text;
            selectedText.stTime = area.stTime;
            selectedText.enTime = 0;
            // Authorised rows show the authorised start and other rows the rostered one. The start
            // label's enTime stays 0, which Modify's > 0 test relies on.
            if (area.Authorised == "1")
            {
                selectedText.stTime = area.stAuthorise;
                selectedText.enTime = 0;
            }
            selectedText.btnLink = lastText;

            // Example: stTime 37 shows 09:15, and slot 0 shows 00:00.
            int thr = selectedText.stTime / 4;
            int tmin = (selectedText.stTime - ((selectedText.stTime / 4) * 4)) * 15;
            selectedText.Text = thr.ToString("00") + ":" + tmin.ToString("00");
            slStart.Children.Add(selectedText);

            TapGestureRecognizer startTapGestureRecognizer = new TapGestureRecognizer();
            // Tapping a time label greys it and turns its partner white. The +/- handlers change
            // the start slot when the start label is grey and the end slot otherwise.
            startTapGestureRecognizer.Tapped += (s, e) =>
        {
            MyShiftLabel msl = (MyShiftLabel)s;
            msl.BackgroundColor = Colors.LightGray;
            msl.other.BackgroundColor = Colors.White;
            };
            selectedText.GestureRecognizers.Add(startTapGestureRecognizer);

            StackLayout slEnd = new StackLayout();
            slEnd.Orientation = StackOrientation.Vertical;
            slEnd.BackgroundColor = Colors.Black;
            slEnd.Padding = 1;
            slEnd.Margin = 1;
            slEnd.VerticalOptions = LayoutOptions.FillAndExpand;

            selectedText2 = new MyShiftLabel();
            selectedText2.myID = 0;
            selectedText2.VerticalTextAlignment = TextAlignment.Center;
            selectedText2.HorizontalTextAlignment = TextAlignment.Start;
            selectedText2.VerticalOptions = LayoutOptions.FillAndExpand;
            // The end label starts grey, so +/- adjust the end time until the start label is
            // tapped.
            selectedText2.BackgroundColor = Colors.LightGray;
            selectedText2.TextColor = area.Clrt;
            selectedText2.savedData = selectedText2.Text;
            selectedText2.stTime = 0;
            selectedText2.enTime = area.enTime;
            if (area.Authorised == "1")
            {
                selectedText2.stTime = 0;
                selectedText2.enTime = area.enAuthorise;
            }
            selectedText2.btnLink = lastText;


            // Slot 96 displays as 24:00 here, while Modify sends it as 23:59.
            int thr2 = selectedText2.enTime / 4;
            int tmin2 = (selectedText2.enTime - ((selectedText2.enTime / 4) * 4)) * 15;
            selectedText2.Text = thr2.ToString("00") + ":" + tmin2.ToString("00");
            slEnd.Children.Add(selectedText2);
            // The two labels are linked to each other, so tapping one can turn the other white.
            selectedText.other = selectedText2;
            selectedText2.other = selectedText;

            TapGestureRecognizer endTapGestureRecognizer = new TapGestureRecognizer();
            endTapGestureRecognizer.Tapped += (s, e) =>
        {
            MyShiftLabel msl = (MyShiftLabel)s;
            msl.BackgroundColor = Colors.LightGray;
            msl.other.BackgroundColor = Colors.White;
            };
            selectedText2.GestureRecognizers.Add(endTapGestureRecognizer);

            StackLayout slButtons2 = new StackLayout();
            slButtons2.Orientation = StackOrientation.Vertical;
            slButtons2.BackgroundColor = Colors.Black;
            slButtons2.Padding = 1;
            slButtons2.Margin = 1;
            slButtons2.VerticalOptions = LayoutOptions.FillAndExpand;

            btnMinus = new MyChangeButton();
            btnMinus.Text = "-";
            btnMinus.BackgroundColor = Colors.LightPink;
            btnMinus.HorizontalOptions = LayoutOptions.FillAndExpand;
            btnMinus.VerticalOptions = LayoutOptions.FillAndExpand;
            btnMinus.HorizontalTextAlignment = TextAlignment.Center;
            btnMinus.VerticalTextAlignment = TextAlignment.Center;
            // The buttons carry the row's start, end and site labels, so the shared handlers find
            // them from the sender alone.
            btnMinus.msl = selectedText;
            btnMinus.msl2 = selectedText2;
            btnMinus.msl3 = lastText;
            slButtons2.Children.Add(btnMinus);

            TapGestureRecognizer tapGestureRecognizer3 = new TapGestureRecognizer();
            tapGestureRecognizer3.Tapped += (s, e) =>
            {
                MyChangeButton mcb = (MyChangeButton)s;
                MyShiftLabel msl = mcb.msl;
                MyShiftLabel msl2 = mcb.msl2;
                MySiteLabel msl3 = mcb.msl3;
                // Start times are limited to 0..95, end times to 0..96.
                if (msl.BackgroundColor == Colors.LightGray)
                {
                    msl.stTime--;
                    if (msl.stTime < 0)
                    {
                        msl.stTime = 0;
                    }
                }
                else
                {
                    msl2.enTime--;
                    if (msl2.enTime < 0)
                    {
                        msl2.enTime = 0;
                    }
                }
                // Both labels are redrawn after either one changes, using the same slot-to-time
                // sums as the initial text. Example: enTime 68 minus one is 67, shown as 16:45.
                int thr = msl.stTime / 4;
                int tmin = (msl.stTime - ((msl.stTime / 4) * 4)) * 15;
                int thr2 = msl2.enTime / 4;
                int tmin2 = (msl2.enTime - ((msl2.enTime / 4) * 4)) * 15;
                msl.Text = thr.ToString("00") + ":" + tmin.ToString("00");
                msl2.Text = thr2.ToString("00") + ":" + tmin2.ToString("00");

                // Marks the row as changed so SaveNotOkay warns before leaving.
                msl3.bChanged = true;
            };
            btnMinus.GestureRecognizers.Add(tapGestureRecognizer3);

            StackLayout slButtons = new StackLayout();
            slButtons.Orientation = StackOrientation.Vertical;
            slButtons.BackgroundColor = Colors.Black;
            slButtons.Padding = 1;
            slButtons.Margin = 1;
            slButtons.VerticalOptions = LayoutOptions.FillAndExpand;

            btnPlus = new MyChangeButton();
            btnPlus.Text = "+";
            btnPlus.BackgroundColor = Colors.LightGreen;
            btnPlus.HorizontalOptions = LayoutOptions.FillAndExpand;
            btnPlus.VerticalOptions = LayoutOptions.FillAndExpand;
            btnPlus.HorizontalTextAlignment = TextAlignment.Center;
            btnPlus.VerticalTextAlignment = TextAlignment.Center;
            btnPlus.msl = selectedText;
            btnPlus.msl2 = selectedText2;
            btnPlus.msl3 = lastText;
            slButtons.Children.Add(btnPlus);

            TapGestureRecognizer tapGestureRecognizer2b = new TapGestureRecognizer();
            tapGestureRecognizer2b.Tapped += (s, e) =>
            {
                MyChangeButton mcb = (MyChangeButton)s;
                MyShiftLabel msl = mcb.msl;
                MyShiftLabel msl2 = mcb.msl2;
                MySiteLabel msl3 = mcb.msl3;
                if (msl.BackgroundColor == Colors.LightGray)
                {
                    msl.stTime++;
                    if (msl.stTime > 95)
                    {
                        msl.stTime = 95;
                    }
                }
                else
                {
                    msl2.enTime++;
                    // an end may reach 96, midnight at the end of the day, as a shift loaded from the server can
                    if (msl2.enTime > 96)
                    {
                        msl2.enTime = 96;
                    }
                }
                int thr = msl.stTime / 4;
                int tmin = (msl.stTime - ((msl.stTime / 4) * 4)) * 15;
                int thr2 = msl2.enTime / 4;
                int tmin2 = (msl2.enTime - ((msl2.enTime / 4) * 4)) * 15;
                msl.Text = thr.ToString("00") + ":" + tmin.ToString("00");
                msl2.Text = thr2.ToString("00") + ":" + tmin2.ToString("00");

                msl3.bChanged = true;
            };
            btnPlus.GestureRecognizers.Add(tapGestureRecognizer2b);



            // One row of six star-sized columns: out of 18 shares, the name and job columns take 6
            // each, start and end 2 each, and the two buttons 1 each.
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            grid.Children.Add(areaText);
            Grid.SetColumn(areaText, 0);
            Grid.SetRow(areaText, 0);

            grid.Children.Add(slText);
            Grid.SetColumn(slText, 1);
            Grid.SetRow(slText, 0);
            // Absence rows hide the time and button columns. Their labels stay in the Grid, so
            // Modify still reads their times.
            if (area.AbsenceReason == "1")
            {
                slStart.IsVisible = false;
                slEnd.IsVisible = false;
                slButtons.IsVisible = false;
                slButtons2.IsVisible = false;
            }
            // The minus button sits in column 2, left of the start time, and the plus button in
            // column 5, right of the end time.
            grid.Children.Add(slButtons2);
            Grid.SetColumn(slButtons2, 2);
            Grid.SetRow(slButtons2, 0);

            grid.Children.Add(slStart);
            Grid.SetColumn(slStart, 3);
            Grid.SetRow(slStart, 0);

            grid.Children.Add(slEnd);
            Grid.SetColumn(slEnd, 4);
            Grid.SetRow(slEnd, 0);

            grid.Children.Add(slButtons);
            Grid.SetColumn(slButtons, 5);
            Grid.SetRow(slButtons, 0);



            return grid;
        }
    }


    /// <summary>
    /// Times are in quarter-hour slots (0..95, an end up to 96). Authorised, Seen and AbsenceReason are held as
    /// "0"/"1" strings.
    /// </summary>
    private class AreaDisplay
    {
            public string Name { get; set; }
            public string ShiftID { get; set; }
            public string Shift { get; set; }
            public string JobID { get; set; }
            public string SiteID { get; set; }
            public string RosteredJob { get; set; }
            public string AbsenceReason { get; set; }

            public int stTime { get; set; }
            public int enTime { get; set; }

            public string Authorised { get; set; }
            public string Seen { get; set; }

            public int stAuthorise { get; set; }
            public int enAuthorise { get; set; }

            public bool Selected { get; set; }

            /// <summary>
            /// Set when EMPLOYEEDESCRIPTION contains ***; the row layout and Modify follow
            /// AbsenceReason instead.
            /// </summary>
            public bool Absence { get; set; }

            public string ID { get; set; }

            public string notes { get; set; }

            public string user { get; set; }

            /// <summary>
            /// Clr colours the name and job text and Clrt the time labels; HandleReturn sets both
            /// to black.
            /// </summary>
            public Color Clr { get; set; }
            public Color Clrt { get; set; }
            public Color Clrb { get; set; }
        }



}
