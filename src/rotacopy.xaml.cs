
/*
 * Copies a workgroup's rota from a fixed start date to an end date picked on this page, then shows
 * the server's reply. The constructor keeps the group id, name and start date and presets the
 * picker. OK sends these as encrypted XML, and the answer comes back through HandleReturn. Forward
 * instead hands the picked date to the shared rota display and closes the page.
 */
using System;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;


using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using System.Xml.XPath;
using System.Xml.Linq;

namespace MaintenanceLog.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class rotacopy : ContentPage
{
    /// <summary>
    /// Start of the copy range, sent as START and never changed after construction.
    /// </summary>
    private DateTime m_st;
    private string m_jobid = "";
    private string m_job = "";

    public rotacopy(string jobid, string job, DateTime st, DateTime nx)
    {
        InitializeComponent();

        m_job = job;
        m_jobid = jobid;

        m_st = st;

        BrandPage();

        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);

        lblWG.Text = "Workgroup: " + m_job;
        // The picker starts at nx, which is sent as END unless the user changes it.
        DateOccurred.Date = nx;
    }

    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;

        btnBack.BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szColour);
        btnBack.TextColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szTextColour);
        btnOK.BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szColour);
        btnOK.TextColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szTextColour);
        btnForward.BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szColour);
        btnForward.TextColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szTextColour);
    }

    private void btnBack_Clicked(object sender, EventArgs e)
    {
        Back();
    }

    private void btnForward_Clicked(object sender, EventArgs e)
    {
        // The shared display is moved and refreshed before the pop, so it already shows the picked
        // date when this page closes.
        rotadisplay.rd.m_dt = DateOccurred.Date.Value;
        rotadisplay.rd.Refresh();
        Navigation.PopAsync();
    }

    public void Back()
    {
        Navigation.PopAsync();
    }

    private void btnOK_Clicked(object sender, EventArgs e)
    {
        XDocument doc = new XDocument();

        XElement root = new XElement("ROTACOPY", "");
        doc.Add(root);

        XElement id = new XElement("GROUPID", m_jobid);
        root.Add(id);
        // Both dates go as zero-padded year-month-day with no time part.
        XElement st = new XElement("START", m_st.ToString("yyyy-MM-dd"));
        root.Add(st);
        XElement nx = new XElement("END", DateOccurred.Date.Value.ToString("yyyy-MM-dd"));
        root.Add(nx);

        // The whole XML text is encrypted and passed as the data query value.
        String u1 = "RotaCopyData?data=" + App.Encrypt(doc.ToString());
        App.mp.CallServerFunctionRetry(u1, false, HandleReturn, true, "", false);
    }
    public bool HandleReturn(string szIn)
    {
        if (szIn != null)
        {
            String szData = szIn;
            // 14 is the length of "</ROTAMESSAGE>", so the substring keeps the closing tag and
            // drops any trailing text before parsing.
            int nEnd = szData.IndexOf("</ROTAMESSAGE>");
            if (nEnd != -1)
            {
                szData = szData.Substring(0, nEnd + 14);
                XDocument doc = XDocument.Parse(szData);
                // The first descendant is the root element, and its text is shown only when it is
                // ROTAMESSAGE.
                XElement xe = doc.Descendants().ElementAt(0);

                if (xe.Name == "ROTAMESSAGE")
                {
                    lblInfo.Text = xe.Value;
                }
            }
        }

        // Returns true for every reply, including null or one without the tag.
        return true;
    }
}

[XamlCompilation(XamlCompilationOptions.Compile)]
public class Absence
{
    public String Name = "";
    public String ID = "";

    public Absence()
    {
    }
}
