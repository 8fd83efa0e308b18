/*
 * Password-change page: it colours its buttons from App.mp's branding, then on Save checks the old
 * password against the current user's, requires matching new entries that pass a strength test,
 * and sends the encrypted user ID and new password to the server. HandleReturn pops the page on
 * success or shows an alert.
 */
namespace MaintenanceLog.Views;

public partial class changepassword : ContentPage
{
	public changepassword()
	{
		InitializeComponent();
		// With the navigation bar and back button hidden, btnBack is how this page pops itself.
		NavigationPage.SetHasNavigationBar(this, false);
		NavigationPage.SetHasBackButton(this, false);
		BrandPage();
    }

    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }

    private void btnBack_Clicked(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }

    /// <summary>
    /// Needs at least 10 characters with an ASCII digit, uppercase and lowercase letter;
    /// "Abcdefghi1" passes, "abcdefghi1" fails for lacking uppercase.
    /// </summary>
    bool TestStrongPassword(string pass)
    {
        if (pass == null || pass.Length < 10)
            return false;
        bool digit = false;
        foreach (char c in pass)
        {
           if (c >= '0' && c <= '9') 
                digit = true;
        }
        if (!digit)
            return false;
        bool upper = false;
        foreach (char c in pass)
        {
            if (c >= 'A' && c <= 'Z')
                upper = true;
        }
        if (!upper)
            return false;
        bool lower = false;
        foreach (char c in pass)
        {
            if (c >= 'a' && c <= 'z')
                lower = true;
        }
        if (!lower)
            return false;
        return true;
    }

    private void btnSave_Clicked(object sender, EventArgs e)
    {
        //check code is correct
        if(!login.checkPassword(tbOld.Text, App.mp.currentUser.Password))
        {
            DisplayAlert("Password", "Current password is incorrect", "Close");
            return;
        }
        // Two null boxes compare equal here, so TestStrongPassword then rejects the null.
        if (tbNew.Text != tbRepeat.Text)
        {
            DisplayAlert("Password", "Passwords do not match", "Close");
            return;
        }
        if (!TestStrongPassword(tbNew.Text))
        {
            DisplayAlert("Password", "Password must include upper case, lower case, numbers and be greater than or equal to 10 characters", "Close");
            return;
        }
        // HandleReturn receives the server's reply.
        App.mp.CallServerFunctionRetry("ChangePassword?ID=" + App.Encrypt(App.mp.szUserID) +
            "&password=" + App.Encrypt(tbNew.Text),
            false, HandleReturn, true, "", false);
    }

    public bool HandleReturn(string szIn)
    {
        // A reply containing "OK" anywhere counts as success; null or any other reply shows the
        // alert, yet both paths return true.
        if (szIn != null && szIn.IndexOf("OK") >= 0)
        {
            Navigation.PopAsync();
            return true;
        }
        DisplayAlert("Communications", "There has been a communications problem", "Close");        
        return true;
    }
}
