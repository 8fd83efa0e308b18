// Stand-in for the Camera.MAUI camera control package, which is not served here: only the members
// that the app calls. There is no camera: the phone stand-in hands the running view what it sees,
// a QR code's text (Scan) or an image file (Photograph). Nothing is decoded or rendered.
using System.Collections.ObjectModel;
using Camera.MAUI.ZXingHelper;

namespace Camera.MAUI;

public enum ImageFormat
{
    JPEG
}

public class CameraInfo
{
}

public static class CameraViewRegistration
{
    // a MAUI app registers the camera view's handler here; the phone stand-in needs none
    public static MauiAppBuilder UseMauiCameraView(this MauiAppBuilder builder) => builder;
}

public class CameraView : View
{
    // the view whose camera is started, if any
    public static CameraView Running { get; private set; }
    static string m_szImageFile;

    public ObservableCollection<CameraInfo> Cameras { get; } = new ObservableCollection<CameraInfo> { new CameraInfo() };
    public CameraInfo Camera { get; set; }
    public bool BarCodeDetectionEnabled { get; set; }

    public event EventHandler CamerasLoaded;
    public event EventHandler<BarcodeEventArgs> BarcodeDetected;

    protected override void OnParentSet()
    {
        base.OnParentSet();
        if (Parent != null)
            Dispatcher.Dispatch(() => CamerasLoaded?.Invoke(this, EventArgs.Empty));
    }

    public Task StartCameraAsync()
    {
        Running = this;
        return Task.CompletedTask;
    }

    public Task StopCameraAsync()
    {
        if (Running == this)
            Running = null;
        return Task.CompletedTask;
    }

    public Task<Stream> TakePhotoAsync(ImageFormat format)
    {
        if (Running != this || m_szImageFile == null)
            return Task.FromResult<Stream>(null);
        return Task.FromResult<Stream>(File.OpenRead(m_szImageFile));
    }

    // The running camera sees a QR code; false when no camera is running or it detects no codes
    public static bool Scan(string code)
    {
        CameraView view = Running;
        if (view == null || !view.BarCodeDetectionEnabled)
            return false;
        view.BarcodeDetected?.Invoke(view, new BarcodeEventArgs { Result = new[] { new BarcodeResult { Text = code } } });
        return true;
    }

    // The camera sees this image file from now on
    public static void Photograph(string file)
    {
        m_szImageFile = file;
    }
}
