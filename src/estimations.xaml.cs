
/*
 * Shows a picker of estimation cards fetched from the server, builds one grid of counter rows for
 * each item of the chosen card, and sends or queues the entered counts. The constructor requests
 * the card list. HandleReturn fills the picker and selects the stored or first card, and
 * cbEstimations_SelectedIndexChanged then requests that card's items. HandleGeneral parses the XML
 * reply into items and calls AddItemTable, which adds a grid only for items of the selected card.
 * Save_Tapped walks items and mainPanel's grids side by side, so it relies on mainPanel holding
 * exactly those grids in item order.
 */
namespace MaintenanceLog.Views;

public partial class estimations : ContentPage
{
    /// <summary>
    /// Sent as nID in every items and save request.
    /// </summary>
    string m_szID = "";
    /// <summary>
    /// Items of the latest HandleGeneral reply, for every card in it and in reply order, not just
    /// the selected card.
    /// </summary>
    List<insp> items = new List<insp>();
    bool m_bOffline = false;
    private class opts
    {
        public string description= "";
        public string id = "";
        public string multiplier= "";
        public string value= "";
    }
    private class insp
    {
        public List<opts> options;
        public string description = "";
        public string id = "";
        public string evalid = "";
    }
    /// <summary>
    /// Rows from the card-list reply, in picker order, so a picker index is also a row index;
    /// column 0 is the name shown and column 1 is the card reference.
    /// </summary>
    string[][] szEstimationsRows;
    public estimations(string szID, string szSite,bool bOffline)
    {
        m_bOffline = bOffline;

        InitializeComponent();
        // A red offline label marks the page as working offline; in that mode saves are queued
        // locally and DATE and NAME are ignored.
        if (bOffline)
        {
            lblOffline.BackgroundColor = Colors.Red;
        }
        else
        {
            lblOffline.BackgroundColor = Colors.White;
        }
        BrandPage();
        m_szID = szID;
        lblSite.Text = szSite;

        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);

		// HandleReturn receives the reply and fills the picker.
		App.mp.CallServerFunctionRetry("CMEstimations", false, HandleReturn, true, "TCMEstimations", m_bOffline);
	}
    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);

    }
    public bool HandleFail(FailData fd)
    {
        DisplayAlert("Communications Problem", "Server not found", "Close");
        return true;
    }
    /// <summary>
    /// Adds column 0 of every row to the picker and selects the row whose column 1 equals the
    /// stored "Estimation" preference. If several rows match, the last one wins; if none match, the
    /// first row is chosen. A null reply leaves the picker empty.
    /// </summary>
    public bool HandleReturn(string szIn)
    {
        if (szIn != null)
        {
            // Rows are stored before any index is selected, because selecting raises
            // SelectedIndexChanged, and that handler reads this array.
            szEstimationsRows = App.mp.getReturnedRows(szIn);
            int i = 0;
            string szEstimation = "";
            if (Preferences.Default.ContainsKey("Estimation"))
            {
                szEstimation =  Preferences.Default.Get("Estimation", "");
            }
            foreach( string [] row in  szEstimationsRows)
            {
                cbEstimations.Items.Add(row[0]);
                if (szEstimation == row[1])
                {
                    cbEstimations.SelectedIndex = i;
                }
                i++;
            }
            if (cbEstimations.Items.Count > 0 && cbEstimations.SelectedIndex < 0)
            {
                cbEstimations.SelectedIndex = 0;
            }

        }
        return true;
    }
    private void Back_Tapped(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }
    /// <summary>
    /// A reply starting with "OK" gives the success alert; any other reply of two or more
    /// characters gives the failure alert, and a null or shorter reply gives none.
    /// </summary>
    public bool HandleSave(string szIn)
    {
        if (szIn != null && szIn.Length >= 2)
        {
            if (szIn.Substring(0, 2) == "OK")
            {
                DisplayAlert("Estimation", "Estimation successfully downloaded", "Close");
            }
            else
            {
                DisplayAlert("Communications Problem", "Estimation download failed", "Close");
            }
        }
        // Whatever the reply, the selected card's items are requested again, so the grids are
        // rebuilt from the server's values.
        if (szEstimationsRows != null && szEstimationsRows.Length != 0 && cbEstimations.SelectedIndex >= 0)
        {
            App.mp.CallServerFunctionRetry("CMEstimationItems?nID=" + m_szID + "&nEvalID=" + szEstimationsRows[cbEstimations.SelectedIndex][1], false, HandleGeneral, true, "TCMEstimationItems" + szEstimationsRows[cbEstimations.SelectedIndex][1], m_bOffline);
        }
        return true;

    }
    private void Save_Tapped(object sender, EventArgs e)
    {
        // Quits unless the picker index points into the rows, because every later lookup indexes
        // szEstimationsRows with it.
        if (szEstimationsRows == null || cbEstimations.SelectedIndex < 0 || cbEstimations.SelectedIndex >= szEstimationsRows.Length)
        {
            return;
        }
        String szItems = "";
        int nGrid = 0; // the grid of this item: mainPanel holds one for each item of the selected card, in order
        // n counts every child of mainPanel, and nGrid counts only items of the selected card.
        // Only the nth child, where n equals nGrid, is read for an item, and AddItemTable adds
        // grids for those same items in the same order.
        foreach (insp itm in items)
        {
            int n = 0;
            foreach( IView v in mainPanel.Children)
            {
                View vc = (View)v;
                if (vc.GetType() == typeof(Grid) && itm.evalid == szEstimationsRows[cbEstimations.SelectedIndex][1] && n == nGrid)
                {
                    foreach( IView iv in ((Grid)vc).Children)
                    {
                        View vc1 = (View)iv;
                        if (vc1.GetType() == typeof(MyEntry))
                        {
                            MyEntry my = (MyEntry)vc1;
                            foreach (opts o in itm.options)
                            {
                                // The entry's myID is matched against this item's option ids,
                                // in this item's grid only, since option ids may repeat across items.
                                if (o.id == my.myID.ToString())
                                {
                                    // Appends one record per entry in the form item id, option id,
                                    // entry text. For example, item 5, option 12 and text 3 give
                                    // "5:::12:::3::: ;;;".
                                    szItems =szItems +  itm.id + ":::" + my.myID.ToString() + ":::" + my.Text + ":::" + " ;;;";
                                }
                            }
                        }
                    }
                }
                n++;
            }
            // nGrid must advance only for items that got a grid; otherwise later items would be
            // paired with the wrong grid.
            if (itm.evalid == szEstimationsRows[cbEstimations.SelectedIndex][1])
            {
                nGrid++;
            }

        }
        // Card name, staff name, timestamp and items pass through App.Encrypt, while nID and
        // CardRef go in plain form.
        String szSave = "CMSaveEstimate?nID=" + m_szID + "&CardName=" + App.Encrypt(szEstimationsRows[cbEstimations.SelectedIndex][0]) + "&CardRef=" + szEstimationsRows[cbEstimations.SelectedIndex][1] + "&StaffName=" + App.Encrypt(App.mp.m_szLastUser) + "&Date=" + App.Encrypt(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) + "&Items=" + App.Encrypt(szItems);
        if (m_bOffline)
        {
            // Offline saves build up in the "SaveEstimation" preference, separated by "%%%"; for
            // example, two saves A and B leave "A%%%B%%%".
            String szSaveAll = "";
            if (Preferences.Default.ContainsKey("SaveEstimation"))
            {
                szSaveAll = Preferences.Default.Get("SaveEstimation", "");
            }
            szSaveAll =szSaveAll + szSave+ "%%%";
            Preferences.Default.Set("SaveEstimation", szSaveAll);
            DisplayAlert("Estimation", "Off-line Estimation Saved", "OK");

        }
        else
        {
            // HandleSave reports the result and reloads the items.
            App.mp.CallServerFunctionRetry(szSave, false, HandleSave, true, null,m_bOffline);

        }
    }
    /// <summary>
    /// Requests items for the newly selected card and stores its reference, so HandleReturn
    /// reselects the same card next time the page opens.
    /// </summary>
    private void cbEstimations_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (szEstimationsRows != null && szEstimationsRows.Length != 0 && cbEstimations.SelectedIndex >= 0)
        {
            App.mp.CallServerFunctionRetry("CMEstimationItems?nID=" + m_szID + "&nEvalID=" + szEstimationsRows[cbEstimations.SelectedIndex][1], false, HandleGeneral, true, "TCMEstimationItems" + szEstimationsRows[cbEstimations.SelectedIndex][1], m_bOffline);
            Preferences.Default.Set("Estimation", szEstimationsRows[cbEstimations.SelectedIndex][1]);
        }
    }
    /// <summary>
    /// Requires a picker index inside szEstimationsRows. Items of other cards are skipped, so
    /// mainPanel gets one grid for each selected-card item, in reply order.
    /// </summary>
    void AddItemTable(insp itm)
    {
        if( itm.evalid != szEstimationsRows[cbEstimations.SelectedIndex][1])
        {
            return;
        }
        Grid grid1 = new Grid();
        grid1.Margin = 0;
        grid1.RowSpacing = 6;
        grid1.ColumnSpacing = 6;
        RowDefinition rd =new RowDefinition();
        grid1.RowDefinitions.Add(rd);

        ColumnDefinition cd1= new ColumnDefinition();
        // Column widths run 3:1:1:1, for the option label, minus, entry and plus.
        cd1.Width = new GridLength(3,GridUnitType.Star);
        grid1.ColumnDefinitions.Add(cd1);
        cd1 = new ColumnDefinition();
        cd1.Width = new GridLength(1, GridUnitType.Star);
        grid1.ColumnDefinitions.Add(cd1);
        cd1 = new ColumnDefinition();
        cd1.Width = new GridLength(1, GridUnitType.Star);
        grid1.ColumnDefinitions.Add(cd1);
        cd1 = new ColumnDefinition();
        cd1.Width = new GridLength(1, GridUnitType.Star);
        grid1.ColumnDefinitions.Add(cd1);
        Label lbl = new Label();
        lbl.VerticalTextAlignment = TextAlignment.Center;
        lbl.HorizontalTextAlignment = TextAlignment.Start;
        lbl.Text = itm.description;
        lbl.TextColor = Colors.Black;
        lbl.FontAttributes = FontAttributes.Bold;
        grid1.Children.Add(lbl);
        Grid.SetColumn(lbl, 0);
        Grid.SetRow(lbl, 0);
        {
            // Row 0 holds the item description, so options start at row 1, one row each.
            int r = 1;
            foreach (opts o in itm.options)
            {
                rd = new RowDefinition();
                grid1.RowDefinitions.Add(rd);
                MyEntry enter = new MyEntry();
                MyButton bminus = new MyButton();
                MyLabel lblOpt = new MyLabel();
                MyButton bplus = new MyButton();
                enter.TextColor= Colors.Black;
                enter.BackgroundColor = Colors.White;
                lblOpt.TextColor= Colors.Black;
                bminus.TextColor= Colors.Black;
                bplus.TextColor= Colors.Black;
                bminus.BackgroundColor= Colors.LightGray;
                bplus.BackgroundColor= Colors.LightGray;
                lblOpt.Text = o.description;
                // The value is run through Int32Parse and back to text, so the entry shows the
                // parsed number rather than the raw attribute.
                enter.Text = App.mp.Int32Parse(o.value).ToString();
                bminus.Text = "-";
                bplus.Text = "+";
                bminus.Clicked += Minus_Clicked;
                bplus.Clicked += Plus_Clicked;
                grid1.Children.Add(lblOpt);
                Grid.SetColumn(lblOpt, 0);
                Grid.SetRow(lblOpt, r);
                grid1.Children.Add(bminus);
                Grid.SetColumn(bminus, 1);
                Grid.SetRow(bminus, r);
                grid1.Children.Add(enter);
                Grid.SetColumn(enter, 2);
                Grid.SetRow(enter, r);
                grid1.Children.Add(bplus);
                Grid.SetColumn(bplus, 3);
                Grid.SetRow(bplus, r);
                // All four controls of a row carry the parsed option id; the plus and minus
                // handlers and Save_Tapped use it to find the row's entry.
                lblOpt.myID = App.mp.Int32Parse(o.id);
                enter.myID =App.mp.Int32Parse(o.id);
                bminus.myID =App.mp.Int32Parse(o.id);
                bplus.myID =App.mp.Int32Parse(o.id);
                r++;
            }

        }
        mainPanel.Children.Add(grid1);
        myscroll.InvalidateMeasure();
    }
    /// <summary>
    /// Finds the grid that is the button's parent, then the first entry in that grid with the
    /// button's myID, and adds one to its parsed number. Searching only the parent grid keeps equal
    /// option ids in other items' grids untouched.
    /// </summary>
    private void Plus_Clicked(object sender, EventArgs e)
    {
        MyButton my = (MyButton)sender;
        foreach (IView v in mainPanel.Children)
        {
            View vc = (View)v;
            if (vc.GetType() == typeof(Grid))
            {
                Grid g = (Grid)vc;
                if(my.Parent == g)
                {
                    foreach( IView vi in g.Children)
                    {
                        View vc1 = (View)vi;
                        if (vc1.GetType() == typeof(MyEntry))
                        {
                            MyEntry my2 = (MyEntry)vc1;
                            if (my2.myID == my.myID)
                            {
                                int n=App.mp.Int32Parse(my2.Text);
                                n=n+1;
                                my2.Text = n.ToString();
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Works like Plus_Clicked but subtracts one and never goes below zero; for example, "0"
    /// becomes -1 and is clamped back to "0".
    /// </summary>
    private void Minus_Clicked(object sender, EventArgs e)
    {
        MyButton my = (MyButton)sender;
        foreach (IView v in mainPanel.Children)
        {
            View vc = (View)v;
            if (vc.GetType() == typeof(Grid))
            {
                Grid g = (Grid)vc;
                if(my.Parent == g)
                {
                    foreach (IView vi in g.Children)
                    {
                        View vc1 = (View)vi;
                        if (vc1.GetType() == typeof(MyEntry))
                        {
                            MyEntry my2 = (MyEntry)vc1;
                            if (my2.myID == my.myID)
                            {
                                int n=App.mp.Int32Parse(my2.Text);
                                n=n-1;
                                if (n<0)
                                {
                                    n=0;
                                }
                                my2.Text=n.ToString();
                                break;    
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A non-null reply always clears mainPanel, even if it holds no "&lt;/ITEMS&gt;"; in that case
    /// no grids or last-edit text follow.
    /// </summary>
    public bool HandleGeneral(String szIn)
    {
        if (szIn != null )
        {
            mainPanel.Children.Clear();
            int nLen = szIn.IndexOf("</ITEMS>");
            if(nLen != -1)
            {
                // Keeps the text up to and including the eight characters of "</ITEMS>", dropping
                // anything after it, so XDocument.Parse sees one root element; malformed XML
                // before that point makes Parse throw.
                szIn = szIn.Substring(0, nLen + 8);
                var doc = System.Xml.Linq.XDocument.Parse(szIn);
                // The first descendant of the document is its root element, and its Descendants
                // include nested elements at every depth, not only its children.
                IEnumerable<System.Xml.Linq.XElement> elements = doc.Descendants().ElementAt(0).Descendants();

                // The list is replaced, not appended to, so Save_Tapped only sees items of this
                // reply.
                items = new List<insp>();
                String szActivity = "";
                String szName = "";
                foreach (var item in elements)
                {
                    // Offline, DATE and NAME are not read and the label shows empty values.
                    if (!m_bOffline)
                    {
                        if (item.Name == "DATE")
                        {
                            szActivity = item.Value;
                        }
                        if (item.Name == "NAME")
                        {
                            szName = item.Value;
                        }
                    }
                    if (item.Name == "ITEM")
                    {
                        insp ins = new insp();
                        ins.options = new List<opts>();
                        items.Add(ins);
                        foreach (System.Xml.Linq.XAttribute at in item.Attributes())
                        {
                            if (at.Name == "DESCRIPTION")
                            {
                                ins.description = at.Value;
                            }
                            if (at.Name == "ID")
                            {
                                ins.id = at.Value;
                            }
                            if (at.Name == "EVALID")
                            {
                                ins.evalid = at.Value;
                            }
                        }
                        // Every OPTION under any OPTIONS element of the item is collected, in
                        // document order.
                        foreach (System.Xml.Linq.XElement l in item.Descendants())
                        {
                            if (l.Name == "OPTIONS")
                            {
                                foreach (System.Xml.Linq.XElement a in l.Descendants())
                                {
                                    if (a.Name == "OPTION")
                                    {
                                        opts o = new opts();
                                        foreach (System.Xml.Linq.XAttribute at in a.Attributes())
                                        {
                                            if (at.Name == "DESCRIPTION")
                                            {
                                                o.description = at.Value;
                                            }
                                            if (at.Name == "MULTIPLIER")
                                            {
                                                o.multiplier = at.Value;
                                            }
                                            if (at.Name == "OPTIONID")
                                            {
                                                o.id = at.Value;
                                            }
                                            if (at.Name == "VALUE")
                                            {
                                                o.value = at.Value;
                                            }
                                        }
                                        ins.options.Add(o);
                                    }
                                }
                            }
                        }
                        // Each item joins items whatever its card, but AddItemTable draws only
                        // those of the selected card.
                        AddItemTable(ins);
                    }
                }
                // Reflects the last DATE and NAME seen in the reply, since later elements
                // overwrite earlier ones.
                lblLastEdit.Text = "Last Edited by " + szName + " at " + szActivity;

            }
        }
        return true;

    }

}
