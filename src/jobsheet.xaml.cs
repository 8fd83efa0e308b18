/*
 * Shows the job sheets already recorded against one reference id and offers a form for adding a
 * new one. The constructor sets the pickers to the current time and sends two server queries
 * without waiting on either. HandleReturn turns the sheet rows into list items drawn by
 * CustomCell, and HandleReturn1006 fills the staff picker and caches its rows for Clear_Tapped.
 * Tapping a listed sheet copies it into the form and disables Save until Clear is pressed. Save
 * sends an encrypted field:::value;;; string, with an email part added when the job is marked
 * complete, and the page closes when the server replies.
 */
namespace MaintenanceLog.Views;
public partial class jobsheet : ContentPage
{
    /// <summary>
    /// Save calls GetValues on this object before asking it for the completion email text.
    /// </summary>
    details m_dtl;
    /// <summary>
    /// The constructor replaces this with the id that filters the sheet query, and Save writes it
    /// back as SpJobSheetRefId.
    /// </summary>
    int m_nID = -1;
    /// <summary>
    /// Each row is read as id, surname and first name, in the order of the staff query's select
    /// list.
    /// </summary>
    string[][] szEmployeeDetails = new string[0][]; // none until the staff list has come
    public jobsheet(int nID, details dtl)
    {
        InitializeComponent();

        m_nID = nID;    
        m_dtl = dtl;

        BrandPage();

        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);

        DateTime dt = DateTime.Now;
        DateOccurred.Date = dt;
        // This is the time of day: a now of 14:35:10 gives a span of 14:35:10, so the start and
        // end pickers both begin at the current time.
        TimeSpan ts = dt - dt.Date;
        TimeStart.Time = ts;
        TimeEnd.Time = ts;

        // HandleReturn reads these nine columns by position, 0 to 8, so their order here must not
        // change.
        string sz = "select SpJobSheetDate, SpJobSheetStart, SpJobSheetFinish, SpJobSheetStaffName, SpJobSheetWorkCompleted, SpJobSheetActionStillRequired, SpJobSheetAdditionalConcerns, SpJobSheetComplete, SpJobSheetArchived from template_60136 where SpJobSheetRefId=" + nID.ToString() + " order by DOC_ID ";

        // The two requests are not awaited, so their replies can arrive in either order.
        App.mp.CallServerFunctionRetry("GetSQLData?TID=60136&szSQL=" + App.Encrypt(sz), false, HandleReturn, true, null, false);

        // Sorting by surname and then first name sets the order of entries in the picker.
        string sz1 = "select DOC_ID, CARERSSurname, CARERSFirstName from template_1006 where CARERSFormerResident=0 and DOC_ID>0 order by CARERSSurname, CARERSFirstName ";

        App.mp.CallServerFunctionRetry("GetSQLData?TID=1006&szSQL=" + App.Encrypt(sz1), false, HandleReturn1006, true, null, false);
    }

    public void BrandPage()
    {
        btnClear.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnClear.TextColor = Color.FromHex(App.mp.m_szTextColour);

        btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);

        btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnCancel.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }

    void Clear_Tapped(object sender, EventArgs e)
    {
        // Loading an existing sheet disables Save, and clearing the form is what enables it again.
        btnSave.IsEnabled = true;

        DateTime dt = DateTime.Now;
        DateOccurred.Date = dt;
        TimeSpan ts = dt - dt.Date;
        TimeStart.Time = ts;
        TimeEnd.Time = ts;

        // The picker is rebuilt from the cached staff rows, so it stays empty if the staff reply
        // has not arrived yet.
        cbName.Items.Clear();

        foreach (string[] sz7 in szEmployeeDetails)
        {
            string szY = sz7[1] + ", " + sz7[2];

            cbName.Items.Add(szY);

            // Unlike HandleReturn1006, nothing is selected here when no row matches the logged-in
            // id.
            if (App.mp.szLogID == sz7[0])
            {
                cbName.SelectedItem = szY;
                cbName.IsEnabled = false;
            }
            
          
        }

        tbCompleted.Text = "";
        tbAction.Text = "";
        tbAdditional.Text = "";

        swJobComplete.IsToggled = false;
    }


    void Cancel_Tapped(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }

	void Save_Tapped(object sender, EventArgs e)
	{     
		string sz = "";
        // The date field always carries a midnight time, while start and finish join the picked
        // date to the time written as hh:mm, so 9:05 becomes 09:05.
        sz += "SpJobSheetDate:::" + DateOccurred.Date.Value.ToString("yyyy-MM-dd 00:00:00") + ";;;";
        sz += "SpJobSheetStart:::" + DateOccurred.Date.Value.ToString("yyyy-MM-dd ") + TimeStart.Time.Value.ToString(@"hh\:mm") + ";;;";
        sz += "SpJobSheetFinish:::" +  DateOccurred.Date.Value.ToString("yyyy-MM-dd ") +  TimeEnd.Time.Value.ToString(@"hh\:mm") + ";;;";
        // A single space is sent when no staff name is selected.
        string szName = " ";

        if (cbName.SelectedIndex > -1)
        {
            szName = cbName.Items[cbName.SelectedIndex];
        }

        sz += "SpJobSheetStaffName:::" + szName + ";;;";
    

        sz += "SpJobSheetWorkCompleted:::" + tbCompleted.Text + ";;;";
        sz += "SpJobSheetActionStillRequired:::" + tbAction.Text + ";;;";
        sz += "SpJobSheetAdditionalConcerns:::" + tbAdditional.Text + ";;;";

        // The switch is stored as "1" or "0", which matches the "1" test in HandleReturn.
        string szJob = "0";

        if (swJobComplete.IsToggled)
        {
            szJob="1";
        }

        sz += "SpJobSheetComplete:::" + szJob + ";;;";
        sz += "SpJobSheetRefId:::" + m_nID.ToString() + ";;;";

        string szObs = "";

        // Only the field string is encrypted, and the email part is appended after it.
        szObs += "AddJobSheet?szSQL=" + App.Encrypt(sz);

        m_dtl.GetValues();

        // Both branches end with ":::;;;", so the request has the same ending whether or not an
        // email part is added.
        if (swJobComplete.IsToggled)
        {
            szObs += (m_dtl.SendMaintenanceEmails("",  "This maintenance request has been marked as complete.<br/><br/>", "Maintenance Request - Completion")) + ":::;;;";
        }
        else
        {
            szObs += ":::;;;";
        }

        // The reply goes to HandleSave60136.
        App.mp.CallServerFunctionRetry(szObs, false, HandleSave60136, false, null, false);
	}

    public bool HandleSave60136(string szIn)
    {
        // The page closes on any reply, because the reply's content is not examined.
        Navigation.PopAsync();

         return true;
	}

	public bool HandleReturn(string szIn)
	{
		// A null reply leaves the existing list unchanged.
		if (szIn != null)
		{
            string[][] returnValues = App.mp.getReturnedRows(szIn);

            List<AreaDisplay> masterPlantList = new List<AreaDisplay>();
            var template = new DataTemplate(typeof(CustomCell));

            if (returnValues != null)
            {
                for (int j = 0; j < returnValues.Length; j++)
                {
                    AreaDisplay ap = new AreaDisplay();
                    ap.Date = returnValues[j][0];
                    ap.Start = returnValues[j][1];
                    ap.End = returnValues[j][2];
                    ap.Name = returnValues[j][3];
                    ap.Completed = returnValues[j][4];
                    ap.Advice = returnValues[j][5];
                    ap.Additional = returnValues[j][6];

                    // Only an exact "1" counts as Yes, and any other value shows No.
                    if (returnValues[j][7] == "1")
                        ap.Complete = "Yes";
                    else
                        ap.Complete = "No";
                    
                    if (returnValues[j][8] == "1")
                        ap.Archived = "Yes";
                    else
                        ap.Archived = "No";

                    masterPlantList.Add(ap);
                }

                // An empty result sets an empty list, while a null result leaves the previous list
                // in place.
                cbFollow.ItemsSource = masterPlantList;
                cbFollow.ItemTemplate = template;
            }
        }

        return true;
	}

    /// <summary>
    /// Each list row shows the Date, Name and Completed values of an AreaDisplay in three equal
    /// columns, bound by property name.
    /// </summary>
    private class CustomCell : ViewCell
    {
        private Label dateText;
        private Label nameText;
        private Label completedText;

        public CustomCell()
        {
            dateText = new Label();
            dateText.VerticalTextAlignment = TextAlignment.Center;
            dateText.HorizontalTextAlignment = TextAlignment.Center;
            dateText.TextColor = Colors.Black; ;
            dateText.BackgroundColor = Colors.White;
            dateText.SetBinding(Label.TextProperty, "Date");

            nameText = new Label();
            nameText.VerticalTextAlignment = TextAlignment.Center;
            nameText.HorizontalTextAlignment = TextAlignment.Center;
            nameText.TextColor = Colors.Black; ;
            nameText.BackgroundColor = Colors.White;
            nameText.SetBinding(Label.TextProperty, "Name");

            completedText = new Label();
            completedText.VerticalTextAlignment = TextAlignment.Center;
            completedText.HorizontalTextAlignment = TextAlignment.Center;
            completedText.TextColor = Colors.Black; ;
            completedText.BackgroundColor = Colors.White;
            completedText.SetBinding(Label.TextProperty, "Completed");

            var grid = new Grid()
            {
                RowDefinitions =
                        {
                            new RowDefinition(),
                        },

                ColumnDefinitions =
                        {
                            new ColumnDefinition(),
                            new ColumnDefinition(),
                            new ColumnDefinition(),
                        },
            };

            grid.Children.Add(dateText);
            Grid.SetColumn(dateText, 0);
            Grid.SetRow(dateText, 0);

            grid.Children.Add(nameText);
            Grid.SetColumn(nameText, 1);
            Grid.SetRow(nameText, 0);

            grid.Children.Add(completedText);
            Grid.SetColumn(completedText, 2);
            Grid.SetRow(completedText, 0);

            View = grid;
        }
    }

    /// <summary>
    /// Holds one sheet row as strings, with Complete and Archived already turned into "Yes" or
    /// "No".
    /// </summary>
    private class AreaDisplay
    {
        public string Date { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
        public string Name { get; set; }
        public string Completed { get; set; }
        public string Advice { get; set; }
        public string Additional { get; set; }
        public string Complete { get; set; }
        public string Archived { get; set; }
    }

    /// <summary>
    /// The picker is added to without being cleared first, and the rows are kept so Clear_Tapped
    /// can rebuild the picker later.
    /// </summary>
    public bool HandleReturn1006(string szIn)
    {
        szEmployeeDetails = App.mp.getReturnedRows(szIn);

        foreach (string[] sz7 in szEmployeeDetails)
        {
            string szY = sz7[1] + ", " + sz7[2];

            cbName.Items.Add(szY);

            // A match on the logged-in id selects that name and locks the picker.
            if (App.mp.szLogID == sz7[0])
            {
                cbName.SelectedItem = szY;
                cbName.IsEnabled = false;
            }
        }

        // When nothing matched, the first name is selected and the picker stays editable, and an
        // empty result leaves nothing selected.
        if (szEmployeeDetails.Length >0)
        {
            if (cbName.SelectedIndex == -1)
            {
                cbName.SelectedIndex = 0;
                cbName.IsEnabled = true;
            }
        }

        return true;
    }

	void cbJobSheet_SelectionChanged(System.Object sender, System.EventArgs e)
	{
		// The event args are cast to ItemTappedEventArgs, and the item is an AreaDisplay built by
		// HandleReturn.
		AreaDisplay nc  = (AreaDisplay)((Microsoft.Maui.Controls.ItemTappedEventArgs)e).Item;

        try 
        { 
            DateOccurred.Date = DateTime.Parse(nc.Date);

            // Characters 11 to 15 are the hh:mm part of a value shaped like the one Save writes: a
            // ten-character date, a space, then the time. A failed parse is swallowed, so the date
            // may update while the times keep their old values.
            TimeStart.Time = TimeSpan.Parse(nc.Start.Substring(11, 5));
            TimeEnd.Time = TimeSpan.Parse(nc.End.Substring(11, 5));
        }
        catch { }

        int i = 0;

        // The last matching entry wins, and when no entry matches the current selection stays.
        foreach (string sz in cbName.Items)
        {
            if (sz == nc.Name)
                cbName.SelectedIndex = i;

            i++;
        }

        tbCompleted.Text = nc.Completed;
        tbAction.Text = nc.Advice;
        tbAdditional.Text = nc.Additional;

        if (nc.Complete == "Yes")
            swJobComplete.IsToggled = true;
        else
            swJobComplete.IsToggled = false;

        // A loaded sheet can only be viewed until Clear enables Save again.
        btnSave.IsEnabled = false;
	}

}
