/*
 * Shows inspection reports for one client over a chosen date range, and can also queue the same
 * report as email. The constructor sets the default range and asks the server for the alarm email
 * addresses, which HandleEmail keeps in szEmailRows. Both create buttons send the same report
 * request with HandleReturn as its callback. The sendMail flag, set by the button that was tapped,
 * tells HandleReturn whether to mail the result as well. HandleReturn turns each HTML table in the
 * reply into a Grid of labels and, when mailing, wraps the HTML in a page shell with a scoring key
 * and gives SendEmail one queue record per recipient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls.Xaml;
using System.Xml.Linq;
using System.Security.Cryptography;

namespace MaintenanceLog.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class reports : ContentPage
{
    /// <summary>
    /// The two create buttons set this flag, and HandleReturn reads it and then clears it, so only
    /// a request started by CreateEmail_Tapped mails its result.
    /// </summary>
    private bool sendMail;
    /// <summary>
    /// Rows from the email-address query, where column 0 of each row is a recipient. HandleEmail
    /// fills it, so sending email needs that reply to have arrived first.
    /// </summary>
    private string[][] szEmailRows;
    /// <summary>
    /// Client ID, sent encrypted in each report request.
    /// </summary>
    private string m_szID = "";

    public reports(string szID, string szSite)
    {
        InitializeComponent();
        m_szID = szID;
        lblSite.Text = szSite;
        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);
        BrandPage();

        // Six days back plus today gives a seven-day range that includes both ends.
        DateFrom.Date = DateTime.Now.Date.AddDays(-6);
        DateTo.Date = DateTime.Now.Date;
        // Loads the recipient addresses once, when the page is built; the reply goes to
        // HandleEmail.
        App.mp.CallServerFunctionRetry("GetSQLData?TID=60029&szSQL=" + App.Encrypt("select AlarmsEmailSettingTo from TEMPLATE_60029 order by AlarmsEmailSettingTo"), false, HandleEmail, true, "TGetSQL", false);
    }

    /// <summary>
    /// FromHex parses the stored colour strings, so all three buttons use the same background and
    /// text colours.
    /// </summary>
    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        btnCreate.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnCreate.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnCreateEmail.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnCreateEmail.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }

    /// <summary>
    /// Shows a fixed alert whatever fd holds, and returns true.
    /// </summary>
    public bool HandleFail(FailData fd)
    {
        DisplayAlert("Communications Problem", "Server not found", "Close");
        return true;
    }

    public bool HandleEmail(string szIn)
    {
        // A null reply leaves any earlier rows in place.
        if (szIn != null)
        {
            szEmailRows = App.mp.getReturnedRows(szIn);
        }
        return true;
    }
    public bool HandleReturn(string szIn)
    {
        if (szIn != null)
        {
            string szInBody = szIn;
            int ptr1 = szInBody.IndexOf("</body>");
            if (ptr1 != -1)
            {
                // Adding 7, the length of "</body>", keeps the closing tag so the cut text ends on
                // a closed element; anything after it is dropped before parsing.
                szInBody = szInBody.Substring(0, ptr1 + 7);
                // Takes the first element under the parsed root and searches all of its
                // descendants, at any depth, for tables.
                var descendants = XDocument.Parse(szInBody).Descendants().ElementAt(0).Descendants();
                // Old report grids are removed only when a body was found.
                mainPanel.Children.Clear();
                foreach (XElement element in descendants)
                {
                    if (element.Name == "table")
                    {
                        //generate grid
                        Microsoft.Maui.Controls.Grid mygrid = new Microsoft.Maui.Controls.Grid();
                        mygrid.BackgroundColor = Colors.White;
                        mygrid.Margin = new Thickness(0);
                        mygrid.ColumnSpacing = 0;
                        int i = 0; // rows of this table: its first row makes the columns
                        foreach (XElement element2 in element.Descendants())
                        {
                            if (element2.Name == "tr")
                            {
                                //enumerate row summing columns
                                Microsoft.Maui.Controls.RowDefinition row = new RowDefinition();
                                // Auto height lets each row grow to fit its tallest label.
                                row.Height = new GridLength(1, GridUnitType.Auto);
                                mygrid.RowDefinitions.Add(row);

                                int col = 0;
                                foreach (XElement element3 in element2.Descendants())
                                {
                                    if (element3.Name == "td")
                                    {
                                        //add columns
                                        if (i == 0)
                                        {
                                            // Columns come from the first row only, each a star of
                                            // weight 1, so a first row of three cells gives three
                                            // columns, each a third of the width.
                                            Microsoft.Maui.Controls.ColumnDefinition c = new ColumnDefinition();
                                            c.Width = new GridLength(1, GridUnitType.Star);
                                            mygrid.ColumnDefinitions.Add(c);
                                        }

                                        //generate a label
                                        Microsoft.Maui.Controls.Label mylabel = new Microsoft.Maui.Controls.Label();
                                        mylabel.TextColor = Colors.Black;
                                        mylabel.VerticalTextAlignment = TextAlignment.Center;
                                        mylabel.HorizontalTextAlignment = TextAlignment.Start;
                                        mylabel.Text = element3.Value;
                                        mygrid.Children.Add(mylabel);
                                        // Cell k of row i goes to column k, row i; col starts
                                        // again at 0 for every row.
                                        Microsoft.Maui.Controls.Grid.SetColumn(mylabel, col);
                                        Microsoft.Maui.Controls.Grid.SetRow(mylabel, i);
                                        col++;
                                    }
                                }
                                i++;
                            }
                        }
                        mainPanel.Children.Add(mygrid);
                        // Asks the scroll view to measure again so the height of the new grid is
                        // taken into account.
                        myscroll.InvalidateMeasure();
                    }
                }
            }
            // Runs even when no "</body>" was found; szInBody is then the whole reply.
            if (sendMail)
            {
                //send email of returned tables to email recepients
                string szHtml = GetHtmlShell();
                int ptr2 = szHtml.IndexOf("</html>");
                if (ptr2 != -1)
                {
                    // Puts the report body and the scoring key just before "</html>", after the
                    // shell's head, so the mail reads shell head, report, key, closing tag.
                    szHtml = szHtml.Substring(0, ptr2) + szInBody + GetScoringKey() + szHtml.Substring(ptr2);
                }
                List<EmailQueue> eql = new List<EmailQueue>();
                foreach (string[] s in szEmailRows)
                {
                    EmailQueue eq = new EmailQueue();
                    eq.To = s[0];
                    eq.Status = "New";
                    eq.Subject = "Inspection";
                    eq.Body = szHtml;
                    eq.Date = DateTime.Now;
                    // Null or blank addresses are skipped; every other row gets its own record
                    // with the same body and time.
                    if ((eq.To != null) && (eq.To != ""))
                    {
                        eql.Add(eq);
                    }
                }
                SendEmail(eql);
            }
        }
        // Cleared after every reply, including a null one, so a later plain report does not also
        // send mail.
        sendMail = false;
        return true;
    }

    /// <summary>
    /// Fixed HTML added to mailed reports only; the on-screen grids never show it.
    /// </summary>
    string GetScoringKey()
    {
        return "<br/>How scoring works:<br/>" +
               "<table border=\"1\" style=\"border-collapse:collapse\">" +
               "<tr>" +
               "<td>1" +
               "</td>" +
               "<td>Falls significantly below specification." +
               "</td>" +
               "</tr>" +
               "<tr>" +
               "<td>2" +
               "</td>" +
               "<td>Mainly meets specification with some minor failure." +
               "</td>" +
               "</tr>" +
               "<tr>" +
               "<td>3" +
               "</td>" +
               "<td>Meets the specification." +
               "</td>" +
               "</tr>" +
               "<tr>" +
               "<td>Formula" +
               "</td>" +
               "<td>To calculate the total average score: divide the total score by the number of zones/floors audited, then round up/down to the nearest whole number." +
               "</td>" +
               "</tr>" +
               "</table>" +
               "<br/>Signature: _______________________<br/>";
    }

    private string GetHtmlShell()
    {
        return "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\"><html xmlns=\"http://www.w3.org/1999/xhtml\" ><head>    <title>Timesheet Report</title></head></html>";
    }

    void Back_Tapped(System.Object sender, System.EventArgs e)
    {
        Navigation.PopAsync();
    }

    void Create_Tapped(System.Object sender, System.EventArgs e)
    {
        sendMail = false;
        // Same request as CreateEmail_Tapped; only the flag differs. Dates are sent as text in
        // year-month-day, 24-hour form.
        App.mp.CallServerFunctionRetry("GetInspectionReport?dateFrom=" + App.Encrypt(DateFrom.Date.Value.ToString("yyyy-MM-dd HH:mm:ss")) + "&dateTo=" + App.Encrypt(DateTo.Date.Value.ToString("yyyy-MM-dd HH:mm:ss")) + "&clientID=" + App.Encrypt(m_szID) + "&reportType=" + App.Encrypt("Inspection Report (All in range)"), false, HandleReturn, true, "TGetInspectionReport", false);
    }

    void CreateEmail_Tapped(System.Object sender, System.EventArgs e)
    {
        sendMail = true;
        App.mp.CallServerFunctionRetry("GetInspectionReport?dateFrom=" + App.Encrypt(DateFrom.Date.Value.ToString("yyyy-MM-dd HH:mm:ss")) + "&dateTo=" + App.Encrypt(DateTo.Date.Value.ToString("yyyy-MM-dd HH:mm:ss")) + "&clientID=" + App.Encrypt(m_szID) + "&reportType=" + App.Encrypt("Inspection Report (All in range)"), false, HandleReturn, true, "TGetInspectionReport", false);
    }

    /// <summary>
    /// Callback for each queue insert; it ignores the reply.
    /// </summary>
    public bool HandleSaveEmail(string szIn)
    {
        return true;
    }

    public string SendEmail(List<EmailQueue> eql)
    {
        string szResult = "";
        string szQuery;
        foreach (EmailQueue eq in eql)
        {
            // Each record is flattened into field:::value pairs, each ended by ;;; and sent as one
            // insert per recipient.
            szQuery = "EmailQueueDate:::" + eq.Date.ToString("yyyy-MM-dd HH:mm:ss") + ";;;";
            szQuery += "EmailQueueTo:::" + eq.To + ";;;";
            szQuery += "EmailQueueSubject:::" + eq.Subject + ";;;";
            szQuery += "EmailQueueBody:::" + eq.Body + ";;;";
            szQuery += "EmailQueueStatus:::" + eq.Status + ";;;";

            App.mp.CallServerFunctionRetry("AddSQLData?TID=60119&szSQL=" + App.Encrypt(szQuery), false, HandleSaveEmail, false, null, false);
        }
        // The alert appears once the inserts have been issued, whatever their outcome, and also
        // when the list is empty.
        DisplayAlert("email", "email queued to send", "Close");
        // szResult is never changed, so the method always returns an empty string.
        return szResult;
    }
}
