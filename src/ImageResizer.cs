using Microsoft.Maui.Graphics.Platform;

namespace MaintenanceLog.Views
{
    // Shrinks a picture so that its longest side is at most nMaxSize and answers it as JPEG bytes
    public static class ImageResizer
    {
        public static Task<byte[]> Downsize(Stream stream, int nMaxSize)
        {
            return Task.Run(() =>
            {
                Microsoft.Maui.Graphics.IImage image = PlatformImage.FromStream(stream);
                if (image.Width > nMaxSize || image.Height > nMaxSize)
                {
                    image = image.Downsize(nMaxSize, true);
                }
                return image.AsBytes(ImageFormat.Jpeg);
            });
        }
    }
}
