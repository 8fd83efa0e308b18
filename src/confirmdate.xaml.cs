/*
 * A page that asks for a week-commencing Monday. It opens with the picker set to the Monday of the
 * current week and colours its buttons from App.mp. On OK it pushes clockingconfirm with the
 * chosen date and this page; if the date is not a Monday, it resets the picker and shows a
 * warning.
 */
using System;
using Microsoft.Maui.Controls.Xaml;

namespace MaintenanceLog.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class confirmdate : ContentPage
{
    DateTime now;
    public confirmdate()
    {
        InitializeComponent();
        BrandPage();
        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);
        now = DateTime.Now;

        // Steps back to this week's Monday at midnight. For example, a Thursday goes back three
        // days, and a Sunday counts as the week's last day, so it goes back six.
        if (now.DayOfWeek == DayOfWeek.Monday) { now = now.Date; }
        else if (now.DayOfWeek == DayOfWeek.Tuesday) { now = now.AddDays(-1).Date; }
        else if (now.DayOfWeek == DayOfWeek.Wednesday) { now = now.AddDays(-2).Date; }
        else if (now.DayOfWeek == DayOfWeek.Thursday) { now = now.AddDays(-3).Date; }
        else if (now.DayOfWeek == DayOfWeek.Friday) { now = now.AddDays(-4).Date; }
        else if (now.DayOfWeek == DayOfWeek.Saturday) { now = now.AddDays(-5).Date; }
        else if (now.DayOfWeek == DayOfWeek.Sunday) { now = now.AddDays(-6).Date; }

        DateOccurred.Date = now;
    }

    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour); ;
        btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);

        btnOK.BackgroundColor = Color.FromHex(App.mp.m_szColour); ;
        btnOK.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }
    private void OnDateSelected(object sender, EventArgs e)
    {
    }

    private void btnBack_Clicked(object sender, EventArgs e)
    {
        Back();
    }

    public void Back()
    {
        this.Navigation.PopAsync();
    }

    private void btnOK_Clicked(object sender, EventArgs e)
    {
        // Holds the last accepted Monday so that a non-Monday pick can be put back in the picker.
        DateTime d = now;
        if (DateOccurred.Date.Value.DayOfWeek == DayOfWeek.Monday)
        {
            now = DateOccurred.Date.Value;
            Navigation.PushAsync(new Views.clockingconfirm(now, this));
        }
        else
        {
            DateOccurred.Date = d;
            DisplayAlert("Date", "Please select a Monday for week commencing date", "Close");
        }
    }
}
