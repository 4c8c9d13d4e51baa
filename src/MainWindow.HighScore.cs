/*
 * Keeps a ten-entry high-score table: it loads entries from application settings, rates the
 * finished game, decides whether it enters the table, writes the table back and shows it in a
 * dialog with eleven fixed rows. SetHS drives the end-of-game flow. It calls ReadHighScores, then,
 * when the game qualifies, InsertHighscore (only with a non-empty name) and WriteHighScores, then
 * ShowHighscore, and finally starts a new game. The methods share the highscore array and HsCount:
 * slots 0 to 9 hold the stored table in table order, slot 10 holds the game just finished, and
 * HsCount counts the filled leading slots. ShowHighscore pauses the timer and HofokButton_Click,
 * the dialog's OK handler, resumes it.
 */
using System.Windows;
using System;

namespace AlignCS
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Runs the high-score step at the end of a game. The array is rebuilt and reloaded from
		/// settings on every call, so nothing from an earlier call carries over. Slot 10 is then
		/// filled from the current game as the candidate. Whether or not the candidate enters the
		/// table, the method ends by preparing and drawing a new board.
		/// </summary>
		void SetHS()
		{
			// Eleven slots: 0 to 9 mirror the ten stored entries and 10 is the candidate.
			// ReadHighScores and the lines below write into these slots, so the array has to exist
			// before they run.
			highscore = new HighScore[11];
			// The timer is held while the table is handled. The empty-name branch below or
			// HofokButton_Click releases it.
			PauseTimer = true;

  			Terminate = false;
			// HsCount becomes the number of leading stored entries with a positive time, from 0 to
			// 10.
			HsCount = ReadHighScores();
			// The candidate keeps the raw points from score and the game's time. Its rated score
			// is worked out later by GetScore(HighScore) from these values and the mode.
			highscore[10].seconds = GetTimeForGame();
			highscore[10].mode = GameSettings.gameMode;
			// The culture's short date has no time-of-day part, whatever its length.
			highscore[10].date = DateTime.Today.Date.ToShortDateString();
			highscore[10].basepoints = score;
		
    		// Names longer than 38 characters are cut, and the text box itself is shortened too. A
    		// 45-character entry keeps only its first 38 characters in both places.
    		if (textBox.Text.Length>38)
				textBox.Text = textBox.Text.Substring(0, 38);
			highscore[10].name = textBox.Text;
			Boolean add = false;
			// With fewer than ten stored entries the candidate always qualifies. With a full table
			// it is compared by IsBetter against slot 9 only, the last entry, so with 7 entries
			// add is true at once.
			if (HsCount < 10)
				add = true;
			else
				if (IsBetter(highscore[10], highscore[9]))
					add = true;

			if (add)
			{
				if (highscore[10].name.Length != 0)
				{
					// InsertHighscore returns an index that is passed on plus one, because
					// ShowHighscore takes a 1-based row number and subtracts one before matching
					// rows.
					int item = InsertHighscore(highscore[10]);
					highScoreFocusItem = item + 1;
					ShowHighscore(item + 1);
				}
				else
				{
					// An empty name stores nothing: the name dialog closes as after Cancel.
					playerNameDlg.Visibility = Visibility.Collapsed;
					dlg.Visibility = Visibility.Collapsed;
					PauseTimer = false;
				}
				// The count and the settings are updated in both name branches whenever the
				// candidate qualified.
				HsCount++;
				WriteHighScores();
			}
			else
				ShowHighscore(11);
			leftText.Text = "";
			// The next game is prepared in every branch, after the table step has finished.
			NewGame();
			myGame.Visibility = Visibility.Visible;
			Draw_board();
		}

		/// <summary>
		/// Copies slots 0 to 9 into the numbered settings properties, five per entry (name,
		/// seconds, mode, date and base points), so slot n goes to the properties ending in n. Slot
		/// 10 is never copied, so a candidate is stored only once InsertHighscore has placed it
		/// within the first ten slots. The property names mix case (Second, Date, basePoints) and
		/// have to be matched exactly.
		/// </summary>
		void WriteHighScores()
		{
			Properties.Settings.Default.name0 = highscore[0].name;
			Properties.Settings.Default.name1 = highscore[1].name;
			Properties.Settings.Default.name2 = highscore[2].name;
			Properties.Settings.Default.name3 = highscore[3].name;
			Properties.Settings.Default.name4 = highscore[4].name;
			Properties.Settings.Default.name5 = highscore[5].name;
			Properties.Settings.Default.name6 = highscore[6].name;
			Properties.Settings.Default.name7 = highscore[7].name;
			Properties.Settings.Default.name8 = highscore[8].name;
			Properties.Settings.Default.name9 = highscore[9].name;
		
			Properties.Settings.Default.Second0 = highscore[0].seconds;
			Properties.Settings.Default.Second1 = highscore[1].seconds;
			Properties.Settings.Default.Second2 = highscore[2].seconds;
			Properties.Settings.Default.Second3 = highscore[3].seconds;
			Properties.Settings.Default.Second4 = highscore[4].seconds;
			Properties.Settings.Default.Second5 = highscore[5].seconds;
			Properties.Settings.Default.Second6 = highscore[6].seconds;
			Properties.Settings.Default.Second7 = highscore[7].seconds;
			Properties.Settings.Default.Second8 = highscore[8].seconds;
			Properties.Settings.Default.Second9 = highscore[9].seconds;
		
			Properties.Settings.Default.mode0 = highscore[0].mode;
			Properties.Settings.Default.mode1 = highscore[1].mode;
			Properties.Settings.Default.mode2 = highscore[2].mode;
			Properties.Settings.Default.mode3 = highscore[3].mode;
			Properties.Settings.Default.mode4 = highscore[4].mode;
			Properties.Settings.Default.mode5 = highscore[5].mode;
			Properties.Settings.Default.mode6 = highscore[6].mode;
			Properties.Settings.Default.mode7 = highscore[7].mode;
			Properties.Settings.Default.mode8 = highscore[8].mode;
			Properties.Settings.Default.mode9 = highscore[9].mode;
		
			Properties.Settings.Default.Date0 = highscore[0].date;
			Properties.Settings.Default.Date1 = highscore[1].date;
			Properties.Settings.Default.Date2 = highscore[2].date;
			Properties.Settings.Default.Date3 = highscore[3].date;
			Properties.Settings.Default.Date4 = highscore[4].date;
			Properties.Settings.Default.Date5 = highscore[5].date;
			Properties.Settings.Default.Date6 = highscore[6].date;
			Properties.Settings.Default.Date7 = highscore[7].date;
			Properties.Settings.Default.Date8 = highscore[8].date;
			Properties.Settings.Default.Date9 = highscore[9].date;

			Properties.Settings.Default.basePoints0 = highscore[0].basepoints;
			Properties.Settings.Default.basePoints1 = highscore[1].basepoints;
			Properties.Settings.Default.basePoints2 = highscore[2].basepoints;
			Properties.Settings.Default.basePoints3 = highscore[3].basepoints;
			Properties.Settings.Default.basePoints4 = highscore[4].basepoints;
			Properties.Settings.Default.basePoints5 = highscore[5].basepoints;
			Properties.Settings.Default.basePoints6 = highscore[6].basepoints;
			Properties.Settings.Default.basePoints7 = highscore[7].basepoints;
			Properties.Settings.Default.basePoints8 = highscore[8].basepoints;
			Properties.Settings.Default.basePoints9 = highscore[9].basepoints;

		}

		/// <summary>
		/// Fills slots 0 to 9 from settings, then returns how many leading slots hold a positive
		/// time. The array must already have at least ten elements, which SetHS ensures.
		/// </summary>
		public int ReadHighScores()
		{
			int i = 0;
			highscore[0].name = Properties.Settings.Default.name0;
			highscore[1].name = Properties.Settings.Default.name1;
			highscore[2].name = Properties.Settings.Default.name2;
			highscore[3].name = Properties.Settings.Default.name3;
			highscore[4].name = Properties.Settings.Default.name4;
			highscore[5].name = Properties.Settings.Default.name5;
			highscore[6].name = Properties.Settings.Default.name6;
			highscore[7].name = Properties.Settings.Default.name7;
			highscore[8].name = Properties.Settings.Default.name8;
			highscore[9].name = Properties.Settings.Default.name9;
		
			highscore[0].seconds = Properties.Settings.Default.Second0;
			highscore[1].seconds = Properties.Settings.Default.Second1;
			highscore[2].seconds = Properties.Settings.Default.Second2;
			highscore[3].seconds = Properties.Settings.Default.Second3;
			highscore[4].seconds = Properties.Settings.Default.Second4;
			highscore[5].seconds = Properties.Settings.Default.Second5;
			highscore[6].seconds = Properties.Settings.Default.Second6;
			highscore[7].seconds = Properties.Settings.Default.Second7;
			highscore[8].seconds = Properties.Settings.Default.Second8;
			highscore[9].seconds = Properties.Settings.Default.Second9;
		
			highscore[0].mode = Properties.Settings.Default.mode0;
			highscore[1].mode = Properties.Settings.Default.mode1;
			highscore[2].mode = Properties.Settings.Default.mode2;
			highscore[3].mode = Properties.Settings.Default.mode3;
			highscore[4].mode = Properties.Settings.Default.mode4;
			highscore[5].mode = Properties.Settings.Default.mode5;
			highscore[6].mode = Properties.Settings.Default.mode6;
			highscore[7].mode = Properties.Settings.Default.mode7;
			highscore[8].mode = Properties.Settings.Default.mode8;
			highscore[9].mode = Properties.Settings.Default.mode9;

			highscore[0].date = Properties.Settings.Default.Date0;
			highscore[1].date = Properties.Settings.Default.Date1;
			highscore[2].date = Properties.Settings.Default.Date2;
			highscore[3].date = Properties.Settings.Default.Date3;
			highscore[4].date = Properties.Settings.Default.Date4;
			highscore[5].date = Properties.Settings.Default.Date5;
			highscore[6].date = Properties.Settings.Default.Date6;
			highscore[7].date = Properties.Settings.Default.Date7;
			highscore[8].date = Properties.Settings.Default.Date8;
			highscore[9].date = Properties.Settings.Default.Date9;

			highscore[0].basepoints = Properties.Settings.Default.basePoints0;
			highscore[1].basepoints = Properties.Settings.Default.basePoints1;
			highscore[2].basepoints = Properties.Settings.Default.basePoints2;
			highscore[3].basepoints = Properties.Settings.Default.basePoints3;
			highscore[4].basepoints = Properties.Settings.Default.basePoints4;
			highscore[5].basepoints = Properties.Settings.Default.basePoints5;
			highscore[6].basepoints = Properties.Settings.Default.basePoints6;
			highscore[7].basepoints = Properties.Settings.Default.basePoints7;
			highscore[8].basepoints = Properties.Settings.Default.basePoints8;
			highscore[9].basepoints = Properties.Settings.Default.basePoints9;

			// Counting stops at the first slot whose seconds are zero or below, so later slots are
			// not counted even if filled. Seconds of 120, 95, 0 and 300 in the first four slots
			// give 2.
			for (int j = 0; j < 10; j++)
			{
				if (highscore[j].seconds<=0)
				break;
				i++;
			}
			return i;
		}

		/// <summary>
		/// Rates the game in progress from score and the time returned by GetTimeForGame.
		/// </summary>
		public int GetScore()
		{
			int s;

			// A zero time returns 0 before the division below can run.
			if (GetTimeForGame() == 0)
				return 0;
			// Points are weighted by points per second. For example, 130 points in 65 seconds give
			// (130/65 + 1) * 130 / 13 = 30, and the cast to int truncates any fraction.
			s = (int)((((double)(score)/(double)GetTimeForGame()) + 1) * score / 13.0);
			// Boards larger than 12 replace the weighted value with score / 2.3, so 130 points
			// give 56 after truncation, whatever the time.
			if (GameSettings.size > 12)
				s = (int)(score / 2.3);
			// Mode 2 doubles, mode 4 triples and mode 3 quadruples the result. Any other mode
			// leaves it unchanged.
			switch (GameSettings.gameMode)
			{
				case 2: s = 2 * s; break;
				case 4: s = 3 * s; break;
				case 3: s = 4 * s; break;
			}
			return s;
		}

		/// <summary>
		/// Rates a stored entry with its own points, seconds and mode. The entry holds no board
		/// size, so that is taken from the current GameSettings.
		/// </summary>
		public int GetScore(HighScore hs)
		{
			int s; 
			// The formula is the same as in GetScore(), fed from the entry's fields, and a stored
			// time of zero yields 0 before any division. The same entry of 130 points at 65
			// seconds therefore rates 30 while the current board size is 12 or less, and 56 once
			// it is larger.
			if (hs.seconds == 0)
				return 0;
			s = (int)((((double)(hs.basepoints)/(double)hs.seconds) + 1) * hs.basepoints / 13.0);
			if (GameSettings.size > 12)
				s = (int)(hs.basepoints / 2.3);
			switch (hs.mode)
			{
				case 2: s = 2 * s; break;
				case 4: s = 3 * s; break;
				case 3: s = 4 * s; break;
			}
			return s;
		}

		/// <summary>
		/// Shows the hall-of-fame dialog with ten table rows and an eleventh row for the candidate.
		/// focusitem arrives 1-based and is turned into a 0-based index at once. Row n shows slot
		/// n-1 when that index is below HsCount and is blanked otherwise. The matching row is set
		/// bold and every other shown row normal, so a bold weight from an earlier call does not
		/// linger on a filled row. All ten row blocks repeat the same steps, so a change to one row
		/// has to be made in all of them.
		/// </summary>
		void ShowHighscore(int focusitem)
		{
			focusitem--;
			int i = 0;
			// On mobile the dialog spans the canvas width with no outline and square corners, and
			// the two buttons split that width. A 400-wide canvas gives each button 195, with the
			// outer margins set to zero so the buttons reach the edges.
			if (GameSettings.IsMobile)
			{
				HofDlg.Width=myCanvas.ActualWidth;
				rectangle3.StrokeThickness = 0;
				rectangle3.RadiusX = 0;
				rectangle3.RadiusY = 0;
				hofDelete.Width =-5+ HofDlg.Width / 2;
				hofOk.Width = -5+HofDlg.Width / 2;
				Thickness th = hofDelete.Margin;
				th.Left = 0;
				hofDelete.Margin = th;
				th = hofOk.Margin;
				th.Right = 0;
				hofOk.Margin = th;
			}

			// The game and the name dialog are hidden and the timer paused. HofokButton_Click
			// reverses each of these changes.
			myGame.Visibility = Visibility.Collapsed;
			playerNameDlg.Visibility = Visibility.Collapsed;
			HofDlg.Visibility = Visibility.Visible;
			dlg.Visibility = Visibility.Visible;
			PauseTimer = true;

			// Rows fill in order as i runs from 0 to 9. i rises in both branches of every block,
			// so row n always pairs with slot n-1.
			if (i<HsCount)
			{
				if (focusitem == i)
				{
					Name1.FontWeight = FontWeights.Bold;
					Time1.FontWeight = FontWeights.Bold;
					Mode1.FontWeight = FontWeights.Bold;
					Score1.FontWeight = FontWeights.Bold;
					Date1.FontWeight = FontWeights.Bold;
				}
				else
				{
					Name1.FontWeight = FontWeights.Normal;
					Time1.FontWeight = FontWeights.Normal;
					Mode1.FontWeight = FontWeights.Normal;
					Score1.FontWeight = FontWeights.Normal;
					Date1.FontWeight = FontWeights.Normal;
				}
				Name1.Text = highscore[i].name;
				if (GameSettings.IsMobile)
				{
					// Mobile shows only minutes and seconds, with minutes taken modulo 60. For
					// example, 3725 seconds show as 02:05 there and as 01:02:05 in the desktop
					// format below.
					Time1.Text = String.Format("{0:D2}:{1:D2}",
					highscore[i].seconds / 60 % 60,
					highscore[i].seconds % 60);
				}
				else
				{
					Time1.Text = String.Format("{0:D2}:{1:D2}:{2:D2}",
					highscore[i].seconds / 3600,
					highscore[i].seconds / 60 % 60,
					highscore[i].seconds % 60);
				}

				Mode1.Text = ModeString(highscore[i].mode);
				// The rated score from GetScore, not the raw points, is shown, right-aligned in a
				// ten-character field.
				Score1.Text = String.Format("{0,10}", GetScore(highscore[i]));
				Date1.Text = highscore[i].date;
				i++;
			}
			else
			{
				Name1.Text = "";
				Time1.Text = "";
				Mode1.Text = "";
				Score1.Text = "";
				Date1.Text = "";
				i++;
			}
			if (i<HsCount)
			{
				if (focusitem == i)
				{
					Name2.FontWeight = FontWeights.Bold;
					Time2.FontWeight = FontWeights.Bold;
					Mode2.FontWeight = FontWeights.Bold;
					Score2.FontWeight = FontWeights.Bold;
					Date2.FontWeight = FontWeights.Bold;
				}
				else
				{
					Name2.FontWeight = FontWeights.Normal;
					Time2.FontWeight = FontWeights.Normal;
					Mode2.FontWeight = FontWeights.Normal;
					Score2.FontWeight = FontWeights.Normal;
					Date2.FontWeight = FontWeights.Normal;
				}
				Name2.Text = highscore[i].name;
				if (GameSettings.IsMobile)
					Time2.Text = String.Format("{0:D2}:{1:D2}",
						highscore[i].seconds / 60 % 60,
						highscore[i].seconds % 60);
				else
				Time2.Text = String.Format("{0:D2}:{1:D2}:{2:D2}",
					highscore[i].seconds / 3600,
					highscore[i].seconds / 60 % 60,
					highscore[i].seconds % 60);
				Mode2.Text = ModeString(highscore[i].mode);
				Score2.Text = String.Format("{0,10}", GetScore(highscore[i]));
				Date2.Text = highscore[i].date;
				i++;
			}
			else
			{
				Name2.Text = "";
				Time2.Text = "";
				Mode2.Text = "";
				Score2.Text = "";
				Date2.Text = "";
				i++;
			}
			if (i<HsCount)
			{
				if (focusitem == i)
				{
					Name3.FontWeight = FontWeights.Bold;
					Time3.FontWeight = FontWeights.Bold;
					Mode3.FontWeight = FontWeights.Bold;
					Score3.FontWeight = FontWeights.Bold;
					Date3.FontWeight = FontWeights.Bold;
				}
				else
				{
					Name3.FontWeight = FontWeights.Normal;
					Time3.FontWeight = FontWeights.Normal;
					Mode3.FontWeight = FontWeights.Normal;
					Score3.FontWeight = FontWeights.Normal;
					Date3.FontWeight = FontWeights.Normal;
				}
				Name3.Text = highscore[i].name;
				if (GameSettings.IsMobile)
					Time3.Text = String.Format("{0:D2}:{1:D2}",
						highscore[i].seconds / 60 % 60,
						highscore[i].seconds % 60);
				else
					Time3.Text = String.Format("{0:D2}:{1:D2}:{2:D2}",
						highscore[i].seconds / 3600,
						highscore[i].seconds / 60 % 60,
						highscore[i].seconds % 60);
				Mode3.Text = ModeString(highscore[i].mode);
				Score3.Text = String.Format("{0,10}", GetScore(highscore[i]));
				Date3.Text = highscore[i].date;
				i++;
			}
			else
			{
				Name3.Text = "";
				Time3.Text = "";
				Mode3.Text = "";
				Score3.Text = "";
				Date3.Text = "";
				i++;
			}
			if (i<HsCount)
			{
				if (focusitem == i)
				{
					Name4.FontWeight = FontWeights.Bold;
					Time4.FontWeight = FontWeights.Bold;
					Mode4.FontWeight = FontWeights.Bold;
					Score4.FontWeight = FontWeights.Bold;
					Date4.FontWeight = FontWeights.Bold;
				}
				else
				{
					Name4.FontWeight = FontWeights.Normal;
					Time4.FontWeight = FontWeights.Normal;
					Mode4.FontWeight = FontWeights.Normal;
					Score4.FontWeight = FontWeights.Normal;
					Date4.FontWeight = FontWeights.Normal;
				}
				Name4.Text = highscore[i].name;
				if (GameSettings.IsMobile)
					Time4.Text = String.Format("{0:D2}:{1:D2}",
						highscore[i].seconds / 60 % 60,
						highscore[i].seconds % 60);
				else
					Time4.Text = String.Format("{0:D2}:{1:D2}:{2:D2}",
						highscore[i].seconds / 3600,
						highscore[i].seconds / 60 % 60,
						highscore[i].seconds % 60);
				Mode4.Text = ModeString(highscore[i].mode);
				Score4.Text = String.Format("{0,10}", GetScore(highscore[i]));
				Date4.Text = highscore[i].date;
				i++;
			}
			else
			{
				Name4.Text = "";
				Time4.Text = "";
				Mode4.Text = "";
				Score4.Text = ""; 
				Date4.Text = "";
				i++;
			}
			if (i<HsCount)
			{
				if (focusitem == i)
				{
					Name5.FontWeight = FontWeights.Bold;
					Time5.FontWeight = FontWeights.Bold;
					Mode5.FontWeight = FontWeights.Bold;
					Score5.FontWeight = FontWeights.Bold;
					Date5.FontWeight = FontWeights.Bold;
				}
				else
				{
					Name5.FontWeight = FontWeights.Normal;
					Time5.FontWeight = FontWeights.Normal;
					Mode5.FontWeight = FontWeights.Normal;
					Score5.FontWeight = FontWeights.Normal; 
					Date5.FontWeight = FontWeights.Normal;
				}
				Name5.Text = highscore[i].name;
				if (GameSettings.IsMobile)
					Time5.Text = String.Format("{0:D2}:{1:D2}",
						highscore[i].seconds / 60 % 60,
						highscore[i].seconds % 60);
				else
					Time5.Text = String.Format("{0:D2}:{1:D2}:{2:D2}",
						highscore[i].seconds / 3600,
						highscore[i].seconds / 60 % 60,
						highscore[i].seconds % 60);
				Mode5.Text = ModeString(highscore[i].mode);
				Score5.Text = String.Format("{0,10}", GetScore(highscore[i]));
				Date5.Text = highscore[i].date;
				i++;
			}
			else
			{
				Name5.Text = "";
				Time5.Text = "";
				Mode5.Text = "";
				Score5.Text = "";
				Date5.Text = "";
				i++;
			}
			if (i<HsCount)
			{
				if (focusitem == i)
				{
					Name6.FontWeight = FontWeights.Bold;
					Time6.FontWeight = FontWeights.Bold;
					Mode6.FontWeight = FontWeights.Bold;
					Score6.FontWeight = FontWeights.Bold;
					Date6.FontWeight = FontWeights.Bold;
				}
				else
				{
					Name6.FontWeight = FontWeights.Normal;
					Time6.FontWeight = FontWeights.Normal;
					Mode6.FontWeight = FontWeights.Normal;
					Score6.FontWeight = FontWeights.Normal;
					Date6.FontWeight = FontWeights.Normal;
				}
				Name6.Text = highscore[i].name;
				if (GameSettings.IsMobile)
					Time6.Text = String.Format("{0:D2}:{1:D2}",
						highscore[i].seconds / 60 % 60,
						highscore[i].seconds % 60);
				else
					Time6.Text = String.Format("{0:D2}:{1:D2}:{2:D2}",
						highscore[i].seconds / 3600,
						highscore[i].seconds / 60 % 60,
						highscore[i].seconds % 60); 
				Mode6.Text = ModeString(highscore[i].mode);
				Score6.Text = String.Format("{0,10}", GetScore(highscore[i]));
				Date6.Text = highscore[i].date;
				i++;
			}
			else
			{
				Name6.Text = "";
				Time6.Text = "";
				Mode6.Text = "";
				Score6.Text = "";
				Date6.Text = "";
				i++;
			}
			if (i<HsCount)
			{
				if (focusitem == i)
				{
					Name7.FontWeight = FontWeights.Bold;
					Time7.FontWeight = FontWeights.Bold;
					Mode7.FontWeight = FontWeights.Bold;
					Score7.FontWeight = FontWeights.Bold;
					Date7.FontWeight = FontWeights.Bold;
				}
				else
				{
					Name7.FontWeight = FontWeights.Normal;
					Time7.FontWeight = FontWeights.Normal;
					Mode7.FontWeight = FontWeights.Normal;
					Score7.FontWeight = FontWeights.Normal;
					Date7.FontWeight = FontWeights.Normal;
				}
				Name7.Text = highscore[i].name;
				if (GameSettings.IsMobile)
					Time7.Text = String.Format("{0:D2}:{1:D2}",
						highscore[i].seconds / 60 % 60,
						highscore[i].seconds % 60);
				else	
					Time7.Text = String.Format("{0:D2}:{1:D2}:{2:D2}",
						highscore[i].seconds / 3600,
						highscore[i].seconds / 60 % 60,
						highscore[i].seconds % 60);
				Mode7.Text = ModeString(highscore[i].mode);
				Score7.Text = String.Format("{0,10}", GetScore(highscore[i]));
				Date7.Text = highscore[i].date;
				i++;
			}
			else
			{
				Name7.Text = "";
				Time7.Text = "";
				Mode7.Text = "";
				Score7.Text = "";
				Date7.Text = "";
				i++;
			}
			if (i<HsCount)
			{
				if (focusitem == i)
				{
					Name8.FontWeight = FontWeights.Bold;
					Time8.FontWeight = FontWeights.Bold;
					Mode8.FontWeight = FontWeights.Bold;
					Score8.FontWeight = FontWeights.Bold;
					Date8.FontWeight = FontWeights.Bold;
				}
				else
				{
					Name8.FontWeight = FontWeights.Normal;
					Time8.FontWeight = FontWeights.Normal;
					Mode8.FontWeight = FontWeights.Normal;
					Score8.FontWeight = FontWeights.Normal;
					Date8.FontWeight = FontWeights.Normal;
				}
				Name8.Text = highscore[i].name;
				if (GameSettings.IsMobile)
					Time8.Text = String.Format("{0:D2}:{1:D2}",
						highscore[i].seconds / 60 % 60,
						highscore[i].seconds % 60);
				else	
					Time8.Text = String.Format("{0:D2}:{1:D2}:{2:D2}",
						highscore[i].seconds / 3600,
						highscore[i].seconds / 60 % 60,
						highscore[i].seconds % 60);
				Mode8.Text = ModeString(highscore[i].mode);
				Score8.Text = String.Format("{0,10}", GetScore(highscore[i]));
				Date8.Text = highscore[i].date;
				i++;
			}
			else
			{
				Name8.Text = "";
				Time8.Text = "";
				Mode8.Text = "";
				Score8.Text = "";
				Date8.Text = "";
				i++;
			}
			if (i<HsCount)
			{
				if (focusitem == i)
				{
					Name9.FontWeight = FontWeights.Bold;
					Time9.FontWeight = FontWeights.Bold;
					Mode9.FontWeight = FontWeights.Bold;
					Score9.FontWeight = FontWeights.Bold;
					Date9.FontWeight = FontWeights.Bold;
				}
				else
				{
					Name9.FontWeight = FontWeights.Normal;
					Time9.FontWeight = FontWeights.Normal;
					Mode9.FontWeight = FontWeights.Normal;
					Score9.FontWeight = FontWeights.Normal;
					Date9.FontWeight = FontWeights.Normal;
				}
				Name9.Text = highscore[i].name;
				if (GameSettings.IsMobile)
					Time9.Text = String.Format("{0:D2}:{1:D2}",
						highscore[i].seconds / 60 % 60,
						highscore[i].seconds % 60);
				else
					Time9.Text = String.Format("{0:D2}:{1:D2}:{2:D2}",
						highscore[i].seconds / 3600,
						highscore[i].seconds / 60 % 60,
						highscore[i].seconds % 60);							
				Mode9.Text = ModeString(highscore[i].mode);
				Score9.Text = String.Format("{0,10}", GetScore(highscore[i]));
				Date9.Text = highscore[i].date;
				i++;
			}
			else
			{
				Name9.Text = "";
				Time9.Text = "";
				Mode9.Text = "";
				Score9.Text = "";
				Date9.Text = "";
				i++;
			}
			if (i<HsCount)
			{
				if (focusitem == i)
				{
					Name10.FontWeight = FontWeights.Bold;
					Time10.FontWeight = FontWeights.Bold;
					Mode10.FontWeight = FontWeights.Bold;
					Score10.FontWeight = FontWeights.Bold;
					Date10.FontWeight = FontWeights.Bold;
				}
				else
				{
					Name10.FontWeight = FontWeights.Normal;
					Time10.FontWeight = FontWeights.Normal;
					Mode10.FontWeight = FontWeights.Normal;
					Score10.FontWeight = FontWeights.Normal;
					Date10.FontWeight = FontWeights.Normal;
				}
				Name10.Text = highscore[i].name;
				if (GameSettings.IsMobile)
					Time10.Text = String.Format("{0:D2}:{1:D2}",
						highscore[i].seconds / 60 % 60,
						highscore[i].seconds % 60);
				else		
					Time10.Text = String.Format("{0:D2}:{1:D2}:{2:D2}",
						highscore[i].seconds / 3600,
						highscore[i].seconds / 60 % 60,
						highscore[i].seconds % 60);
				Mode10.Text = ModeString(highscore[i].mode);
				Score10.Text = String.Format("{0,10}", GetScore(highscore[i]));
				Date10.Text = highscore[i].date;
				i++;
			}
			else
			{
				Name10.Text = "";
				Time10.Text = "";
				Mode10.Text = "";
				Score10.Text = ""; 
				Date10.Text = "";
				i++;
			}

			// After the ten blocks i is always 10, so the first test always holds and this row
			// depends only on the candidate's name not being null. An empty name still shows the
			// row. highscore[i] below is therefore the candidate too. With focusitem 10, as when
			// SetHS passes 11, this is the bold row.
			if (i != 0 && highscore[10].name != null)
			{
				if (focusitem == i)
				{
					Name11.FontWeight = FontWeights.Bold;
					Time11.FontWeight = FontWeights.Bold;
					Mode11.FontWeight = FontWeights.Bold;
					Score11.FontWeight = FontWeights.Bold;
					Date11.FontWeight = FontWeights.Bold;
				}
				else
				{
					Name11.FontWeight = FontWeights.Normal;
					Time11.FontWeight = FontWeights.Normal;
					Mode11.FontWeight = FontWeights.Normal;
					Score11.FontWeight = FontWeights.Normal;
					Date11.FontWeight = FontWeights.Normal;
				}
				Name11.Text = highscore[10].name;
				if (GameSettings.IsMobile)
					Time11.Text = String.Format("{0:D2}:{1:D2}",
						highscore[i].seconds / 60 % 60,
						highscore[i].seconds % 60);
				else		
					Time11.Text = String.Format("{0:D2}:{1:D2}:{2:D2}",
						highscore[i].seconds / 3600,
						highscore[i].seconds / 60 % 60,
						highscore[i].seconds % 60);
				Mode11.Text = ModeString(highscore[10].mode);
				Score11.Text = String.Format("{0,10}", GetScore(highscore[10]));
				Date11.Text = highscore[i].date;
				// The caption is set in bold at size 14 only when the candidate row is shown.
				textBlock1.FontWeight = FontWeights.Bold;
				textBlock1.FontSize = 14;
				// Strings 90 and 91 come from the localized table. The second is formatted with
				// hours, minutes and seconds of the candidate's time.
				textBlock1.Text = LinesNLS.GetString(90, LinesNLS.curLanguage) + "  " +
					String.Format(LinesNLS.GetString(91, LinesNLS.curLanguage), highscore[10].seconds / 3600, highscore[10].seconds / 60 % 60, highscore[10].seconds % 60);
			}
			// Keyboard focus goes to the OK button once all rows are filled.
			hofOk.Focus();
		}

		/// <summary>
		/// Maps modes 1 to 4 to the localized strings 85 to 88 in the current language. Any other
		/// value gives an empty string, which leaves the mode cell blank.
		/// </summary>
		string ModeString(int mode)
		{
			string r = "";
			switch (mode)
			{
				case 1: r = LinesNLS.GetString(85, LinesNLS.curLanguage);
					break;
				case 2: r = LinesNLS.GetString(86, LinesNLS.curLanguage);
					break;
				case 3: r = LinesNLS.GetString(87, LinesNLS.curLanguage);
					break;
				case 4: r = LinesNLS.GetString(88, LinesNLS.curLanguage);
					break;
			}
			
			return r;
		}

		/// <summary>
		/// Closes the hall of fame and returns to the board, undoing the visibility changes and the
		/// timer pause made by ShowHighscore.
		/// </summary>
		private void HofokButton_Click(object sender, RoutedEventArgs e)
		{
			HofDlg.Visibility = Visibility.Collapsed;
      		myGame.Visibility = Visibility.Visible;
      		dlg.Visibility = Visibility.Collapsed;
			PauseTimer = false;
		}
	}
}
