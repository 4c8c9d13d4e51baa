/*
 * Drives the settings panel of the game window and the ten-place high score table. CreateBrush and
 * Size_toggled both work out the pixel size of one tile from the canvas, and CreateBrush also
 * fills the eight-slot brush array from the chosen image set. SetMessageLanguage writes localised
 * text into every control and then reselects the combo boxes from GameSettings. While it does so
 * it holds menubusy true, so the selection handlers skip updating GameSettings. Each handler
 * writes the chosen value into GameSettings, and copies it into Settings.Default only while the
 * Setup panel is visible. Menu_Click and BackButton_Click move between the setup panel, the
 * overlay dialogs and the game view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AlignCS.Properties;

namespace AlignCS
{
    public partial class MainWindow
    {
        /// <summary>
        /// Computes the tile size and creates the brush array (8 brushes filled with the images used to draw the tiles).
        /// Also creates the forbiddenBrush.
        /// </summary>
        /// <param name="tilesetOrdinal">Index of the tileset to load.</param>
        /// <returns>False if the images could not be loaded.</returns>
        public bool CreateBrush(int tilesetOrdinal)
        {
            // The tile size comes from the canvas's current ActualWidth and ActualHeight, so the
            // result depends on the layout already applied to the canvas.
            myCanvas.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            // The board must fit the shorter side, less a 40-pixel margin, split into the tile
            // count. The cast happens before the division, so it is integer division. Example: an
            // 800 by 600 canvas with size 9 gives (600 - 40) / 9 = 62. A size other than 9 or 12
            // leaves _dx_tile unchanged.
            if (myCanvas.ActualWidth > myCanvas.ActualHeight)
            {
                switch (GameSettings.size)
                {
                    case 9:
                        _dx_tile = ((int)(myCanvas.ActualHeight - 40) / 9);
                        break;
                    case 12:
                        _dx_tile = ((int)(myCanvas.ActualHeight - 40) / 12);
                        break;
                }
            }
            else
            {
                switch (GameSettings.size)
                {
                    case 9:
                        _dx_tile = ((int)(myCanvas.ActualWidth - 40) / 9);
                        break;
                    case 12:
                        _dx_tile = ((int)(myCanvas.ActualWidth - 40) / 12);
                        break;
                }
            }

            // Any exception raised while building the brushes is caught and turned into a false
            // result. Slots assigned before the exception keep their new brushes.
            try
            {
                // The eight slots of brush must stay in the same colour order in every set,
                // because the board code indexes pieces by slot. An ordinal outside 0 to 3 leaves
                // the current brushes unchanged, still loads forbiddenBrush and returns true.
                switch (tilesetOrdinal)
                {
                    case 0:
                        brush[0] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Red.png", UriKind.Absolute)) };
                        brush[1] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Blue.png", UriKind.Absolute)) };
                        brush[2] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Brown.png", UriKind.Absolute)) };
                        brush[3] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Cyan.png", UriKind.Absolute)) };
                        brush[4] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Green.png", UriKind.Absolute)) };
                        brush[5] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Purple.png", UriKind.Absolute)) };
                        brush[6] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Yellow.png", UriKind.Absolute)) };
                        brush[7] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/White.png", UriKind.Absolute)) };
                        break;
                    case 1:
                        brush[0] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Crouge.png", UriKind.Absolute)) };
                        brush[1] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Cbleu.png", UriKind.Absolute)) };
                        brush[2] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Cmarron.png", UriKind.Absolute)) };
                        brush[3] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Coarange.png", UriKind.Absolute)) };
                        brush[4] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Cvert.png", UriKind.Absolute)) };
                        brush[5] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Cviolet.png", UriKind.Absolute)) };
                        brush[6] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Cjaune.png", UriKind.Absolute)) };
                        brush[7] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Cjblanc.png", UriKind.Absolute)) };
                        break;
                    case 2:
                        brush[0] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Srouge.png", UriKind.Absolute)) };
                        brush[1] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Sbleu.png", UriKind.Absolute)) };
                        brush[2] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Smarron.png", UriKind.Absolute)) };
                        brush[3] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Sorange.png", UriKind.Absolute)) };
                        brush[4] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Svert.png", UriKind.Absolute)) };
                        brush[5] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Sviolet.png", UriKind.Absolute)) };
                        brush[6] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Sjaune.png", UriKind.Absolute)) };
                        brush[7] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Sjblanc.png", UriKind.Absolute)) };
                        break;
                    case 3:
                        brush[0] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/G0.png", UriKind.Absolute)) };
                        brush[1] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/G1.png", UriKind.Absolute)) };
                        brush[2] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/G2.png", UriKind.Absolute)) };
                        brush[3] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/G4.png", UriKind.Absolute)) };
                        brush[4] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/G5.png", UriKind.Absolute)) };
                        brush[5] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/G6.png", UriKind.Absolute)) };
                        brush[6] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/G8.png", UriKind.Absolute)) };
                        brush[7] = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/Gjw.png", UriKind.Absolute)) };
                        break;
                }

                // forbiddenBrush is the same for every tileset. It is loaded after the set, so a
                // failure inside the set skips it.
                forbiddenBrush = new ImageBrush { ImageSource = new BitmapImage(new Uri("pack://application:,,,/Assets/interdit.png", UriKind.Absolute)) };

            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the window title from string 1, a board-size label and a game-mode label. Every
        /// lookup uses LinesNLS.curLanguage, so the caller must set that first. Example: size 12
        /// and gameMode 2 give string 1 + "   " + string 157 + " - - " + string 22.
        /// </summary>
        private void SetTitle(string Language)
        {
            string mode = "";
            // The string numbers run in reverse to the mode numbers: mode 1 uses string 23 and
            // mode 4 uses string 20. Any other mode leaves mode empty, so the title ends in " - -
            // ".
            switch (GameSettings.gameMode)
            {
                case 1:
                    mode = LinesNLS.GetString(23, LinesNLS.curLanguage);
                    break;
                case 2:
                    mode = LinesNLS.GetString(22, LinesNLS.curLanguage);
                    break;
                case 3:
                    mode = LinesNLS.GetString(21, LinesNLS.curLanguage);
                    break;
                case 4:
                    mode = LinesNLS.GetString(20, LinesNLS.curLanguage);
                    break;
            }
            // A size other than 9 or 12 leaves Title as it was.
            switch (GameSettings.size)
            {
                case 9:
                    Title = LinesNLS.GetString(1, LinesNLS.curLanguage) + "   " + LinesNLS.GetString(156, LinesNLS.curLanguage) + " - - " + mode;
                    break;
                case 12:
                    Title = LinesNLS.GetString(1, LinesNLS.curLanguage) + "   " + LinesNLS.GetString(157, LinesNLS.curLanguage) + " - - " + mode;
                    break;
            }
        }

        /// <summary>
        /// Refreshes every label, button and tooltip from the string table, then reselects the
        /// speed, mode and tileset controls and the two check boxes from GameSettings. Most lookups
        /// use lang, but the buttons, the timer text, the licence and help texts and the save box
        /// use LinesNLS.curLanguage. LangSel sets curLanguage to the same code before calling.
        /// </summary>
        private void SetMessageLanguage(string lang)
        {
            PlayerSettingsLabel.Text = LinesNLS.GetString(155, lang);
            ToolTipService.SetToolTip(PlayerSettingsLabel, LinesNLS.GetString(155, lang));
            // Any size other than 9 shows the twelve-size label.
            if (GameSettings.size == 9)
            {
                sSize.Content = LinesNLS.GetString(156, lang);
            }
            else
            {
                sSize.Content = LinesNLS.GetString(157, lang);
            }
            sMode.Text = LinesNLS.GetString(164, lang);
            ToolTipService.SetToolTip(sMode, LinesNLS.GetString(164, lang));
            sAlign.Content = LinesNLS.GetString(165, lang);
            sGroup.Content = LinesNLS.GetString(166, lang);
            sClassic.Content = LinesNLS.GetString(167, lang);
            sJoker.Content = LinesNLS.GetString(168, lang);

            AlignLabel.Text = LinesNLS.GetString(158, lang);
            vsAnim.Content = LinesNLS.GetString(159, lang);
            sAnim.Content = LinesNLS.GetString(160, lang);
            nAnim.Content = LinesNLS.GetString(161, lang);
            fAnim.Content = LinesNLS.GetString(162, lang);
            vfAnim.Content = LinesNLS.GetString(163, lang);
            LanguageLabel.Text = LinesNLS.GetString(208, lang);
            ToolTipService.SetToolTip(LanguageLabel, LinesNLS.GetString(208, lang));
            setupTileset.Text = LinesNLS.GetString(173, lang);
            ToolTipService.SetToolTip(setupTileset, LinesNLS.GetString(173, lang));
            PieceItem0.Content = LinesNLS.GetString(103, lang);
            PieceItem1.Content = LinesNLS.GetString(104, lang);
            PieceItem2.Content = LinesNLS.GetString(105, lang);
            PieceItem3.Content = LinesNLS.GetString(106, lang);

            MouseLabel.Text = LinesNLS.GetString(32, lang);
            ToolTipService.SetToolTip(MouseLabel, LinesNLS.GetString(32, lang));
            productLink.Text = LinesNLS.GetString(31, lang);

            ToolTipService.SetToolTip(newb, LinesNLS.GetString(18, lang));
            ToolTipService.SetToolTip(menu, LinesNLS.GetString(152, lang));
            ToolTipService.SetToolTip(hofb, LinesNLS.GetString(19, lang));
            ToolTipService.SetToolTip(stopb, LinesNLS.GetString(24, lang));
            textBlock.Text = LinesNLS.GetString(189, lang);
            ToolTipService.SetToolTip(textBlock, LinesNLS.GetString(189, lang));
            button2.Content = LinesNLS.GetString(58, LinesNLS.curLanguage);
            ToolTipService.SetToolTip(button2, LinesNLS.GetString(58, LinesNLS.curLanguage));
            button1.Content = LinesNLS.GetString(57, LinesNLS.curLanguage);
            ToolTipService.SetToolTip(button1, LinesNLS.GetString(57, LinesNLS.curLanguage));
            Rank.Text = LinesNLS.GetString(192, lang);
            name.Text = LinesNLS.GetString(193, lang);
            Time.Text = LinesNLS.GetString(194, lang);
            Mode.Text = LinesNLS.GetString(195, lang);
            Score.Text = LinesNLS.GetString(196, lang);
            Date.Text = LinesNLS.GetString(35, lang);
            ToolTipService.SetToolTip(Rank, LinesNLS.GetString(192, lang));
            ToolTipService.SetToolTip(name, LinesNLS.GetString(193, lang));
            ToolTipService.SetToolTip(Time, LinesNLS.GetString(194, lang));
            ToolTipService.SetToolTip(Mode, LinesNLS.GetString(195, lang));
            ToolTipService.SetToolTip(Score, LinesNLS.GetString(196, lang));
            ToolTipService.SetToolTip(Date, LinesNLS.GetString(35, lang));
            ToolTipService.SetToolTip(Rank1, LinesNLS.GetString(36, lang));
            ToolTipService.SetToolTip(Rank2, LinesNLS.GetString(36, lang));
            ToolTipService.SetToolTip(Rank3, LinesNLS.GetString(36, lang));
            ToolTipService.SetToolTip(Rank4, LinesNLS.GetString(36, lang));
            ToolTipService.SetToolTip(Rank5, LinesNLS.GetString(36, lang));
            ToolTipService.SetToolTip(Rank6, LinesNLS.GetString(36, lang));
            ToolTipService.SetToolTip(Rank7, LinesNLS.GetString(36, lang));
            ToolTipService.SetToolTip(Rank8, LinesNLS.GetString(36, lang));
            ToolTipService.SetToolTip(Rank9, LinesNLS.GetString(36, lang));
            ToolTipService.SetToolTip(Rank10, LinesNLS.GetString(36, lang));
            hofOk.Content = LinesNLS.GetString(57, lang);
            hofDelete.Content = LinesNLS.GetString(37, lang);
            ToolTipService.SetToolTip(hofOk, LinesNLS.GetString(57, lang));
            ToolTipService.SetToolTip(hofDelete, LinesNLS.GetString(37, lang));

            mouskb.Content = LinesNLS.GetString(154, lang);
            string lic = "";
            textBlock1.FontWeight = FontWeights.Bold;
            textBlock1.FontSize = 14;
            // The three format arguments split Starttime into hours, minutes past the hour and
            // seconds past the minute. With an integer 3725 they are 1, 2 and 5.
            textBlock1.Text = LinesNLS.GetString(90, LinesNLS.curLanguage) + "  " +
                               string.Format(LinesNLS.GetString(91, LinesNLS.curLanguage), Starttime / 3600, (Starttime / 60) % 60, Starttime % 60);

            int n;
            // The licence text is the 20 consecutive strings 117 to 136 joined together. A newline
            // follows each one only when not running on mobile.
            for (n = 0; n < 20; n++)
            {
                lic += LinesNLS.GetString(n + 117, LinesNLS.curLanguage);
                if (!GameSettings.IsMobile)
                {
                    lic += "\n";
                }
            }
            LicenseText1.Text = lic;
            // LicenseText1 always shows the current language. The licView tooltip uses it only for
            // the seven listed codes. Every other language gets the English text of the same 20
            // strings, built the same way.
            switch (LinesNLS.curLanguage)
            {
                case "EN":
                case "DE":
                case "FR":
                case "IT":
                case "NL":
                case "RU":
                case "SE":
                    ToolTipService.SetToolTip(licView, lic);
                    break;

                default:
                    lic = "";
                    for (int i = 0; i < 20; i++)
                    {
                        lic += LinesNLS.GetString(i + 117, "EN");
                        if (!GameSettings.IsMobile)
                        {
                            lic += "\n";
                        }
                    }
                    ToolTipService.SetToolTip(licView, lic);
                    break;
            }
            ToolTipService.SetToolTip(licenseb, LinesNLS.GetString(184, LinesNLS.curLanguage));

            string hlp = "";
            // Help text is strings 107 to 116. Each is followed by a newline on every platform,
            // unlike the licence text.
            for (int i = 0; i < 10; i++)
            {
                hlp += LinesNLS.GetString(i + 107, LinesNLS.curLanguage);
                hlp += "\n";
            }
            HelpText1.Text = hlp;
            ToolTipService.SetToolTip(hlpView, hlp);
            ToolTipService.SetToolTip(helpb, LinesNLS.GetString(15, LinesNLS.curLanguage));

            save.Content = LinesNLS.GetString(26, LinesNLS.curLanguage);
            ToolTipService.SetToolTip(save, LinesNLS.GetString(26, LinesNLS.curLanguage));
            // Smode_Changed, SpeedSel and Stile_changed check menubusy and skip rewriting
            // GameSettings while it is true. The selection changes below therefore only mirror the
            // settings. Those handlers still copy values into Settings.Default when the Setup
            // panel is visible.
            menubusy = true;

            try
            {
                // Clearing to -1 first means the assignments below always change the selection. A
                // SelectionChanged is raised even when the index was already the target.
                scomboMode.SelectedIndex = -1;
                comboBox.SelectedIndex = -1;
            }
            catch
            {
                // ignored
            }
            // Speed 1 to 5 maps to index 0 to 4. Any other speed leaves the box at the -1 set
            // above, with nothing selected. The game mode switch below works the same way for
            // modes 1 to 4.
            switch (GameSettings.speed)
            {
                case 1:
                    comboBox.SelectedIndex = 0;
                    break;
                case 2:
                    comboBox.SelectedIndex = 1;
                    break;
                case 3:
                    comboBox.SelectedIndex = 2;
                    break;
                case 4:
                    comboBox.SelectedIndex = 3;

                    break;
                case 5:
                    comboBox.SelectedIndex = 4;
                    break;
            }
            switch (GameSettings.gameMode)
            {
                case 1:
                    scomboMode.SelectedIndex = 0;
                    break;
                case 2:
                    scomboMode.SelectedIndex = 1;
                    break;
                case 3:
                    scomboMode.SelectedIndex = 2;
                    break;
                case 4:
                    scomboMode.SelectedIndex = 3;
                    break;
            }
            try
            {
                // Same reset as above. tileSet is then used directly as the item index.
                sPieces.SelectedIndex = -1;
            }
            catch
            {
                // ignored
            }
            sPieces.SelectedIndex = GameSettings.tileSet;
            // The mapping is inverted: GameSettings.save true leaves the save box unchecked, and
            // false checks it.
            if (GameSettings.save)
            {
                save.IsChecked = false;
            }
            else
            {
                save.IsChecked = true;
            }
            if (GameSettings.mouseKeyboard)
            {
                mouskb.IsChecked = true;
            }
            else
            {
                mouskb.IsChecked = false;
            }
            // Re-enables the selection handlers only after every control has been set.
            menubusy = false;
        }

        /// <summary>
        /// Maps combo index 0 to 3 onto gameMode 1 to 4 and refreshes the title. An index of -1, as
        /// set during SetMessageLanguage, changes nothing.
        /// </summary>
        private void Smode_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (!menubusy)
            {
                switch (scomboMode.SelectedIndex)
                {
                    case 0:
                        GameSettings.gameMode = 1;
                        break;
                    case 1:
                        GameSettings.gameMode = 2;
                        break;
                    case 2:
                        GameSettings.gameMode = 3;
                        break;
                    case 3:
                        GameSettings.gameMode = 4;
                        break;
                }

                SetTitle(GameSettings.language);
            }

            // This runs even while menubusy is true, so a programmatic reselection also stores the
            // current mode.
            if (Setup.Visibility == Visibility.Visible)
            {
                try
                {
                    Settings.Default.gameMode = GameSettings.gameMode;
                }
                catch
                {
                    throw new System.Exception("Failed to save gameMode setting" + e);
                }
            }
        }

        /// <summary>
        /// Switches between the 9 and 12 tile boards, recomputes the tile size, stores the size,
        /// then reinitialises and redraws the board.
        /// </summary>
        private void Size_toggled(object sender, RoutedEventArgs e)
        {
            // Returns early when the check box already matches the size (checked means 12,
            // unchecked means 9). Setting IsChecked from code to the matching state, as Menu_Click
            // does, therefore does not restart the board.
            if (GameSettings.size == (sSize.IsChecked == true ? 12 : 9)) return;
            if (sSize.IsChecked == true)
            {
                GameSettings.size = 12;
                _x_tiles = GameSettings.size;
                _y_tiles = GameSettings.size;
                sSize.Content = LinesNLS.GetString(157, GameSettings.language);
            }
            else
            {
                GameSettings.size = 9;
                _x_tiles = GameSettings.size;
                _y_tiles = GameSettings.size;
                sSize.Content = LinesNLS.GetString(156, GameSettings.language);
            }

            // Same sizing rule as in CreateBrush, rerun because the tile count changed. Example: a
            // 600-pixel-high landscape canvas with size 12 gives (600 - 40) / 12 = 46.
            if (myCanvas.ActualWidth > myCanvas.ActualHeight)
            {
                switch (GameSettings.size)
                {
                    case 9:
                        _dx_tile = ((int)(myCanvas.ActualHeight - 40) / 9);
                        break;
                    case 12:
                        _dx_tile = ((int)(myCanvas.ActualHeight - 40) / 12);
                        break;
                }
            }
            else
            {
                switch (GameSettings.size)
                {
                    case 9:
                        _dx_tile = ((int)(myCanvas.ActualWidth - 40) / 9);
                        break;
                    case 12:
                        _dx_tile = ((int)(myCanvas.ActualWidth - 40) / 12);
                        break;
                }
            }

            if (Setup.Visibility == Visibility.Visible)
            {
                try
                {
                    Settings.Default.size = GameSettings.size;
                }
                catch
                {
                    throw new System.Exception("Failed to save size settings " + e);
                }

            }
            // Init runs only after _x_tiles, _y_tiles and _dx_tile hold the new values, and the
            // board is drawn after that.
            Init(true, false);
            Draw_board();
        }

        /// <summary>
        /// Maps combo index 0 to 4 onto speed 1 to 5. Index -1 leaves the speed as it was.
        /// </summary>
        private void SpeedSel(object sender, SelectionChangedEventArgs e)
        {
            if (!menubusy)
            {
                switch (comboBox.SelectedIndex)
                {
                    case 0:
                        GameSettings.speed = 1;
                        break;
                    case 1:
                        GameSettings.speed = 2;
                        break;
                    case 2:
                        GameSettings.speed = 3;
                        break;
                    case 3:
                        GameSettings.speed = 4;
                        break;
                    case 4:
                        GameSettings.speed = 5;
                        break;
                }
            }
            if (Setup.Visibility == Visibility.Visible)
            {
                try
                {
                    Settings.Default.speed = GameSettings.speed;
                }
                catch
                {
                    throw new System.Exception("Failed to save speed settings" + e);
                }

            }
        }

        /// <summary>
        /// The selected index becomes the tileset number directly, then the brushes are reloaded
        /// and the board redrawn. CreateBrush's false result is not checked, so Draw_board runs
        /// with whatever brushes the array holds. An index of -1 reaching here leaves the brushes
        /// as they were.
        /// </summary>
        private void Stile_changed(object sender, SelectionChangedEventArgs e)
        {
            if (!menubusy)
            {
                try
                {
                    GameSettings.tileSet = sPieces.SelectedIndex;
                    CreateBrush(GameSettings.tileSet);
                    Draw_board();
                }
                catch
                {
                    // ignored
                }
            }
            if (Setup.Visibility == Visibility.Visible)
            {
                try
                {
                    Settings.Default.tileSet = GameSettings.tileSet;
                }
                catch
                {
                    throw new System.Exception("Failed to save tileSet settings" + e);
                }
            }
        }

        /// <summary>
        /// The index order here must match both the items in langBox and the reverse mapping in
        /// Menu_Click. An index not listed keeps the previous language.
        /// </summary>
        private void LangSel(object sender, SelectionChangedEventArgs e)
        {
            switch (langBox.SelectedIndex)
            {
                case 0:
                    GameSettings.language = "EN";
                    break;
                case 1:
                    GameSettings.language = "AR";
                    break;
                case 2:
                    GameSettings.language = "BN";
                    break;
                case 3:
                    GameSettings.language = "CN";
                    break;
                case 4:
                    GameSettings.language = "DE";
                    break;
                case 5:
                    GameSettings.language = "ES";
                    break;
                case 6:
                    GameSettings.language = "FR";
                    break;
                case 7:
                    GameSettings.language = "HI";
                    break;
                case 8:
                    GameSettings.language = "HU";
                    break;
                case 9:
                    GameSettings.language = "IT";
                    break;
                case 10:
                    GameSettings.language = "JA";
                    break;
                case 11:
                    GameSettings.language = "MS";
                    break;
                case 12:
                    GameSettings.language = "NL";
                    break;
                case 13:
                    GameSettings.language = "NB";
                    break;
                case 14:
                    GameSettings.language = "PT";
                    break;
                case 15:
                    GameSettings.language = "RU";
                    break;
                case 16:
                    GameSettings.language = "SE";
                    break;
            }
            // Must be set before SetMessageLanguage and SetTitle, because several of their lookups
            // read curLanguage rather than the code passed in.
            LinesNLS.curLanguage = GameSettings.language;
            if (Setup.Visibility == Visibility.Visible)
            {
                // The stored language changes only while the Setup panel is shown. Menu_Click
                // reads it back.
                Settings.Default.language = GameSettings.language;
            }
            // A failure while filling the controls is swallowed, so the title and score are still
            // refreshed.
            try
            {
                SetMessageLanguage(LinesNLS.curLanguage);
            }
            catch
            {
                // ignored
            }
            SetTitle(GameSettings.language);
            Set_score(0);
        }

        /// <summary>
        /// Hides the game, shows the Setup panel and brings the size box, language list, speed box
        /// and tileset list into line with the current settings.
        /// </summary>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            myGame.Visibility = Visibility.Collapsed;
            Setup.Visibility = Visibility.Visible;
            if (GameSettings.size == 9)
            {
                // The label here uses the language held before the reload from Settings.Default
                // below.
                sSize.IsChecked = false;
                sSize.Content = LinesNLS.GetString(156, GameSettings.language);
            }
            else
            {
                sSize.IsChecked = true;
                sSize.Content = LinesNLS.GetString(157, GameSettings.language);
            }

            // The language is reloaded from the stored settings each time the panel opens.
            GameSettings.language = Settings.Default.language;
            switch (GameSettings.language)
            {
                case "EN":
                    langBox.SelectedIndex = 0;
                    break;
                case "AR":
                    langBox.SelectedIndex = 1;
                    break;
                case "BN":
                    langBox.SelectedIndex = 2;
                    break;
                case "CN":
                    langBox.SelectedIndex = 3;
                    break;
                case "DE":
                    langBox.SelectedIndex = 4;
                    break;
                case "ES":
                    langBox.SelectedIndex = 5;
                    break;
                case "FR":
                    langBox.SelectedIndex = 6;
                    break;
                case "HI":
                    langBox.SelectedIndex = 7;
                    break;
                case "HU":
                    langBox.SelectedIndex = 8;
                    break;
                case "IT":
                    langBox.SelectedIndex = 9;
                    break;
                case "JA":
                    langBox.SelectedIndex = 10;
                    break;
                case "MS":
                    langBox.SelectedIndex = 11;
                    break;
                case "NL":
                    langBox.SelectedIndex = 12;
                    break;
                case "NB":
                // Both "NB" and "NO" select index 13, which LangSel turns back into "NB". An
                // unlisted code leaves langBox's selection unchanged.
                case "NO":
                    langBox.SelectedIndex = 13;
                    break;
                case "PT":
                    langBox.SelectedIndex = 14;
                    break;
                case "RU":
                    langBox.SelectedIndex = 15;
                    break;
                case "SE":
                    langBox.SelectedIndex = 16;
                    break;
            }
            switch (GameSettings.speed)
            {
                case 1:
                    comboBox.SelectedIndex = 0;
                    break;
                case 2:
                    comboBox.SelectedIndex = 1;
                    break;
                case 3:
                    comboBox.SelectedIndex = 2;
                    break;
                case 4:
                    comboBox.SelectedIndex = 3;
                    break;
                case 5:
                    comboBox.SelectedIndex = 4;
                    break;
            }
            sPieces.SelectedIndex = GameSettings.tileSet;
        }

        /// <summary>
        /// Closes whichever panels or dialogs are open and returns to the game view. Marking the
        /// event handled stops it from routing further.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (Setup.Visibility == Visibility.Visible)
            {
                Setup.Visibility = Visibility.Collapsed;
            }
            if (licView.Visibility == Visibility.Visible)
            {
                licView.Visibility = Visibility.Collapsed;
            }
            if (hlpView.Visibility == Visibility.Visible)
            {
                hlpView.Visibility = Visibility.Collapsed;
            }
            if (HofDlg.Visibility == Visibility.Visible)
            {
                // Closing the hall of fame also hides the dlg container and lets the game timer
                // run again.
                HofDlg.Visibility = Visibility.Collapsed;
                dlg.Visibility = Visibility.Collapsed;
                PauseTimer = false;
            }
            if (playerNameDlg.Visibility == Visibility.Visible)
            {
                // Leaving the name dialog this way does not call SetHS. It clears the side text
                // and starts and draws a new game, the same as CancelButton_Click.
                playerNameDlg.Visibility = Visibility.Collapsed;
                dlg.Visibility = Visibility.Collapsed;
                PauseTimer = false;
                leftText.Text = "";
                NewGame();
                Draw_board();
            }
            myGame.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Dismisses the player-name dialog without calling SetHS, resumes the timer and starts a
        /// fresh game.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            playerNameDlg.Visibility = Visibility.Collapsed;
            dlg.Visibility = Visibility.Collapsed;
            myGame.Visibility = Visibility.Visible;
            PauseTimer = false;
            leftText.Text = "";
            NewGame();
            Draw_board();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Only this button passes the entered name on, through SetHS.
            SetHS();
        }

        //******************************************
        //***  Hall Of Fame management methods
        //******************************************
        private bool IsBetter(HighScore hs, HighScore than)
        {
            // The comparison is strict, so an equal score does not count as better. In
            // InsertHighscore a tie therefore stays below the older entry.
            if (GetScore(hs) > GetScore(than))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps highscore ordered best first, with at most 10 entries counted by HsCount. Returns
        /// the index where hs ends up, or -1 when it is not entered.
        /// </summary>
        private int InsertHighscore(HighScore hs)
        {
            // An empty table takes the score at index 0, whatever its value.
            if (HsCount == 0)
            {
                highscore[0] = hs;
                HsCount++;
                return 0;
            }
            int offset = 0;
            HighScore weakest = highscore[HsCount - 1];
            // While there are fewer than 10 entries every score is accepted, even one worse than
            // all others. A full table accepts only a score strictly better than its last entry.
            // Example: a full table whose weakest is 10 rejects another 10 and returns -1.
            if (IsBetter(hs, weakest) || HsCount < 10)
            {
                if (HsCount == 10)
                {
                    // When full, the new score overwrites the weakest entry in slot 9 instead of
                    // growing the table.
                    highscore[9] = hs;
                    offset = 9;
                }
                else
                {
                    highscore[HsCount] = hs;
                    offset = HsCount;
                    HsCount++;
                }
                // Bubbles the new entry upward past each weaker neighbour, and offset follows it.
                // Example: scores 50, 30, 10 plus 40 places it at index 3, then swaps at h=3 and
                // h=2, stops against 50 and returns 1.
                for (int h = offset; h > 0; h--)
                {
                    if (IsBetter(highscore[h], highscore[h - 1]))
                    {
                        HighScore temp = highscore[h];
                        highscore[h] = highscore[h - 1];
                        highscore[h - 1] = temp;
                        offset = h - 1;
                    }
                }
                return offset;
            }
            // Reached only when the table is full and hs is not strictly better than the weakest
            // entry.
            return -1;
        }
    }
}
