/*
 * Lists the inspection types allowed for one site in a picker and, for the chosen type, the
 * inspections already recorded there, and lets the user start a new one. Loading runs as a chain:
 * the constructor requests the filter rows, HandleFilter stores them and requests all inspection
 * types, and HandleReturn fills the picker. A change of picker selection then requests the
 * completed list, which HandleGeneral draws as tappable rows. szInspectionRows and the picker's
 * SelectedIndex must stay aligned, because every later step reads the selected type's name and id
 * through that index. In offline mode a new inspection is queued in preferences instead of being
 * sent.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui;
using Microsoft.Maui.Storage;
using System.Xml.Linq;
using Microsoft.Maui.Graphics;
using System.Linq;

namespace MaintenanceLog.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class inspections : ContentPage
{
    /// <summary>
    /// Set once in the constructor; passed to every server call and decides whether New_Tapped
    /// queues or sends.
    /// </summary>
    bool m_bOffline;
    /// <summary>
    /// Site id matched against column 0 of the filter rows and sent to the server as nID and
    /// nNameID.
    /// </summary>
    String m_szID = "";

    /// <summary>
    /// Types shown in the picker, in picker order: column 0 is the displayed name, column 1 the
    /// type id sent as nEvalID. Null until HandleReturn runs.
    /// </summary>
    string[][] szInspectionRows;
    /// <summary>
    /// Rows pairing a site id (column 0) with a type id allowed for it (column 1).
    /// </summary>
    string[][] szInspectionFilterRows;

    class opts
    {
        public String id = "";
        public String description = "";
    };

    class insp
    {
        public List<opts> options;
        public int myID;
        public String description = "";
        public String lastOption = "";
        public String dropDown = "";
        public String selectedOption = "";
        public String id = "";
        public String evalid = "";
    };

    List<insp> items = new List<insp>();

    public List<savedItems> sis = new List<savedItems>();

    public inspections(String szID, String szSite, bool bOffline)
    {
        m_bOffline = bOffline;
        InitializeComponent();

        // A red label marks offline mode; white otherwise.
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

        // Starts the load chain. Types are requested only after the filter arrives, because
        // HandleReturn reads szInspectionFilterRows.
        App.mp.CallServerFunctionRetry("CMInspectionFilter", false, HandleFilter, true, "TCMInspectionFilter", m_bOffline);

    }

    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;

        // Button colours come from hex strings held on App.mp.
        btnNew.BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szColour);
        btnNew.TextColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szTextColour);

        btnBack.BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szColour);
        btnBack.TextColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szTextColour);
    }

    public bool HandleFail(FailData fd)
    {
        DisplayAlert("Communications Problem", "Server not found", "Close");
        return true;
    }
    public bool HandleFilter(String szIn)
    {
        // A null reply ends the chain here, so the picker stays empty.
        if (szIn != null)
        {
            szInspectionFilterRows = App.mp.getReturnedRows(szIn);
            App.mp.CallServerFunctionRetry("CMInspections?nID=0", false,
                HandleReturn, true, "TCMInspections", m_bOffline);
        }
        return true;
    }

    public bool HandleReturn(String szIn)
    {
        if (szIn != null)
        {
            // Only the types that pass the site filter, as the picker lists them, so the picker index
            // reads the right row.
            szInspectionRows = App.mp.getReturnedRows(szIn).Where(s => szInspectionFilterRows.Any(f => (s[1] == f[1]) && (m_szID == f[0]))).ToArray();

            int i = 0;

            String szRemember = "";
            // Type id from the last selection, written by cbInspections_SelectedIndexChanged.
            if (Preferences.ContainsKey("Inspection"))
            {
                szRemember = Preferences.Default.Get<String>("Inspection", "");
            }

            // Each type row is added once for every filter row that matches it, and i counts the
            // items added, so the remembered match gets its picker position. Setting SelectedIndex
            // fires the change handler, which loads the completed list.
            foreach (String[] s in szInspectionRows)
            {
                foreach (String[] f in szInspectionFilterRows)
                {
                    if ((s[1] == f[1]) && (m_szID == f[0]))
                    {
                        cbInspections.Items.Add(s[0]);
                        if (szRemember == s[1])
                        {
                            cbInspections.SelectedIndex = i;
                        }
                        i++;
                    }
                }
            }
            // Falls back to the first type when nothing remembered matched, e.g. a remembered id
            // "7" that is no longer listed gives index 0.
            if ((cbInspections.Items.Count > 0) && (cbInspections.SelectedIndex < 0))
            {
                cbInspections.SelectedIndex = 0;
            }
        }

        return true;
    }

    private void Back_Tapped(System.Object sender, System.EventArgs e) 
    {
        Navigation.PopAsync();
    }

    private void New_Tapped(System.Object sender, System.EventArgs e)
    {
        // With no type selected there is nothing to send.
        if (cbInspections.SelectedIndex == -1)
        {
            return;
        }
        // The query carries the device's local time, the site id, the encrypted last user and the
        // encrypted type name; the type id is sent plain.
        String n = "CMInspectionNew?phonetime=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "&nNameID=" +
                        m_szID + "&name=" + App.Encrypt(App.mp.m_szLastUser) + "&nEvalID=" +
                            szInspectionRows[cbInspections.SelectedIndex][1] + "&eval=" + App.Encrypt(szInspectionRows[cbInspections.SelectedIndex][0]);

        if (m_bOffline)
        {
            String szData = "";
            if (Preferences.ContainsKey("SaveInspection"))
            {
                szData = Preferences.Default.Get<String>("SaveInspection", "");
            }
            // Offline requests are appended to one string with "%%%" after each, e.g. "A%%%" then
            // "A%%%B%%%", each entry being the full request query.
            szData = szData + n + "%%%";
            Preferences.Default.Set<String>("SaveInspection", szData);
            DisplayAlert("Inspection", "Off-line Inspection Saved", "OK");
        }
        else
        {
            // Online, the server reply is handled by HandleSave.
            App.mp.CallServerFunctionRetry(n, false,
                HandleSave, true, null, m_bOffline);
        }
    }

    private void cbInspections_SelectedIndexChanged(System.Object sender, System.EventArgs e)
    {
        // Guards against index -1 and an empty type list, either of which would make the row
        // lookup throw.
        if ((szInspectionRows != null) && (szInspectionRows.Length > 0) && (cbInspections.SelectedIndex >= 0))
        {
            // The last argument gets the type id appended, so each type gets its own value there.
            App.mp.CallServerFunctionRetry("CMInspectionsCompleted?nID=" + m_szID + "&nEvalID=" + szInspectionRows[cbInspections.SelectedIndex][1], false,
                HandleGeneral, true, "TCMInspectionItemsFilled" + szInspectionRows[cbInspections.SelectedIndex][1], m_bOffline);
            // Remembers the type id so HandleReturn can preselect it when the page is opened
            // again.
            Preferences.Default.Set<String>("Inspection", szInspectionRows[cbInspections.SelectedIndex][1]);
        }
    }

    public bool HandleSave(String szIn)
    {
        if (szIn != null)
        {
            // Replies shorter than two characters are ignored with no alert or reload. Anything
            // not starting with "OK" counts as a failure, and in both cases the list is reloaded.
            if (szIn.Length >= 2)
            {
                if (szIn.Substring(0, 2) == "OK")
                {
                    DisplayAlert("Inspection", "Inspection successfully created", "Close");
                }
                else
                {
                    DisplayAlert("Communications Problem", "Inspection creation failed", "Close");
                }
                Refresh();
            }
        }
        return true;
    }

    public void Refresh()
    {
        // Same request as the selection handler, but it leaves the remembered preference alone.
        if ((szInspectionRows != null) && (szInspectionRows.Length > 0) && (cbInspections.SelectedIndex >= 0))
        {
            App.mp.CallServerFunctionRetry("CMInspectionsCompleted?nID=" + m_szID + "&nEvalID=" + szInspectionRows[cbInspections.SelectedIndex][1], false,
                HandleGeneral, true, "TCMInspectionItemsFilled" + szInspectionRows[cbInspections.SelectedIndex][1], m_bOffline);
        }
    }

    public bool HandleGeneral(String szIn)
    {
        if (szIn != null)
        {
            // Cleared first so a reload replaces the rows instead of adding to them; a null reply
            // leaves the old rows showing.
            mainPanel.Children.Clear();
            //Very Odd - only how I can fix this.
            int i = szIn.IndexOf("</ITEMS>");
            if (i != -1)
            {
                // Cuts right after the closing tag, since 8 is the length of "</ITEMS>": for
                // "<ITEMS>...</ITEMS>xyz" the trailing "xyz" is dropped before parsing. A reply
                // without the tag draws nothing.
                szIn = szIn.Substring(0, i + 8);

                var xd = XDocument.Parse(szIn);

                // The first descendant of the document is its root element. All elements below it
                // are scanned, and ITEM elements are used at any depth.
                IEnumerable<XElement> results = xd.Descendants().ElementAt(0).Descendants();

                items = new List<insp>();

                foreach (XElement item in results)
                {
                    if (item.Name == "ITEM")
                    {
                        String dt = "";
                        String by = "";
                        String dS = "";
                        // A missing DID leaves the id as "0".
                        String szId = "0";

                        Grid toAdd = new Grid();
                        toAdd.Margin = new Thickness(0);
                        toAdd.ColumnSpacing = 0;

                        RowDefinition newRow = new RowDefinition();
                        toAdd.RowDefinitions.Add(newRow);

                        // Two equal star columns: date on the left, staff on the right.
                        for (int j = 0; j < 2; j++)
                        {
                            ColumnDefinition newColumnDef = new ColumnDefinition();
                            newColumnDef.Width = new GridLength(1, GridUnitType.Star);
                            toAdd.ColumnDefinitions.Add(newColumnDef);
                        }

                        foreach (XAttribute attrib in item.Attributes())
                        {
                            if (attrib.Name == "DID")
                            {
                                szId = attrib.Value;
                            }
                            if (attrib.Name == "DATE")
                            {
                                dt = attrib.Value;
                            }
                            if (attrib.Name == "STAFF")
                            {
                                by = attrib.Value;
                            }
                            if (attrib.Name == "CLOSED")
                            {
                                dS = attrib.Value;
                            }
                        }

                        // One recognizer is shared by both labels of the row; the sender is
                        // whichever label was tapped.
                        TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                        tapGestureRecognizer.Tapped +=
                            (s, e) =>
                            {
                                MyLabel txt = (MyLabel)s;
                                int nClose = 0;
                                // The closed state is read back from the label colour, so the
                                // colour set below also carries data; changing those colours
                                // changes nClose.
                                if (txt.TextColor == Colors.Red)
                                {
                                    nClose = 1;
                                }
                                Details(txt.myID, nClose);
                            };

                        MyLabel txtName = new MyLabel();
                        txtName.myID = App.mp.Int32Parse(szId);
                        txtName.VerticalTextAlignment = TextAlignment.Center;
                        txtName.HorizontalTextAlignment = TextAlignment.Start;
                        txtName.Text = dt;
                        // Only CLOSED equal to "1" gives red; any other value or a missing
                        // attribute gives black.
                        if (dS == "1")
                        {
                            txtName.TextColor = Colors.Red;
                        }
                        else
                        {
                            txtName.TextColor = Colors.Black;
                        }

                        txtName.GestureRecognizers.Add(tapGestureRecognizer);
                        toAdd.Children.Add(txtName);  // using attachable Grid properties
                        Grid.SetColumn(txtName, 0);
                        Grid.SetRow(txtName, 0);


                        txtName = new MyLabel();
                        txtName.myID = App.mp.Int32Parse(szId);
                        txtName.VerticalTextAlignment = TextAlignment.Center;
                        txtName.HorizontalTextAlignment = TextAlignment.Start;
                        txtName.Text = by;
                        if (dS == "1")
                        {
                            txtName.TextColor = Colors.Red;
                        }
                        else
                        {
                            txtName.TextColor = Colors.Black;
                        }
                        txtName.GestureRecognizers.Add(tapGestureRecognizer);
                        toAdd.Children.Add(txtName);  // using attachable Grid properties
                        Grid.SetColumn(txtName, 1);
                        Grid.SetRow(txtName, 0);

                        mainPanel.Children.Add(toAdd);
                        myscroll.InvalidateMeasure();
                    }
                }
            }
        }
    
        return true;
    }

    private void Details(int nSaveID, int nClose)
    {
        // Opens the detail page with the site id and name, the selected type's name and id, the
        // tapped inspection id as text, the offline flag, this page and the closed flag.
        if ((szInspectionRows != null) && (szInspectionRows.Length > 0) && (cbInspections.SelectedIndex >= 0))
        {
            this.Navigation.PushAsync(new Views.inspectiondetail(m_szID, lblSite.Text,
                szInspectionRows[cbInspections.SelectedIndex][0], szInspectionRows[cbInspections.SelectedIndex][1],
                nSaveID.ToString(), m_bOffline, this, nClose));
        }
    }
}
