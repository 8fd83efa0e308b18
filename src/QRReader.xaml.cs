/*
 * Reads one QR code with the first camera that is found and passes its text back. A code scanned
 * to choose a site (dirn "100") goes to App.apg.ScanResult; a clocking goes to home.ip.ScanResult
 * along with its direction. The camera starts once CamerasLoaded fires. The first detection stops
 * the camera, pops the page and then hands on the result.
 */
using Camera.MAUI.ZXingHelper;

namespace MaintenanceLog.Views;

public partial class QRReader : ContentPage
{
    string m_szDirn;
    /// <summary>
    /// Detections can keep firing until the camera stops; this flag is checked and set on the main
    /// thread, so only the first code is handed on.
    /// </summary>
    bool m_bRead = false;

    // dirn: "In" / "Out" for a clocking, "100" to choose the site on the actions page
    public QRReader(string dirn)
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);
        m_szDirn = dirn;
        btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnCancel.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }

    private void cameraView_CamerasLoaded(object sender, EventArgs e)
    {
        if (cameraView.Cameras.Count > 0)
        {
            cameraView.Camera = cameraView.Cameras[0];
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await cameraView.StopCameraAsync();
                await cameraView.StartCameraAsync();
            });
        }
    }

    private void cameraView_BarcodeDetected(object sender, BarcodeEventArgs args)
    {
        // Only the first decoded result is used, and its text is read before the work moves to the
        // main thread.
        string szCode = args.Result[0].Text;
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            if (m_bRead)
                return;
            m_bRead = true;
            await cameraView.StopCameraAsync();
            // The page is popped before the result is handed on, so the handler runs with the
            // previous page back on top.
            await Navigation.PopAsync();
            if (m_szDirn == "100")
                App.apg.ScanResult(szCode);
            else
                home.ip.ScanResult(szCode, m_szDirn);
        });
    }

    private void btnCancel_Clicked(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }
}
