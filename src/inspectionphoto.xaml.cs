/*
 * Shows the photos stored for one inspection item and lets the user capture and upload more. The
 * constructor asks the server for the item's saved photos, and HandleGeneral decodes each returned
 * base64 image into an Image in the PadPhoto stack. Photo_Tapped opens the photo page with a fresh
 * Image and the files list, then adds that Image to the stack. Save_Tapped sends each stream in
 * files in its own server call, and m_nSaving counts the replies so that HandleSave pops the page
 * after the last one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.IO;

namespace MaintenanceLog.Views;

public partial class inspectionphoto : ContentPage
{
    /// <summary>
    /// Passed to the photo page by Photo_Tapped; Save_Tapped uploads one request per stream it
    /// holds.
    /// </summary>
    public List<MemoryStream> files = new List<MemoryStream>();
    public List<savedItems> sis = new List<savedItems>();
    bool m_bOffline;
    inspectiondetail m_detail;
    string[][] szPhotoRows;
    int m_ID;
    int m_nClosed;
    int m_nSaving; // replies still to come

    public inspectionphoto(bool bOffline, inspectiondetail detail, int ID, int nClosed)
	{
        m_bOffline = bOffline;
        m_detail = detail;
        m_ID = ID;
        m_nClosed = nClosed;
		InitializeComponent();
        BrandPage();
        // Only the value 1 disables capture and saving; every other value leaves both buttons
        // enabled.
        if (m_nClosed == 1)
        {
            btnPhoto.IsEnabled = false;
            btnSave.IsEnabled = false;
        }
        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);
        // The item ID is encrypted before it goes into the query string, and the reply is handled
        // by HandleGeneral.
        string szUrl = "GetInspectionPhotos?ItemID=" + App.Encrypt(m_ID.ToString());
        App.mp.CallServerFunctionRetry(szUrl, false, HandleGeneral, true, null, m_bOffline);

    }
    /// <summary>
    /// Reply handler for the photo request. A null reply leaves sis empty and adds no images. Each
    /// row gives the ID in column 0 and a base64 image in column 1.
    /// </summary>
    public bool HandleGeneral(String szIn)
    {
        sis.Clear();
        if (szIn != null)
        {
            szPhotoRows = App.mp.getReturnedRows(szIn);
            foreach (String[] sa in szPhotoRows)
            {
                savedItems si = new savedItems();
                si.ID = App.mp.Int32Parse(sa[0]);
                si.images.Add(sa[1]);
                sis.Add(si);
            }
            foreach (savedItems si1 in sis)
            {
                foreach(String image in si1.images)
                {
                    var imageBytes = Convert.FromBase64String(image);
                    Microsoft.Maui.Controls.Image img = new Microsoft.Maui.Controls.Image();
                    // The factory builds a new MemoryStream over the decoded bytes each time the
                    // source is read, so the image can load more than once.
                    img.Source = ImageSource.FromStream(()=>{return new MemoryStream(imageBytes);});
                    PadPhoto.Children.Add(img);
                    myscroll.InvalidateMeasure();
                }
            }
        }
        return true;
    }

    void Back_Tapped(System.Object sender, System.EventArgs e)
    {
        Navigation.PopAsync();
    }

    void Save_Tapped(System.Object sender, System.EventArgs e)
    {
        // One server call per captured stream; the page pops when the last reply is in, so that
        // HandleSave's alerts are seen on it.
        m_nSaving = files.Count;
        foreach(MemoryStream ms in files)
        {
            String imageString;
            String szImage = App.Encrypt(System.Convert.ToBase64String(ms.ToArray()));
            imageString = "SaveInspectionPhotos?DID=" + "0";
            imageString += "&ItemID=" + App.Encrypt(m_ID.ToString());
            imageString += "&Image=" + szImage;
            App.mp.CallServerFunctionRetry(imageString, false, HandleSave, true, null, m_bOffline);
        }
        // With no streams there are no replies to wait for, so the page pops here instead of in
        // HandleSave.
        if (files.Count == 0)
        {
            Navigation.PopAsync();
        }
    }
    public bool HandleSave(string szIn)
    {
        // The count goes down before the reply is checked, so a null or short reply still counts
        // toward closing the page. For example, with two streams the count goes 2, 1, 0, and the
        // page pops on the second reply.
        m_nSaving--;
        if ((szIn != null) && (szIn.Length >= 2))
        {
            if (szIn.Substring(0, 2) == "OK")
            {
                DisplayAlert("Inspection", "Inspection successfully downloaded", "Close");
            }
            else
            {
                DisplayAlert("Communications Problem", "Inspection download failed", "Close");
            }
        }
        if (m_nSaving == 0)
        {
            Navigation.PopAsync();
        }
        return true;
    }

    async void Photo_Tapped(System.Object sender, System.EventArgs e)
    {
        Microsoft.Maui.Controls.Image imgClean = new Microsoft.Maui.Controls.Image();
        // imgClean is added to PadPhoto once the push completes. It shows whatever source it is
        // given after that.
        await Navigation.PushAsync(new photo(imgClean, files));
        PadPhoto.Children.Add(imgClean);
        myscroll.InvalidateMeasure();
    }

    /// <summary>
    /// Applies the colours and company name held on App.mp to the page label and its three buttons.
    /// </summary>
    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        btnSave.BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szColour);
        btnSave.TextColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szTextColour);
        btnBack.BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szColour);
        btnBack.TextColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szTextColour);
        btnPhoto.BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szColour);
        btnPhoto.TextColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szTextColour);
    }
}
