/*
 * Shows a MAUI page that records a maintenance signing against a reference id and lists earlier
 * signings for that id. The constructor sets the date and time pickers to the current moment and
 * locks them. It then sends three encrypted SQL queries through App.mp.CallServerFunctionRetry,
 * and their callbacks fill the history list, the staff picker and the role picker; each callback
 * writes only its own control. Save_Tapped builds a "field:::value;;;" string from the controls,
 * encrypts it, calls m_dtl.GetValues and posts it, and HandleSave60137 then closes the page.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MaintenanceLog.Views;


[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class signing : ContentPage
{
    /// <summary>
    /// Page supplied by the caller; Save_Tapped calls its GetValues before posting.
    /// </summary>
    details m_dtl = null;
    /// <summary>
    /// Row model for cbFollow; its property names must match the binding paths "Date", "Name" and
    /// "Role" used in CustomCell.
    /// </summary>
    private class AreaDisplay
    {
        public string Date { get; set; }
        public string Name { get; set; }
        public string Role { get; set; }
    }
    /// <summary>
    /// Reference id that filters the history query and is written back as SpSigningRefId on save.
    /// </summary>
    private int m_nID = -1;
    public signing(int nID,details dtl)
	{
		InitializeComponent();
        m_nID = nID;
        m_dtl = dtl;
        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);
        this.BrandPage();

        DateTime d = DateTime.Now;
        this.DateOccurred.Date = d;
        // Subtracting midnight leaves the time of day as a TimeSpan, the type TimePicker.Time
        // takes; for example, 14:05:30 gives a span of 14:05:30.
        TimeSpan t = d - d.Date;
        this.TimeOccurred.Time = t;

        // HandleReturn reads columns by position, so the select order of date, name and role must
        // stay as written.
        string szSQL = "select SpSigningDate, SpSigningStaffName, SpSigningRole from template_60137 where SpSigningRefId=" + nID.ToString() + " order by DOC_ID ";
        szSQL = App.Encrypt(szSQL);
        App.mp.CallServerFunctionRetry("GetSQLData?TID=60137&szSQL=" + szSQL, false, HandleReturn, true, null, false);

        // HandleReturn1006 expects column 0 to be DOC_ID, which it compares with App.mp.szLogID,
        // and columns 1 and 2 to be the surname and first name.
        szSQL = "select DOC_ID, CARERSSurname, CARERSFirstName from template_1006 where CARERSFormerResident=0 and DOC_ID>0 order by CARERSSurname, CARERSFirstName ";
        szSQL = App.Encrypt(szSQL);
        App.mp.CallServerFunctionRetry("GetSQLData?TID=1006&szSQL=" + szSQL, false, HandleReturn1006, true, null, false);
        szSQL = "select DOC_ID, SpRoleDescription from template_60134 order by SpRoleDescription ";
        szSQL = App.Encrypt(szSQL);
        App.mp.CallServerFunctionRetry("GetSQLData?TID=60134&szSQL=" + szSQL, false, HandleReturn60134, true, null, false);

        // The signing time is fixed to the moment the page was built and cannot be edited.
        this.DateOccurred.IsEnabled = false;
        this.TimeOccurred.IsEnabled = false;
    }
    public void BrandPage()
    {
        btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnCancel.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }
    void Cancel_Tapped(System.Object sender, System.EventArgs e)
    {
        Navigation.PopAsync();
    }
    void Save_Tapped(System.Object sender, System.EventArgs e)
    {
        string szParams = "";

        // The colon is escaped because TimeSpan custom formats need literal characters escaped;
        // 9:05:30 becomes "09:05" and the seconds are dropped.
        szParams += "SpSigningDate:::" + DateOccurred.Date.Value.ToString("yyyy-MM-dd ") + TimeOccurred.Time.Value.ToString(@"hh\:mm") + ";;;";

        // With no selection a single space is sent, so the field is still present; the role branch
        // below does the same.
        string sz = " ";
        if ( cbName.SelectedIndex > -1 )
        {
            sz =cbName.Items[cbName.SelectedIndex];
        }
        szParams += "SpSigningStaffName:::" +sz + ";;;";

        if (cbRole.SelectedIndex > -1)
        {
            szParams += "SpSigningRole:::" + cbRole.Items[cbRole.SelectedIndex] + ";;;";
        }
        else
        {
            szParams += "SpSigningRole::: ;;;";
        }

        // The switch state is sent as "0" or "1".
        string szA = "0";
        if ( swArchived.IsToggled )
        {
            szA = "1";
        }
        szParams += "SpSigningArchived:::" + szA + ";;;";


        szParams += "SpSigningRefId:::" + m_nID.ToString() + ";;;";


        string szUrl = "";
        // The encrypted parameters are followed by ":::" and then ";;;".
        szUrl += "AddMaintenanceSigning?szSQL=" + App.Encrypt(szParams)+ ":::";

        ;szUrl += ";;;";

        m_dtl.GetValues();




        // The save callback pops the page whatever the response contains.
        App.mp.CallServerFunctionRetry(szUrl, false, HandleSave60137, false, null,false);

    }
    public bool HandleSave60137(string szIn)
    {
        Navigation.PopAsync();
        return true;
    }
    /// <summary>
    /// A null response or no parsed rows leaves cbFollow unchanged; each row must have at least
    /// three columns.
    /// </summary>
    public bool HandleReturn(string szIn)
    {
        if (szIn != null)
        {
            string[][] rows = App.mp.getReturnedRows(szIn);
            List<AreaDisplay> myList = new List<AreaDisplay>();
            var customCellCells = new DataTemplate(typeof(CustomCell));
            if (rows != null)
            {
                for (int n = 0; n < rows.Length; n++)
                {
                    AreaDisplay ad = new AreaDisplay();
                    ad.Date = rows[n][0];
                    ad.Name = rows[n][1];

                    ad.Role = rows[n][2];

                    myList.Add(ad);
                }

                this.cbFollow.ItemsSource = myList;
                this.cbFollow.ItemTemplate = customCellCells;
            }
        }
        return true;
    }
    /// <summary>
    /// Each staff row becomes "Surname, FirstName". If a row's DOC_ID equals szLogID, that entry is
    /// selected and the picker is locked. Otherwise the first entry is selected and the picker
    /// stays enabled. For example, rows (7, Ng, Al) and (9, Ode, Bo) with szLogID "9" select "Ode,
    /// Bo" and disable the picker.
    /// </summary>
    public bool HandleReturn1006(string szIn)
    {
        string[][] rows = App.mp.getReturnedRows(szIn);
        foreach (string[] row in rows)
        {
            string sz = row[1] + ", " + row[2];
            cbName.Items.Add(sz);
            if (App.mp.szLogID == row[0])
            {
                cbName.SelectedItem = sz;
                cbName.IsEnabled = false;
            }
        }
        if (rows.Length > 0)
        {
            if (cbName.SelectedIndex == -1)
            {
                cbName.SelectedIndex = 0;
                cbName.IsEnabled = true;
            }
        }
        return true;
    }
    /// <summary>
    /// Roles are added in the order the query returns them, and the first one is preselected when
    /// any exist.
    /// </summary>
    public bool HandleReturn60134(string szIn)
    {
        string[][] rows = App.mp.getReturnedRows(szIn);
        foreach (string[] row in rows)
        {
            string sz =row[1];
            cbRole.Items.Add(sz);
        }
        if (rows.Length > 0)
        {
            cbRole.SelectedIndex = 0;
        }

        return true;
    }
    /// <summary>
    /// Displays one history row as three equal-width columns bound to Date, Name and Role, in black
    /// text on white.
    /// </summary>
    private class CustomCell : ViewCell
    {
        private Label dateText;
        private Label nameText;
        private Label gradeText;
        public CustomCell()
        {

            dateText = new Label();
            dateText.VerticalTextAlignment = TextAlignment.Center;
            dateText.HorizontalTextAlignment = TextAlignment.Center;
            dateText.TextColor = Microsoft.Maui.Graphics.Colors.Black;
            dateText.BackgroundColor = Microsoft.Maui.Graphics.Colors.White;
            dateText.SetBinding(Label.TextProperty, "Date");

            nameText = new Label();
            nameText.VerticalTextAlignment = TextAlignment.Center;
            nameText.HorizontalTextAlignment = TextAlignment.Center;
            nameText.TextColor = Microsoft.Maui.Graphics.Colors.Black;
            nameText.BackgroundColor = Microsoft.Maui.Graphics.Colors.White;
            nameText.SetBinding(Label.TextProperty, "Name");

            gradeText = new Label();
            gradeText.VerticalTextAlignment = TextAlignment.Center;
            gradeText.HorizontalTextAlignment = TextAlignment.Center;
            gradeText.TextColor = Microsoft.Maui.Graphics.Colors.Black;
            gradeText.BackgroundColor = Microsoft.Maui.Graphics.Colors.White;
            gradeText.SetBinding(Label.TextProperty, "Role");


            Grid myGrid = new Grid();
            myGrid.RowDefinitions.Add(new RowDefinition());
            myGrid.ColumnDefinitions.Add(new ColumnDefinition());
            myGrid.ColumnDefinitions.Add(new ColumnDefinition());
            myGrid.ColumnDefinitions.Add(new ColumnDefinition());

            myGrid.Children.Add(dateText);
            Grid.SetColumn(dateText, 0);
            Grid.SetRow(dateText, 0);
            myGrid.Children.Add(nameText);
            Grid.SetColumn(nameText, 1);
            Grid.SetRow(nameText, 0);
            myGrid.Children.Add(gradeText);
            Grid.SetColumn(gradeText, 2);
            Grid.SetRow(gradeText, 0);



            View = myGrid;


        }


    }
}
