/*
 * Requests a report for one date and workgroup from the server and shows the returned HTML in a
 * web view. Create_Tapped builds a query of encrypted values and passes HandleReturn as the
 * callback, which trims the reply and places it in the view. Back_Tapped pops the page and then
 * calls Back on the parent selector.
 */
namespace MaintenanceLog.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class rotareport : ContentPage
{
    DateTime m_dt;
    string m_workgroup = "";
    rotaselect m_parent = null;

    public rotareport(DateTime dt, string workgroup, rotaselect parent)
    {
        InitializeComponent();
        m_dt = dt;
        m_workgroup = workgroup;
        m_parent = parent;
        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);
        BrandPage();
    }
    public void BrandPage()
    {
        /* PAGE COLOUR */
        this.lblCompany.Text = App.mp.m_szName;
        // Button colours come from hex strings held in App.mp, so a malformed value fails here at
        // page construction.
        this.btnCreate.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        this.btnCreate.TextColor = Color.FromHex(App.mp.m_szTextColour);
        this.btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        this.btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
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
            string html = szIn;
            int end = html.IndexOf("</html>");
            // A null reply, or one with no closing html tag, leaves the web view unchanged.
            if (end != -1)
            {
                // Adding 7 keeps the tag itself: with end at 120 the length is 127, and anything
                // after the tag is dropped.
                html = html.Substring(0, end + 7);
                var htmlWebViewSource = new HtmlWebViewSource();
                htmlWebViewSource.Html = html;
                webReport.Source = htmlWebViewSource;
                // The view fills the height left in topLayout once Main's height is taken away.
                webReport.HeightRequest = topLayout.Height - Main.Height;
            }
        }
        return true;
    }
    string GetHtmlShell()
    {
        return "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">" +
   "<html xmlns=\"http://www.w3.org/1999/xhtml\" >" +
"<head>" +
"    <title>Timesheet Report</title>" +
"</head>" +
"</html>";
    }
    private void Back_Tapped(object sender, EventArgs e)
    {
        Navigation.PopAsync();
        m_parent.Back();
    }

    private void Create_Tapped(object sender, EventArgs e)
    {
        // The time is fixed at midnight, so only the chosen day is sent, and each value is
        // encrypted on its own before being joined into the query.
        string sz = @"GetEvretorDLAReport?dt=" + App.Encrypt(m_dt.ToString("yyyy-MM-dd 00:00:00")) +
           @"&wg=" + App.Encrypt(m_workgroup) +
           @"&user=" + App.Encrypt(App.mp.m_szLastUser);
        App.mp.CallServerFunctionRetry(sz, false, HandleReturn, true, null, false);
    }
}
