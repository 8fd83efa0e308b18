/*
 * Shows a site picker for the estimation features. The constructor requests the site list from the
 * server, and HandleReturn fills the picker and restores the last chosen site. Each selection
 * change saves that site's id in preferences and requests the detail rows that HandleGeneral
 * renders into lblNotes. Both navigation buttons stay disabled until a site is selected, and their
 * handlers pass the selected row's id and name to the next page. szClientRows holds the returned
 * rows in the picker's order, so a picker index is also a row index.
 */
using System;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using System.Web;
using System.Security.Cryptography;

namespace MaintenanceLog.Views;

public partial class estimationpage : ContentPage
{
    bool m_bOffline = false;
    /// <summary>
    /// Rows from the site list: column 0 is the name shown in the picker and column 1 is the id
    /// that is saved in preferences and passed to the next pages.
    /// </summary>
    string[][] szClientRows;
	public static Picker m_cbClients;

    public estimationpage(bool bOffline)
	{
        m_bOffline = bOffline;
        InitializeComponent();
		btnEstimations.IsEnabled = false;
		btnEstimationReports.IsEnabled = false;

		if (bOffline)
		{
            lblOffline.BackgroundColor = Colors.Red;
        }
		else
		{
            lblOffline.BackgroundColor = Colors.White;
        }

        BrandPage();
        
            NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);

        if (m_bOffline)
		{
            btnEstimationReports.IsVisible = false;
        }

        // HandleReturn is the callback for this request, and the offline flag is passed through.
        // The buttons disabled above are enabled only by that callback.
        App.mp.CallServerFunctionRetry("CMSiteData", false, HandleReturn, true, "TCMSiteData", m_bOffline);

        m_cbClients = cbClients;
    }
    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        btnEstimations.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnEstimations.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnEstimationReports.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnEstimationReports.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }
    public bool HandleFail(FailData fd)
    {
        DisplayAlert("Communications Problem", "Server not found", "Close");
        return true;
    }
    public bool HandleReturn(string szIn)
    {
        if (szIn != null)
        {
            // Assigned before any items are added, because setting SelectedIndex below raises
            // SelectedIndexChanged, and that handler reads these rows.
            szClientRows = App.mp.getReturnedRows(szIn);

            int tCurRow = 0;
            String szLastClient = "";
            if (Preferences.Default.ContainsKey("Client"))
            {
                szLastClient = Preferences.Default.Get("Client", "");
            }
            foreach (string[] tRow in szClientRows)
            {
                cbClients.Items.Add(tRow[0]);
				// The saved id is matched against column 1. If several rows match, the last one
				// stays selected.
				if (szLastClient == tRow[1])
				{
                    cbClients.SelectedIndex = tCurRow;
                }
                tCurRow++;
            }

            // Without a saved match, the first site is chosen. For example, rows A and B with a
            // stale saved id select A at index 0.
            if (cbClients.Items.Count > 0 && cbClients.SelectedIndex < 0)
            {
                cbClients.SelectedIndex = 0;
            }

            // a site must be chosen first, and there is none without sites
            btnEstimations.IsEnabled = cbClients.SelectedIndex >= 0;
            btnEstimationReports.IsEnabled = cbClients.SelectedIndex >= 0;

        }
        return true;
    }
    private void Back_Tapped(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }
    private void Estimations_Tapped(object sender, EventArgs e)
    {
        if (szClientRows == null || cbClients.SelectedIndex < 0)
            return;
        // Passes the selected row's id from column 1 and name from column 0, plus the offline
        // flag.
        Navigation.PushAsync(new estimations(szClientRows[cbClients.SelectedIndex][1], szClientRows[cbClients.SelectedIndex][0], m_bOffline));
    }

    private void EstimationReports_Tapped(object sender, EventArgs e)
    {
        if (szClientRows == null || cbClients.SelectedIndex < 0)
            return;
        Navigation.PushAsync(new estimationreport(szClientRows[cbClients.SelectedIndex][1], szClientRows[cbClients.SelectedIndex][0]));
    }

    public bool HandleGeneral(string szIn)
    {
        if (szIn != null)
        {
            lblNotes.Text = "";
            String[][] szRows = App.mp.getReturnedRows(szIn);
            var formattedString = new FormattedString();

            foreach (String[] tRow in szRows)
            {
                // Only detail rows whose first column equals the selected site's id are rendered;
                // the rest are skipped.
                if (tRow[0] == szClientRows[cbClients.SelectedIndex][1])
                {
                    for (int i = 1; i < tRow.Length; i++)
                    {
                        String szItem = tRow[i];
                        if (szItem.Trim() != "")
                        {
                            var spn = new Span();
                            spn.TextColor = Colors.Black;
                            // Column 1 (the name) and the literal Address, Contact and Notes
                            // labels become bold 16pt headings. Other non-blank values become 12pt
                            // lines, and blank values are dropped.
                            if (i == 1 || szItem.Trim() == "Address" || szItem.Trim() == "Contact" || szItem.Trim() == "Notes")
                            {
                                spn.FontAttributes = FontAttributes.Bold;
                                spn.FontSize = 16;
                            }
                            else
                            {
                                spn.FontAttributes = FontAttributes.None;
                                spn.FontSize = 12;
                            }
                            spn.Text = szItem + "\r\n";
                            formattedString.Spans.Add(spn);
                        }
                    }
                }
            }
            lblNotes.FormattedText = formattedString;

            // Forces the scroll view to remeasure so that the new text height is picked up.
            myscroll.InvalidateMeasure();
        }
        return true;
    }


    private void cbClients_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (szClientRows != null && szClientRows.Length > 0 && cbClients.SelectedIndex >=0)
        {
            if (szClientRows != null && szClientRows.Length > 0 && cbClients.SelectedIndex >= 0)
            {
                // The literal ITEM columns put the Address, Contact and Notes labels between the
                // field groups, and HandleGeneral bolds them as headings.
                String szSQl = "select DOC_ID, CAREROOMSNAME, 'Address' as ITEM1, CAREROOMSContact1Address1, CAREROOMSContact1Address2, CAREROOMSContact1Town, CAREROOMSContact1County, CAREROOMSContact1Postcode, 'Contact' as ITEM2, CAREROOMSContact1Name, CAREROOMSContact1Telephone, CAREROOMSContact1Mobile, 'Notes' as ITEM3, CAREROOMSAllergy from template_1005 where CAREROOMSFORMERRESIDENT<>1 and DOC_ID>0 order by CAREROOMSNAME ";

                // The SQL passes through App.Encrypt before it is put in the query string.
                // HandleGeneral receives the result.
                App.mp.CallServerFunctionRetry("GetSQLData?TID=1005&szSQL=" + App.Encrypt(szSQl), false, HandleGeneral, true, "TCMFullData", m_bOffline);

                // Saving the id lets HandleReturn restore this site the next time the list loads.
                Preferences.Default.Set("Client", szClientRows[cbClients.SelectedIndex][1]);
            }
        }
    }

}
