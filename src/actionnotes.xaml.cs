/*
 * Edits the note attached to one item of an actions object. The comment and photos of each saved
 * entry whose ID matches are loaded into the page, and saving replaces that entry with a new one
 * built from the text box and the files list. Photos are kept as base64 strings in the saved entry
 * and as MemoryStreams in files, which the photo page also receives and fills.
 */
using System;
using System.IO;

namespace MaintenanceLog.Views;

public partial class actionnotes : ContentPage
{
    private bool m_bOffline;
    private actions m_act;
    private int m_ID;
    /// <summary>
    /// Holds the bytes of every photo on the page, both loaded and newly taken; Save encodes each
    /// one back into the saved entry.
    /// </summary>
    public List<MemoryStream> files = new List<MemoryStream>();

    public actionnotes(bool bOffline, actions act, int ID)
    {
        m_bOffline = bOffline;
        m_act = act;
        m_ID = ID;

        InitializeComponent();

        BrandPage();

        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);

        foreach (savedItems s in m_act.sis)
        {
            if (s.ID == m_ID)
            {
                foreach (string ar in s.images)
                {
                    // FromBase64String throws FormatException on malformed text, which stops
                    // construction of the page.
                    Byte[] bt = Convert.FromBase64String(ar);

                    Image img = new Image();
                    // The factory makes a new stream each time the source is read, separate from
                    // the stream stored in files.
                    img.Source = ImageSource.FromStream(() => new MemoryStream(bt));
                    PadPhoto.Children.Add(img);
                    files.Add(new MemoryStream(bt)); // kept with the photos taken now when the item is saved again
                    myscroll.InvalidateMeasure();
                }
                tbComment.Text = s.Comments;
            }
        }
    }

    void Back_Tapped(System.Object sender, System.EventArgs e)
    {
        Navigation.PopAsync();
    }

    void Save_Tapped(System.Object sender, System.EventArgs e)
    {
        for (int i = 0; i < m_act.sis.Count; i++)
        {
            savedItems itm = m_act.sis[i];

            // Only the first entry with this ID is removed, because the loop breaks there.
            if (itm.ID == m_ID)
            {
                m_act.sis.Remove(itm);

                break;
            }
        }

        savedItems si = new savedItems();
        si.ID = m_ID;
        si.Comments = tbComment.Text;

        m_act.sis.Add(si);
        m_act.tickBox(m_ID);

        foreach (var bt in files)
        {
            Byte[] bz = bt.ToArray();

            si.images.Add(Convert.ToBase64String(bz));
        }

        Navigation.PopAsync();
    }

    async void Photo_Tapped(System.Object sender, System.EventArgs e)
    {
        Image img = new Image();

        // The empty img view goes to the photo page with files, and is added to the pad once the
        // push completes.
        await Navigation.PushAsync(new photo(img, files));

        PadPhoto.Children.Add(img);
        myscroll.InvalidateMeasure();
    }

    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;

        btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);

        btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);

        btnPhoto.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnPhoto.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }
}
