/*
 * Builds the main menu: the header is branded from App.mp's name and colours, an offline banner is
 * coloured, and each entry in App.mp.szAreaRows becomes a full-width button in a one-column grid.
 * Tapping a button opens the services page for that area.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Runtime.CompilerServices;

namespace MaintenanceLog.Views;

public partial class main : ContentPage
{
	/// <summary>
	/// Static, so it is shared by every instance. Lbl_Clicked reads it, so it holds the flag from
	/// whichever page was constructed last.
	/// </summary>
	public static bool m_bOffline;

	public main(bool bOffline)
	{
		m_bOffline = bOffline;
        InitializeComponent();

        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);    
        if (bOffline)
            lblOffline.BackgroundColor = Colors.Red;
        else
            lblOffline.BackgroundColor = Colors.White;

        BrandPage();

		Grid lGrid = new Grid();
		lGrid.RowDefinitions.Add(new RowDefinition());
		lGrid.ColumnDefinitions.Add(new ColumnDefinition());

		int iRow = 0;
        foreach(string lrow in App.mp.szAreaRows)
		{
			Button lbl = new Button();
			lbl.VerticalOptions = LayoutOptions.Center;
			lbl.HorizontalOptions = LayoutOptions.FillAndExpand;
			lbl.Text = lrow;
			lbl.TextColor = Color.FromHex(App.mp.m_szTextColour);
			lbl.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            lbl.Clicked += Lbl_Clicked;

			// Row 0 is created before the loop, so three areas give three rows and no empty row.
			if (iRow > 0)
				lGrid.RowDefinitions.Add(new RowDefinition());

			lGrid.Children.Add(lbl);
			Grid.SetColumn(lbl, 0);
			Grid.SetRow(lbl, iRow);
			iRow++;
		}

		mainPanel.Children.Add(lGrid);
		myscroll.InvalidateMeasure();
	}

    private void Lbl_Clicked(object? sender, EventArgs e)
    {
		// The button's caption doubles as the area name passed to the services page.
		Navigation.PushAsync(new services(m_bOffline, ((Button)sender).Text));
    }
 
	public void BrandPage()
	{
        lblCompany.Text = App.mp.m_szName;
        btnLogOut.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnLogOut.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }


    private void LogOut_Tapped(object? sender, EventArgs e)
    {
		Navigation.PopAsync();
    }
}
