/*
 * A page lists each row of a supplied table as a name with a switch and a "View Risk" button, and
 * keeps a parent ListView's ObservableCollection<ClientDisplay> in step with the switches. The
 * constructor builds one AreaDisplay per row and pre-selects those whose names are already in the
 * parent collection. Each CustomCell's Toggled handler adds or removes matching ClientDisplay
 * entries, and leaves a "<No selection>" placeholder when the collection is empty. The button asks
 * the server for that row's attachment, and HandleImage decodes the reply, writes the file and
 * opens it. The static fields ar, cbPublic and m_nType pass the latest page to the cells, so the
 * constructor with arguments must run before any cell is built.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using System.Net.Mime;
using System.Net.NetworkInformation;
using System.IO;
using System.Collections.ObjectModel;
using Microsoft.Maui.Platform;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.Net.Http;

// Update a selected and non-selected list
namespace MaintenanceLog.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectMultiple : ContentPage
	{
		/// <summary>
		/// Column 0 of each row is the ID sent to the server, and column 1 (plus column 2 when
		/// m_nType is 1) forms the display name.
		/// </summary>
		string[][] m_szAllRows;
		/// <summary>
		/// Cells are created by the DataTemplate with no link to their page, so they reach the
		/// latest page through this static field.
		/// </summary>
		static SelectMultiple ar;
		static ListView cbPublic;
		/// <summary>
		/// The constructor and the toggle handler both build names from this, so their names
		/// compare equal.
		/// </summary>
		static int m_nType;
		int nLines = 0;

		public SelectMultiple()
		{
			InitializeComponent();
			ar = this;
		}

		public SelectMultiple(string[][] szAllRows, ListView cbParent, int nType)
		{
			InitializeComponent();
			ar = this;

			cbPublic = cbParent;

			m_szAllRows = szAllRows;
			m_nType = nType;

			List<AreaDisplay> tempSelectedTasks = new List<AreaDisplay>();

			DataTemplate DTTemplate = new DataTemplate(typeof(CustomCell));

			// The parent's ItemsSource must be an ObservableCollection<ClientDisplay>, or this
			// cast throws.
			ObservableCollection<ClientDisplay> collection = (ObservableCollection<ClientDisplay>) cbPublic.ItemsSource;

			if (szAllRows != null)
			{
				for (int i = 0; i < szAllRows.Length; i++)
				{
					AreaDisplay ad = new AreaDisplay();
					// For example, the row {"7","Smith","Jo"} with type 1 gives the name "Smith,
					// Jo".
					if (m_nType == 1)
						ad.Name = szAllRows[i][1] + ", " + szAllRows[i][2];
					else
						ad.Name = szAllRows[i][1];
					ad.Selected = false;
					// A row starts selected if any parent entry has the same name.
					for (int j = 0; j < collection.Count; j++)
					{
						if (collection[j].Name == ad.Name)
							ad.Selected = true;
					}
					tempSelectedTasks.Add(ad);
				}

				cbSelect.ItemsSource = tempSelectedTasks;
				cbSelect.ItemTemplate = DTTemplate;
			}

			NavigationPage.SetHasBackButton(this, false);

			BrandPage();
		}

		public void BrandPage()
		{
			btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
		}

		void Back_Tapped(object sender, EventArgs e)
		{
			Navigation.PopAsync();
		}

		public bool HandleFail(FailData fd)
		{
			DisplayAlert("Communications Problem", "Server not found", "Close");

			return true;
		}

		/// <summary>
		/// Decodes pairs of uppercase hex digits into bytes: "4F" gives 4*16+15 = 79. An invalid
		/// first digit counts as 0, an invalid second digit zeroes the whole byte, and an odd
		/// trailing character is ignored.
		/// </summary>
		public byte[] LoadImage(string Img)
		{
			int i;
			byte[] bBytes = new byte[Img.Length / 2];
			for (i = 0; i < Img.Length / 2; i++)
			{
				uint b1, b2, b;
				b1 = Img[i * 2];
				b2 = Img[i * 2 + 1];
				b = 0;
				if (b1 >= 65 && b1 <= 70)
					b = (b1 - 65 + 10) * 16;
				else if (b1 >= 48 && b1 <= 57)
					b = (b1 - 48) * 16;
				else
					b = 0;
				if (b2 >= 65 && b2 <= 70)
					b += (b2 - 65 + 10);
				else if (b2 >= 48 && b2 <= 57)
					b += (b2 - 48);
				else
					b = 0;
				bBytes[i] = (byte) b;
			}
			return bBytes;
		}

		/// <summary>
		/// Server callback. The first returned row must hold the hex file data in column 0 and a
		/// backslash-separated path in column 1. Every branch returns true.
		/// </summary>
		public bool HandleImage(string szIn)
		{
			try
			{
				if (szIn != null)
				{
					string[][] szData = App.mp.getReturnedRows(szIn);
					if (szData.Length != 0)
					{
						if (szData[0].Length > 1)
						{
							// For "C:\docs\plan.pdf" the name after the last backslash,
							// "plan.pdf", is joined to the output folder with the platform's
							// separator.
							int nPos = szData[0][1].LastIndexOf("\\");
							if (nPos >= 0)
							{
								string szFile = "";
								if (Device.RuntimePlatform == "iOS")
									szFile = App.mp.m_HandleOutput("") + "/" + szData[0][1].Substring(nPos + 1, szData[0][1].Length - nPos - 1);
								else if (Device.RuntimePlatform == "WinUI")
									szFile = App.mp.m_HandleOutput("") + "\\" + szData[0][1].Substring(nPos + 1, szData[0][1].Length - nPos - 1);
								else
									szFile = App.mp.m_HandleOutput("") + "/" + szData[0][1].Substring(nPos + 1, szData[0][1].Length - nPos - 1);
								File.WriteAllBytes(szFile, LoadImage(szData[0][0]));
								Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Microsoft.Maui.ApplicationModel.OpenFileRequest { File = new Microsoft.Maui.Storage.ReadOnlyFile(szFile) });
							}
							else
								DisplayAlert("Risk Assessment", "File name cannot be found", "Close");
						}
						else
							DisplayAlert("Risk Assessment", "File cannot be found", "Close");
					}
					else
						DisplayAlert("Risk Assessment", "File does not exist", "Close");
				}
				else
					DisplayAlert("Risk Assessment", "Server returned an error", "Close");
			}
			catch (Exception e)
			{
				DisplayAlert("Risk Assessment", "An error has occurred when trying to open the file - " + e.Message, "Close");
			}
			return true;
		}

		private class CustomCell : ViewCell
		{
			Label nameText;
			Switch selectedText;
			MyButton btnText;
			
			public void cbSelect_SelectionChanged(object sender, EventArgs e)
			{
				var toggled = ((ToggledEventArgs) e).Value;

				ObservableCollection<ClientDisplay> collection = (ObservableCollection<ClientDisplay>) cbPublic.ItemsSource;
				// The placeholder is removed first so it never sits beside real entries.
				for (int i = 0; i < collection.Count; i++)
				{
					ClientDisplay cd = collection[i];
					if (cd.Name == "<No selection>")
					{
						collection.Remove(cd);
						break;
					}
				}
				if (ar.m_szAllRows != null)
				{
					for (int i = 0; i < ar.m_szAllRows.Length; i++)
					{
						string szName;
						szName = ar.m_szAllRows[i][1];
						if (SelectMultiple.m_nType == 1)
							szName = ar.m_szAllRows[i][1] + ", " + ar.m_szAllRows[i][2];
						
						// Every row whose built name equals this cell's label is handled, so
						// duplicate row names add several entries.
						if (szName == nameText.Text)
						{
							if (toggled)
							{
								ClientDisplay td = new ClientDisplay();
								td.Name = szName;
								td.ID = App.mp.Int32Parse(ar.m_szAllRows[i][0]);
								collection.Add(td);
							}
							else
							{
								// The index steps back after each removal so the next element is
								// not skipped, and every entry with this name is removed.
								for (int j = 0; j < collection.Count; j++)
								{
									ClientDisplay cd = collection[j];
									if (cd.Name == nameText.Text)
									{
										collection.Remove(cd);
										j--;
									}
								}
							}
						}
					}
				}
				// An empty collection gets the placeholder with ID -1.
				if (collection.Count == 0)
				{
					ClientDisplay cd = new ClientDisplay();
					cd.Name = "<No selection>";
					cd.ID = -1;
					collection.Add(cd);
				}
				cbPublic.ItemsSource = collection;
			}

			public CustomCell()
			{
				nameText = new Label();
				nameText.TextColor = Colors.Black;
				nameText.VerticalTextAlignment = TextAlignment.Center;
				nameText.HorizontalTextAlignment = TextAlignment.Center;
				nameText.SetBinding(Label.TextProperty, "Name");

				selectedText = new Switch();
				selectedText.Toggled += cbSelect_SelectionChanged;
				selectedText.SetBinding(Switch.IsToggledProperty, "Selected");

				btnText = new MyButton();
				btnText.Margin = 1;
				btnText.Text = "View Risk";
				// Each new cell takes the count of cells created so far as its row index into
				// m_szAllRows; a click takes the row that the cell shows then, however the list made or reused it.
				btnText.myID = ar.nLines;
				btnText.Clicked += BtnText_Clicked;

				var grid = new Grid();
				grid.RowDefinitions.Add(new RowDefinition());
				grid.ColumnDefinitions.Add(new ColumnDefinition());
				grid.ColumnDefinitions.Add(new ColumnDefinition());
				grid.ColumnDefinitions.Add(new ColumnDefinition());

				grid.Children.Add(selectedText);
				Grid.SetColumn(selectedText, 1);
				Grid.SetRow(selectedText, 0);
				grid.Children.Add(nameText);
				Grid.SetColumn(nameText, 0);
				Grid.SetRow(nameText, 0);
				grid.Children.Add(btnText);
				Grid.SetColumn(btnText, 2);
				Grid.SetRow(btnText, 0);

				View = grid;
				ar.nLines++;
			}

			private void BtnText_Clicked(object sender, EventArgs e)
			{
				MyButton b = (MyButton) sender;
				// The item's position in the list equals its row in m_szAllRows, because the
				// constructor adds one item per row in order.
				b.myID = ((List<AreaDisplay>) ar.cbSelect.ItemsSource).IndexOf((AreaDisplay) BindingContext);

				string szSend;
				// The row's column 0 goes as the id, and the reply is passed to HandleImage.
				szSend = "HomeRAAttachments?id=" + ar.m_szAllRows[b.myID][0];
				App.mp.CallServerFunctionRetry(szSend, false, ar.HandleImage, true, "", false);
			}
		}

		/// <summary>
		/// Items bound by CustomCell: Name goes to the label and Selected to the switch.
		/// </summary>
		private class AreaDisplay
		{
			public string Name { get; set; }
			public bool Selected { get; set; }
		}
	}
}
