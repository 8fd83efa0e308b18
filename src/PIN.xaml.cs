/*
 * A settings page guarded by a PIN. The first OK press compares the typed PIN with App.mp.m_szPIN.
 * A match hides the PIN entry, shows the server and project fields filled from App.mp, and
 * relabels OK as Save. The next press writes both values into App.mp and Preferences and closes
 * the page. Both buttons take their colours from App.mp's branding.
 */
namespace MaintenanceLog.Views;

public partial class PIN : ContentPage
{
    /// <summary>
    /// Switches OK from checking the PIN to saving; nothing resets it, so the page stays unlocked
    /// until it is closed.
    /// </summary>
    bool m_bUnlocked = false;

    public PIN()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);
        BrandPage();
    }

    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        btnOK.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnOK.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }

    private void btnOK_Clicked(object sender, EventArgs e)
    {
        if (m_bUnlocked)
        {
            App.mp.m_szServer = tbServer.Text.Trim();
            App.mp.m_nProject = App.mp.Int32Parse(tbProject.Text);
            Preferences.Default.Set<string>("IPAddress", App.mp.m_szServer);
            // The project number is stored as its decimal string under "Project", next to the
            // server under "IPAddress".
            Preferences.Default.Set<string>("Project", App.mp.m_nProject.ToString());
            Navigation.PopAsync();
        }
        else if (tbPIN.Text == App.mp.m_szPIN)
        {
            m_bUnlocked = true;
            lblPIN.IsVisible = false;
            tbPIN.IsVisible = false;
            tbServer.Text = App.mp.m_szServer;
            tbProject.Text = App.mp.m_nProject.ToString();
            lblServer.IsVisible = true;
            tbServer.IsVisible = true;
            lblProject.IsVisible = true;
            tbProject.IsVisible = true;
            btnOK.Text = "Save";
        }
        else
        {
            // A wrong PIN leaves the page locked with its fields hidden, so the user can type it
            // again.
            DisplayAlert("Settings", "The PIN is not correct", "Close");
        }
    }

    private void btnBack_Clicked(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }
}
