/*
 * Records an authorisation comment against one maintenance request, and shows that request's
 * earlier authorisations with the risk-assessment entries linked to each. The constructor sends
 * four queries. Their callbacks fill the staff picker, the role picker, a column of buttons for
 * past authorisations, and the home list. The home-list reply then sends a fifth query for the
 * links. FillRiskAssessmentXRef joins the home rows to the link rows for whichever past
 * authorisation authSel names. Save sends the new authorisation, the risk-assessment rows from
 * OfflineData and the e-mail text from the details page in one server call, and the page closes
 * when the reply arrives.
 */
using Microsoft.Maui;
using Microsoft.Maui.Layouts;
using System.Collections.ObjectModel;
using System;

namespace MaintenanceLog.Views;

public partial class authorisation : ContentPage
{
    /// <summary>
    /// Request id: used as SpAuthorisationRefId both when querying and when saving.
    /// </summary>
    int m_nID = -1;
    /// <summary>
    /// Details page for the same request; Save calls GetValues on it, then SendMaintenanceEmails,
    /// and appends that result to the request.
    /// </summary>
    details m_dtl;
    /// <summary>
    /// Rows from template_20062 (DOC_ID, name): the full list offered in SelectMultiple and the
    /// source of names for linked entries.
    /// </summary>
    string[][] szRADetails;
    /// <summary>
    /// Link rows: DOC_ID, SpRiskAssessmentRefId (a template_20062 DOC_ID),
    /// SpRiskAssessmentDescriptionId (a template_60133 DOC_ID, per the join).
    /// </summary>
    string[][] szRiskAssessmentXRefRows;
    string[][] szRiskAssessmentFull;
    string[][] szRiskAssessmentSelected;
    /// <summary>
    /// Past authorisation rows, newest first: date, staff name, role, comments, DOC_ID.
    /// </summary>
    string[][] szAuthRows;
    /// <summary>
    /// DOC_ID of the past authorisation being shown; it stays 0 until HandleReturn or a button
    /// click sets it.
    /// </summary>
    int authSel;

    public authorisation(int nID, details dtl)
	{
		InitializeComponent();

        m_nID = nID;
        m_dtl = dtl;

        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);
        BrandPage();

        DateTime myNow = DateTime.Now;
        DateOccurred.Date = myNow;
        // Subtracting midnight leaves the time of day, e.g. 14:30:15 becomes a TimeSpan of
        // 14:30:15.
        TimeSpan timeOfDay = myNow - myNow.Date;
        TimeOccurred.Time = timeOfDay;

        // Newest first, so row 0 is the latest authorisation and HandleReturn makes it the default
        // selection.
        string mySQL = "select SpAuthorisationDate, SpAuthorisationStaffName, SpAuthorisationRole, SpAuthorisationComments, DOC_ID from template_60133 where SpAuthorisationRefId=" + nID.ToString() + " order by SpAuthorisationDate desc ";

        App.mp.CallServerFunctionRetry("GetSQLData?TID=" + "60133" + "&szSQL=" + App.Encrypt(mySQL), false, this.HandleReturn, true, null, false);

        string mySQL2 = "select DOC_ID, CARERSSurname, CARERSFirstName from template_1006 where CARERSFormerResident=0 and DOC_ID>0 order by CARERSSurname, CARERSFirstName ";

        App.mp.CallServerFunctionRetry("GetSQLData?TID=" + "1006" + "&szSQL=" + App.Encrypt(mySQL2), false, this.HandleReturn1006, true, null, false);

        string mySQL3 = "select DOC_ID, SpRoleDescription from template_60134 order by SpRoleDescription ";

        App.mp.CallServerFunctionRetry("GetSQLData?TID=" + "60134" + "&szSQL=" + App.Encrypt(mySQL3), false, this.HandleReturn60134, true, null, false);

        string mySQL4 = "select DOC_ID, CardNamesName from template_20062 where CardNamesType='Home' order by CardNamesName ";

        App.mp.CallServerFunctionRetry("GetSQLData?TID=" + "20062" + "&szSQL=" + App.Encrypt(mySQL4), false, this.HandleReturn20062, true, "T20062", false);

        // The pickers are locked, so the saved time is always the moment the page was built.
        DateOccurred.IsEnabled = false;
        TimeOccurred.IsEnabled = false;
    }

    public void BrandPage()
    {
        btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);

        btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnCancel.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }

    private void Cancel_Tapped(object sender, EventArgs e)
    {
       Navigation.PopAsync();
    }

    public bool HandleReturn20062(string szIn)
    {
        if (szIn != null)
        {
            szRADetails = App.mp.getReturnedRows(szIn);
        }

        // The join keeps only links whose description id is an authorisation of this request. This
        // query is sent even when szIn was null; szRADetails then stays null and no list is built.
        string mySQL = "select a1.DOC_ID, a1.SpRiskAssessmentRefId, a1.SpRiskAssessmentDescriptionId from template_60168 as a1, template_60133 as a2 where a1.SpRiskAssessmentDescriptionId=a2.DOC_ID and a2.SpAuthorisationRefId=" + m_nID.ToString();

        App.mp.CallServerFunctionRetry("GetSQLData?TID=" + "60168" + "&szSQL=" + App.Encrypt(mySQL), false, this.HandleReturn60168, true, null, false);

        return true;
    }

    public bool HandleReturn60168(string szIn)
    {
        if (szIn != null)
        {
            szRiskAssessmentXRefRows = App.mp.getReturnedRows(szIn);

            FillRiskAssessmentXRef(szRADetails, szRiskAssessmentXRefRows);

        }
        return true;
    }

    public void FillRiskAssessmentXRef(string[][] szFull, string[][] szSelected)
    {
        szRiskAssessmentFull = szFull;
        szRiskAssessmentSelected = szSelected;

        ObservableCollection<ClientDisplay> _collectedData = new ObservableCollection<ClientDisplay>();

        DataTemplate template;

        template = new DataTemplate(typeof(CustomCell));

        // Restores the comments and role of the selected authorisation by comparing column 4
        // (DOC_ID) with authSel as text.
        if (szAuthRows != null)
        {
            foreach (string[] myData in szAuthRows)
            {
                if (myData[4] == authSel.ToString())
                {
                    tbComments.Text = myData[3];

                    for (int i = 0; i < cbRole.Items.Count; i++)
                    {
                        // Plain string match; if several items match, the last one wins.
                        if (cbRole.Items[i] == myData[2])
                        {
                            cbRole.SelectedIndex = i;
                        }
                    }
                }
            }
        }

        if (szFull!=null)
        {
            // For each link of the selected authorisation, this finds the home row with the same
            // DOC_ID. E.g. link [7,"12","55"] with authSel 55 and home row ["12","Oak House"] adds
            // "Oak House" with ID 12. Duplicate links add duplicate entries.
            for (int i = 0; i < szSelected.Length; i++)
            {
                for (int j = 0; j < szFull.Length; j++)
                {
                    if ((szFull[j][0] == szSelected[i][1]) && (szSelected[i][2] == authSel.ToString()))
                    {
                        ClientDisplay cr = new ClientDisplay();
                        cr.Name = szFull[j][1];
                        cr.ID = App.mp.Int32Parse(szSelected[i][1]);
                        _collectedData.Add(cr);
                    }
                }
            }

            // The placeholder has ID -1, so OfflineData skips it when saving.
            if (_collectedData.Count == 0)
            {
                ClientDisplay cr = new ClientDisplay();
                cr.Name = "<No selection>";
                cr.ID = -1;
                _collectedData.Add(cr);
            }

            cbRiskAssessment.ItemsSource = _collectedData;
            cbRiskAssessment.ItemTemplate = template;
        }
    }



    private void RiskAssessment_Tapped(object sender, EventArgs e)
    {
        // Passes the full home rows and the picker itself to SelectMultiple.
        Navigation.PushAsync(new SelectMultiple(szRiskAssessmentFull, cbRiskAssessment, 0));
    }

    /// <summary>
    /// Builds one ":::60168szSQL=" segment for each picker item with a positive ID. The description
    /// id is written as the literal "%%%". Returns "" when the picker has no items source.
    /// </summary>
    public string OfflineData ()
    {
        string szVal = "";
        if (cbRiskAssessment.ItemsSource == null)
        {
            return szVal;
        }
        foreach (ClientDisplay on in cbRiskAssessment.ItemsSource)
        {
            if (on.ID > 0)
            {
                string szParams = "";
                szParams = szParams + "SpRiskAssessmentRefId:::" + on.ID.ToString() + ";;;";
                szParams += "SpRiskAssessmentDescriptionId:::%%%;;;";
                szVal = szVal + ":::60168szSQL=" + App.Encrypt(szParams);
            }
        }
        return szVal;
    }

    private void Save_Tapped(object sender, EventArgs e)
    {
        string szParams = "";
        // TimeSpan formats have no 12-hour clock, so "hh" gives hours 0–23. The colon must be
        // escaped as "\\:" in a TimeSpan custom format. The result has the form yyyy-MM-dd hh:mm.
        szParams = szParams + "SpAuthorisationDate:::" + DateOccurred.Date.Value.ToString("yyyy-MM-dd ") + TimeOccurred.Time.Value.ToString("hh\\:mm") + ";;;";
        // A single space stands in when no staff name is picked, so the field is never empty.
        string itemName = " ";
        if (cbName.SelectedIndex > -1)
        {
            itemName = cbName.Items[cbName.SelectedIndex];
        }
        szParams = szParams + "SpAuthorisationStaffName:::" + itemName + ";;;";
        if (cbRole.SelectedIndex > -1)
        {
            szParams = szParams + "SpAuthorisationRole:::" + cbRole.Items[cbRole.SelectedIndex] + ";;;";
        } else
        {
            szParams = szParams + "SpAuthorisationRole::: ;;;";
        }
        // Fields are written as name:::value;;; pairs. The raw comment text is inserted as is.
        szParams = szParams + "SpAuthorisationComments:::" + tbComments.Text + ";;;";
        szParams = szParams + "SpAuthorisationRefId:::" + m_nID.ToString() + ";;;";
        string fullString = "";
        fullString = fullString + "AddAuthorisation?szSQL=" + App.Encrypt(szParams);

        // HTML body lines for the e-mail; this copy shows the date as dd/MM/yyyy.
        string szComments = "Name: " + itemName + "<br/>";
        szComments = szComments + "Date: " + DateOccurred.Date.Value.ToString("dd/MM/yyyy ") + TimeOccurred.Time.Value.ToString("hh\\:mm") + "<br/>";
        szComments = szComments + "Comments: " + tbComments.Text + "<br/><br/>";

        m_dtl.GetValues();

        fullString = fullString + OfflineData();
        // The authorisation, the risk-assessment segments and the e-mail part travel in one call,
        // closed by ":::;;;".
        fullString = fullString + m_dtl.SendMaintenanceEmails(szComments, "An authorisation comment has been added to the below maintenance request.<br/><br/>", "Maintenance Request - Authorisation") + ":::;;;";

        App.mp.CallServerFunctionRetry(fullString, false, this.HandleSave60133, false, null, false);

    }

    public bool HandleSave60133(string szIn)
    {
       // Closes the page whatever szIn holds.
       Navigation.PopAsync();


        return true;
    }

    public bool HandleReturn(string szIn)
    {
        if (szIn != null)
        {
          
            // One column, with one button per authorisation; a row's index in szAuthRows is also
            // its grid row.
            view.ColumnDefinitions.Add(new Microsoft.Maui.Controls.ColumnDefinition());
            szAuthRows = App.mp.getReturnedRows(szIn);
            for (int nRow = 0; nRow < szAuthRows.Length; nRow++)
            {
                view.RowDefinitions.Add(new Microsoft.Maui.Controls.RowDefinition());
                MyButton myLabel = new MyButton();
                myLabel.Clicked += DateText_Clicked;
                myLabel.Text = szAuthRows[nRow][0] + " - " + szAuthRows[nRow][1];
                // The button carries the authorisation's DOC_ID, which DateText_Clicked copies
                // into authSel.
                myLabel.myID = App.mp.Int32Parse(szAuthRows[nRow][4]);
                view.Children.Add(myLabel);
                Grid.SetColumn(myLabel, 0);
                Grid.SetRow(myLabel, nRow);
                // The first (newest) button gets swapped colours to mark it as selected, matching
                // the authSel set below.
                if (nRow == 0)
                {
                    myLabel.BackgroundColor = Color.FromHex(App.mp.m_szTextColour);
                    myLabel.TextColor = Color.FromHex(App.mp.m_szColour); ;

                }
                else
                {
                    myLabel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
                    myLabel.TextColor = Color.FromHex(App.mp.m_szTextColour); ;
                }
            }

            if (szAuthRows.Length != 0)
            {
                authSel = App.mp.Int32Parse(szAuthRows[0][4]);
            }
        }
        return true;
    }

    private void DateText_Clicked(object sender, EventArgs e)
    {

        // authSel changes only once both lists have loaded; before that, a click moves the
        // highlight but the shown details stay the same.
        if (szRADetails != null && szRiskAssessmentXRefRows!=null)
        {
            authSel = ((MyButton)sender).myID;
            FillRiskAssessmentXRef(szRADetails, szRiskAssessmentXRefRows);
        }

        // Every child is cast to MyButton, which relies on view holding only the buttons added in
        // HandleReturn.
        foreach (MyButton nextB in view.Children)
        {

            if (nextB != (MyButton)sender)
            {
                nextB.BackgroundColor = Color.FromHex(App.mp.m_szColour);
                nextB.TextColor = Color.FromHex(App.mp.m_szTextColour);
            }
        }

        ((MyButton)sender).BackgroundColor = Color.FromHex(App.mp.m_szTextColour);
        ((MyButton)sender).TextColor = Color.FromHex(App.mp.m_szColour);
    }

    public bool HandleReturn1006(string szIn)
    {
        string[][] szRows = App.mp.getReturnedRows(szIn);
        foreach (string[] row in szRows)
        {
            // Shown as "Surname, FirstName"; Save sends this text as the staff name.
            string name = row[1] + ", " + row[2];
            cbName.Items.Add(name);
            // The signed-in user's own record is preselected and locked.
            if (App.mp.szLogID == row[0])
            {
                cbName.SelectedItem = name;
                cbName.IsEnabled = false;
            }
        }
        // If the user is not in the list, the first name is selected and the picker stays
        // editable.
        if ((szRows.Length != 0) && (cbName.SelectedIndex == -1))
        {
            cbName.SelectedIndex = 0;
            cbName.IsEnabled = true;
        }


        return true;
    }

    public bool HandleReturn60134(string szIn)
    {
        string[][] szRows = App.mp.getReturnedRows(szIn);
        foreach (string[] row in szRows)
        {
            string name = row[1];
            cbRole.Items.Add(name);
        }
        if (szRows.Length != 0)
        {
            // The first role is the default until FillRiskAssessmentXRef selects the saved role of
            // an authorisation.
            cbRole.SelectedIndex = 0;
        }

        return true;
    }

    /// <summary>
    /// Cell template for cbRiskAssessment items; the label's text is bound to each ClientDisplay's
    /// Name.
    /// </summary>
    class CustomCell : ViewCell
    {
        MyLabel nameText;

        public CustomCell()
        {
            // define rendering of cell here.
            nameText = new MyLabel();
            nameText.VerticalTextAlignment = Microsoft.Maui.TextAlignment.Center;
            nameText.HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center;

            nameText.TextColor = Colors.Black;
            nameText.SetBinding(Label.TextProperty, "Name");

            Microsoft.Maui.Controls.Grid grid;
            grid = new Microsoft.Maui.Controls.Grid();
            grid.RowDefinitions.Add(new Microsoft.Maui.Controls.RowDefinition());
            grid.ColumnDefinitions.Add(new Microsoft.Maui.Controls.ColumnDefinition());
            grid.Children.Add(nameText);
            Grid.SetColumn(nameText, 0);
            Grid.SetRow(nameText, 0);

            View = grid;
        }
    }
}
