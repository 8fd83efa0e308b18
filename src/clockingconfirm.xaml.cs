/*
 * Shows one employee's clockings for the seven days starting at a given date and lets the user
 * confirm times, notes and a day status for each day, then sends the result to the server. The
 * constructor queries the server for the week, and HandleReturn spreads the rows over seven sets
 * of day controls, Mo through Su. Each day's first clocking becomes the in time and its last the
 * out time, and future days, status days and sides marked as linked in the data are locked.
 * Save_Tapped packs every day's controls into one delimited string and posts it. On an "OK" reply,
 * HandleSave repeats the query through HandleReturn2, which redraws the page and reports whether
 * any time picker is still open.
 */
namespace MaintenanceLog.Views;



public partial class clockingconfirm : ContentPage
{
    /// <summary>
    /// Start of the displayed week. Day offset i = 0..6 from this value drives both the query
    /// window and which control set a row lands in: 0 uses the Mo controls and 6 the Su controls.
    /// </summary>
    DateTime now;

    /// <summary>
    /// Page that opened this one; it is used only by Back_Tapped, which calls its Back method.
    /// </summary>
    confirmdate m_parent = null;

    /// <summary>
    /// dt is the week start and parent is the page to notify on Back. The query is sent before the
    /// seven status pickers are filled, but HandleReturn sets SelectedIndex 1 to 4 on them, so
    /// their items must exist by the time the server reply is handled.
    /// </summary>
    public clockingconfirm(DateTime dt, confirmdate parent)
	{
		InitializeComponent();
		
		m_parent = parent;

        // Navigation chrome is hidden, so leaving the page goes through Back_Tapped, which also
        // notifies the parent.
        Microsoft.Maui.Controls.NavigationPage.SetHasNavigationBar(this, false);
        Microsoft.Maui.Controls.NavigationPage.SetHasBackButton(this, false);

		BrandPage();

		now = dt;

		// The header shows the app name, the last user and the week start in day-first form.
		lblCompany.Text = App.mp.m_szName + " : " + App.mp.m_szLastUser + " - wc " + now.ToString("dd/MM/yyyy");
		// Selects a half-open window from now up to but not including now plus seven days, for the
		// logged-in employee, sorted by clock time. With now at midnight this covers exactly seven
		// calendar days. HandleReturn reads the columns by position: 0 is the clock time, 1
		// CARECLOCKRESIDENT, 2 CARECLOCKLINKNO (compared with "1"), 3 CARECLOCKClientID and 4 the
		// notes. HandleSave builds the same text, so both must change together.
		string szSQL = "select CARECLOCKACTUALCLOCK, CARECLOCKRESIDENT, CARECLOCKLINKNO, CARECLOCKClientID," +
			" CARECLOCKNOTES, DOC_ID from TEMPLATE_1001 where CARECLOCKACTUALCLOCK>='" + now.ToString("yyyy-MM-dd HH:mm:ss") +
			"' and CARECLOCKACTUALCLOCK<'" + now.AddDays(7).ToString("yyyy-MM-dd HH:mm:ss") + "' and CARECLOCKEmployeeID=" + App.mp.szLogID + " order by CARECLOCKACTUALCLOCK";
		// The SQL text goes through App.Encrypt before it is placed in the query string, and
		// HandleReturn handles the reply.
		App.mp.CallServerFunctionRetry("GetSQLData?TID=1001&szSQL=" + App.Encrypt(szSQL), false, HandleReturn, true);

		// Every day picker gets the same five entries in the same order. HandleReturn maps stored
		// notes text to indexes 1 to 4, and Save_Tapped sends the selected entry's text, so the
		// order and spelling must stay in step with those checks. Index 0, Working, is the
		// default.
		cbMo.Items.Add("Working");
		cbMo.Items.Add("Not Working");
		cbMo.Items.Add("Holiday");
		cbMo.Items.Add("Sick");
		cbMo.Items.Add("WGC");
		cbMo.SelectedIndex = 0;

		cbTu.Items.Add("Working");
		cbTu.Items.Add("Not Working");
		cbTu.Items.Add("Holiday");
		cbTu.Items.Add("Sick");
		cbTu.Items.Add("WGC");
		cbTu.SelectedIndex = 0;

		cbWe.Items.Add("Working");
		cbWe.Items.Add("Not Working");
		cbWe.Items.Add("Holiday");
		cbWe.Items.Add("Sick");
		cbWe.Items.Add("WGC");
		cbWe.SelectedIndex = 0;

		cbTh.Items.Add("Working");
		cbTh.Items.Add("Not Working");
		cbTh.Items.Add("Holiday");
		cbTh.Items.Add("Sick");
		cbTh.Items.Add("WGC");
		cbTh.SelectedIndex = 0;

		cbFr.Items.Add("Working");
		cbFr.Items.Add("Not Working");
		cbFr.Items.Add("Holiday");
		cbFr.Items.Add("Sick");
		cbFr.Items.Add("WGC");
		cbFr.SelectedIndex = 0;

		cbSa.Items.Add("Working");
		cbSa.Items.Add("Not Working");
		cbSa.Items.Add("Holiday");
		cbSa.Items.Add("Sick");
		cbSa.Items.Add("WGC");
		cbSa.SelectedIndex = 0;

		cbSu.Items.Add("Working");
		cbSu.Items.Add("Not Working");
		cbSu.Items.Add("Holiday");
		cbSu.Items.Add("Sick");
		cbSu.Items.Add("WGC");
		cbSu.SelectedIndex = 0;
	}

	/// <summary>
	/// Callback for the re-query after a successful save. It redraws through HandleReturn, then
	/// treats the week as fully confirmed only when none of the fourteen time pickers is still
	/// enabled.
	/// </summary>
	public bool HandleReturn2(string szIn)
	{
		HandleReturn(szIn);

		// HandleReturn only ever disables pickers, so anything locked earlier stays locked. Future
		// days are locked at load, so they never hold back the success message. If the reply is
		// null, HandleReturn changes nothing and this test reads the controls as they already
		// were.
		if (FromTimeMo.IsEnabled | ToTimeMo.IsEnabled | FromTimeTu.IsEnabled | ToTimeTu.IsEnabled |
            FromTimeWe.IsEnabled | ToTimeWe.IsEnabled | FromTimeTh.IsEnabled | ToTimeTh.IsEnabled |
            FromTimeFr.IsEnabled | ToTimeFr.IsEnabled | FromTimeSa.IsEnabled | ToTimeSa.IsEnabled |
            FromTimeSu.IsEnabled | ToTimeSu.IsEnabled)
        {
			DisplayAlert("Save", "There are days that still require confirmation", "Close");
        }
		else
		{
            DisplayAlert("Save", "Clockings successfully confirmed", "Close");
        }


        return true;
    }
	/// <summary>
	/// Fills the seven day rows from the query reply. A null reply leaves the page untouched, and
	/// the method always returns true. Controls are disabled here but never re-enabled, so a second
	/// call keeps every earlier lock.
	/// </summary>
	public bool HandleReturn(string szIn)
	{
		if (szIn != null)
		{
			// Each row is a string array whose indexes follow the column order of the SELECT.
			string[][] szRows = App.mp.getReturnedRows(szIn);

			// Holds the date whose in slot is already filled, so only the first row on a day
			// becomes the in clocking. The 1900 start value matches no day of the week.
			DateTime dtValid = new DateTime(1900, 1, 1);

			// The in clocking's date plus hour and minute, kept so the same row is not taken again
			// as the out clocking.
			DateTime dtLastIn = new DateTime(1900, 1, 1);

			for (int i = 0; i < 7; i++)
			{
				// bGood false means the whole day is locked. bIn or bOut false means that side is
				// already confirmed.
				bool bGood = true;

				bool bIn = true;

				bool bOut = true;

				// Compares the day's midnight with the current moment, so today counts as past and
				// only later days are locked. For example, with the week starting on a Monday and
				// today a Wednesday, i = 3 to 6 (Thursday to Sunday) are disabled.
				if (now.AddDays(i).Date > DateTime.Now)
				{
					if (i == 0)
					{
						FromTimeMo.IsEnabled = false;
						ToTimeMo.IsEnabled = false;
						bGood = false;
					}
					else if (i == 1)
					{
						FromTimeTu.IsEnabled = false;
						ToTimeTu.IsEnabled = false;
						bGood = false;
					}
					else if (i == 2)
					{
						FromTimeWe.IsEnabled = false;
						ToTimeWe.IsEnabled = false;
						bGood = false;
					}
					else if (i == 3)
					{
						FromTimeTh.IsEnabled = false;
						ToTimeTh.IsEnabled = false;
						bGood = false;
					}
					else if (i == 4)
					{
						FromTimeFr.IsEnabled = false;
						ToTimeFr.IsEnabled = false;
						bGood = false;
					}
					else if (i == 5)
					{
						FromTimeSa.IsEnabled = false;
						ToTimeSa.IsEnabled = false;
						bGood = false;
					}
					else if (i == 6)
					{
						FromTimeSu.IsEnabled = false;
						ToTimeSu.IsEnabled = false;
						bGood = false;
					}
				}

				// Every row is scanned again for each day. Rows on other dates fail each date test
				// below and change nothing.
				for (int j = 0; j < szRows.Length; j++)
				{
					string[] szVals = szRows[j];

					DateTime dtTest = new DateTime(1900, 1, 1, 0, 0, 0);

					// An unparsable clock time becomes 1900-01-01, which matches no day of the
					// week, so the row is ignored.
					try
					{
						dtTest = DateTime.Parse(szVals[0]);
					}
					catch
					{
						dtTest = new DateTime(1900, 1, 1, 0, 0, 0);
					}

					// A clocking at exactly 00:00 on this day is a status row. If its notes are
					// one of the four non-working statuses, the day is locked and its picker set
					// to match. Any other notes text skips the row through continue, so it is used
					// as neither in nor out.
					if ((dtTest.Hour == 0) && (dtTest.Minute == 0) && ((dtTest.Date == now.AddDays(i).Date)))
					{
						if (i == 0)
						{
							if ((szVals[4] == "Not Working") ||
								(szVals[4] == "Holiday") ||
								(szVals[4] == "Sick") ||
								(szVals[4] == "WGC"))
							{
								FromTimeMo.IsEnabled = false;
                                ToTimeMo.IsEnabled = false;
								bGood = false;
								// Each index follows the order of items added in the constructor:
								// 1 is Not Working, 2 Holiday, 3 Sick and 4 WGC.
								if (szVals[4] == "Not Working")
								{
									cbMo.SelectedIndex = 1;
								}
								if (szVals[4] == "Holiday")
								{
									cbMo.SelectedIndex = 2;
								}
								if (szVals[4] == "Sick")
								{
									cbMo.SelectedIndex = 3;
								}
								if (szVals[4] == "WGC")
								{
									cbMo.SelectedIndex = 4;
								}
							}
							else { continue; }
						}
						else if (i == 1)
						{
                            if ((szVals[4] == "Not Working") ||
								(szVals[4] == "Holiday") ||
								(szVals[4] == "Sick") ||
								(szVals[4] == "WGC"))
							{
								FromTimeTu.IsEnabled = false;
								ToTimeTu.IsEnabled = false;
								bGood = false;
                                if (szVals[4] == "Not Working")
                                {
                                    cbTu.SelectedIndex = 1;
                                }
                                if (szVals[4] == "Holiday")
                                {
                                    cbTu.SelectedIndex = 2;
                                }
                                if (szVals[4] == "Sick")
                                {
                                    cbTu.SelectedIndex = 3;
                                }
                                if (szVals[4] == "WGC")
                                {
                                    cbTu.SelectedIndex = 4;
                                }
                            }
							else { continue; }
						}
						else if (i == 2)
						{
                            if ((szVals[4] == "Not Working") ||
								(szVals[4] == "Holiday") ||
								(szVals[4] == "Sick") ||
								(szVals[4] == "WGC"))
							{
								FromTimeWe.IsEnabled = false; 
								ToTimeWe.IsEnabled = false; 
								bGood = false;
                                if (szVals[4] == "Not Working")
                                {
                                    cbWe.SelectedIndex = 1;
                                }
                                if (szVals[4] == "Holiday")
                                {
                                    cbWe.SelectedIndex = 2;
                                }
                                if (szVals[4] == "Sick")
                                {
                                    cbWe.SelectedIndex = 3;
                                }
                                if (szVals[4] == "WGC")
                                {
                                    cbWe.SelectedIndex = 4;
                                }
                            }
							else { continue; }
						}
						else if (i == 3)
						{
                            if ((szVals[4] == "Not Working") ||
								(szVals[4] == "Holiday") ||
								(szVals[4] == "Sick") ||
								(szVals[4] == "WGC"))
							{
								FromTimeTh.IsEnabled = false;
								ToTimeTh.IsEnabled = false;
								bGood = false;
                                if (szVals[4] == "Not Working")
                                {
                                    cbTh.SelectedIndex = 1;
                                }
                                if (szVals[4] == "Holiday")
                                {
                                    cbTh.SelectedIndex = 2;
                                }
                                if (szVals[4] == "Sick")
                                {
                                    cbTh.SelectedIndex = 3;
                                }
                                if (szVals[4] == "WGC")
                                {
                                    cbTh.SelectedIndex = 4;
                                }
                            }
							else { continue; }
						}
						else if (i == 4)
						{
                            if ((szVals[4] == "Not Working") ||
								(szVals[4] == "Holiday") ||
								(szVals[4] == "Sick") ||
								(szVals[4] == "WGC"))
							{
								FromTimeFr.IsEnabled = false;
								ToTimeFr.IsEnabled = false;
								bGood = false;
                                if (szVals[4] == "Not Working")
                                {
                                    cbFr.SelectedIndex = 1;
                                }
                                if (szVals[4] == "Holiday")
                                {
                                    cbFr.SelectedIndex = 2;
                                }
                                if (szVals[4] == "Sick")
                                {
                                    cbFr.SelectedIndex = 3;
                                }
                                if (szVals[4] == "WGC")
                                {
                                    cbFr.SelectedIndex = 4;
                                }
                            }
							else { continue; }
						}
						else if (i == 5)
						{
                            if ((szVals[4] == "Not Working") ||
								(szVals[4] == "Holiday") ||
								(szVals[4] == "Sick") ||
								(szVals[4] == "WGC"))
							{
								FromTimeSa.IsEnabled = false;
								ToTimeSa.IsEnabled = false;
								bGood = false;
                                if (szVals[4] == "Not Working")
                                {
                                    cbSa.SelectedIndex = 1;
                                }
                                if (szVals[4] == "Holiday")
                                {
                                    cbSa.SelectedIndex = 2;
                                }
                                if (szVals[4] == "Sick")
                                {
                                    cbSa.SelectedIndex = 3;
                                }
                                if (szVals[4] == "WGC")
                                {
                                    cbSa.SelectedIndex = 4;
                                }
                            }
							else { continue; }
						}
						else if (i == 6)
						{
                            if ((szVals[4] == "Not Working") ||
								(szVals[4] == "Holiday") ||
								(szVals[4] == "Sick") ||
								(szVals[4] == "WGC"))
							{
								FromTimeSu.IsEnabled = false;
								ToTimeSu.IsEnabled = false;
								bGood = false;
								if (szVals[4] == "Not Working")
								{
									cbSu.SelectedIndex = 1;
								}
								if (szVals[4] == "Holiday")
								{
									cbSu.SelectedIndex = 2;
								}
								if (szVals[4] == "Sick")
								{
									cbSu.SelectedIndex = 3;
								}
								if (szVals[4] == "WGC")
								{
									cbSu.SelectedIndex = 4;
								}
							}
							else { continue; }
						}
						else { continue; }
					}

					// A status row that did not continue also reaches this point. If it is the
					// day's first row, it fills the in slot at 00:00 and puts its status text in
					// the notes box. The description keeps the text before the first " - ": "A - B
					// - C" gives "A", and text with no separator is kept whole.
					int intS = szVals[1].IndexOf(" - ");
					string szDesc = szVals[1];
					if (intS >= 0)
					{
						szDesc = szVals[1].Substring(0, intS);
					}

					// The first row on this day, while dtValid is not yet this date, becomes the
					// in clocking. It sets the From time with seconds dropped, the in label's text
					// and its myID from column 3, and copies any non-empty notes. When column 2 is
					// "1", it locks the From picker and clears bIn.
					if ((dtTest.Date == now.AddDays(i).Date) && (dtValid != dtTest.Date))
					{
						if (i == 0)
						{
							FromTimeMo.Time = new TimeSpan(dtTest.Hour, dtTest.Minute, 0);
							lblMoIn.Text = szDesc;
							lblMoIn.myID = App.mp.Int32Parse(szVals[3]);
							if (szVals[4].Length > 0)
								tbMo.Text = szVals[4];
							if (szVals[2] == "1")
							{
								FromTimeMo.IsEnabled = false;
								bIn = false;
							}
						}
						else if (i == 1)
						{
							FromTimeTu.Time = new TimeSpan(dtTest.Hour, dtTest.Minute, 0);
							lblTuIn.Text = szDesc;
							lblTuIn.myID = App.mp.Int32Parse(szVals[3]);
							if (szVals[4].Length > 0)
								tbTu.Text = szVals[4];
							if (szVals[2] == "1")
							{
								FromTimeTu.IsEnabled = false;
								bIn = false;
							}
						}
						else if (i == 2)
						{
							FromTimeWe.Time = new TimeSpan(dtTest.Hour, dtTest.Minute, 0);
							lblWeIn.Text = szDesc;
							lblWeIn.myID = App.mp.Int32Parse(szVals[3]);
							if (szVals[4].Length > 0)
								tbWe.Text = szVals[4];
							if (szVals[2] == "1")
							{
								FromTimeWe.IsEnabled = false;
                                bIn = false;
                            }
						}
						else if (i == 3)
						{ 
							FromTimeTh.Time = new TimeSpan(dtTest.Hour, dtTest.Minute, 0);
                            lblThIn.Text = szDesc;
							lblThIn.myID = App.mp.Int32Parse(szVals[3]);
							if (szVals[4].Length > 0)
                                tbTh.Text = szVals[4];
                            if (szVals[2] == "1")
							{ 
								FromTimeTh.IsEnabled = false;
                                bIn = false;
                            }
						}
						else if (i == 4)
						{
							FromTimeFr.Time = new TimeSpan(dtTest.Hour, dtTest.Minute, 0);
                            lblFrIn.Text = szDesc;
                            lblFrIn.myID = App.mp.Int32Parse(szVals[3]);
                            if (szVals[4].Length > 0)
                                tbFr.Text = szVals[4];
                            if (szVals[2] == "1")
							{
								FromTimeFr.IsEnabled = false; 
								bIn = false;
							}
						}
						else if (i == 5)
						{
							FromTimeSa.Time = new TimeSpan(dtTest.Hour, dtTest.Minute, 0);
                            lblSaIn.Text = szDesc;
                            lblSaIn.myID = App.mp.Int32Parse(szVals[3]);
                            if (szVals[4].Length > 0)
                                tbSa.Text = szVals[4];
                            if (szVals[2] == "1")
							{
								FromTimeSa.IsEnabled = false; 
								bIn = false;
							}
						}
						else if (i == 6)
						{
							FromTimeSu.Time = new TimeSpan(dtTest.Hour, dtTest.Minute, 0);
                            lblSuIn.Text = szDesc;
                            lblSuIn.myID = App.mp.Int32Parse(szVals[3]);
                            if (szVals[4].Length > 0)
                                tbSu.Text = szVals[4];
                            if (szVals[2] == "1")
                            {
                                FromTimeSu.IsEnabled = false;
                                bIn = false;
                            }
                        }
						// Records the in time to the minute so the out test below can skip this
						// same row.
						dtLastIn = new DateTime(now.AddDays(i).Year, now.AddDays(i).Month, now.AddDays(i).Day, dtTest.Hour, dtTest.Minute, 0);
					}

					// Every row on the day is tried for the out slot, and the in row is excluded
					// by matching dtLastIn. Rows arrive sorted, so each later row overwrites the
					// slot and the day's last clocking wins. For example, rows at 08:00, 12:00 and
					// 17:30 give in 08:00 and out 17:30. A day with a single row leaves the out
					// slot untouched, and a later row with the same hour and minute as the in row
					// is never taken as out.
					if (dtTest.Date == now.AddDays(i).Date)
					{
						DateTime dtDay = new DateTime(now.AddDays(i).Year, now.AddDays(i).Month, now.AddDays(i).Day, dtTest.Hour, dtTest.Minute, 0);

						if (dtLastIn != dtDay)
						{
							if (i == 0)
							{
								ToTimeMo.Time = new TimeSpan(dtTest.Hour, dtTest.Minute, 0);
								lblMoOut.Text = szDesc;
								lblMoOut.myID = App.mp.Int32Parse(szVals[3]);
								// Non-empty notes on an out row replace those copied from the in
								// row, so the last row that has notes wins.
								if (szVals[4].Length > 0)
									tbMo.Text = szVals[4];
								if (szVals[2] == "1")
								{
									ToTimeMo.IsEnabled = false;
									bOut = false;
								}
							}
							else if (i == 1)
							{
								ToTimeTu.Time = new TimeSpan(dtTest.Hour, dtTest.Minute, 0);
								lblTuOut.Text = szDesc;
								lblTuOut.myID = App.mp.Int32Parse(szVals[3]);
								if (szVals[4].Length > 0)
									tbTu.Text = szVals[4];
								if (szVals[2] == "1")
								{
									ToTimeTu.IsEnabled = false;
									bOut = false;
								}
							}
							else if (i == 2)
							{
								ToTimeWe.Time = new TimeSpan(dtTest.Hour, dtTest.Minute, 0);
								lblWeOut.Text = szDesc;
								lblWeOut.myID = App.mp.Int32Parse(szVals[3]);
								if (szVals[4].Length > 0)
									tbWe.Text = szVals[4];
								if (szVals[2] == "1")
								{
                                    ToTimeWe.IsEnabled = false;
                                    bOut = false;
                                }
							}
							else if (i == 3)
							{ 
								ToTimeTh.Time = new TimeSpan(dtTest.Hour, dtTest.Minute, 0);
								lblThOut.Text = szDesc;
								lblThOut.myID = App.mp.Int32Parse(szVals[3]);
								if (szVals[4].Length > 0)
									tbTh.Text = szVals[4];
								if (szVals[2] == "1")
								{
									ToTimeTh.IsEnabled = false;
									bOut = false;
								}

							}
							else if (i == 4)
							{
								ToTimeFr.Time = new TimeSpan(dtTest.Hour, dtTest.Minute, 0);
								lblFrOut.Text = szDesc;
								lblFrOut.myID = App.mp.Int32Parse(szVals[3]);
								if (szVals[4].Length > 0)
									tbFr.Text = szVals[4];
								if (szVals[2] == "1")
								{ 
									ToTimeFr.IsEnabled = false;
                                    bOut = false;
                                }
							}
							else if (i == 5)
							{
								ToTimeSa.Time = new TimeSpan(dtTest.Hour, dtTest.Minute, 0);
								lblSaOut.Text = szDesc;
								lblSaOut.myID = App.mp.Int32Parse(szVals[3]);
								if (szVals[4].Length > 0)
									tbSa.Text = szVals[4];
								if (szVals[2] == "1")
								{
									ToTimeSa.IsEnabled = false;
                                    bOut = false;
                                }
							}
							else if (i == 6)
							{
								ToTimeSu.Time = new TimeSpan(dtTest.Hour, dtTest.Minute, 0);
								lblSuOut.Text = szDesc;
								lblSuOut.myID = App.mp.Int32Parse(szVals[3]);
								if (szVals[4].Length > 0)
									tbSu.Text = szVals[4];
								if (szVals[2] == "1")
								{
									ToTimeSu.IsEnabled = false;
									bOut = false;
								}
							}

						}
						// Marks this day's in slot as filled once the first matching row is seen;
						// it stays set for the rest of the scan.
						dtValid = now.AddDays(i).Date;
					}
				}
				// A locked day reports both sides as confirmed. The pickers below turn black with
				// myID 1, and the notes box and status picker are disabled.
				if (!bGood)
				{
					bIn = false;
					bOut = false;
				}
				if (i == 0)
				{
					// The notes box and status picker stay editable only while the day is open and
					// at least one side is unconfirmed. A time picker's myID is 0 and its text red
					// for an open side, and 1 and black for a confirmed or locked side.
					// Save_Tapped sends this value for each side.
					tbMo.IsEnabled = (bGood && (bIn || bOut));
					if (bIn)
					{
						FromTimeMo.myID = 0;
						FromTimeMo.TextColor = Colors.Red;
					}
					else
					{
						FromTimeMo.myID = 1;
                        FromTimeMo.TextColor = Colors.Black;
                    }
					if (bOut)
					{
						ToTimeMo.myID = 0;
						ToTimeMo.TextColor = Colors.Red;
					}
					else
					{
						ToTimeMo.myID = 1;
                        ToTimeMo.TextColor = Colors.Black;
                    }
					cbMo.IsEnabled = (bGood && (bIn || bOut));
				}
				else if (i == 1)
				{
					tbTu.IsEnabled = (bGood && (bIn || bOut));
                    if (bIn)
                    {
                        FromTimeTu.myID = 0;
                        FromTimeTu.TextColor = Colors.Red;
                    }
                    else
                    {
                        FromTimeTu.myID = 1;
                        FromTimeTu.TextColor = Colors.Black;
                    }
                    if (bOut)
                    {
                        ToTimeTu.myID = 0;
						ToTimeTu.TextColor = Colors.Red;
                    }
                    else
                    {
                        ToTimeTu.myID = 1;
                        ToTimeTu.TextColor = Colors.Black;
                    }
                    cbTu.IsEnabled = (bGood && (bIn || bOut));
                }
				else if (i == 2)
				{
					tbWe.IsEnabled = (bGood && (bIn || bOut));
                    if (bIn)
                    {
                        FromTimeWe.myID = 0;
                        FromTimeWe.TextColor = Colors.Red;
                    }
                    else
                    {
                        FromTimeWe.myID = 1;
                        FromTimeWe.TextColor = Colors.Black;
                    }
                    if (bOut)
                    {
                        ToTimeWe.myID = 0;
						ToTimeWe.TextColor = Colors.Red;
                    }
                    else
                    {
                        ToTimeWe.myID = 1;
						ToTimeWe.TextColor = Colors.Black;
                    }
					cbWe.IsEnabled = (bGood && (bIn || bOut));
                }
				else if (i == 3)
				{
					tbTh.IsEnabled = (bGood && (bIn || bOut));
                    if (bIn)
                    {
                        FromTimeTh.myID = 0;
                        FromTimeTh.TextColor = Colors.Red;
                    }
                    else
                    {
                        FromTimeTh.myID = 1;
                        FromTimeTh.TextColor = Colors.Black;
                    }
                    if (bOut)
                    {
                        ToTimeTh.myID = 0;
						ToTimeTh.TextColor= Colors.Red;
                    }
                    else
                    {
                        ToTimeTh.myID = 1;
                        ToTimeTh.TextColor = Colors.Black;
                    }
					cbTh.IsEnabled = (bGood && (bIn || bOut));
                }
				else if (i == 4)
				{
					tbFr.IsEnabled = (bGood && (bIn || bOut));
                    if (bIn)
                    {
                        FromTimeFr.myID = 0;
                        FromTimeFr.TextColor = Colors.Red;
                    }
                    else
                    {
                        FromTimeFr.myID = 1;
                        FromTimeFr.TextColor = Colors.Black;
                    }
                    if (bOut)
                    {
                        ToTimeFr.myID = 0;
						ToTimeFr.TextColor = Colors.Red;
                    }
                    else
                    {
                        ToTimeFr.myID = 1;
						ToTimeFr.TextColor = Colors.Black;
                    }
					cbFr.IsEnabled = (bGood && (bIn || bOut));
                }
				else if (i == 5)
				{
					tbSa.IsEnabled = (bGood && (bIn || bOut));
                    if (bIn)
                    {
                        FromTimeSa.myID = 0;
                        FromTimeSa.TextColor = Colors.Red;
                    }
                    else
                    {
                        FromTimeSa.myID = 1;
                        FromTimeSa.TextColor = Colors.Black;
                    }
                    if (bOut)
                    {
                        ToTimeSa.myID = 0;
						ToTimeSa.TextColor = Colors.Red;
                    }
                    else
                    {
                        ToTimeSa.myID = 1;
						ToTimeSa.TextColor = Colors.Black;
                    }
					cbSa.IsEnabled = (bGood && (bIn || bOut));
                }
				else if (i == 6)
				{
					tbSu.IsEnabled = (bGood && (bIn || bOut));
                    if (bIn)
                    {
                        FromTimeSu.myID = 0;
                        FromTimeSu.TextColor = Colors.Red;
                    }
                    else
                    {
                        FromTimeSu.myID = 1;
                        FromTimeSu.TextColor = Colors.Black;
                    }
                    if (bOut)
                    {
                        ToTimeSu.myID = 0;
                        ToTimeSu.TextColor = Colors.Red;
                    }
                    else
                    {
                        ToTimeSu.myID = 1;
                        ToTimeSu.TextColor = Colors.Black;
                    }
					cbSu.IsEnabled = (bGood && (bIn || bOut));
                }
			}
		}
		return true;
	}
	/// <summary>
	/// Colours the save and back buttons from the app-wide hex colour strings held on App.mp.
	/// </summary>
	public void BrandPage()
	{
		btnSave.BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szColour);
		btnSave.TextColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szTextColour);

		btnBack.BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szColour);
		btnBack.TextColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szTextColour);
	}
	/// <summary>
	/// Pops this page first, then calls Back on the confirmdate page passed to the constructor.
	/// </summary>
	private void Back_Tapped(object sender, EventArgs e)
	{
		Navigation.PopAsync();
		m_parent.Back();
	}
	/// <summary>
	/// Serialises all seven days in order, Mo through Su. Each day is ten fields joined by ":::":
	/// in hours, in minutes, in label myID, From picker myID, out hours, out minutes, out label
	/// myID, To picker myID, notes text and status text. Each day ends with ";;;". Fields are
	/// positional, so reordering them changes what each value means to whatever reads the string.
	/// </summary>
	private void Save_Tapped(object sender, EventArgs e)
	{
		// Hours and minutes are not zero-padded. An open day with in 08:05, out 17:30 and label
		// IDs of 12 would start "8:::5:::12:::0:::17:::30:::12:::0:::" and then give the notes and
		// status text.
		string dta = FromTimeMo.Time.Value.Hours.ToString() + ":::" + FromTimeMo.Time.Value.Minutes.ToString() + ":::" + lblMoIn.myID.ToString() + ":::" + FromTimeMo.myID.ToString() + ":::" +
			         ToTimeMo.Time.Value.Hours.ToString() + ":::" + ToTimeMo.Time.Value.Minutes.ToString() + ":::" + lblMoOut.myID.ToString() + ":::" + ToTimeMo.myID.ToString() +
					 ":::" + tbMo.Text + ":::" + cbMo.Items[cbMo.SelectedIndex].ToString() + ";;;" +
					 FromTimeTu.Time.Value.Hours.ToString() + ":::" + FromTimeTu.Time.Value.Minutes.ToString() + ":::" + lblTuIn.myID.ToString() + ":::" + FromTimeTu.myID.ToString() + ":::" +
					 ToTimeTu.Time.Value.Hours.ToString() + ":::" + ToTimeTu.Time.Value.Minutes.ToString() + ":::" + lblTuOut.myID.ToString() + ":::" + ToTimeTu.myID.ToString() +
					 ":::" + tbTu.Text + ":::" + cbTu.Items[cbTu.SelectedIndex].ToString() + ";;;" +
                     FromTimeWe.Time.Value.Hours.ToString() + ":::" + FromTimeWe.Time.Value.Minutes.ToString() + ":::" + lblWeIn.myID.ToString() + ":::" + FromTimeWe.myID.ToString() + ":::" +
                     ToTimeWe.Time.Value.Hours.ToString() + ":::" + ToTimeWe.Time.Value.Minutes.ToString() + ":::" + lblWeOut.myID.ToString() + ":::" + ToTimeWe.myID.ToString() +
					 ":::" + tbWe.Text + ":::" + cbWe.Items[cbWe.SelectedIndex].ToString() + ";;;" +
                     FromTimeTh.Time.Value.Hours.ToString() + ":::" + FromTimeTh.Time.Value.Minutes.ToString() + ":::" + lblThIn.myID.ToString() + ":::" + FromTimeTh.myID.ToString() + ":::" +
                     ToTimeTh.Time.Value.Hours.ToString() + ":::" + ToTimeTh.Time.Value.Minutes.ToString() + ":::" + lblThOut.myID.ToString() + ":::" + ToTimeTh.myID.ToString() +
					 ":::" + tbTh.Text + ":::" + cbTh.Items[cbTh.SelectedIndex].ToString() + ";;;" +
                     FromTimeFr.Time.Value.Hours.ToString() + ":::" + FromTimeFr.Time.Value.Minutes.ToString() + ":::" + lblFrIn.myID.ToString() + ":::" + FromTimeFr.myID.ToString() + ":::" +
                     ToTimeFr.Time.Value.Hours.ToString() + ":::" + ToTimeFr.Time.Value.Minutes.ToString() + ":::" + lblFrOut.myID.ToString() + ":::" + ToTimeFr.myID.ToString() +
					 ":::" + tbFr.Text + ":::" + cbFr.Items[cbFr.SelectedIndex].ToString() + ";;;" +
                     FromTimeSa.Time.Value.Hours.ToString() + ":::" + FromTimeSa.Time.Value.Minutes.ToString() + ":::" + lblSaIn.myID.ToString() + ":::" + FromTimeSa.myID.ToString() + ":::" +
                     ToTimeSa.Time.Value.Hours.ToString() + ":::" + ToTimeSa.Time.Value.Minutes.ToString() + ":::" + lblSaOut.myID.ToString() + ":::" + ToTimeSa.myID.ToString() +
					 ":::" + tbSa.Text + ":::" + cbSa.Items[cbSa.SelectedIndex].ToString() + ";;;" +
                     FromTimeSu.Time.Value.Hours.ToString() + ":::" + FromTimeSu.Time.Value.Minutes.ToString() + ":::" + lblSuIn.myID.ToString() + ":::" + FromTimeSu.myID.ToString() + ":::" +
                     ToTimeSu.Time.Value.Hours.ToString() + ":::" + ToTimeSu.Time.Value.Minutes.ToString() + ":::" + lblSuOut.myID.ToString() + ":::" + ToTimeSu.myID.ToString() +
					 ":::" + tbSu.Text + ":::" + cbSu.Items[cbSu.SelectedIndex].ToString() + ";;;";

        // The week start, the packed data and the employee ID each go through App.Encrypt before
        // being placed in the query string. HandleSave handles the reply.
        string szURL = "ClockingConfirmSave?startweek=" + App.Encrypt(now.ToString("yyyy-MM-dd HH:mm:ss")) + "&data=" + App.Encrypt(dta) + "&empid=" + App.Encrypt(App.mp.szLogID);
		App.mp.CallServerFunctionRetry(szURL, false, HandleSave);
	}
	/// <summary>
	/// Handles the server's answer to a save. On success it reloads the week so the page shows what
	/// the server now holds; on failure it only shows an alert and leaves the controls as they
	/// were. It returns true on both paths.
	/// </summary>
	public bool HandleSave(string szIn)
	{
		// Success means the reply begins with "OK": "OK" or "OK:1" pass, while "NOT OK", an empty
		// reply or null fail.
		if ((szIn != null) && (szIn.IndexOf("OK") == 0))
		{
			lblCompany.Text = App.mp.m_szName + " : " + App.mp.m_szLastUser + " - wc " + now.ToString("dd/MM/yyyy");
			string szSQL = "select CARECLOCKACTUALCLOCK, CARECLOCKRESIDENT, CARECLOCKLINKNO, CARECLOCKClientID," +
				" CARECLOCKNOTES, DOC_ID from TEMPLATE_1001 where CARECLOCKACTUALCLOCK>='" + now.ToString("yyyy-MM-dd HH:mm:ss") +
				"' and CARECLOCKACTUALCLOCK<'" + now.AddDays(7).ToString("yyyy-MM-dd HH:mm:ss") + "' and CARECLOCKEmployeeID=" + App.mp.szLogID + " order by CARECLOCKACTUALCLOCK";
			// This is the same query as the constructor's, but the reply goes to HandleReturn2,
			// which redraws the page and then reports whether any day still needs confirmation.
			App.mp.CallServerFunctionRetry("GetSQLData?TID=1001&szSQL=" + App.Encrypt(szSQL), false, HandleReturn2, true);

			return true;
		}
		else
		{
			// Nothing was saved, so the controls keep their current values and the user can try
			// again.
			DisplayAlert("Save", "An error occurred during the confirmation", "Close");
		}

		return true;
	}
}
