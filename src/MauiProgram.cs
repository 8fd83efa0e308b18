/*
 * Builds the MAUI app with App as its root and registers the Camera.MAUI camera view.
 */
using Camera.MAUI;

namespace MaintenanceLog
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>().UseMauiCameraView();
            return builder.Build();
        }
    }
}
