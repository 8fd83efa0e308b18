/*
 * A page for setting the unit. It shows App.mp.m_szUnit, and Save trims the entry, stores it in
 * App.mp and in Preferences under "Unit", creates the unique identifier if App.m_szUnique is still
 * empty, and closes the page.
 */
namespace MaintenanceLog.Views;

public partial class staffid : ContentPage
{
    public staffid(home hm)
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);
        BrandPage();
        tbUnit.Text = App.mp.m_szUnit;
    }

    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }

    private void btnSave_Clicked(object sender, EventArgs e)
    {
        App.mp.m_szUnit = tbUnit.Text.Trim();
        Preferences.Default.Set("Unit", App.mp.m_szUnit);
        // The identifier is created only on a save made while none exists yet, so later saves keep
        // the same one.
        if (App.m_szUnique == "")
        {
            App.mp.CreateUniqueIdentifier();
        }
        Navigation.PopAsync();
    }

    private void btnBack_Clicked(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }
}
