/*
 * Shows one client's locations in a picker and, for the chosen location, a grid of its items with
 * the last action from the past 31 days, a tick box and a photo/comment button, with the
 * location's photos underneath. Data arrives through callbacks in a chain: the constructor's
 * location request ends in HandleReturn, a picker change requests items into HandleItem, which
 * then requests recent actions into HandleAction, while photos go to HandlePhoto. Ticked rows are
 * kept in sis, keyed by their index in itms. Save turns each still-ticked entry into one request,
 * queued in preferences when offline or sent otherwise, and HandleSave counts the replies back
 * through sendCount. szActionRows and itms must be loaded before the grid is built or a save can
 * read them.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MaintenanceLog.Views;

public partial class actions : ContentPage
{
    /// <summary>
    /// True when the page was opened offline. It is passed to every server call and makes Save
    /// queue requests in preferences instead of sending them.
    /// </summary>
    bool m_bOffline;
    /// <summary>
    /// Location rows in picker order: [0] description, [1] DOC_ID, [2] notes, [3] profile ID.
    /// cbActions.SelectedIndex indexes straight into this array.
    /// </summary>
    string[][] szActionRows;
    /// <summary>
    /// Item rows of the selected location's profile: [0] description, [1] DOC_ID, [2] notes. A
    /// row's position here equals the myID given to its tick box and button.
    /// </summary>
    string[][] itms;
    string m_szID = "";
    /// <summary>
    /// Count of online save requests still waiting for a reply. HandleSave reports and reloads only
    /// when this falls back to zero.
    /// </summary>
    int sendCount;
    bool sendFailed; // a reply of the saves in flight was not OK


    /// <summary>
    /// Holds one entry per ticked grid row, with ID equal to the row's index in itms. Save reads
    /// each entry's Comments and images.
    /// </summary>
    public List<savedItems> sis = new List<savedItems>();



    /// <summary>
    /// InitializeComponent must run before the offline label and BrandPage touch the named
    /// controls, which do not exist until then.
    /// </summary>
    public actions(string szID, string szSite, bool bOffline)
	{
        m_bOffline = bOffline;
        InitializeComponent();
        if (bOffline)
        {
            // The offline banner turns red; online it stays white.
            lblOffline.BackgroundColor = Colors.Red;
        }
        else
        {
            lblOffline.BackgroundColor = Colors.White;
        }

        BrandPage();
        sendCount = 0;

        m_szID = szID;
        lblSite.Text = szSite;

        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);

        // Gets this client's locations sorted by description. The column order fixes the indexes
        // used on szActionRows everywhere else.
        string szSQL = "select ClnLocationDescription, DOC_ID, ClnLocationNotes, ClnLocationProfileID from TEMPLATE_60170 where ClnLocationClientID= " + m_szID + " order by ClnLocationDescription";

        // HandleReturn receives the reply. The last two arguments are a key built from the client
        // ID and the offline flag.
        App.mp.CallServerFunctionRetry("GetSQLData?TID=60170&szSQL=" + App.Encrypt(szSQL), false, HandleReturn, true, "TCMLocationData" + m_szID, m_bOffline);

    }

    /// <summary>
    /// Copies the name and the background and text colour strings from App.mp onto the header label
    /// and all three buttons. Color.FromHex needs those strings to be hex colours.
    /// </summary>
    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnEmail.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnEmail.TextColor = Color.FromHex(App.mp.m_szTextColour);

        btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);

   }


    /// <summary>
    /// Fills the picker from the location reply and preselects the location stored under the
    /// "ThisAction" preference. For example, with rows ("Hall","12") and ("Kitchen","15") and "15"
    /// stored, index 1 is selected. The loop does not stop at a match, so if two rows share an ID
    /// the later one wins. A null reply leaves the picker untouched but still returns true.
    /// </summary>
    public bool HandleReturn(string szIn)
    {
        if (szIn != null)
        {
            szActionRows = App.mp.getReturnedRows(szIn);

            int i = 0;

            string szID = "";
            if (Preferences.Default.ContainsKey("ThisAction"))
            {
                szID = Preferences.Default.Get<string>("ThisAction", "", null);
            }

            foreach (string[] r in szActionRows)
            {
                cbActions.Items.Add(r[0]);
                
                // Compares against DOC_ID, the same column the picker handler stores under
                // "ThisAction".
                if (szID == r[1])
                {
                    cbActions.SelectedIndex = i;
                }
                i++;
            }
            // Falls back to the first location only when nothing matched, so a remembered
            // selection is kept.
            if (cbActions.Items.Count > 0 && cbActions.SelectedIndex < 0)
            {
                cbActions.SelectedIndex = 0;
            }
        }

        return true;
    }

    /// <summary>
    /// Second step of loading a location. It keeps the items in itms, then asks for the location's
    /// actions since midnight 31 days before today, so HandleAction has both lists when it builds
    /// the grid. A null reply ends the chain and the old grid stays on screen.
    /// </summary>
    public bool HandleItem(string szIn)
    {
        if (szIn != null)
        {
            itms = App.mp.getReturnedRows(szIn);

            // Newest actions come first, which HandleAction relies on to pick each item's latest
            // time.
            string szSQL = "select ClnActionTime, DOC_ID, ClnActionItemID from TEMPLATE_60172 where ClnActionLocationID= " + szActionRows[cbActions.SelectedIndex][1] + " and ClnActionTime>'" + DateTime.Today.AddDays(-31).ToString("yyyy-MM-dd HH:mm:ss") + "' order by ClnActionTime desc";

            App.mp.CallServerFunctionRetry("GetSQLData?TID=60172&szSQL=" + App.Encrypt(szSQL), false, HandleAction, true, null, m_bOffline);
        }


        return true;
    }

    /// <summary>
    /// Rebuilds mainPanel as a four-column grid: a header in row 0, then one row per item in itms
    /// order. mainPanel is cleared first because tickBox and Save look only at Children[0]. On a
    /// null reply the old grid stays.
    /// </summary>
    public bool HandleAction(string szIn)
    {

        if (szIn != null)
        {
            mainPanel.Children.Clear();

            string[][] recentActions = App.mp.getReturnedRows(szIn);

            Grid ItemTable = new Grid()
            {
                ColumnSpacing = 6,
                RowSpacing = 6,
                Margin = new Thickness(0),
            };
            ItemTable.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });
            // Each pass adds one star-width column and its bold header, so the four columns share
            // the width equally.
            for (int i = 0; i < 4; i++)
            {
                ItemTable.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });
                Label lbl = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontAttributes = FontAttributes.Bold
                };
                if (i == 0)
                {
                    lbl.Text = "Description";
                }
                else if (i == 1)
                {
                    lbl.Text = "Notes";
                }
                else if (i == 2)
                {
                    lbl.Text = "Done";
                }
                else if (i == 3)
                {
                    lbl.Text = "Comments";
                }

                ItemTable.Children.Add(lbl);
                Grid.SetColumn(lbl, i);
                Grid.SetRow(lbl, 0);
            }
            // Row 0 holds the headers, so item rows start at 1.
            int row = 1;

            // Rows come from itms set by HandleItem; recentActions only feeds the "Last Action"
            // line.
            foreach (string[] a in itms)
            {
                ItemTable.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(1, GridUnitType.Star)
                });
                Label lblCell = new Label
                {
                    TextColor = Colors.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                };

                // The first cell shows the description alone, at size 16.
                FormattedString fs = new FormattedString();
                Span spn = new Span();
                spn.TextColor = Colors.Black;

                Span spn2 = new Span();
                spn2.TextColor = Colors.Black;

                spn.FontAttributes = FontAttributes.None;
                spn.FontSize = 16;
                spn.Text = a[0] + "\r\n";


                fs.Spans.Add(spn);

                lblCell.FormattedText = fs;

                ItemTable.Children.Add(lblCell);
                Grid.SetColumn(lblCell, 0);
                Grid.SetRow(lblCell, row);

                lblCell = new Label
                {
                    TextColor = Colors.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                };

                fs = new FormattedString();
                spn = new Span();
                spn.TextColor = Colors.Black;

                spn2 = new Span();
                spn2.TextColor = Colors.Black;

                // The second cell is a small bold "Last Action" line followed by the item notes
                // from a[2].
                spn.FontAttributes = FontAttributes.Bold;
                spn.FontSize = 10;
                spn2.FontAttributes = FontAttributes.None;
                spn2.FontSize = 12;
                spn2.Text = a[2] + "\r\n";

                spn.Text="Last Action: \r\n";

                // Matches action rows by their item ID ([2]) against the item's DOC_ID ([1]).
                // Because the query sorts newest first, breaking at the first match keeps the
                // latest time. If no action matched, the line stays "Last Action:" with no time.
                foreach (string[] z in recentActions)
                {
                    if (z[2] == a[1])
                    {
                        // An unparsable time leaves the line blank instead of aborting the whole
                        // grid. DateTime.Parse follows the current culture.
                        try
                        {
                            spn.Text = "Last Action: " + DateTime.Parse(z[0]).ToString("dd/MM/yyyy HH:mm") + "\r\n";
                        }
                        catch
                        {
                            spn.Text = "Last Action: \r\n";
                        }
                        break;
                    }
                }


                fs.Spans.Add(spn);
                fs.Spans.Add(spn2);

                lblCell.FormattedText = fs;

                ItemTable.Children.Add(lblCell);
                Grid.SetColumn(lblCell, 1);
                Grid.SetRow(lblCell, row);

                // myID = row - 1, so grid row 1 maps to itms[0]. The same number keys the entry in
                // sis and is the index handed to actionnotes.
                MyCheckBox cbDone = new MyCheckBox();
                cbDone.CheckedChanged += CbDone_CheckedChanged;
                cbDone.myID = row - 1;
                ItemTable.Children.Add(cbDone);
                Grid.SetColumn(cbDone, 2);
                Grid.SetRow(cbDone, row);

                MyButton btn = new MyButton();

                btn.myID = row - 1;
                btn.BackgroundColor = Color.FromHex(App.mp.m_szColour);
                btn.TextColor = Color.FromHex(App.mp.m_szTextColour);
                btn.FontSize = 10;
                btn.Text = "Photo / Comment";
                btn.Clicked += EdtNotes_Clicked;
                ItemTable.Children.Add(btn);
                Grid.SetColumn(btn, 3);
                Grid.SetRow(btn, row);


                row++;
            }
            // The grid becomes mainPanel's only child, which is where tickBox and Save look for
            // it.
            mainPanel.Children.Add(ItemTable);

            myscroll.InvalidateMeasure();
        }
        return true;
    }

    /// <summary>
    /// Keeps sis in step with the tick boxes. Ticking adds an entry for the row's myID unless one
    /// already exists, so ticking twice never duplicates. Unticking removes the entry with that ID,
    /// and any comments and images it held go with it.
    /// </summary>
    private void CbDone_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        if ((sender as MyCheckBox).IsChecked)
        {
            bool bFound = false;
            foreach (savedItems si in sis)
            {
                if (si.ID == (sender as MyCheckBox).myID)
                {
                    bFound = true;
                }
            }

            if (!bFound)
            {
                savedItems si = new savedItems();

                si.ID = (sender as MyCheckBox).myID;
                sis.Add(si);

            }

        }
        else
        {
            for (int i = 0; i < sis.Count; i++)
            {
                savedItems si = sis[i];
                if (si.ID == (sender as MyCheckBox).myID)
                {
                    sis.Remove(si);

                }


            }

        }
    }

    /// <summary>
    /// Opens actionnotes with the offline flag, this page and the row index. PushAsync is not
    /// awaited, so the handler returns at once.
    /// </summary>
    private void EdtNotes_Clicked(object sender, EventArgs e)
    {
        Navigation.PushAsync(new actionnotes(m_bOffline, this, (sender as MyButton).myID));

    }

    /// <summary>
    /// Builds a one-column grid with one image per photo row and puts it in place of whatever
    /// photoPanel held. A null reply changes nothing.
    /// </summary>
    public bool HandlePhoto(string szIn)
    {
        if (szIn != null)
        {
            string[][] photoRows = App.mp.getReturnedRows(szIn);

            Grid ItemTable = new Grid()
            {
                Margin = new Thickness(0),
                ColumnSpacing = 0,
            };
            ItemTable.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            int row = 0;

            foreach (string[] a in photoRows)
            {
                ItemTable.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(1, GridUnitType.Star)
                });
                Image img = new Image();


                // The base64 text may carry a data URL prefix, so only the part after the first
                // comma is kept. For example, "data:image/png;base64,XXXX" becomes "XXXX". A
                // string with no comma, or one whose first character is the comma (c == 0), is
                // decoded whole.
                int c = a[0].IndexOf(",");
                string sz64 = a[0];
                if (c > 0)
                {
                    sz64 = a[0].Substring(c + 1);
                }
                var bytes = Convert.FromBase64String(sz64);


                // The lambda is a factory: each time the image source is read, it gets a new
                // stream over the same captured bytes.
                img.Source = ImageSource.FromStream(() => new MemoryStream(bytes));

                ItemTable.Children.Add(img);
                Grid.SetColumn(img, 0);
                Grid.SetRow(img, row);

                row++;
            }
            // the location's photos, below its items; those of the location shown before go
            photoPanel.Children.Clear();
            photoPanel.Children.Add(ItemTable);
            myscroll.InvalidateMeasure();
        }

        return true;
    }



    /// <summary>
    /// When a location is chosen, shows its notes and requests the profile's items (HandleItem then
    /// loads the actions) and the location's photos. It also remembers the location's DOC_ID under
    /// "ThisAction" for HandleReturn. The guard skips all of this before locations load or when
    /// SelectedIndex is -1.
    /// </summary>
    private void cbInspections_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (szActionRows != null && szActionRows.Length > 0 && cbActions.SelectedIndex >= 0)
        {
            lblNotes.Text = szActionRows[cbActions.SelectedIndex][2];

            string szSQL = "select ClnItemDescription, DOC_ID, ClnItemNotes, ClnItemPeriod, ClnItemPeriodUnit from TEMPLATE_60171 where ClnItemProfileID= " + szActionRows[cbActions.SelectedIndex][3] + " order by ClnItemWeight";

            // The item and photo requests are independent; each callback updates only its own
            // panel.
            App.mp.CallServerFunctionRetry("GetSQLData?TID=60171&szSQL=" + App.Encrypt(szSQL), false, HandleItem, true, "TCMItemData" + szActionRows[cbActions.SelectedIndex][3], m_bOffline);

            string szPhoto = "select ClnLocationPictureImage, DOC_ID from TEMPLATE_60173 where ClnLocationPictureRefId= " + szActionRows[cbActions.SelectedIndex][1] + " order by DOC_ID";

            App.mp.CallServerFunctionRetry("GetSQLData?TID=60173&szSQL=" + App.Encrypt(szPhoto), false, HandlePhoto, true, "TCMPhotoData" + szActionRows[cbActions.SelectedIndex][1], m_bOffline);


            Preferences.Default.Set("ThisAction", szActionRows[cbActions.SelectedIndex][1]);


        }
    }


    /// <summary>
    /// Shows the same fixed message for any failure; fd is not read.
    /// </summary>
    public bool HandleFail(FailData fd)
    {
        DisplayAlert("Communications Problem", "Server not found", "Close");

        return true;
    }


    /// <summary>
    /// If sis still holds entries, asks for confirmation before leaving; answering Yes drops them
    /// along with the page.
    /// </summary>
    private async void Back_Tapped(object sender, EventArgs e)
    {
        if (sis.Count > 0)
        {
            if (await DisplayAlert("Items Not Saved", "There are items not saved. Do you want to leave this screen without saving?", "Yes", "No") == true)
            {
                Navigation.PopAsync();
            }
        }
        else
        {
            Navigation.PopAsync();
        }

    }

    /// <summary>
    /// Ticks the box whose myID equals ID. Setting IsChecked raises CheckedChanged, so
    /// CbDone_CheckedChanged adds the matching sis entry. Nothing happens if the grid has not been
    /// built.
    /// </summary>
    public void tickBox(int ID)
    {
        // check panel... then grid then checkboxes
        if (mainPanel.Children.Count > 0)
        {
            if (mainPanel.Children[0].GetType() == typeof(Grid))
            {
                foreach (var x in (mainPanel.Children[0] as Grid).Children)
                {
                    if (x.GetType() == typeof(MyCheckBox))
                    {
                        if ((x as MyCheckBox).myID == ID)
                        {
                            (x as MyCheckBox).IsChecked = true;
                        }
                    }

                }
            }
        }

    }

    /// <summary>
    /// Email and Save share one path; only the email flag differs, "1" here and "0" for Save.
    /// </summary>
    private void Email_Tapped(object sender, EventArgs e)
    {
        Save("1");
    }

    private void Save_Tapped(object sender, EventArgs e)
    {
        Save("0");
    }

    /// <summary>
    /// For each entry in sis, finds the tick box with the same myID and, only if it is still
    /// ticked, builds one CMActionSaveWithEmail request. The request carries the location, last
    /// user, item DOC_ID, comments and images, all encrypted except the phone time and email flag.
    /// checkpoint records how far the loops got, so an exception alert such as "- 10 -" shows the
    /// failure came while building the request.
    /// </summary>
    private void Save(string email)
    {
        string checkpoint = "0";
        try
        {

            // One timestamp is taken before the loop, so every item from a single Save carries the
            // same phone time.
            DateTime dtPhone = DateTime.Now;

            foreach (savedItems si in sis)
            {
                checkpoint = "1";

                if (mainPanel.Children.Count > 0)
                {
                    checkpoint = "2";
                    if (mainPanel.Children[0].GetType() == typeof(Grid))
                    {
                        checkpoint = "3";
                        foreach (var x in (mainPanel.Children[0] as Grid).Children)
                        {
                            checkpoint = "4";
                            if (x.GetType() == typeof(MyCheckBox))
                            {
                                checkpoint = "5";
                                if ((x as MyCheckBox).myID == si.ID)
                                {
                                    checkpoint = "6";
                                    if ((x as MyCheckBox).IsChecked == true)
                                    {
                                        checkpoint = "7";
                                        string szPhotoURL = "";
                                        foreach (string ix in si.images)
                                        {
                                            checkpoint = "8";

                                            // Images are joined with ":::" and closed by ";;;".
                                            // Two images "a" and "b" give "a:::b:::;;;"; none
                                            // gives ";;;".
                                            szPhotoURL += ix + ":::";
                                        }
                                        checkpoint = "9";
                                        szPhotoURL += ";;;";
                                        if (si.Comments == null)
                                        {
                                            si.Comments = "";
                                        }
                                        checkpoint = "10";

                                        string szSQL = "CMActionSaveWithEmail?phonetime=" + dtPhone.ToString("yyyy-MM-dd HH:mm:ss") +
                                        "&LocationID=" + App.Encrypt(szActionRows[cbActions.SelectedIndex][1]) +
                                        "&name=" + App.Encrypt(App.mp.m_szLastUser) +
                                        "&ItemID=" + App.Encrypt(itms[si.ID][1]) +
                                        "&Comments=" + App.Encrypt(si.Comments) +
                                        "&Images=" + App.Encrypt(szPhotoURL) +
                                        "&email=" + email;
                                        checkpoint = "11";

                                        // Offline, each request is appended to the "SaveAction"
                                        // preference followed by "%%%": a stored "A%%%" plus
                                        // request B becomes "A%%%B%%%". An alert is shown for each
                                        // queued item.
                                        if (m_bOffline)
                                        {
                                            string szLogged = "";

                                            if (Preferences.Default.ContainsKey("SaveAction"))
                                            {
                                                szLogged = Preferences.Default.Get<string>("SaveAction", "",null);
                                            }
                                            szLogged = szLogged + szSQL + "%%%";

                                            Preferences.Default.Set("SaveAction", szLogged);

                                            DisplayAlert("Action", "Off-line Action Saved", "OK");
                                        }
                                        else
                                        {
                                            checkpoint = "12";
                                            // The counter is raised before the call, so HandleSave
                                            // can tell when the last reply of this batch has
                                            // arrived.
                                            sendCount++;
                                            App.mp.CallServerFunctionRetry(szSQL, false, HandleSave, true, null, m_bOffline);
                                            checkpoint = "13";
                                        }
                                    }
                                }
                            }

                        }
                    }

                }
            }
            if (m_bOffline)
            {
                sis.Clear(); // queued: a second Save or Cancel finds nothing left to save
            }

        }
        catch (Exception fx)
        {
            DisplayAlert("Action", "Exception thrown - " + checkpoint + " - " + fx.Message, "Close");
        }

    }


    /// <summary>
    /// Counts down one reply per call. Any reply that is null, shorter than two characters or not
    /// starting with "OK" marks the batch failed. At zero, if the final reply has at least two
    /// characters, it reports success (clearing sis and leaving the page) or failure; a null or
    /// short final reply shows no message. Either way the flag is reset and the current location's
    /// items and photos are requested again, as the picker handler does.
    /// </summary>
    public bool HandleSave(string szIn)
    {
        try
        {


            sendCount--;
            // The check is case-sensitive: only an uppercase "OK" counts as success.
            if (szIn == null || szIn.Length < 2 || szIn.Substring(0, 2) != "OK")
            {
                sendFailed = true;
            }
            if (sendCount == 0)
            {

                if (szIn != null && szIn.Length >= 2)
                {
                    if (!sendFailed)
                    {
                        DisplayAlert("Action", "Action successfully downloaded", "Close");
                        // sis is cleared only when every reply in the batch succeeded.
                        sis.Clear();
                        Navigation.PopAsync();

                    }
                    else
                    {
                        DisplayAlert("Communications Problem", "Action download failed", "Close");
                    }
                }
                // Reset so the next batch starts without the failure mark.
                sendFailed = false;
                if (szActionRows != null && szActionRows.Length > 0 && cbActions.SelectedIndex >= 0)
                {
                    lblNotes.Text = szActionRows[cbActions.SelectedIndex][2];

                    string szSQL = "select ClnItemDescription, DOC_ID, ClnItemNotes, ClnItemPeriod, ClnItemPeriodUnit from TEMPLATE_60171 where ClnItemProfileID= " + szActionRows[cbActions.SelectedIndex][3] + " order by ClnItemWeight";

                    App.mp.CallServerFunctionRetry("GetSQLData?TID=60171&szSQL=" + App.Encrypt(szSQL), false, HandleItem, true, "TCMItemData" + szActionRows[cbActions.SelectedIndex][3], m_bOffline);

                    string szPhoto = "select ClnLocationPictureImage, DOC_ID from TEMPLATE_60173 where ClnLocationPictureRefId= " + szActionRows[cbActions.SelectedIndex][1] + " order by DOC_ID";

                    App.mp.CallServerFunctionRetry("GetSQLData?TID=60173&szSQL=" + App.Encrypt(szPhoto), false, HandlePhoto, true, "TCMPhotoData" + szActionRows[cbActions.SelectedIndex][1], m_bOffline);
                    Preferences.Default.Set("ThisAction", szActionRows[cbActions.SelectedIndex][1]);


                }


            }
        }
        catch (Exception fx)
        {
            DisplayAlert("Action", "Exception thrown - " + fx.Message, "Close");
        }
        return true;
    }


}
