/*
 * An image that, when tapped, pushes a new pickersearch page onto its Navigation stack and passes
 * it inspectionpage.m_cbClients.
 */
using MaintenanceLog.Views;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration.WindowsSpecific;
using Microsoft.Maui.Controls.Xaml;

namespace MaintenanceLog.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class TapImageC : Microsoft.Maui.Controls.Image  
	{
		public TapImageC() : base()
		{
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            // m_cbClients is read inside the handler, so each tap uses its value at that moment,
            // not at construction.
            tapGestureRecognizer.Tapped += (s, e) => { Navigation.PushAsync(new pickersearch(inspectionpage.m_cbClients));};
            this.GestureRecognizers.Add(tapGestureRecognizer);
        }
	}
}
