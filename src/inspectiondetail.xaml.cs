/*
 * Loads an inspection's items from the server as XML, shows one row per item of the current
 * inspection, and turns the entered answers into a save request. The constructor starts the fetch
 * with HandleGeneral as its callback. HandleGeneral rebuilds both the items list and mainPanel,
 * and gives each row's controls the item's myID. Save later walks mainPanel, matching controls
 * back to items through that shared myID. When m_nClosed is 1 the page is read-only, and when
 * offline the save request is queued in preferences instead of being passed to the server call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;

namespace MaintenanceLog.Views;


[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class inspectiondetail : ContentPage

{

    /// <summary>
    /// One picker choice: the text shown in the picker and the id that Save writes back for it.
    /// </summary>
    private class opts
    {
        public string description = "";
        public string id = "";
    }

    /// <summary>
    /// One parsed ITEM element; myID links it to its on-screen controls and evalid decides whether
    /// it is shown and saved.
    /// </summary>
    private class insp
    {
        public List<opts> options;
        public int myID;
        public string description = "";
        public string lastOption = "";
        public string dropDown = "";
        public string value = "";
        public string selectedOption = "";
        public string id = "";
        public string evalid = "";
    }

    private bool m_bOffline;
    /// <summary>
    /// A value of 1 marks the inspection closed and disables every input on the page.
    /// </summary>
    private int m_nClosed;
    private inspections m_insp;
    private string m_szInspection = "";
    private string m_szInspectionID = "";
    private string m_szID = "";
    private string m_szSaveID = "";
    /// <summary>
    /// Filled by HandleGeneral and read by Save, so a save before the items arrive sends an empty
    /// EvalItems value.
    /// </summary>
    private List<insp> items = new List<insp>();

    public inspectiondetail(string szID, string szSite, string szInspection, string szInspectionID, string szSaveID, Boolean bOffline, inspections insp, int nClosed)
    {
		m_bOffline = bOffline;
		m_szInspection = szInspection;
		m_szInspectionID = szInspectionID;
		m_szSaveID = szSaveID;
		m_insp = insp;
		InitializeComponent();

        if (bOffline)
            lblOffline.BackgroundColor = Colors.Red;
        else
            lblOffline.BackgroundColor = Colors.White;

        BrandPage();

        m_szID = szID;
        lblSite.Text = szSite;
        
        m_nClosed = nClosed;

        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);

        // Disabling both buttons means Save cannot be reached on a closed inspection.
        if (m_nClosed == 1)
        {
            btnClose.IsEnabled = false;
            btnSave.IsEnabled = false;
        }

        // The id values are concatenated into the query unencoded; HandleGeneral receives the
        // response.
        App.mp.CallServerFunctionRetry("CMInspectionItemsFilled?nID=" + m_szID + "&nEvalID=" + m_szInspectionID +"&nSaveID=" + m_szSaveID, false, HandleGeneral, true,"TCMInspectionItemsFilled"+m_szInspectionID, m_bOffline);
    }

    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnClose.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnClose.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }

    /// <summary>
    /// Shows a fixed alert whatever the failure data holds, and reports it as handled by returning
    /// true.
    /// </summary>
    public bool HandleFail(FailData fd)
    {
        DisplayAlert("Communications Problem", "Server not found", "Close");
        return true;
    }

    void Back_Tapped(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }

    void Save_Tapped(object sender, EventArgs e)
    {
        // nClose 0 saves while leaving the inspection open; it travels as the nClose query value.
        Save(0);
    }

    void Close_Tapped(object sender, EventArgs e)
    {
        // nClose 1 asks the server to close the inspection as well as save it.
        Save(1);
    }

    /// <summary>
    /// For each item, the controls are found by nested loops over mainPanel rather than by stored
    /// references: an editor sits inside a StackLayout inside a row grid, and a picker sits
    /// directly in the grid. GetType is compared exactly, so subclasses of these controls would not
    /// match. If several controls share a myID, the last one found wins.
    /// </summary>
    void Save(int nClose)
    {
        string szOutput = "", szData, szWork;



        foreach (insp ins in items)
        { 
            // Items from other inspections stay in the list, so they are filtered again here.
            if (ins.evalid == m_szInspectionID)
            {

            string szTextIn = "";
            string szPickerIn = "";

            foreach (View childOfParent in mainPanel.Children)
            {
                if (childOfParent.GetType() == typeof(Grid))
                {
                    foreach (View child in ((Grid)childOfParent).Children)
                    {
                        if (child.GetType() == typeof(StackLayout))
                        {
                            foreach (View child2 in ((StackLayout)child).Children)
                            {
                                if (child2.GetType() == typeof(MyEditor))
                                {
                                    MyEditor ed2 = (MyEditor)child2;
                                    if (ed2.myID == ins.myID)
                                    {

                                        szTextIn = ed2.Text;

                                    }
                                }
                            }
                        }

                            // the picker text
                            if (child.GetType() == typeof(MyPicker))
                            {
                                MyPicker ed3 = (MyPicker)child;
                                if (ed3.myID == ins.myID)
                                {

                                    // The picker holds only descriptions, so the selection is
                                    // mapped back to its option id. With no selection, szPickerIn
                                    // stays empty; with duplicate descriptions, the last match
                                    // wins.
                                    foreach (opts o1 in ins.options)
                                    {
                                        if (o1.description == (string)ed3.SelectedItem)
                                        {
                                            szPickerIn = o1.id;
                                        }
                                    }

                                }
                            }

                        
                    }
                }
            }

            // Each record is four encrypted fields joined by ":::" and ended by ";;;". For
            // example, two items give "a:::b:::c:::d;;;e:::f:::g:::h;;;".
            szOutput = szOutput + App.Encrypt(ins.description) + ":::" + App.Encrypt(szTextIn) + ":::" + App.Encrypt(ins.id) + ":::" + App.Encrypt(szPickerIn) + ";;;";
            }

        }

        // phonetime is the device's local time in 24-hour form, for example 2000-01-31 14:05:09.
        szWork = "CMInspectionSave?phonetime=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "&nNameID=" + m_szID + "&name=" + App.Encrypt(App.mp.m_szLastUser) + "&nEvalID=" + m_szInspectionID
             + "&eval=" + App.Encrypt(m_szInspection)
             + "&nSaveID=" + m_szSaveID
             + "&nClose=" + nClose
             + "&EvalItems=" + szOutput;

        // Offline saves are appended to one preference string, each ended by "%%%". Existing
        // "X%%%" plus a new request Y becomes "X%%%Y%%%", so earlier queued saves are kept.
        if (m_bOffline == true)
        {
            szData = "";
            if (Preferences.Default.ContainsKey("SaveInspection"))
            {
                szData = Preferences.Default.Get("SaveInspection", "");
            }

            szData = szData + szWork + "%%%";

            Preferences.Default.Set("SaveInspection", szData);

            DisplayAlert("Inspection", "Off-line Inspection Saved", "OK");
        }
        else
        {
            // HandleSave receives the server's reply.
            App.mp.CallServerFunctionRetry(szWork, false, HandleSave,true, null, m_bOffline);
        }


    }

    /// <summary>
    /// A reply counts as success only when its first two characters are "OK". A null reply or one
    /// shorter than two characters shows nothing. It returns true in every case.
    /// </summary>
    public bool HandleSave(string szIn)
    {
        if (szIn != null)
        {
            if (szIn.Length >= 2)
            {

                if (szIn.Substring(0, 2) == "OK")
                {


                    DisplayAlert("Inspection", "Inspection successfully downloaded", "Close");

                    // The parent list is refreshed before this page is popped, so it reflects the
                    // save.
                    m_insp.Refresh();

                    Navigation.PopAsync();

                }
                else
                {
                    DisplayAlert("Communications Problem", "Inspection download failed", "Close");
                }

            }
        }

        return true;
    }

    /// <summary>
    /// A null response leaves the page untouched. Otherwise the panel is cleared first, so a
    /// response without "&lt;/ITEMS&gt;" leaves it empty and items keeps its previous contents.
    /// </summary>
    public bool HandleGeneral(string szIn)
    {
        if (szIn != null)
        {

            mainPanel.Children.Clear();

            int nIndex = szIn.IndexOf("</ITEMS>");
            // strip off stuff after the closing tag before parsing
            if (nIndex == -1)
                return true;
            // Adding 8, the length of "</ITEMS>", keeps the closing tag. If the tag starts at
            // index 100, the first 108 characters are parsed.
            szIn = szIn.Substring(0, nIndex + 8);

            // The first descendant of the document is its root element. ams1 then holds every
            // element beneath it at any depth, including OPTIONS and OPTION, which the name check
            // below skips.
            XElement st1 = XDocument.Parse(szIn).Descendants().ElementAt(0);
            var ams1 = st1.Descendants();

            items = new List<insp>();

            string szLastDate="";
            string szLastStaff="";

            foreach (XElement items1 in ams1)
            {

                // The root's attributes are reread on every element of the loop; the result is the
                // same each time. Offline, the last date and staff stay empty.
                foreach (XAttribute attr in st1.Attributes())
                {
                    if (m_bOffline == false)
                    {
                        if (attr.Name == "LASTDATE")
                        {
                            szLastDate = attr.Value;
                        }
                        if (attr.Name == "LASTSTAFF")
                        {
                            szLastStaff = attr.Value;
                        }

                    }
                }

                // Every ITEM is stored, whatever its EVALID, but only those of this inspection get
                // a row.
                if (items1.Name == "ITEM")
                {
                    insp ins = new insp();
                    ins.options = new List<opts>();
                    items.Add(ins);
                    foreach (XAttribute attr in items1.Attributes())
                    {
                        if (attr.Name == "DESCRIPTION")
                        {
                            ins.description = attr.Value;
                        }
                        if (attr.Name == "ID")
                        {
                            ins.id = attr.Value;
                        }
                        if (attr.Name == "EVALID")
                        {
                            ins.evalid = attr.Value;
                        }
                        if (attr.Name == "DROPDOWN")
                        {
                            ins.dropDown = attr.Value;
                        }
                        if (attr.Name == "VALUE")
                        {
                            ins.value = attr.Value;
                        }
                        if (attr.Name == "SAVEDROPID")
                        {
                            ins.myID = App.mp.Int32Parse(attr.Value);
                            
                        }
                        // Offline, LASTSELECTION is ignored, so no picker option is preselected.
                        if (m_bOffline == false)
                        {
                            if (attr.Name == "LASTSELECTION")
                            {
                                ins.lastOption = attr.Value;

                            }
                        }

                    }

                    if (ins.evalid == m_szInspectionID)
                    {

                        Grid g = new Grid();
                        g.Margin = new Thickness(0);
                        g.ColumnSpacing = 0;

                        // Columns are sized 5:5:1. On a 330-unit-wide row that gives 150, 150 and
                        // 30 for the label, the input and the camera button.
                        for (int i = 0; i < 3; i++)
                        {
                            ColumnDefinition d = new ColumnDefinition();
                            if (i ==2)
                                d.Width = new GridLength(1, GridUnitType.Star);
                            else
                                d.Width = new GridLength(5, GridUnitType.Star);

                            g.ColumnDefinitions.Add(d);
                        }

                        Label lblP = new Label();
                        lblP.TextColor = Colors.Black;
                        lblP.BackgroundColor = Colors.White;
                        lblP.VerticalTextAlignment = TextAlignment.Center;
                        lblP.HorizontalTextAlignment = TextAlignment.Start;
                        lblP.Text = ins.description;
                        g.Children.Add(lblP);

                        Grid.SetColumn(lblP, 0);
                        Grid.SetRow(lblP, 0);

                        // A DROPDOWN value of exactly "1" gives a picker; any other value,
                        // including a missing one, gives a free-text editor.
                        if (ins.dropDown == "1")
                        {
                            RowDefinition d = new RowDefinition();
                            d.Height = new GridLength(1, GridUnitType.Star);
                            g.RowDefinitions.Add(d);

                            MyPicker picker = new MyPicker();
                            picker.BackgroundColor = Colors.White;
                            picker.TextColor = Colors.Black;
                            picker.myID = ins.myID;
                            // Descendants searches at every depth, so OPTIONS and OPTION elements
                            // are found wherever they are nested under the item.
                            foreach (XElement items2 in items1.Descendants())
                            {
                                if (items2.Name == "OPTIONS")
                                {
                                    foreach (XElement items3 in items2.Descendants())
                                    {
                                        if (items3.Name == "OPTION")
                                        {
                                            opts o = new opts();

                                            string szLabel = "";

                                            foreach (XAttribute attr2 in items3.Attributes())
                                            {
                                                if (attr2.Name == "DESCRIPTION")
                                                {
                                                    o.description = attr2.Value;
                                                    szLabel = attr2.Value;
                                                }
                                                if (attr2.Name == "OPTIONID")
                                                {
                                                    o.id = attr2.Value;
                                                }
                                            }

                                            // An OPTION without DESCRIPTION is still added,
                                            // showing as an empty picker entry.
                                            ins.options.Add(o);
                                            picker.Items.Add(szLabel);
                                            // The non-empty check stops an empty last selection
                                            // from matching an option with an empty label.
                                            if ((ins.lastOption == szLabel) && (szLabel!=""))
                                            {
                                                picker.SelectedItem = szLabel;
                                            }

                                        }
                                    }
                                }
                            }

                            if (m_nClosed == 1)
                                picker.IsEnabled = false;


                            g.Children.Add(picker);

                            Grid.SetColumn(picker, 1);
                            Grid.SetRow(picker, 0);

                        }
                        else
                        {
                            RowDefinition d = new RowDefinition();
                            d.Height = new GridLength(1, GridUnitType.Auto);
                            g.RowDefinitions.Add(d);

                            // The black stack with padding 1 draws a one-unit border around the
                            // white editor.
                            StackLayout s2 = new StackLayout();
                            s2.Orientation = StackOrientation.Vertical;
                            s2.VerticalOptions = LayoutOptions.Fill;
                            s2.BackgroundColor = Colors.Black;
                            s2.Padding = 1;
                            s2.Margin = 1;

                            MyEditor ed = new MyEditor();
                            ed.HeightRequest=150;
                            ed.VerticalOptions = LayoutOptions.Fill;
                            ed.BackgroundColor = Colors.White;
                            ed.TextColor = Colors.Black;
                            ed.myID = ins.myID;
                            // The editor starts with the item's saved VALUE, so Save sends it back
                            // unchanged if it is not edited.
                            ed.Text = ins.value;

                            if (m_nClosed == 1)
                                ed.IsEnabled = false;

                            s2.Children.Add(ed);


                            g.Children.Add(s2);

                            Grid.SetColumn(s2, 1);
                            Grid.SetRow(s2, 0);
                        }



                        // The button carries the item's myID so Btn_Clicked can open photos for
                        // that item.
                        MyImageButton ib = new MyImageButton();
                        ib.Source = "camera.png";
                        ib.HeightRequest = 30;
                        ib.BackgroundColor = Colors.White;
                        ib.Margin = 2;
                        ib.Clicked += Btn_Clicked;
                        ib.myID = ins.myID;

                        g.Children.Add(ib);

                        Grid.SetColumn(ib, 2);
                        Grid.SetRow(ib, 0);

                        mainPanel.Children.Add(g);

                        // Remeasuring after each row lets the scroll view take in the new content
                        // height.
                        myscroll.InvalidateMeasure();

                    }

                }
            }

            // Offline, both values are empty and the label shows only " - ".
            lblLast.Text = szLastDate + " - " + szLastStaff;
        }
        return true;
    }

    private void Btn_Clicked(object? sender, EventArgs e)
    {
        // The sender is cast to MyImageButton, which holds only for the camera buttons wired in
        // HandleGeneral. This page and the closed flag go to the photo page along with the item's
        // id.
        Navigation.PushAsync(new MaintenanceLog.Views.inspectionphoto(m_bOffline, this, ((MyImageButton)sender).myID, m_nClosed));
    }

}
