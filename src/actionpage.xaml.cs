/*
 * Loads the list of sites from the server into a picker, restores the last chosen site from
 * preferences, and enables the navigation buttons once a site is selected. Each selection change
 * saves that site's id and requests its address, contact and notes, which HandleGeneral renders as
 * formatted text. In each row, column 0 is the display name and column 1 the id. The buttons open
 * other pages with the selected site's id and name.
 */
using Microsoft.Maui.Storage;

namespace MaintenanceLog.Views;

public partial class actionpage : Microsoft.Maui.Controls.ContentPage
{
	private bool m_bOffline = false;
	/// <summary>
	/// Static, so it is shared by all instances; each server reply replaces it, and the button
	/// handlers index it by the picker's position.
	/// </summary>
	public static string[][] szClientRows;
	public static Picker m_cbClients;


	public actionpage(bool bOffline)
	{
		m_bOffline = bOffline;
		InitializeComponent();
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
        Microsoft.Maui.Controls.NavigationPage.SetHasNavigationBar(this, false);
        Microsoft.Maui.Controls.NavigationPage.SetHasBackButton(this, false);
		btnReports.IsVisible = false;
		btnRequired.IsVisible = false;
        // The reply arrives in HandleReturn, which fills the picker.
        App.mp.CallServerFunctionRetry("CMSiteData", false, HandleReturn, true, "TCMSiteData",m_bOffline);
		m_cbClients = cbClients;
    }

	public void BrandPage()
	{
		lblCompany.Text = App.mp.m_szName;

		btnContracts.BackgroundColor = Color.FromHex(App.mp.m_szColour);
		btnContracts.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnReports.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnReports.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnRequired.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnRequired.TextColor = Color.FromHex(App.mp.m_szTextColour);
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
		// A null reply leaves the picker empty and both buttons disabled.
		if(szIn != null)
		{
            szClientRows = App.mp.getReturnedRows(szIn);

			// Items are added in row order, so i is both the row index and the picker index.
			int i = 0;
			string szClient = "";
			if (Preferences.Default.ContainsKey("Client"))
			{
				szClient = Preferences.Default.Get("Client", "");
			}

            foreach (string[] szRow in szClientRows)
			{
				cbClients.Items.Add(szRow[0]);
				// The saved id is compared with column 1; if several rows match, the last one is
				// selected.
				if(szClient == szRow[1])
				{
					// Setting SelectedIndex fires cbClients_SelectedIndexChanged, which needs
					// szClientRows to be assigned first.
					cbClients.SelectedIndex = i;
				}
				i++;
            }

			// With no saved match, the first site is selected, which also triggers the detail
			// fetch.
			if ((cbClients.Items.Count > 0)&& (cbClients.SelectedIndex < 0))
			{
				cbClients.SelectedIndex = 0;
			}

			// a site must be chosen first, and there is none without sites
			btnContracts.IsEnabled = cbClients.SelectedIndex >= 0;
			btnReports.IsEnabled = cbClients.SelectedIndex >= 0;
        }

		return true;
	}

	private void Back_Tapped(System.Object sender, System.EventArgs e)
	{
		Navigation.PopAsync();
	}

	private void Contracts_Tapped(System.Object sender, System.EventArgs e)
	{
		// Indexing assumes a selection, which the button's enabled state guarantees.
		Navigation.PushAsync(new actions(szClientRows[cbClients.SelectedIndex][1], szClientRows[cbClients.SelectedIndex][0],m_bOffline));
    }

	private void Reports_Tapped(System.Object sender, System.EventArgs e)
	{
		// Differs from Required_Tapped only in passing 0 rather than 1.
		Navigation.PushAsync(new actionreport(szClientRows[cbClients.SelectedIndex][1], szClientRows[cbClients.SelectedIndex][0], 0));
	}

	private void Required_Tapped(System.Object sender, System.EventArgs e)
	{
        Navigation.PushAsync(new actionreport(szClientRows[cbClients.SelectedIndex][1], szClientRows[cbClients.SelectedIndex][0], 1));
    }

	public bool HandleGeneral(string szIn)
	{
        if (szIn != null)
        {
			// Cleared first, so the label stays empty when no row matches the selected id.
			lblNotes.Text = "";
            string[][] clients = App.mp.getReturnedRows(szIn);
            FormattedString spnList = new FormattedString();
            foreach (string[] client in clients)
            {
				// Column 0 is DOC_ID. The remaining columns print in query order, and blank ones
				// are skipped. For example, ["12","Oak House","Address","1 High St",""] gives bold
				// "Oak House", bold "Address", then "1 High St" at size 12.
				if (client[0] == szClientRows[cbClients.SelectedIndex][1])
                {
					for(int i=1;i< client.Length;i++)
                    {
						string szCol = client[i];
						if (szCol.Trim() != "")
						{
							Span spn = new Span();
							spn.TextColor = Colors.Black;
							if (i==1)
							{
								spn.FontAttributes = FontAttributes.Bold;
								spn.FontSize = 16;
							}
							else if((szCol.Trim() == "Address") || (szCol.Trim() == "Contact") || (szCol.Trim() == "Notes"))
							{
                                spn.FontAttributes = FontAttributes.Bold;
                                spn.FontSize = 16;
                            }
							else
							{
                                spn.FontAttributes = FontAttributes.None;
                                spn.FontSize = 12;
                            }
							spn.Text = szCol + "\r\n";
							spnList.Spans.Add(spn);
						}
					}                  
				}
            }
			lblNotes.FormattedText = spnList;
			// Makes the scroll view measure again for the new text height.
			myscroll.InvalidateMeasure();
        }
        return true;
	}

	private void cbClients_SelectedIndexChanged(System.Object sender, System.EventArgs e)
	{
		if((szClientRows != null)&& (szClientRows.Length > 0) && (cbClients.SelectedIndex>=0))
		{
            string szSQL = "select DOC_ID, CAREROOMSNAME, 'Address' as ITEM1, CAREROOMSContact1Address1, CAREROOMSContact1Address2, CAREROOMSContact1Town, CAREROOMSContact1County, CAREROOMSContact1Postcode, 'Contact' as ITEM2, CAREROOMSContact1Name, CAREROOMSContact1Telephone, CAREROOMSContact1Mobile, 'Notes' as ITEM3, CAREROOMSAllergy from template_1005 where CAREROOMSFORMERRESIDENT<>1 and DOC_ID>0 order by CAREROOMSNAME ";
			App.mp.CallServerFunctionRetry("GetSQLData?TID=1005&szSQL=" + App.Encrypt(szSQL), false, HandleGeneral, true, "TCMFullData", m_bOffline);
            // Saved so the next HandleReturn can restore this selection.
            Preferences.Default.Set("Client", szClientRows[cbClients.SelectedIndex][1]);
        }
	}
}
