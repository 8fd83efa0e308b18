/*
 * Fetches an estimation report from the server for one client and site, and shows each HTML table
 * in the reply as a grid of text labels. The constructor stores the client ID and puts the site
 * name in lblSite. Create_Tapped reads both values back, encrypts them into the request and passes
 * HandleReturn as the callback. HandleReturn trims the reply to its body, parses it as XML and
 * rebuilds mainPanel with one Grid per table. The Label, Entry, Picker and Button subclasses add
 * only id and saved-value fields to the stock controls.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using static Microsoft.Maui.ApplicationModel.Permissions;
namespace MaintenanceLog.Views;


internal class MyLabel : Label
{
	public int myID = -1;
}

public class MySiteLabel : Label
{
	public int myID;
	public int savedID = 0;
	public MyShiftLabel btnLink = null;
	public bool bChanged;
	public int auth = 0;
	public string savedData = "";
	public List<string> siteID = new List<string>();
	public List<string> jobID = new List<string>();
	public List<string> savedSiteID = new List<string>();
	public List<string> savedJobID = new List<string>();
	public string employeeID = "";
	public string notes = "";
}

public class MyShiftLabel : Label
{
	public int myID;
	public MySiteLabel btnLink = null;
	public int stTime=0;
	public int enTime=0;
	public MyShiftLabel other;
	public string savedData = "";
	public List<string> shiftID = new List<string>();
	public List<string> savedShiftID = new List<string>();
	public string standardShiftID = "";
}


internal class MyAbsenceEntry : Entry
{
	public int myID = -1;
	public string savedData = "";
}


internal class MyPicker : Picker
{
	public int myID = -1;
}

internal class MyTimePicker : TimePicker
{
	public int myID = -1;
}

internal class MyEntry : Entry
{
	public int myID = -1;
}

internal class MyEditor : Editor
{
	public int myID = -1;
}
internal class MyButton : Button
{
	public int myID = -1;
}

internal class MyImageButton : ImageButton
{
	public int myID = -1;
}

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class estimationreport : ContentPage
{
	/// <summary>
	/// Set once in the constructor and sent as clientID on every report request.
	/// </summary>
	string m_szID = "";

	string[][] szEmailRows = null;

	public estimationreport(string szID, string szSite)
	{
		InitializeComponent();

		m_szID = szID;
		lblSite.Text = szSite;

		// With the bar and back button hidden, btnBack's Back_Tapped handler pops the page
		// instead.
		NavigationPage.SetHasNavigationBar(this, false);
		NavigationPage.SetHasBackButton(this, false);

		BrandPage();
	}

	public void BrandPage()
	{
		lblCompany.Text = App.mp.m_szName;

		btnCreate.BackgroundColor = Color.FromHex(App.mp.m_szColour);
		btnCreate.TextColor = Color.FromHex(App.mp.m_szTextColour);

		btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
		btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
	}

	public bool HandleFail(FailData fd)
	{
		// Every failure gets the same alert, whatever fd holds, and the method returns true.
		DisplayAlert("Communications Problem", "Server not found", "Close");

		return true;
	}

	public bool HandleReturn(string szIn)
	{
		if (szIn != null)
		{
			string szData = szIn;

			int start = szData.IndexOf("</body>");
			if (start != -1)
			{
				// Keeps everything through the closing tag, because 7 is the length of "</body>".
				// If the tag starts at index 500, characters 0 to 506 are kept and any text after
				// them is dropped before parsing. A reply without the tag, or a null reply, leaves
				// the panel unchanged.
				szData = szData.Substring(0, start + 7);

				// The first descendant of the parsed document is its root element, and table
				// elements are searched for beneath it.
				XElement bodyRoot = XDocument.Parse(szData).Descendants().ElementAt(0);

				IEnumerable<XElement> listNode = bodyRoot.Descendants();


				// Cleared before the loop so that each reply replaces the previous report instead
				// of adding to it.
				mainPanel.Children.Clear();

				foreach (XElement node in listNode)
				{
					if (node.Name == "table")
					{
						Grid myGrid = new Grid();
						myGrid.BackgroundColor = Colors.White;
						myGrid.Margin = new Thickness(0);
						myGrid.ColumnSpacing = 0;
						int nRow = 0; // rows of this table

						IEnumerable<XElement> trNodes = node.Descendants();


						foreach (XElement trNode in trNodes)
						{
							if (trNode.Name == "tr")
							{
								RowDefinition r = new RowDefinition();
								r.Height = new GridLength(1.0, GridUnitType.Auto);
								myGrid.RowDefinitions.Add(r);

								int nCol = 0;


								IEnumerable<XElement> tdNodes = trNode.Descendants();

								foreach (XElement tdNode in tdNodes)
								{
									if (tdNode.Name == "td")
									{
										// Column definitions are added only while nRow is 0, so
										// the cells of a table's first row set its column count. Each
										// column gets an equal star share of the width.
										if (nRow == 0)
										{
											ColumnDefinition c = new ColumnDefinition();

											c.Width = new GridLength(1.0, GridUnitType.Star);

											myGrid.ColumnDefinitions.Add(c);
										}
										Label lbl = new Label();
										lbl.VerticalTextAlignment = TextAlignment.Center;
										lbl.HorizontalTextAlignment = TextAlignment.Start;
										lbl.Text = tdNode.Value;
										lbl.TextColor = Colors.Black;

										myGrid.Children.Add(lbl);

										// For example, the third td of the second tr lands at row
										// 1, column 2, because nCol restarts at zero for each row.
										lbl.SetValue(Grid.ColumnProperty, nCol);
										lbl.SetValue(Grid.RowProperty, nRow);

										nCol++;
									}
								}
								nRow++;
							}
						}

						// Each table becomes its own Grid stacked in mainPanel. The scroll view's
						// measure is then invalidated so that its scroll extent includes the new
						// content.
						mainPanel.Children.Add(myGrid);

						((IView)myscroll).InvalidateMeasure();

					}
				}
			}
		}

		return true;
	}

	private string GetHtmlShell()
	{
		string generatedHTML = @"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd""><html xmlns=""http://www.w3.org/1999/xhtml"" ><head>    <title>Timesheet Report</title></head></html>";

		return generatedHTML;
	}


	void Back_Tapped(object sender, EventArgs e)
	{

		Navigation.PopAsync();

	}

	void Create_Tapped(object sender, EventArgs e)
	{

		// The site name is read back from lblSite, so the request uses the text the constructor
		// placed there. Both values pass through App.Encrypt before going into the query string.
		App.mp.CallServerFunctionRetry("GetEstimationReport?clientID="+ App.Encrypt(m_szID) + "&client="+ App.Encrypt(lblSite.Text), false, HandleReturn, true, "TGetEstimationReport", false);

	}
}
