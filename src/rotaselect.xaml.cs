/*
 * Lets the user choose rota settings (period, display, sort, site, job function, shift and a date)
 * and then opens a display, authorisation or report page depending on the authorise mode. On
 * construction it replays rota commands queued under "AddRota", restores earlier choices from
 * Preferences, and requests RotaSelectData from the server. HandleReturn fills the site, job and
 * shift pickers from the XML reply, along with id lists that run alongside them. btnOK_Clicked
 * saves the chosen indexes and uses them to look up the matching ids, so each id list must stay
 * aligned with its picker's items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;

namespace MaintenanceLog.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class rotaselect : ContentPage
{
    private int m_nAuthorise;
    /// <summary>
    /// Filled in step with cbJob items, so jobid[i] is the id of the job shown at cbJob index i.
    /// </summary>
    public List<string> jobid = new List<string>();
    /// <summary>
    /// Filled when a SITEID attribute is seen, separately from SITENAME, so it lines up with cbSite
    /// only while each SITE element carries both attributes.
    /// </summary>
    public List<string> siteid = new List<string>();
    /// <summary>
    /// Offset by one from cbShift because cbShift index 0 is a placeholder, so picker index n maps
    /// to shiftid[n-1].
    /// </summary>
    public List<string> shiftid = new List<string>();

	public rotaselect(int authorise)
	{
		InitializeComponent();

        if((Preferences.Default.ContainsKey("AddRota")) && Preferences.Default.Get<string>("AddRota", "") != "") {
            string saveString = Preferences.Default.Get<string>("AddRota", "");
            int delimeter2 = 0;
            int oldDelimeter2 = 0;
            List<string> commands = new List<string>();
            // Each command must end with ";;;", and any text after the last delimiter is dropped.
            // For example, "A;;;B;;;" yields A and B, while "A;;;B" yields only A.
            while ((delimeter2 = saveString.IndexOf(";;;", oldDelimeter2)) != -1)
            {
                commands.Add(saveString.Substring(oldDelimeter2, delimeter2 - oldDelimeter2));
                oldDelimeter2 = delimeter2+3;
            }
            // The queue is emptied before the commands are sent; a send that fails again is queued
            // again by CallServerFunctionRetry.
            Preferences.Default.Set("AddRota", "");
            foreach (string command in commands)
            {
                // Each replayed command is answered by HandleSave, which ignores the reply.
                App.mp.CallServerFunctionRetry(command, false, HandleSave, true, null);
            }
        }

        m_nAuthorise = authorise;
        
        BrandPage();
        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);
        
        cbPeriod.Items.Add("Daily");
        cbPeriod.Items.Add("Weekly");
        cbPeriod.SelectedIndex = 0;
        if (Preferences.Default.ContainsKey("Period"))
        {
            // Restores the period index saved by btnOK_Clicked. The same pattern follows for
            // display and sort.
            cbPeriod.SelectedIndex = App.mp.Int32Parse(Preferences.Default.Get<string>("Period", ""));
        }

        cbDisp.Items.Add("All Employees");
        cbDisp.Items.Add("Available Employees");
        cbDisp.SelectedIndex = 0;
        if (Preferences.Default.ContainsKey("Disp"))
        {
            cbDisp.SelectedIndex = App.mp.Int32Parse(Preferences.Default.Get<string>("Disp", ""));
        }

        cbSort.Items.Add("Employee");
        cbSort.Items.Add("Site");
        cbSort.SelectedIndex = 0;
        if (Preferences.Default.ContainsKey("Sort"))
        {
            cbSort.SelectedIndex = App.mp.Int32Parse(Preferences.Default.Get<string>("Sort", ""));
        }

        // The reply arrives in HandleReturn, which fills the site, job and shift pickers and their
        // id lists.
        App.mp.CallServerFunctionRetry("RotaSelectData?Data=" + App.Encrypt(App.mp.szLogID), false, HandleReturn, true, "");

		// Mode 1 (authorise) fixes site and shift. Mode 2 (report) also locks display, job and
		// sort, leaving only the period and date editable.
		if(m_nAuthorise == 1)
		{
			cbSite.IsEnabled = false;
			cbShift.IsEnabled = false;
		}
		if(m_nAuthorise == 2)
		{
			cbSite.IsEnabled = false;
			cbShift.IsEnabled = false;
			cbDisp.IsEnabled = false;
			cbJob.IsEnabled = false;
			cbSort.IsEnabled = false;
		}
	}
	
	/// <summary>
	/// Reports success whatever the server returns.
	/// </summary>
	public bool HandleSave(string szIn)
	{
		return true;
	}

	public void BrandPage()
	{
		// Branding values come from App.mp, and the colours are hex strings parsed by
		// Color.FromHex.
		lblCompany.Text = App.mp.m_szName;
		btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
		btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
		btnOK.BackgroundColor = Color.FromHex(App.mp.m_szColour);
		btnOK.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }

	public bool HandleReturn(string szIn)
	{
		// Saved indexes default to 0 when no choice has been stored, so the first matching item is
		// then selected.
		int nRotaSite = 0;
        if (Preferences.Default.ContainsKey("RotaSite"))
        {
			nRotaSite = App.mp.Int32Parse(Preferences.Default.Get<string>("RotaSite", ""));
        }
        int nRotaJob = 0;
        if (Preferences.Default.ContainsKey("RotaJob"))
        {
            nRotaJob = App.mp.Int32Parse(Preferences.Default.Get<string>("RotaJob", ""));
        }
        int nRotaShift = 0;
        if (Preferences.Default.ContainsKey("RotaShift"))
        {
            nRotaShift = App.mp.Int32Parse(Preferences.Default.Get<string>("RotaShift", ""));
        }

        if (szIn != null)
        {
            string szReturn = szIn;
            int nPos = szReturn.IndexOf("</ROTASELECT>");
            if (nPos != -1)
            {
                // 13 is the length of "</ROTASELECT>", so the closing tag is kept and anything
                // after it is cut off before parsing.
                szReturn = szReturn.Substring(0, nPos + 13);

                XDocument xmlFile = XDocument.Parse(szReturn);
                XElement xEle = xmlFile.Descendants().ElementAt(0);
                // Descendants walks every depth below the root, so the section elements are found
                // even when nested.
                foreach (XElement child in xEle.Descendants())
                {
                    if (child.Name == "JOBFUNCTIONS")
                    {
						int nCount = 0;
                        foreach (XElement childEle in child.Descendants())
                        {
                            if (childEle.Name == "JOBFUNCTION")
                            {
								string szJobName = "";
								string szJobId = "";
                                foreach (XAttribute Attr in childEle.Attributes())
                                {
                                    if (Attr.Name == "JOBFUNCTIONNAME")
                                    {
                                        szJobName = Attr.Value;
                                    }
                                    else if (Attr.Name == "JOBFUNCTIONID")
                                    {
                                        szJobId = Attr.Value;
                                    }
                                }

                                // Check the job function are allowed for this user.
								foreach(var currentJob in App.mp.currentUser.JF)
								{
									if(currentJob.Name == szJobName)
									{
										cbJob.Items.Add(szJobName);
										// If RotaJob was saved as 2, the third allowed job is
										// selected once it is added.
										if(nRotaJob == nCount)
										{
											cbJob.SelectedIndex = nCount;
										}
										jobid.Add(szJobId);
										nCount = nCount + 1;
                                    }
								}
							}
						}
                    }

                    if (child.Name == "SITES")
                    {
						int nCount = 0;
						foreach (XElement childEle in child.Descendants())
						{
							if (childEle.Name == "SITE")
							{
                                foreach (XAttribute Attr in childEle.Attributes())
                                {
                                    if (Attr.Name == "SITENAME")
                                    {
                                        cbSite.Items.Add(Attr.Value);
                                        // The selection check runs when SITENAME is read, but
                                        // nCount counts every SITE element, including one without
                                        // a SITENAME.
                                        if(nRotaSite == nCount)
                                        {
                                            cbSite.SelectedIndex = nCount;
                                        }
                                    }
                                    else if (Attr.Name == "SITEID")
                                    {
                                        siteid.Add(Attr.Value);
                                    }
                                }
                                nCount = nCount + 1;
                            }
						}
					}

					if(child.Name == "SHIFTS")
					{
						// The shift selection always restarts at this placeholder, whatever was
						// chosen before.
						cbShift.Items.Add("<Select a shift>");
						cbShift.SelectedIndex = 0;
						
						int nCount = 0;
						foreach (XElement childEle in child.Descendants())
						{
							if (childEle.Name == "SHIFT")
							{
                                foreach (XAttribute Attr in childEle.Attributes())
                                {
                                    if (Attr.Name == "SHIFTNAME")
                                    {
                                        cbShift.Items.Add(Attr.Value);
                                    }
                                    else if (Attr.Name == "SHIFTID")
                                    {
                                        shiftid.Add(Attr.Value);
                                    }
                                }
                                nCount = nCount + 1;
                            }
						}
					}
				}
			}
		}
        return true;
	}
	
    void btnBack_Clicked(object sender, System.EventArgs e)
	{
		Back();
	}

	public void Back()
	{
		Navigation.PopAsync();
    }

	void btnOK_Clicked(object sender, System.EventArgs e)
	{
		// Indexes are stored before validation, so choices are remembered even when the shift
		// check below fails. A site index of -1 is stored as well, and HandleReturn then matches
		// no site.
		Preferences.Default.Set("Period", cbPeriod.SelectedIndex.ToString());
		Preferences.Default.Set("Disp", cbDisp.SelectedIndex.ToString());
		Preferences.Default.Set("Sort", cbSort.SelectedIndex.ToString());
        Preferences.Default.Set("RotaSite", cbSite.SelectedIndex.ToString());
        Preferences.Default.Set("RotaJob", cbJob.SelectedIndex.ToString());
        Preferences.Default.Set("RotaShift", cbShift.SelectedIndex.ToString());

        // A page with no site chosen falls back to the first site so the lookups below have a
        // valid index.
        if (cbSite.SelectedIndex == -1)
        {
            cbSite.SelectedIndex = 0;
        }

        if(m_nAuthorise == 0)
		{
			// In mode 0 a real shift is required, and index 0 is the placeholder.
			if (cbShift.SelectedIndex == 0)
			{
				DisplayAlert("Shift", "Please select a shift", "Close");
			}
			else
			{
				// cbShift.SelectedIndex-1 undoes the placeholder offset: picker index 3 reads
				// shiftid[2].
				Navigation.PushAsync(new rotadisplay(cbSite.Items[cbSite.SelectedIndex], cbJob.Items[cbJob.SelectedIndex], siteid[cbSite.SelectedIndex], shiftid[cbShift.SelectedIndex-1], jobid[cbJob.SelectedIndex], cbPeriod.Items[cbPeriod.SelectedIndex], cbDisp.Items[cbDisp.SelectedIndex], DateOccurred.Date.Value, this, cbSort.SelectedIndex));
			}
		}
		else if(m_nAuthorise == 1)
		{
			// The authorise page is given "0" as its shift id because the shift picker is disabled
			// in this mode.
			Navigation.PushAsync(new rotaauthorise(cbSite.Items[cbSite.SelectedIndex], cbJob.Items[cbJob.SelectedIndex], siteid[cbSite.SelectedIndex], "0", jobid[cbJob.SelectedIndex], cbPeriod.Items[cbPeriod.SelectedIndex], cbDisp.Items[cbDisp.SelectedIndex], DateOccurred.Date.Value, this, cbSort.SelectedIndex));
		}
        else
        {
            // Joins every allowed job id with commas, for example ["4","7"] becomes "4,7". If
            // there are no jobs, an empty string is passed.
            string jobs = "";
            foreach (string Job in jobid)
            {
                if(jobs == "")
                {
                    jobs = jobs + Job;
                }
                else
                {
                    jobs = jobs + "," + Job;
                }
            }
            Navigation.PushAsync(new rotareport(DateOccurred.Date.Value, jobs, this));
        }
    }
}
