/*
 * Requests a report from the server and draws each table in its HTML reply as a grid of labels, or
 * of images in one column. The constructor stores the client ID and a mode, and the mode is read
 * later: in mode 0 Create_Tapped sends a dated action-report request, while any other value sends
 * an actions-required request without dates. HandleReturn is the callback for both requests. It
 * cuts the reply after the closing body tag, parses it as XML and rebuilds mainPanel with one Grid
 * per table element.
 */
using System.Xml.Linq;

namespace MaintenanceLog.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class actionreport : ContentPage
{
    string m_szID = "";
    /// <summary>
    /// 0 selects the dated action report with images in the fifth cell; any other value selects the
    /// actions-required request, though only 1 hides the date pickers and turns overdue entries
    /// red.
    /// </summary>
    int m_mode = 0;

    public actionreport(string szID, string szSite, int mode)
	{
		InitializeComponent();

        m_szID = szID;
        m_mode = mode;

        lblSite.Text = szSite;

        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);

        BrandPage();

        // The default range is seven days ending today: if today is day 10 of a month, From is day
        // 4.
        DateFrom.Date = DateTime.Now.Date.AddDays(-6);
        DateTo.Date = DateTime.Now.Date;

        // The actions-required request sends no dates, so the pickers and their labels are hidden.
        if (m_mode == 1)
        {
            lblFrom.IsVisible = false;
            lblTo.IsVisible = false;
            DateFrom.IsVisible = false;
            DateTo.IsVisible = false;
        }
    }

    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;

        btnCreate.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnCreate.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }

    /// <summary>
    /// The contents of fd are not read, so every failure shows the same alert.
    /// </summary>
    public bool HandleFail(FailData fd)
    {
        DisplayAlert("Communications Problem", "Server not found", "Close");
        return true;
    }

    public bool HandleReturn(string szIn)
    {
        if (szIn != null)
        {
            string szParse = szIn;

            // Everything after the body close is dropped, and the +7 keeps the seven characters of
            // the tag itself. A reply with no such tag leaves the previous report on screen.
            int i = szParse.IndexOf("</body>");

            if (i != -1)
            {
                szParse = szParse.Substring(0, i + 7);

                var df = XDocument.Parse(szParse);
                // The first descendant of the document is its root element. Its descendants are
                // elements at every depth, so tables nested anywhere under the root are found.
                var descendants = df.Descendants().ElementAt(0).Descendants();

                mainPanel.Children.Clear();

                foreach (var node in descendants)
                {
                    if (node.Name == "table")
                    {
                        Grid t = new Grid();
                        t.BackgroundColor = Colors.White;
                        t.Margin = new Thickness(0, 0, 0, 0);
                        t.ColumnSpacing = 0;
                        // Row numbers start again in each table, whose first tr builds its columns.
                        int rownum = 0;

                        foreach (var n in node.Descendants())
                        {
                            if (n.Name == "tr")
                            {
                                RowDefinition rd = new RowDefinition();
                                rd.Height = new GridLength(1, GridUnitType.Star);
                                t.RowDefinitions.Add(rd);

                                int colnum = 0;

                                foreach (var c in n.Descendants())
                                {
                                    if (c.Name == "td")
                                    {
                                        // The first row of each table adds one auto-width column
                                        // per cell and no views, so header text is never shown,
                                        // though its row is still reserved.
                                        if (rownum == 0)
                                        {
                                            ColumnDefinition cd = new ColumnDefinition();
                                            cd.Width = new GridLength(1, GridUnitType.Auto);
                                            t.ColumnDefinitions.Add(cd);
                                        }
                                        else
                                        {
                                            // In mode 0 the fifth cell's text goes to
                                            // getReturnedRows. The first field of each returned
                                            // row is decoded as base64 into a 100-unit-tall image,
                                            // and the images are stacked vertically in that cell.
                                            if (colnum == 4 && m_mode==0)
                                            {
                                                StackLayout zz = new StackLayout();
                                                zz.Orientation = StackOrientation.Vertical;
                                                zz.VerticalOptions = LayoutOptions.StartAndExpand;

                                                var imageRows = App.mp.getReturnedRows(c.Value);

                                                foreach (string[] v in imageRows)
                                                {
                                                    string szIcon64 = v[0];
                                                    // Text that is not valid base64 throws
                                                    // FormatException here, out of HandleReturn.
                                                    byte[] imageAsBytes = Convert.FromBase64String(szIcon64);

                                                    Image im= new Image();
                                                    // The factory returns a new stream over the captured
                                                    // bytes each time the source is loaded.
                                                    im.Source = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
                                                    im.HeightRequest = 100;
                                                    zz.Children.Add(im);
                                                }

                                                t.Children.Add(zz);

                                                Grid.SetColumn(zz, colnum);
                                                Grid.SetRow(zz, rownum);
                                            }
                                            else
                                            {
                                                Label L = new Label();
                                                L.TextColor = Colors.Black;
                                                L.VerticalTextAlignment = TextAlignment.Center;
                                                L.HorizontalTextAlignment = TextAlignment.Start;
                                                L.Text = c.Value;

                                                // The comparison is ordinal and case-sensitive, so a
                                                // fourth cell starting with "overdue" stays black.
                                                if(colnum == 3 && m_mode == 1 && c.Value.StartsWith("Overdue", StringComparison.Ordinal))
                                                    L.TextColor = Colors.Red;
                                                else
                                                    L.TextColor = Colors.Black;

                                                t.Children.Add(L);

                                                Grid.SetColumn(L, colnum);
                                                Grid.SetRow(L, rownum);
                                            }
                                            
                                        }

                                        colnum++;
                                    }
                                }

                                rownum++;
                            }
                        }

                        mainPanel.Children.Add(t);
                        // Remeasuring lets the scroll view take in the height of the grid just
                        // added.
                        myscroll.InvalidateMeasure();
                    }
                }
            }

        }

        return true;
    }


    private string GetHtmlShell()
    {
        return "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\"><html xmlns=\"http://www.w3.org/1999/xhtml\" ><head>"
+
                "    <title>Timesheet Report</title></head></html>";
    }

    void Back_Tapped(object sender, EventArgs e)
    {
        // Pops this page off the navigation stack.
        Navigation.PopAsync();
    }

    void Create_Tapped(object sender, EventArgs e)
    {
        // Each parameter is encrypted on its own before it joins the query string, and the reply
        // in either mode goes to HandleReturn.
        if(m_mode==0)
            App.mp.CallServerFunctionRetry("GetActionReport?dateFrom=" + App.Encrypt(DateFrom.Date.Value.ToString("yyyy-MM-dd HH:mm:ss")) + 
                                            "&dateTo=" + App.Encrypt(DateTo.Date.Value.ToString("yyyy-MM-dd HH:mm:ss"))+
                                            "&clientID=" + App.Encrypt(m_szID), false, this.HandleReturn, true, null, false);
        else
            App.mp.CallServerFunctionRetry("GetActionRequired?clientID=" + App.Encrypt(m_szID), false, this.HandleReturn, true, null, false);
    }
}
