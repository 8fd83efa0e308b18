/*
 * Two tappable images for the action screen. TapImageA opens a pickersearch page over
 * actionpage.m_cbClients. TapImageAC opens a QRReader with "100". Its ScanResult selects the
 * client row whose third column equals the scanned text.
 */
using System.Resources;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace MaintenanceLog.Views
{
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Controls.Xaml;

    //
    //action screen Add client image access (to pickersearch to select from client list)
    //
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class TapImageA : Microsoft.Maui.Controls.Image
    {
        public TapImageA()
        {
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                Navigation.PushAsync(new pickersearch(actionpage.m_cbClients));
            };
            GestureRecognizers.Add(tap);
        }
    }

    //
    //action screen add Client with qrreader (to qrreader with "100")
    //
    public class TapImageAC : Microsoft.Maui.Controls.Image
    {
        public TapImageAC()
        {
            // Each construction overwrites App.apg, so it refers to the latest instance.
            App.apg = this;
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += async (s, e) =>
            {
                await Navigation.PushAsync(new QRReader("100"));
            };
            GestureRecognizers.Add(tap);
        }
        public void ScanResult(string result)
        {
            // iPos counts every row, short ones included, so it stays the row's position in
            // szClientRows.
            int iPos = 0; 
            foreach (String[] ar in actionpage.szClientRows)
            {
              // If several rows match, the last one wins; with no match the selection is
              // unchanged.
              if (ar.Length > 2 && ar[2] == result)
              {
                actionpage.m_cbClients.SelectedIndex = iPos;
              }
              iPos++;
            }
        }
    }
}
