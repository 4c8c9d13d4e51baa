/*
 * Handles the window's menu commands, the hall-of-fame dialog and the binary file that carries a
 * game across sessions. HofdelButton_Click clears the ranks ticked in the dialog and moves the
 * remaining entries up to close the gaps. It then redraws the rows through UpdateHOFdlg and stores
 * the list with WriteHighScores. SaveBoard writes the board, score, time and settings as tagged
 * 32-bit sections, and LoadBoard reads them back in the same order, rebuilding the board and the
 * free-cell lists. Window_Closing writes DEFLINE.LIN in the user's Personal folder, and New_Click
 * deletes that file before starting a fresh game.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.IO;
using System.Windows.Navigation;

namespace AlignCS
{
    public partial class MainWindow
    {
        // When the user presses the delete HOF button
        //*********************************************
        private void HofdelButton_Click(object sender, RoutedEventArgs e)
        {
            // Each of the ten ranks is handled the same way. A ticked rank is cleared only if it
            // holds an entry, meaning its seconds value is not zero, and HsCount drops by one for
            // each entry actually cleared. The check box is then unticked whether or not anything
            // was removed, so the dialog never keeps a stale selection.
            if (Rank1.IsChecked == true && highscore[0].seconds != 0)
            {
                highscore[0].seconds = 0;
                highscore[0].name = "";
                HsCount--;
            }
            Rank1.IsChecked = false;
            if (Rank2.IsChecked == true && highscore[1].seconds != 0)
            {
                highscore[1].seconds = 0;
                highscore[1].name = "";
                HsCount--;
            }
            Rank2.IsChecked = false;
            if (Rank3.IsChecked == true && highscore[2].seconds != 0)
            {
                highscore[2].seconds = 0;
                highscore[2].name = "";
                HsCount--;
            }
            Rank3.IsChecked = false;
            if (Rank4.IsChecked == true && highscore[3].seconds != 0)
            {
                highscore[3].seconds = 0;
                highscore[3].name = "";
                HsCount--;
            }
            Rank4.IsChecked = false;
            if (Rank5.IsChecked == true && highscore[4].seconds != 0)
            {
                highscore[4].seconds = 0;
                highscore[4].name = "";
                HsCount--;
            }
            Rank5.IsChecked = false;
            if (Rank6.IsChecked == true && highscore[5].seconds != 0)
            {
                highscore[5].seconds = 0;
                highscore[5].name = "";
                HsCount--;
            }
            Rank6.IsChecked = false;
            if (Rank7.IsChecked == true && highscore[6].seconds != 0)
            {
                highscore[6].seconds = 0;
                highscore[6].name = "";
                HsCount--;
            }
            Rank7.IsChecked = false;
            if (Rank8.IsChecked == true && highscore[7].seconds != 0)
            {
                highscore[7].seconds = 0;
                highscore[7].name = "";
                HsCount--;
            }
            Rank8.IsChecked = false;
            if (Rank9.IsChecked == true && highscore[8].seconds != 0)
            {
                highscore[8].seconds = 0;
                highscore[8].name = "";
                HsCount--;
            }
            Rank9.IsChecked = false;
            if (Rank10.IsChecked == true && highscore[9].seconds != 0)
            {
                highscore[9].seconds = 0;
                highscore[9].name = "";
                HsCount--;
            }
            Rank10.IsChecked = false;
            // Setting the focus to 0 means no row is drawn bold, because UpdateHOFdlg subtracts
            // one before comparing and no row index is -1.
            highScoreFocusItem = 0;
            // The loop below moves entries up over the empty slots. For each empty slot k, i2
            // scans forward to the next slot with non-zero seconds, stopping at slot 9. If one is
            // found, it is assigned to slot k and slot i2 has its seconds and name cleared. For
            // example, with A deleted from [A,B,C,empty...], the list becomes [B,C,empty...]. Only
            // slots 0 to 9 take part, so slot 10 is never moved.
            int i2 = 0;
            for (int k = 0; k < 10; k++)
            {
                if (highscore[k].seconds == 0)
                {
                    i2 = k;
                    do
                    {
                        // The break at 9 keeps i2 inside the ten ranked slots. When no later entry
                        // exists, the check after the loop finds slot 9 empty and leaves slot k as
                        // it is.
                        if (i2 == 9)
                        {
                            break;
                        }
                        i2++;
                    } while (highscore[i2].seconds == 0);
                    if (highscore[i2].seconds != 0)
                    {
                        highscore[k] = highscore[i2];
                        highscore[i2].seconds = 0;
                        highscore[i2].name = "";
                    }
                }
            }
            // The dialog is redrawn before the list is written to storage, so the user sees the
            // result even if writing fails later.
            UpdateHOFdlg(highScoreFocusItem);
            WriteHighScores();
        }

        /// <summary>
        /// Fills the eleven rows of the hall-of-fame dialog from highscore[0] to highscore[10]. The
        /// array must hold at least 11 entries, as Hof_Click allocates. The focusitem argument is
        /// 1-based, so a value of 3 bolds row 3, which comes from highscore[2], and 0 bolds
        /// nothing. An empty entry, with seconds equal to 0, clears that row's text but leaves its
        /// font weight as it was.
        /// </summary>
        private void UpdateHOFdlg(int focusitem)
        {
            int num = 0;
            // Converts the 1-based focus to the 0-based index that num is compared with.
            focusitem--;
            if (highscore[num].seconds != 0)
            {
                if (focusitem == num)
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
                Name1.Text = highscore[num].name;
                // On mobile the time is shown as minutes and seconds, with the minutes taken
                // modulo 60 so that hours are dropped. Elsewhere it is shown as hours, minutes and
                // seconds. For example, 3725 seconds gives 01:02:05 on desktop and 02:05 on
                // mobile.
                if (GameSettings.IsMobile)
                {
                    Time1.Text = string.Format("{0:D2}:{1:D2}", highscore[num].seconds / 60 % 60, highscore[num].seconds % 60);
                }
                else
                {
                    Time1.Text = string.Format("{0:D2}:{1:D2}:{2:D2}", highscore[num].seconds / 3600, highscore[num].seconds / 60 % 60, highscore[num].seconds % 60);
                }
                Mode1.Text = ModeString(highscore[num].mode);
                // The score is right-aligned in a field ten characters wide, so the numbers line
                // up in a column.
                Score1.Text = string.Format("{0,10}", GetScore(highscore[num]));
                Date1.Text = highscore[num].date;
                // num advances in both branches, so each block reads the next slot and row N
                // always shows highscore[N-1].
                num++;
            }
            else
            {
                Name1.Text = "";
                Time1.Text = "";
                Mode1.Text = "";
                Score1.Text = "";
                Date1.Text = "";
                num++;
            }
            if (highscore[num].seconds != 0)
            {
                if (focusitem == num)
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
                Name2.Text = highscore[num].name;
                if (GameSettings.IsMobile)
                {
                    Time2.Text = string.Format("{0:D2}:{1:D2}", highscore[num].seconds / 60 % 60, highscore[num].seconds % 60);
                }
                else
                {
                    Time2.Text = string.Format("{0:D2}:{1:D2}:{2:D2}", highscore[num].seconds / 3600, highscore[num].seconds / 60 % 60, highscore[num].seconds % 60);
                }
                Mode2.Text = ModeString(highscore[num].mode);
                Score2.Text = string.Format("{0,10}", GetScore(highscore[num]));
                Date2.Text = highscore[num].date;
                num++;
            }
            else
            {
                Name2.Text = "";
                Time2.Text = "";
                Mode2.Text = "";
                Score2.Text = "";
                Date2.Text = "";
                num++;
            }
            if (highscore[num].seconds != 0)
            {
                if (focusitem == num)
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
                Name3.Text = highscore[num].name;
                if (GameSettings.IsMobile)
                {
                    Time3.Text = string.Format("{0:D2}:{1:D2}", highscore[num].seconds / 60 % 60, highscore[num].seconds % 60);
                }
                else
                {
                    Time3.Text = string.Format("{0:D2}:{1:D2}:{2:D2}", highscore[num].seconds / 3600, highscore[num].seconds / 60 % 60, highscore[num].seconds % 60);
                }
                Mode3.Text = ModeString(highscore[num].mode);
                Score3.Text = string.Format("{0,10}", GetScore(highscore[num]));
                Date3.Text = highscore[num].date;
                num++;
            }
            else
            {
                Name3.Text = "";
                Time3.Text = "";
                Mode3.Text = "";
                Score3.Text = "";
                Date3.Text = "";
                num++;
            }
            if (highscore[num].seconds != 0)
            {
                if (focusitem == num)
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
                Name4.Text = highscore[num].name;
                if (GameSettings.IsMobile)
                {
                    Time4.Text = string.Format("{0:D2}:{1:D2}", highscore[num].seconds / 60 % 60, highscore[num].seconds % 60);
                }
                else
                {
                    Time4.Text = string.Format("{0:D2}:{1:D2}:{2:D2}", highscore[num].seconds / 3600, highscore[num].seconds / 60 % 60, highscore[num].seconds % 60);
                }
                Mode4.Text = ModeString(highscore[num].mode);
                Score4.Text = string.Format("{0,10}", GetScore(highscore[num]));
                Date4.Text = highscore[num].date;
                num++;
            }
            else
            {
                Name4.Text = "";
                Time4.Text = "";
                Mode4.Text = "";
                Score4.Text = "";
                Date4.Text = "";
                num++;
            }
            if (highscore[num].seconds != 0)
            {
                if (focusitem == num)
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
                Name5.Text = highscore[num].name;
                if (GameSettings.IsMobile)
                {
                    Time5.Text = string.Format("{0:D2}:{1:D2}", highscore[num].seconds / 60 % 60, highscore[num].seconds % 60);
                }
                else
                {
                    Time5.Text = string.Format("{0:D2}:{1:D2}:{2:D2}", highscore[num].seconds / 3600, highscore[num].seconds / 60 % 60, highscore[num].seconds % 60);
                }
                Mode5.Text = ModeString(highscore[num].mode);
                Score5.Text = string.Format("{0,10}", GetScore(highscore[num]));
                Date5.Text = highscore[num].date;
                num++;
            }
            else
            {
                Name5.Text = "";
                Time5.Text = "";
                Mode5.Text = "";
                Score5.Text = "";
                Date5.Text = "";
                num++;
            }
            if (highscore[num].seconds != 0)
            {
                if (focusitem == num)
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
                Name6.Text = highscore[num].name;
                if (GameSettings.IsMobile)
                {
                    Time6.Text = string.Format("{0:D2}:{1:D2}", highscore[num].seconds / 60 % 60, highscore[num].seconds % 60);
                }
                else
                {
                    Time6.Text = string.Format("{0:D2}:{1:D2}:{2:D2}", highscore[num].seconds / 3600, highscore[num].seconds / 60 % 60, highscore[num].seconds % 60);
                }
                Mode6.Text = ModeString(highscore[num].mode);
                Score6.Text = string.Format("{0,10}", GetScore(highscore[num]));
                Date6.Text = highscore[num].date;
                num++;
            }
            else
            {
                Name6.Text = "";
                Time6.Text = "";
                Mode6.Text = "";
                Score6.Text = "";
                Date6.Text = "";
                num++;
            }
            if (highscore[num].seconds != 0)
            {
                if (focusitem == num)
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
                Name7.Text = highscore[num].name;
                if (GameSettings.IsMobile)
                {
                    Time7.Text = string.Format("{0:D2}:{1:D2}", highscore[num].seconds / 60 % 60, highscore[num].seconds % 60);
                }
                else
                {
                    Time7.Text = string.Format("{0:D2}:{1:D2}:{2:D2}", highscore[num].seconds / 3600, highscore[num].seconds / 60 % 60, highscore[num].seconds % 60);
                }
                Mode7.Text = ModeString(highscore[num].mode);
                Score7.Text = string.Format("{0,10}", GetScore(highscore[num]));
                Date7.Text = highscore[num].date;
                num++;
            }
            else
            {
                Name7.Text = "";
                Time7.Text = "";
                Mode7.Text = "";
                Score7.Text = "";
                Date7.Text = "";
                num++;
            }
            if (highscore[num].seconds != 0)
            {
                if (focusitem == num)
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
                Name8.Text = highscore[num].name;
                if (GameSettings.IsMobile)
                {
                    Time8.Text = string.Format("{0:D2}:{1:D2}", highscore[num].seconds / 60 % 60, highscore[num].seconds % 60);
                }
                else
                {
                    Time8.Text = string.Format("{0:D2}:{1:D2}:{2:D2}", highscore[num].seconds / 3600, highscore[num].seconds / 60 % 60, highscore[num].seconds % 60);
                }
                Mode8.Text = ModeString(highscore[num].mode);
                Score8.Text = string.Format("{0,10}", GetScore(highscore[num]));
                Date8.Text = highscore[num].date;
                num++;
            }
            else
            {
                Name8.Text = "";
                Time8.Text = "";
                Mode8.Text = "";
                Score8.Text = "";
                Date8.Text = "";
                num++;
            }
            if (highscore[num].seconds != 0)
            {
                if (focusitem == num)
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
                Name9.Text = highscore[num].name;
                if (GameSettings.IsMobile)
                {
                    Time9.Text = string.Format("{0:D2}:{1:D2}", highscore[num].seconds / 60 % 60, highscore[num].seconds % 60);
                }
                else
                {
                    Time9.Text = string.Format("{0:D2}:{1:D2}:{2:D2}", highscore[num].seconds / 3600, highscore[num].seconds / 60 % 60, highscore[num].seconds % 60);
                }
                Mode9.Text = ModeString(highscore[num].mode);
                Score9.Text = string.Format("{0,10}", GetScore(highscore[num]));
                Date9.Text = highscore[num].date;
                num++;
            }
            else
            {
                Name9.Text = "";
                Time9.Text = "";
                Mode9.Text = "";
                Score9.Text = "";
                Date9.Text = "";
                num++;
            }
            if (highscore[num].seconds != 0)
            {
                if (focusitem == num)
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
                Name10.Text = highscore[num].name;
                if (GameSettings.IsMobile)
                {
                    Time10.Text = string.Format("{0:D2}:{1:D2}", highscore[num].seconds / 60 % 60, highscore[num].seconds % 60);
                }
                else
                {
                    Time10.Text = string.Format("{0:D2}:{1:D2}:{2:D2}", highscore[num].seconds / 3600, highscore[num].seconds / 60 % 60, highscore[num].seconds % 60);
                }
                Mode10.Text = ModeString(highscore[num].mode);
                Score10.Text = string.Format("{0,10}", GetScore(highscore[num]));
                Date10.Text = highscore[num].date;
                num++;
            }
            else
            {
                Name10.Text = "";
                Time10.Text = "";
                Mode10.Text = "";
                Score10.Text = "";
                Date10.Text = "";
                num++;
            }
            // By this point num has been incremented ten times and equals 10. Row 11 therefore
            // shows highscore[10], and it is bold when focusitem, after the decrement, is 10. When
            // highscore[10] is empty, row 11 and textBlock1 are left as they were, not cleared.
            if (num != 0 && highscore[10].seconds != 0)
            {
                if (focusitem == num)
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
                {
                    Time11.Text = string.Format("{0:D2}:{1:D2}", highscore[num].seconds / 60 % 60, highscore[num].seconds % 60);
                }
                else
                {
                    Time11.Text = string.Format("{0:D2}:{1:D2}:{2:D2}", highscore[10].seconds / 3600, highscore[10].seconds / 60 % 60, highscore[10].seconds % 60);
                }
                Mode11.Text = ModeString(highscore[10].mode);
                Score11.Text = string.Format("{0,10}", GetScore(highscore[10]));
                Date11.Text = highscore[num].date;
                // textBlock1 gets a bold 14-point line built from the localized strings 90 and 91.
                // String 91 is formatted with the hours, minutes and seconds of highscore[10].
                textBlock1.FontWeight = FontWeights.Bold;
                textBlock1.FontSize = 14.0;
                textBlock1.Text = LinesNLS.GetString(90, LinesNLS.curLanguage) + "  " + string.Format(LinesNLS.GetString(91, LinesNLS.curLanguage), highscore[10].seconds / 3600, highscore[10].seconds / 60 % 60, highscore[10].seconds % 60);
            }
        }

        /// <summary>
        /// Pressing Return in the name box commits the entry through SetHS. Other keys do nothing
        /// here.
        /// </summary>
        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SetHS();
            }
        }

        // Trigger the start of a new game
        //**********************************************
        private void New_Click(object sender, RoutedEventArgs e)
        {
            // Any exception while locating or deleting the saved file is ignored, so a new game
            // starts even when no save can be removed. DeleteSavedBoard already catches errors
            // from File.Delete.
            try
            {
                DeleteSavedBoard(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\DEFLINE.LIN");
            }
            catch 
            {
            }
            // Init is called only after the saved file is gone, so a later load cannot restore the
            // abandoned board.
            Init(false, false);
        }

        // End the current game
        //**********************************************
        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            EndOfGame();
        }

        // Trigger a call to the HOF dialog
        //************************************************
        private void Hof_Click(object sender, RoutedEventArgs e)
        {
            // A fresh 11-slot array is allocated before reading. Slots that ReadHighScores does
            // not fill stay at their default values, and HsCount takes the count that it returns.
            highscore = new HighScore[11];
            HsCount = ReadHighScores();
            ShowHighscore(highScoreFocusItem);
        }

        // Delete the saved game file
        //***********************************
        public static bool DeleteSavedBoard(string Filename)
        {
            // Returns true when File.Delete returns normally, which includes the case where the
            // file does not exist. Any exception sets error_code to 5 and returns false.
            try
            {
                File.Delete(Filename);
            }
            catch
            {
                error_code = 5;
                return false;
            }
            return true;
        }

        // Load the saved game file from a
        // previous session
        //*****************************************
        private int LoadBoard(string Filename)
        {
            // Reads the layout that SaveBoard writes. It is a sequence of 32-bit integers grouped
            // behind tags: 1 and the cell count; 2 and one value per cell; 20 and the score; 3 and
            // one ignored value; 4 and one ignored value; 25 with Starttime and totalDeletedBalls;
            // and 26 with tileSet, size, a length-prefixed language string, speed and gameMode. It
            // returns 0 on success and 2 for a truncated file or a wrong tag. It returns 5 when
            // the file cannot be read or the first tag is not 1.
            int size, x, i, f, tile;
            BinaryReader br;
            try
            {
                // The whole file is read into memory at once, so the file itself is not held open
                // while the fields are parsed.
                br = new BinaryReader(new MemoryStream(File.ReadAllBytes(Filename)));
            }
            catch
            {
                error_code = 5;
                return 5;
            }
            // Before each read, the code compares Position with Length. Reaching the end here
            // returns 2 without setting error_code, while a wrong tag value sets error_code to 2.
            if (br.BaseStream.Position != br.BaseStream.Length)
            {
                size = br.ReadInt32();
            }
            else
            {
                return 2;
            }
            // A wrong first tag sets error_code to 2 but returns 5, the same value as an
            // unreadable file.
            if (size != 1)
            {
                error_code = 2;
                return 5;
            }
            if (br.BaseStream.Position != br.BaseStream.Length)
            {
                x = br.ReadInt32();
            }
            else
            {
                return 2;
            }
            // A cell count of 81 selects a 9x9 board and 144 selects a 12x12 board. Any other
            // count leaves the board size fields as they were, but the arrays below are still
            // sized from that count.
            switch (x)
            {
                case 81:
                    GameSettings.size = 9;
                    _x_tiles = 9;
                    _y_tiles = 9;
                    break;
                case 144:
                    GameSettings.size = 12;
                    _x_tiles = 12;
                    _y_tiles = 12;
                    break;
            }
            // The waypoint and free-list arrays are reallocated to the cell count, and
            // freeColorCount starts at zero, before any cell is placed.
            MoveWaypoints = new Waypoints[x];
            freeList = new int[x];
            freeColorList = new int[x];
            freeColorCount = 0;
            if (br.BaseStream.Position != br.BaseStream.Length)
            {
                size = br.ReadInt32();
            }
            else
            {
                return 2;
            }
            if (size != 2)
            {
                error_code = 2;
                return 2;
            }
            // If every stored cell is EMPTY, hasBall stays false and the load is rejected with
            // code 2. The board itself may already have been partly rebuilt by then.
            bool hasBall = false;
            for (i = 0; i < x; i++)
            {
                if (br.BaseStream.Position != br.BaseStream.Length)
                {
                    // Each stored tile is placed by moving a ball from the position of cell 144
                    // into cell i. An empty cell is left untouched.
                    field[i].Tile = br.ReadInt32();
                }
                else
                {
                    return 2;
                }
                if (field[i].Tile != EMPTY)
                {
                    hasBall = true;
                    MoveBall(GetPos(144), GetPos(i), i, false);
                }
                // Each cell's Marker is reset to 0, whether or not a ball was placed there.
                field[i].Marker = 0;
            }
            if (!hasBall)
            {
                error_code = 2;
                return 2;
            }
            // Builds freeList from the cells that GetField reports as EMPTY after placement. f is
            // the write index, and freeCount goes up by one for each empty cell. For example, a
            // 9x9 board with 5 balls adds 76 entries.
            f = 0;
            for (tile = 0; tile < x; tile++)
            {
                if (GetField(tile) == EMPTY)
                {
                    freeList[f++] = tile;
                    freeCount++;
                }
            }
            if (br.BaseStream.Position != br.BaseStream.Length)
            {
                size = br.ReadInt32();
            }
            else
            {
                return 2;
            }
            if (size != 20)
            {
                error_code = 2;
                return 2;
            }
            if (br.BaseStream.Position != br.BaseStream.Length)
            {
                score = br.ReadInt32();
            }
            else
            {
                return 2;
            }
            if (br.BaseStream.Position != br.BaseStream.Length)
            {
                size = br.ReadInt32();
            }
            else
            {
                return 2;
            }
            if (size != 3)
            {
                error_code = 2;
                return 2;
            }
            // The value after tag 3 is read into size and then overwritten by the next read, so
            // its content has no effect.
            if (br.BaseStream.Position != br.BaseStream.Length)
            {
                size = br.ReadInt32();
            }
            else
            {
                return 2;
            }
            if (br.BaseStream.Position != br.BaseStream.Length)
            {
                size = br.ReadInt32();
            }
            else
            {
                return 2;
            }
            if (size != 4)
            {
                error_code = 2;
                return 2;
            }
            // The value after tag 4 is also read and discarded.
            if (br.BaseStream.Position != br.BaseStream.Length)
            {
                size = br.ReadInt32();
            }
            else
            {
                return 2;
            }
            if (br.BaseStream.Position != br.BaseStream.Length)
            {
                size = br.ReadInt32();
            }
            else
            {
                return 2;
            }
            if (size != 25)
            {
                error_code = 2;
                return 2;
            }
            if (br.BaseStream.Position != br.BaseStream.Length)
            {
                Starttime = br.ReadInt32();
            }
            else
            {
                return 2;
            }
            if (br.BaseStream.Position != br.BaseStream.Length)
            {
                totalDeletedBalls = br.ReadInt32();
            }
            else
            {
                return 2;
            }
            if (br.BaseStream.Position != br.BaseStream.Length)
            {
                size = br.ReadInt32();
            }
            else
            {
                return 2;
            }
            if (size != 26)
            {
                error_code = 2;
                return 2;
            }
            if (br.BaseStream.Position != br.BaseStream.Length)
            {
                GameSettings.tileSet = br.ReadInt32();
            }
            else
            {
                return 2;
            }
            // This read of GameSettings.size is the only one in this section without an
            // end-of-file return. If the file ends here, the language read that follows returns 2.
            if (br.BaseStream.Position != br.BaseStream.Length)
            {
                GameSettings.size = br.ReadInt32();
            }
            if (br.BaseStream.Position != br.BaseStream.Length)
            {
                // ReadString expects the length-prefixed form produced by
                // BinaryWriter.Write(string), which is what SaveBoard writes.
                GameSettings.language = br.ReadString();
            }
            else
            {
                return 2;
            }
            if (br.BaseStream.Position != br.BaseStream.Length)
            {
                GameSettings.speed = br.ReadInt32();
            }
            else
            {
                return 2;
            }
            if (br.BaseStream.Position != br.BaseStream.Length)
            {
                GameSettings.gameMode = br.ReadInt32();
            }
            else
            {
                return 2;
            }
            // For game modes below 3, nbCount grows with Starttime: 3 up to 120, 4 above 120, 5
            // above 240, 6 above 360 and 7 above 480. For example, a Starttime of 300 gives 5.
            // Modes 3 and above always use 3.
            if (GameSettings.gameMode < 3)
            {
                nbCount = 3;
                if (Starttime > 120)
                {
                    nbCount = 4;
                }
                if (Starttime > 240)
                {
                    nbCount = 5;
                }
                if (Starttime > 360)
                {
                    nbCount = 6;
                }
                if (Starttime > 480)
                {
                    nbCount = 7;
                }
            }
            else
            {
                nbCount = 3;
            }
            // The file was read whole and released when it was opened, so an early return holds
            // no handle. A failure while closing is ignored because the data has already been read.
            try
            {
                br.Close();
            }
            catch
            {
            }
            // Every one of the NUMCOLOR entries is reset so that color index i maps to value i +
            // 1; for example, entry 0 becomes 1.
            for (i = 0; i < NUMCOLOR; i++)
            {
                TileColor[i] = 1 + i;
            }
            error_code = 0;
            return 0;
        }

        // Save the current game into a file
        //*********************************************
        public int SaveBoard(string Filename)
        {
            // Writes tags and values in exactly the order LoadBoard checks them, so any change to
            // one method has to be mirrored in the other. FileMode.Create replaces an existing
            // file. Only a failure to open the file returns 5, and exceptions from the Write calls
            // are not caught here. The method returns 0 after the writes.
            int size, x, i;
            BinaryWriter bw;
            try
            {
                bw = new BinaryWriter(new FileStream(Filename, FileMode.Create));
            }
            catch
            {
                error_code = 5;
                return 5;
            }
            size = 1;
            bw.Write(size);
            // The cell count is the product of the board dimensions, for example 9 * 9 = 81.
            // LoadBoard reads this count back to size its arrays and to choose the board size.
            x = _x_tiles * _y_tiles;
            bw.Write(x);
            size = 2;
            bw.Write(size);
            for (i = 0; i < x; i++)
            {
                bw.Write(field[i].Tile);
            }
            size = 20;
            bw.Write(size);
            bw.Write(score);
            size = 3;
            bw.Write(size);
            // Tags 3 and 4 are each followed by a 0, which fills the slots that LoadBoard reads
            // and discards.
            size = 0;
            bw.Write(size);
            size = 4;
            bw.Write(size);
            size = 0;
            bw.Write(size);
            size = 25;
            bw.Write(size);
            bw.Write(Starttime);
            bw.Write(totalDeletedBalls);
            size = 26;
            bw.Write(size);
            size = GameSettings.tileSet;
            bw.Write(size);
            size = GameSettings.size;
            bw.Write(size);
            bw.Write(GameSettings.language);
            bw.Write(GameSettings.speed);
            bw.Write(GameSettings.gameMode);
            // Closing flushes the writer to the file. A failure during close is ignored, and 0 is
            // still returned.
            try
            {
                bw.Close();
            }
            catch
            {
            }
            return 0;
        }

        // Show our help page
        //***********************
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            // The help view is shown in place of the board. HideLicense restores the board when
            // the view is clicked.
            myGame.Visibility = Visibility.Hidden;
            hlpView.Visibility = Visibility.Visible;
        }

        // Show our licence page
        //***********************
        private void License_Click(object sender, RoutedEventArgs e)
        {
            // The licence view replaces the board in the same way as the help view, and
            // HideLicense undoes it.
            myGame.Visibility = Visibility.Hidden;
            licView.Visibility = Visibility.Visible;
        }

        // Hide our help and licence pages
        //***********************************
        private void HideLicense(object sender, MouseButtonEventArgs e)
        {
            // The board is made visible first, and then whichever of the two overlay views is
            // showing is hidden. Both are checked, so this one handler serves both views.
            myGame.Visibility = Visibility.Visible;
            if (licView.Visibility == Visibility.Visible)
            {
                licView.Visibility = Visibility.Hidden;
            }
            if (hlpView.Visibility == Visibility.Visible)
            {
                hlpView.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Handles the Checked event of the save check box. Checking it sets GameSettings.save to
        /// false, which is the opposite of Save_Unchecked.
        /// </summary>
        private void Save_Checked(object sender, RoutedEventArgs e)
        {
            // The stored setting is written only while the Setup panel is visible. A check-state
            // change made while it is hidden only updates GameSettings.save.
            GameSettings.save = false;
            if (Setup.Visibility == Visibility.Visible)
            {
                try
                {
                    Properties.Settings.Default.save = GameSettings.save;
                }
                catch
                {
                    throw new Exception("Failed to save save settings" + e.ToString());
                }
            }
        }

        /// <summary>
        /// Handles the Unchecked event and sets GameSettings.save to true. The stored setting is
        /// updated only while the Setup panel is visible. A failure is rethrown as a new Exception
        /// whose message includes the routed event arguments, not the original exception.
        /// </summary>
        private void Save_Unchecked(object sender, RoutedEventArgs e)
        {
            GameSettings.save = true;
            if (Setup.Visibility == Visibility.Visible)
            {
                try
                {
                    Properties.Settings.Default.save = GameSettings.save;
                }
                catch
                {
                    throw new Exception("Failed to save save settings" + e.ToString());
                }
            }
        }

        /// <summary>
        /// Opens the link's absolute URI with Process.Start. Marking the event handled stops the
        /// hyperlink from navigating on its own.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(e.Uri.AbsoluteUri);
            Process.Start(startInfo);
            e.Handled = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The settings are persisted first, and then the running board is written on every
            // close. Nothing in this handler checks GameSettings.save.
            Properties.Settings.Default.Save();
            // The board goes to the same Personal-folder path that New_Click deletes. SaveBoard's
            // return code is ignored, so a failed save does not stop the window from closing.
            SaveBoard(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\DEFLINE.LIN");
        }
    }
}
