// Stand-in for the Camera.MAUI camera control package (see CameraView.cs): what its BarcodeDetected
// event hands on, the codes the camera saw.
namespace Camera.MAUI.ZXingHelper;

public class BarcodeResult
{
    public string Text { get; set; }
}

public class BarcodeEventArgs : EventArgs
{
    public BarcodeResult[] Result { get; set; }
}
