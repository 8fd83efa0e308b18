/*
 * Edits the notes of a passed-in MySiteLabel on a page styled with the app's name and colours;
 * Save stores the text on the label, and Back leaves it unchanged.
 */
using MySiteLabel = MaintenanceLog.Views.MySiteLabel;

namespace MaintenanceLog.Views;

public partial class rotanotes : ContentPage
{
    MySiteLabel m_mb;

    public rotanotes(ref MySiteLabel mb)
	{
		InitializeComponent();

        m_mb = mb;
        tbNote.Text = m_mb.notes;

        BrandPage();
    }

    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);

    }

    private void btnSave_Clicked(object sender, EventArgs e)
    {
        m_mb.notes = tbNote.Text;
        // The label's text becomes savedData, a space, then the note, so "A1" and "oil" give "A1
        // oil".
        m_mb.Text = m_mb.savedData + " " + tbNote.Text;
        Navigation.PopAsync();
    }

    private void btnBack_Clicked(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }
}
