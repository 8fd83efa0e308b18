/*
 * An image control that, when tapped, opens a new pickersearch page built from
 * estimationpage.m_cbClients.
 */
#pragma warning disable

namespace MaintenanceLog.Views
{
    using Microsoft.Maui;
    using Microsoft.Maui.Controls;
	using Microsoft.Maui.Controls.Xaml;

	using Microsoft.Maui.Storage;


	[XamlCompilation(XamlCompilationOptions.Compile)]
    public class TapImageE : Image
    {
		public TapImageE()
		{
			TapGestureRecognizer recognizer = new TapGestureRecognizer();
			recognizer.Tapped += (s, e) => {
				// Each tap builds a fresh page, so tapping twice pushes two pages.
				this.Navigation.PushAsync(new pickersearch(estimationpage.m_cbClients));
			};

			// The Tapped handler only runs once the recognizer is attached to this image.
			this.GestureRecognizers.Add(recognizer);
		}
	}

}

#pragma warning restore
