using Microsoft.Maui.Controls;
using System;

#if ANDROID
using Android.Content;
using Android.Provider;
#endif
    

namespace MaintenanceLog.Views;

public partial class areas : ContentPage
{
    private string[][] szAreaRows;
    static areas ar;

    public areas()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);
        BrandPage();
        ar = this;

        App.mp.CallServerFunctionRetry("GetAreas", false, HandleReturn, true, null, false);
    }
    
    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }

    void Back_Tapped(object sender, EventArgs e)
    {
        this.Navigation.PopToRootAsync();
    }

    public Boolean HandleReturn(string szIn)
    {
        return true;
    }
}
