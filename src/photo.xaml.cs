/*
 * Captures one photo from the camera view, converts it to BMP, downsizes it with
 * ImageResizer.Downsize(…, 500) and returns it to the caller through the shared Image and stream
 * list. When the view reports its cameras loaded, cameraRestart picks a camera, sizes the view to
 * the screen and restarts the preview.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Camera.MAUI;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Devices;

namespace MaintenanceLog.Views;

public partial class photo : ContentPage
{
    public double m_width;
    public double m_height;
    Image m_img;
    /// <summary>
    /// Caller's list; each successful capture appends one stream.
    /// </summary>
    List<MemoryStream> m_mst;
    public photo(Image img, List<MemoryStream> mst)
    {
        InitializeComponent();
        m_img = img;
        m_mst = mst;
        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);
    }

    async void btnOK_Clicked(object sender, EventArgs e)
    {
        Stream stream = await cameraView.TakePhotoAsync(Camera.MAUI.ImageFormat.JPEG);
        Microsoft.Maui.Graphics.IImage image = PlatformImage.FromStream(stream);
        if (image != null)
        {
            Stream bmpStream = image.AsStream(Microsoft.Maui.Graphics.ImageFormat.Bmp);
            byte[] photo_data = await ImageResizer.Downsize(bmpStream, 500);
            MemoryStream memory = new MemoryStream(photo_data);
            // The factory hands back this same stream, which m_mst also holds.
            m_img.Source = ImageSource.FromStream(() => memory);
            m_mst.Add(memory);
        }
        // Pops even when decoding failed, leaving the image and list unchanged.
        Navigation.PopAsync();
    }

    public void cameraRestart()
    {
        int nCamera = 0;
        // With no cameras this yields -1, so the check below skips setup.
        if (cameraView.Cameras.Count <= nCamera) {nCamera = cameraView.Cameras.Count - 1;}
        if (nCamera >= 0)
        {
            cameraView.Camera = cameraView.Cameras[nCamera];
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            // Converts pixels to device-independent units, e.g. 1080 / 2.625 ≈ 411.4.
            m_width = mainDisplayInfo.Width / mainDisplayInfo.Density;
            m_height = mainDisplayInfo.Height / mainDisplayInfo.Density;
            cameraView.WidthRequest=m_width;
            cameraView.HeightRequest=m_height;
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await cameraView.StopCameraAsync();
                await cameraView.StartCameraAsync();
            });
        }
    }

    private void cameraView_CamerasLoaded(object sender, EventArgs e)
    {
        cameraRestart();
    }

    private void btnCancel_Clicked(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }
}
