/*
 * Builds a landing menu whose buttons open the other areas of the app. The constructor stores the
 * offline flag, creates the XAML controls, colours them from App.mp settings and shows or hides
 * each button from App.mp flags and the current user's SETID. Each click handler pushes a new page
 * onto the navigation stack and, for several pages, passes the stored offline flag on.
 */
using System;

namespace MaintenanceLog.Views;

public partial class mainscreen : ContentPage
{
    /// <summary>
    /// Static, so it is shared by every instance; constructing another mainscreen overwrites it,
    /// and the click handlers read whatever value it holds when the button is pressed.
    /// </summary>
    public static bool m_bOffline = false;

    public mainscreen(bool bOffline)
    {
        m_bOffline = bOffline;
        // BrandPage must come after InitializeComponent, because it sets properties on the named
        // controls that this call creates.
        InitializeComponent();

        BrandPage();

        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);

        // Each feature flag shows its button only when the string is exactly "1"; any other value,
        // including "0" or empty, hides it.
        if (App.mp.m_szMaintenance == "1") 
        {
            btnMaintenance.IsVisible = true;
        }
        else 
        {
            btnMaintenance.IsVisible = false;
        }

        if (App.mp.m_szInspect == "1")
        {
            btnInspections.IsVisible = true;
        }
        else
        {
            btnInspections.IsVisible = false;
        }

        if (App.mp.m_szEstimate == "1")
        {
            btnEstimations.IsVisible = true;
        }
        else
        {
            btnEstimations.IsVisible = false;
        }

        if (App.mp.m_szAction == "1")
        {
            btnActions.IsVisible = true;
        }
        else
        {
            btnActions.IsVisible = false;
        }
        // Rota, Authorise and Rota Report share one extra rule: a user whose SETID is "7" never
        // sees them, even when the feature flag is "1".
        if (App.mp.m_szRota == "1" && App.mp.currentUser.SETID != "7")
        {
            btnRota.IsVisible = true;
        }
        else
        {
            btnRota.IsVisible = false;
        }
        if (App.mp.m_szAuthorise == "1" && App.mp.currentUser.SETID != "7")
        {
            btnAuthorise.IsVisible = true;
        }
        else
        {
            btnAuthorise.IsVisible = false;
        }
        // This button and the Confirm Clockings button below depend only on the company name
        // matching this literal, not on a feature flag.
        if (App.mp.m_szName == "Evretor" && App.mp.currentUser.SETID != "7")
        {
            btnRotaReport.IsVisible = true;
        }
        else
        {
            btnRotaReport.IsVisible = false;
        }
        // Change Password needs all three conditions: a service version above 1030, online mode,
        // and the maintenance flag set to "0". For example, version 1031, online and maintenance
        // "1" still hides it.
        if (App.mp.Int32Parse(App.m_szServiceVer) > 1030 && m_bOffline == false)
        {
            if (App.mp.m_szMaintenance == "0")
            {
                btnChangePassword.IsVisible = true;
            }
            else
            {
                btnChangePassword.IsVisible = false;
            }
        }
        else
        {
            btnChangePassword.IsVisible = false;
        }
        if (App.mp.m_szName == "Evretor")
        {
            btnConfirmClockings.IsVisible = true;
        }
        else
        {
            btnConfirmClockings.IsVisible = false;
        }
    }

    /// <summary>
    /// Every button gets the same background colour and text colour from the settings strings.
    /// </summary>
    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnMaintenance.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnMaintenance.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnInspections.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnInspections.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnEstimations.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnEstimations.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnActions.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnActions.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnRota.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnRota.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnAuthorise.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnAuthorise.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnRotaReport.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnRotaReport.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnChangePassword.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnChangePassword.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnConfirmClockings.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnConfirmClockings.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }

    private void btnMaintenance_Clicked(object sender, EventArgs e)
	{
        Navigation.PushAsync(new main(m_bOffline));
    }

    private void btnChangePassword_Clicked(object sender, EventArgs e)
    {
        Navigation.PushAsync(new changepassword());
    }
    private void btnInspections_Clicked(object sender, EventArgs e)
    {
        Navigation.PushAsync(new inspectionpage(m_bOffline));
    }

    private void btnEstimations_Clicked(object sender, EventArgs e)
    {
        Navigation.PushAsync(new estimationpage(m_bOffline));
    }

    private void btnBack_Clicked(object sender, EventArgs e)
    {
        // Returns to the first page on the stack instead of popping only this page.
        Navigation.PopToRootAsync();
     }
    private void btnActions_Clicked(object sender, EventArgs e)
    {
        Navigation.PushAsync(new actionpage(m_bOffline));
    }

    private void btnRota_Clicked(object sender, EventArgs e)
    {
        // Rota, Authorise and Report all open the same rotaselect page, with the mode values 0, 1
        // and 2.
        Navigation.PushAsync(new rotaselect(0));
    }

    private void btnAuthorise_Clicked(object sender, EventArgs e)
    {
        Navigation.PushAsync(new rotaselect(1));
    }

    private void btnReport_Clicked(object sender, EventArgs e)
    {
        Navigation.PushAsync(new rotaselect(2));
    }

    /// <summary>
    /// Unlike the main and inspection pages, confirmdate and changepassword are built without the
    /// offline flag.
    /// </summary>
    private void btnConfirm_Clicked(object sender, EventArgs e)
    {
        Navigation.PushAsync(new confirmdate());
    }
}
