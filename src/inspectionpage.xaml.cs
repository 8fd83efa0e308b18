/*
 * Lists sites fetched from the server in a picker, restores the previously chosen site from
 * preferences, and opens contract or report pages for the chosen one. The constructor sends the
 * site request with HandleReturn as its callback, and HandleReturn fills the picker. Each
 * selection sends a second query whose rows HandleGeneral turns into formatted notes for that
 * site. Each site row holds a display name at index 0 and an id at index 1; the id is saved under
 * "Client" and passed on to the next pages. In offline mode the offline label turns red and the
 * reports button is hidden.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using System;
using System.Linq;

namespace MaintenanceLog.Views;

public partial class inspectionpage : ContentPage
{
    Boolean m_bOffline = false;
    /// <summary>
    /// Static so other code can reach the picker; it is only assigned at the end of the
    /// constructor, after InitializeComponent has created it.
    /// </summary>
    static public Picker m_cbClients;
    /// <summary>
    /// Stays null until HandleReturn runs; picker item i comes from row i, so SelectedIndex also
    /// indexes this array.
    /// </summary>
    string[][] szClientRows;

    public inspectionpage(Boolean bOffline)
	{
        m_bOffline = bOffline;

        InitializeComponent();

        // Both buttons stay disabled until HandleReturn has a selected site.
        btnContracts.IsEnabled = false;
        btnReports.IsEnabled = false;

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
            btnReports.IsVisible = false;
        }

        // The returned site rows are delivered to HandleReturn.
        App.mp.CallServerFunctionRetry("CMSiteData", false, HandleReturn, true, "TCMSiteData", m_bOffline);

        m_cbClients = cbClients;
    }

    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        btnContracts.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnContracts.TextColor = Color.FromHex(App.mp.m_szTextColour);

        btnReports.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnReports.TextColor = Color.FromHex(App.mp.m_szTextColour);

        btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }

    public bool HandleFail(FailData fd)
    {
        DisplayAlert("Communications Problem", "Server not found", "Close");
        return true;
    }

    public bool HandleReturn(String szIn)
    {
        // On null input the picker stays empty and both buttons stay disabled.
        if (szIn != null)
        {
            szClientRows = App.mp.getReturnedRows(szIn);

            int i = 0;
            String szLast = "";
            if (Preferences.Default.ContainsKey("Client"))
            {
                szLast = Preferences.Default.Get<string>("Client", "");
            }

            foreach (String[] szRow in szClientRows)
            {
                cbClients.Items.Add(szRow[0]);
                // Setting SelectedIndex raises SelectedIndexChanged, which sends the detail query;
                // if several rows match, the last one wins. For example, saved "7" with rows
                // ("A","3"),("B","7") selects index 1.
                if (szLast == szRow[1])
                {
                    cbClients.SelectedIndex = i;
                }
                i++;
            }

            // With no saved match, the first site is selected.
            if ((cbClients.Items.Count > 0) && (cbClients.SelectedIndex < 0))
            {
                cbClients.SelectedIndex = 0;
            }

            // a site must be chosen first, and there is none without sites
            btnContracts.IsEnabled = cbClients.SelectedIndex >= 0;
            btnReports.IsEnabled = cbClients.SelectedIndex >= 0;
        }
        return true;
    }

    private void Back_Tapped(object sender, EventArgs e)
    {
        Navigation.PopAsync();

    }

    private void Contracts_Tapped(object sender, EventArgs e)
    {
        // Ignores taps before the site rows arrive or while nothing is selected.
        if ((szClientRows == null) || (cbClients.SelectedIndex < 0))
        {
            return;
        }
        Navigation.PushAsync(new inspections(szClientRows[cbClients.SelectedIndex][1], szClientRows[cbClients.SelectedIndex][0], m_bOffline));
    }

    private void Reports_Tapped(object sender, EventArgs e)
    {
        if ((szClientRows == null) || (cbClients.SelectedIndex < 0))
        {
            return;
        }
        Navigation.PushAsync(new reports(szClientRows[cbClients.SelectedIndex][1], szClientRows[cbClients.SelectedIndex][0]));
    }

    public bool HandleGeneral(String szIn)
    {
        if (szIn != null)
        {
            lblNotes.Text = "";

            String[][] szRows = App.mp.getReturnedRows(szIn);
            FormattedString fs = new FormattedString();

            foreach (String[] szRow in szRows)
            {
                // Only rows whose first column equals the selected site's id are shown. Blank
                // columns are skipped; column 1 and the literal Address, Contact and Notes
                // headings are bold at size 16, and all else is size 12.
                if (szRow[0] == szClientRows[cbClients.SelectedIndex][1])
                {
                    for (int i = 1; i < szRow.Length; i++)
                    {
                        String sz = szRow[i];

                        if (sz.Trim() != "")
                        {
                            Span sp = new Span();
                            sp.TextColor = Colors.Black;
                            if ((i == 1) || (sz.Trim() == "Address") || (sz.Trim() == "Contact") || (sz.Trim() == "Notes"))
                            {
                                sp.FontAttributes = FontAttributes.Bold;
                                sp.FontSize = 16;
                            }
                            else
                            {
                                sp.FontAttributes = FontAttributes.None;
                                sp.FontSize = 12;
                            }
                            sp.Text = sz + "\r\n";
                            fs.Spans.Add(sp);
                        }
                    }
                }
            }
            lblNotes.FormattedText = fs;
        }
        return true;
    }

    private void cbClients_SelectedIndexChanged(object sender, EventArgs e)
    {
        if ((szClientRows != null) && (szClientRows.Length != 0) && (cbClients.SelectedIndex >= 0))
        {
            String szSQL;

            // DOC_ID comes first so HandleGeneral can match it against the site id, and the
            // literal ITEM columns supply the headings it makes bold.
            szSQL = "select DOC_ID, CAREROOMSNAME, 'Address' as ITEM1, CAREROOMSContact1Address1, " +
                "CAREROOMSContact1Address2, CAREROOMSContact1Town, CAREROOMSContact1County, " +
                "CAREROOMSContact1Postcode, 'Contact' as ITEM2, CAREROOMSContact1Name, " +
                "CAREROOMSContact1Telephone, CAREROOMSContact1Mobile, 'Notes' as ITEM3, CAREROOMSAllergy from " +
                "template_1005 where CAREROOMSFORMERRESIDENT<>1 and DOC_ID>0 order by CAREROOMSNAME ";
            
            // The SQL goes through App.Encrypt before being put in the query string; the rows go
            // to HandleGeneral.
            App.mp.CallServerFunctionRetry("GetSQLData?TID=1005&szSQL=" + App.Encrypt(szSQL), false, HandleGeneral, true, "TCMFullData", m_bOffline);
            // HandleReturn reads this id back to reselect the site the next time the page loads.
            Preferences.Default.Set<string>("Client", szClientRows[cbClients.SelectedIndex][1]);
        }
    }
}
