/*
 * Shows the maintenance records for one area whose DOC_ID has no archived signing record, newest
 * first, as a three-column grid of buttons. The constructor sets the offline flag, brands the
 * page, publishes itself in the static m_Services and sends the query through
 * App.mp.CallServerFunctionRetry with HandleReturn as the callback. HandleReturn builds the grid
 * and stores it in m_view. AddIncident appends rows to that grid, so it does nothing until
 * HandleReturn has run. Every cell opens the details page for its record id, and Add opens it with
 * -1.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using System;

namespace MaintenanceLog.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class services : ContentPage
{
    string[][] szServicesRows;
    /// <summary>
    /// Static, so each new page overwrites the value for all instances.
    /// </summary>
    public static bool m_bOffline;
    /// <summary>
    /// Static reference to the most recently constructed page, set in the constructor.
    /// </summary>
    public static services m_Services;
    int m_nID;
    /// <summary>
    /// Stays null until HandleReturn runs; AddIncident checks it before adding rows.
    /// </summary>
    Grid m_view;
    string m_szArea = "";

    public services(bool bOffline, string szArea )
    {
        InitializeComponent();

        m_bOffline = bOffline;
        m_view = null;
        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);

        // Red marks offline mode; white hides the marker against the page.
        if (bOffline)
        {
            lblOffline.BackgroundColor = Colors.Red;
        }
        else
        {
            lblOffline.BackgroundColor = Colors.White;
        }


        BrandPage();

        m_Services = this;
        m_szArea = szArea;
        lblClient.Text = szArea;
        //Check if there is an open survey record that has not been saved against the data
        string szSQL = "select SpMaintenanceReportingStaff, DOC_ID, SpMaintenanceDate from TEMPLATE_60132 where SpMaintenanceNameOfService='" + (m_szArea ?? "").Replace("'", "''") +
            "' and DOC_ID not in (select TEMPLATE_60132.DOC_ID from TEMPLATE_60132, template_60137 where template_60137.SpSigningRefId = TEMPLATE_60132.DOC_ID and template_60137.SpSigningArchived=1) order by SpMaintenanceDate DESC";

        // The SQL travels inside the request URL after App.Encrypt. HandleReturn receives the
        // reply.
        App.mp.CallServerFunctionRetry("GetSQLData?TID=60132&szSQL=" + App.Encrypt(szSQL),
        false, this.HandleReturn, true, null, m_bOffline);
    }

    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        btnAdd.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnAdd.TextColor = Color.FromHex(App.mp.m_szTextColour);

        btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }

    void Back_Tapped(System.Object sender, System.EventArgs e)
    {
        Navigation.PopAsync();
    }

    void Add_Tapped(System.Object sender, System.EventArgs e)
    {
        Navigation.PushAsync(new details(-1, m_bOffline, m_szArea));
    }

    public bool HandleReturn(string szIn)
    {

        // The grid starts with row 0 already defined, so the loop adds a row definition only for s
        // > 0, giving one row per record.
        Grid layout = new Grid();
        layout.RowDefinitions.Add(new RowDefinition());
        layout.ColumnDefinitions.Add(new ColumnDefinition());
        layout.ColumnDefinitions.Add(new ColumnDefinition());
        layout.ColumnDefinitions.Add(new ColumnDefinition());

      
        // A null reply or no rows still adds an empty grid and sets m_view, so AddIncident can
        // work afterwards.
        if (szIn != null)
        {
            szServicesRows = App.mp.getReturnedRows(szIn);
            if (szServicesRows != null)
            {
                for (int s = 0; s < szServicesRows.Length; s++)
                {
                    if (s > 0)
                        layout.RowDefinitions.Add(new RowDefinition());

                    MyButton mybBtn = new MyButton();
                    mybBtn.Clicked += NameText_Clicked;
                    mybBtn.Text = szServicesRows[s][0];
                    // All three buttons in a row carry the id parsed from the second field, so
                    // tapping any cell opens the same record.
                    mybBtn.myID = App.mp.Int32Parse(szServicesRows[s][1]);
                    mybBtn.TextColor = Colors.Black;
                    mybBtn.BackgroundColor = Colors.White;

                    MyButton mybID = new MyButton();
                    mybID.Clicked += NameText_Clicked;
                    mybID.Text = szServicesRows[s][1];
                    mybID.myID = App.mp.Int32Parse(szServicesRows[s][1]);
                    mybID.TextColor = Colors.Black;
                    mybID.BackgroundColor = Colors.White;

                    MyButton mybDate = new MyButton();
                    mybDate.Clicked += NameText_Clicked;
                    // DateTime.Parse throws on text it cannot read, which stops building the grid
                    // at that row.
                    mybDate.Text = DateTime.Parse(szServicesRows[s][2].ToString()).ToString("dd/MM/yyyy HH:mm"); ;
                    mybDate.myID = App.mp.Int32Parse(szServicesRows[s][1]);
                    mybDate.TextColor = Colors.Black;
                    mybDate.BackgroundColor = Colors.White;

                    layout.Children.Add(mybDate);
                    Grid.SetColumn(mybDate, 0);
                    Grid.SetRow(mybDate, s);


                    layout.Children.Add(mybID);
                    Grid.SetColumn(mybID, 1);
                    Grid.SetRow(mybID, s);

                    layout.Children.Add(mybBtn);                  
                    Grid.SetColumn(mybBtn, 2);
                    Grid.SetRow(mybBtn, s);
                  
                }
            }
        }

        // Each call adds a new grid to mainPanel, and m_view points only to the latest one.
        mainPanel.Children.Add(layout);
        m_view = layout;

        myscroll.InvalidateMeasure();
        return true;
    }

    /// <summary>
    /// The sender must be a MyButton, because the cast fails otherwise; m_nID keeps the last chosen
    /// id.
    /// </summary>
    private void NameText_Clicked(object sender, EventArgs e)
    {
        m_nID = ((MyButton)sender).myID;
        Navigation.PushAsync(new details(m_nID, m_bOffline, m_szArea));
    }

    public void AddIncident(string name, int ID, string date)
    {
        if (m_view != null)
        {
            // Each row holds three children, so the child count gives the next row index. For
            // example, 6 children means rows 0 and 1 exist and the new row is 2. Row 0 is already
            // defined when the grid is empty.
            int nRow = m_view.Children.Count / 3;
            if (nRow > 0)
                m_view.RowDefinitions.Add(new RowDefinition());

            MyButton mybBtn = new MyButton();
            mybBtn.Clicked += NameText_Clicked;
            mybBtn.Text = name;
            mybBtn.myID = ID;
            mybBtn.TextColor = Colors.Black;
            mybBtn.BackgroundColor = Colors.White;

            MyButton mybID = new MyButton();
            mybID.Clicked += NameText_Clicked;
            mybID.Text = ID.ToString();
            mybID.myID = ID;
            mybID.TextColor = Colors.Black;
            mybID.BackgroundColor = Colors.White;

            MyButton mybDate = new MyButton();
            mybDate.Clicked += NameText_Clicked;
            // The date text is shown as given, not reformatted as in HandleReturn.
            mybDate.Text = date;
            mybDate.myID = ID;
            mybDate.TextColor = Colors.Black;
            mybDate.BackgroundColor = Colors.White;

            // Children are added in the same order and to the same columns as in HandleReturn, so
            // appended rows match the existing layout.
            m_view.Children.Add(mybDate);
            Grid.SetColumn(mybDate, 0);
            Grid.SetRow(mybDate, nRow);


            m_view.Children.Add(mybID);
            Grid.SetColumn(mybID, 1);
            Grid.SetRow(mybID, nRow);

            m_view.Children.Add(mybBtn);
            Grid.SetColumn(mybBtn, 2);
            Grid.SetRow(mybBtn, nRow);

            myscroll.InvalidateMeasure();
        }
    }
}
