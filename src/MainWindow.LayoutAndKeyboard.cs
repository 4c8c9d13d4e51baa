/*
 * Builds the main window's whole element tree in code, holds the board, score and settings state
 * shared as static fields, and drives play from the keyboard and from clicks on cells. A keyboard
 * cursor (myDisCurs, drawn by disCursRect) moves on key release and Space hands its cell to
 * LeftMouseClicked, the same routine that takes a board click. LeftMouseClicked selects or
 * deselects a ball through mark_ord (-1 when nothing is selected), moves a selected ball along the
 * path FindPath finds, removes lines, places the next balls and raises their count with elapsed
 * time. Insert and the mouskb checkbox both switch keyboard mode and save it to the user settings.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace AlignCS
{
    public partial class MainWindow : Window
    {
        #region fields

        /// <summary>
        /// Static, so every instance and static helper reads one settings object; this file reads
        /// size, mouseKeyboard and gameMode from it and writes mouseKeyboard.
        /// </summary>
        public static LinesSet GameSettings = new LinesSet();

        #endregion fields

        #region structures

        /// <summary>
        /// One slot of the field array, holding a tile value and a marker value.
        /// </summary>
        public struct BdPos {
            public int Tile;
            public int Marker;
        }

        /// <summary>
        /// One step of a move path; LeftMouseClicked walks MoveWaypoints from index animmax-1 down
        /// to 0.
        /// </summary>
        private struct Waypoints
        {
            public int x;
            public int y;
        }

        private struct _cmove
        {
            public int Operation;
            public int color;
            public int from;
            public int ToIndex;
        }

        private struct MoveRecord
        {
            public int imove;
            public _cmove cmove;
        }
        #endregion structures

        #region board and score

        public static int _dx_tile = 0;
        /// <summary>
        /// 9*9 + 5*7 + 5*7 = 81 + 35 + 35 = 151 slots; LeftMouseClicked uses indices 147 to 150 as
        /// next-ball indicator slots, all within this range.
        /// </summary>
        public static int MAXRECT = 9 * 9 + 5 * 7 + 5 * 7;
        public static int error_code = 0; // _Unknown Error_;
        public static BdPos[] field = new BdPos[MAXRECT];
        /// <summary>
        /// LeftMouseClicked draws new next-ball colours with rnd.Next(NUMCOLOR - 1), that is
        /// Next(7), so only TileColor indices 0 to 6 are picked.
        /// </summary>
        private static int NUMCOLOR = 8, MAXNEXTBALL = 7, JOKER = 8;
        /// <summary>
        /// 10 * 16 = 160 history entries.
        /// </summary>
        private static int MAXHISTORY = 10 * 16;
        public static int score = 0, totalDeletedBalls = 0;
        #endregion board and score
        #region highscores

        /// <summary>
        /// Cursor cell as column X and row Y; the key handler keeps both within 0 to
        /// GameSettings.size - 1.
        /// </summary>
        public struct DisCurs
        {
            public int X, Y;
        };

        public struct HighScore
        {
            public string name;
            public int seconds, mode, basepoints;
            public string date;
        };

        public static int highScoreFocusItem = 0;

        #endregion highscores

        #region layout

        internal Grid myGame;
        internal Button menu;
        internal Image menu11;
        internal Button hofb;
        internal Image menu13;
        internal Button newb;
        internal Image menu12;
        internal Button stopb;
        internal Image menu14;
        internal Button helpb;
        internal Image menu15;
        internal Button licenseb;
        internal Image menu16;
        internal Rectangle Board9A;
        internal Rectangle Board9B;
        internal Rectangle Board9C;
        internal Rectangle Board12A;
        internal Rectangle Board12B;
        internal Rectangle Board12C;
        internal TextBlock leftText;
        internal TextBlock infoText;
        internal Canvas myCanvas;
        internal ListView hlpView;
        internal Button backButtonhlp;
        internal TextBlock HelpText1;
        internal Grid licView;
        internal Button backButtonlic;
        internal TextBlock LicenseText1;
        internal Grid Setup;
        internal Button backButtonmenu;
        internal StackPanel sBoardSize;
        internal TextBlock PlayerSettingsLabel;
        internal ToggleButton sSize;
        internal TextBlock sMode;
        internal ComboBox scomboMode;
        internal ComboBoxItem sAlign;
        internal ComboBoxItem sGroup;
        internal ComboBoxItem sClassic;
        internal ComboBoxItem sJoker;
        internal TextBlock AlignLabel;
        internal ComboBox comboBox;
        internal ComboBoxItem vsAnim;
        internal ComboBoxItem sAnim;
        internal ComboBoxItem nAnim;
        internal ComboBoxItem fAnim;
        internal ComboBoxItem vfAnim;
        internal TextBlock LanguageLabel;
        internal ComboBox langBox;
        internal ComboBoxItem EnglishItem;
        internal ComboBoxItem AR;
        internal ComboBoxItem BN;
        internal ComboBoxItem CN;
        internal ComboBoxItem DE;
        internal ComboBoxItem ES;
        internal ComboBoxItem FR;
        internal ComboBoxItem HI;
        internal ComboBoxItem HU;
        internal ComboBoxItem IT;
        internal ComboBoxItem JA;
        internal ComboBoxItem MS;
        internal ComboBoxItem NL;
        internal ComboBoxItem NO;
        internal ComboBoxItem PT;
        internal ComboBoxItem RU;
        internal ComboBoxItem SE;
        internal TextBlock setupTileset;
        internal ComboBox sPieces;
        internal ComboBoxItem PieceItem0;
        internal ComboBoxItem PieceItem1;
        internal ComboBoxItem PieceItem2;
        internal ComboBoxItem PieceItem3;
        internal CheckBox save;
        internal CheckBox mouskb;
        internal TextBlock MouseLabel;
        internal Hyperlink hyperlink;
        internal TextBlock productLink;
        internal TextBlock version;
        internal Grid dlg;
        internal Grid playerNameDlg;
        internal Rectangle rectangle2;
        internal TextBlock textBlock;
        internal TextBox textBox;
        internal Button button2;
        internal Button button1;
        internal Grid HofDlg;
        internal Rectangle rectangle3;
        internal TextBlock Rank;
        internal TextBlock name;
        internal TextBlock Time;
        internal TextBlock Mode;
        internal TextBlock Score;
        internal TextBlock Date;
        internal CheckBox Rank1, Rank2, Rank3, Rank4, Rank5, Rank6, Rank7, Rank8, Rank9, Rank10;
        internal TextBlock Name1, Name2, Name3, Name4, Name5, Name6, Name7, Name8, Name9, Name10, Name11;
        internal TextBlock Time1, Time2, Time3, Time4, Time5, Time6, Time7, Time8, Time9, Time10, Time11;
        internal TextBlock Mode1, Mode2, Mode3, Mode4, Mode5, Mode6, Mode7, Mode8, Mode9, Mode10, Mode11;
        internal TextBlock Score1, Score2, Score3, Score4, Score5, Score6, Score7, Score8, Score9, Score10, Score11;
        internal TextBlock Date1, Date2, Date3, Date4, Date5, Date6, Date7, Date8, Date9, Date10, Date11;
        internal Button hofOk;
        internal Button hofDelete;
        internal TextBlock textBlock1;
        internal Grid splash;
        internal TextBlock splashtext;

        /// <summary>
        /// Creates every element and hooks every handler in code. The root Grid gets myGame,
        /// hlpView, licView, Setup, dlg, HofDlg and splash in that order, and later Grid children
        /// draw on top, so splash covers the rest until it is hidden; all overlays except splash
        /// start Collapsed. The version and splash texts bind to "Version" and "SplashVersion" on
        /// the DataContext. The score table has six columns and twelve rows: a header row, rows 1
        /// to 10 each with a rank CheckBox, and row 11 with no rank cell.
        /// </summary>
        public void InitializeComponent()
        {
            Closing += Window_Closing;
            KeyUp += KeyUpEventHandler;

            Grid root = new Grid();
            Content = root;

            // plateau de jeu
            myGame = new Grid();
            root.Children.Add(myGame);
            // Blank placeholder face for the menu and back buttons; their tooltips name them.
            ImageSource blank = new BitmapImage(new Uri("pack://application:,,,/Assets/placeholder.png", UriKind.Absolute));
            // The menu stands at the right edge, clear of the board, and is added after the canvas
            // so that it lies above it. Its buttons take no keyboard focus, so that Space and the
            // arrows keep acting on the board cursor after a click on the menu.
            StackPanel menuBar = new StackPanel { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Right };

            menu11 = new Image { Source = blank };
            menu = new Button { Content = menu11, Focusable = false };
            menu.Click += Menu_Click;
            menuBar.Children.Add(menu);

            menu13 = new Image { Source = blank };
            hofb = new Button { Content = menu13, Focusable = false };
            hofb.Click += Hof_Click;
            menuBar.Children.Add(hofb);

            menu12 = new Image { Source = blank };
            newb = new Button { Content = menu12, Focusable = false };
            newb.Click += New_Click;
            menuBar.Children.Add(newb);

            menu14 = new Image { Source = blank };
            stopb = new Button { Content = menu14, Focusable = false };
            stopb.Click += Stop_Click;
            menuBar.Children.Add(stopb);

            menu15 = new Image { Source = blank };
            helpb = new Button { Content = menu15, Focusable = false };
            helpb.Click += Help_Click;
            menuBar.Children.Add(helpb);

            menu16 = new Image { Source = blank };
            licenseb = new Button { Content = menu16, Focusable = false };
            licenseb.Click += License_Click;
            menuBar.Children.Add(licenseb);

            Board9A = new Rectangle { Name = "Board9A", Fill = Brushes.LightGray };
            myGame.Children.Add(Board9A);
            Board9B = new Rectangle { Name = "Board9B", Fill = Brushes.LightGray };
            myGame.Children.Add(Board9B);
            Board9C = new Rectangle { Name = "Board9C", Fill = Brushes.LightGray };
            myGame.Children.Add(Board9C);
            Board12A = new Rectangle { Name = "Board12A", Fill = Brushes.LightGray };
            myGame.Children.Add(Board12A);
            Board12B = new Rectangle { Name = "Board12B", Fill = Brushes.LightGray };
            myGame.Children.Add(Board12B);
            Board12C = new Rectangle { Name = "Board12C", Fill = Brushes.LightGray };
            myGame.Children.Add(Board12C);

            // The texts stand at the bottom, below the board, so that they take no click meant for
            // it.
            leftText = new TextBlock { VerticalAlignment = VerticalAlignment.Bottom, HorizontalAlignment = HorizontalAlignment.Left };
            myGame.Children.Add(leftText);
            infoText = new TextBlock { VerticalAlignment = VerticalAlignment.Bottom, HorizontalAlignment = HorizontalAlignment.Right };
            myGame.Children.Add(infoText);
            myCanvas = new Canvas();
            myGame.Children.Add(myCanvas);
            myGame.Children.Add(menuBar);

            // aide
            hlpView = new ListView { Visibility = Visibility.Collapsed };
            hlpView.MouseLeftButtonDown += HideLicense;
            root.Children.Add(hlpView);
            backButtonhlp = new Button { Content = new Image { Source = blank } };
            backButtonhlp.Click += BackButton_Click;
            hlpView.Items.Add(backButtonhlp);
            HelpText1 = new TextBlock { TextWrapping = TextWrapping.Wrap };
            HelpText1.MouseLeftButtonDown += HideLicense;
            hlpView.Items.Add(HelpText1);

            // licence
            licView = new Grid { Visibility = Visibility.Collapsed };
            licView.MouseLeftButtonDown += HideLicense;
            root.Children.Add(licView);
            StackPanel licPanel = new StackPanel();
            licView.Children.Add(licPanel);
            backButtonlic = new Button { Content = new Image { Source = blank } };
            backButtonlic.Click += BackButton_Click;
            licPanel.Children.Add(backButtonlic);
            LicenseText1 = new TextBlock { TextWrapping = TextWrapping.Wrap };
            licPanel.Children.Add(LicenseText1);

            // réglages
            Setup = new Grid { Visibility = Visibility.Collapsed };
            root.Children.Add(Setup);
            StackPanel setupPanel = new StackPanel();
            Setup.Children.Add(setupPanel);
            backButtonmenu = new Button { Content = new Image { Source = blank } };
            backButtonmenu.Click += BackButton_Click;
            setupPanel.Children.Add(backButtonmenu);
            sBoardSize = new StackPanel();
            setupPanel.Children.Add(sBoardSize);

            PlayerSettingsLabel = new TextBlock();
            sBoardSize.Children.Add(PlayerSettingsLabel);
            sSize = new ToggleButton();
            sSize.Checked += Size_toggled;
            sSize.Unchecked += Size_toggled;
            sBoardSize.Children.Add(sSize);

            sMode = new TextBlock();
            sBoardSize.Children.Add(sMode);
            scomboMode = new ComboBox();
            scomboMode.SelectionChanged += Smode_Changed;
            scomboMode.Items.Add(sAlign = new ComboBoxItem());
            scomboMode.Items.Add(sGroup = new ComboBoxItem());
            scomboMode.Items.Add(sClassic = new ComboBoxItem());
            scomboMode.Items.Add(sJoker = new ComboBoxItem());
            sBoardSize.Children.Add(scomboMode);

            AlignLabel = new TextBlock();
            sBoardSize.Children.Add(AlignLabel);
            comboBox = new ComboBox();
            comboBox.SelectionChanged += SpeedSel;
            comboBox.Items.Add(vsAnim = new ComboBoxItem());
            comboBox.Items.Add(sAnim = new ComboBoxItem());
            comboBox.Items.Add(nAnim = new ComboBoxItem());
            comboBox.Items.Add(fAnim = new ComboBoxItem());
            comboBox.Items.Add(vfAnim = new ComboBoxItem());
            sBoardSize.Children.Add(comboBox);

            LanguageLabel = new TextBlock();
            sBoardSize.Children.Add(LanguageLabel);
            langBox = new ComboBox();
            langBox.SelectionChanged += LangSel;
            langBox.Items.Add(EnglishItem = new ComboBoxItem { Content = "English" });
            langBox.Items.Add(AR = new ComboBoxItem { Content = "العربية" });
            langBox.Items.Add(BN = new ComboBoxItem { Content = "বাংলা" });
            langBox.Items.Add(CN = new ComboBoxItem { Content = "中文" });
            langBox.Items.Add(DE = new ComboBoxItem { Content = "Deutsch" });
            langBox.Items.Add(ES = new ComboBoxItem { Content = "Español" });
            langBox.Items.Add(FR = new ComboBoxItem { Content = "Français" });
            langBox.Items.Add(HI = new ComboBoxItem { Content = "हिन्दी" });
            langBox.Items.Add(HU = new ComboBoxItem { Content = "Magyar" });
            langBox.Items.Add(IT = new ComboBoxItem { Content = "Italiano" });
            langBox.Items.Add(JA = new ComboBoxItem { Content = "日本語" });
            langBox.Items.Add(MS = new ComboBoxItem { Content = "Bahasa Melayu" });
            langBox.Items.Add(NL = new ComboBoxItem { Content = "Nederlands" });
            langBox.Items.Add(NO = new ComboBoxItem { Content = "Norsk bokmål" });
            langBox.Items.Add(PT = new ComboBoxItem { Content = "Português" });
            langBox.Items.Add(RU = new ComboBoxItem { Content = "Русский" });
            langBox.Items.Add(SE = new ComboBoxItem { Content = "Svenska" });
            sBoardSize.Children.Add(langBox);

            setupTileset = new TextBlock();
            sBoardSize.Children.Add(setupTileset);
            sPieces = new ComboBox();
            sPieces.SelectionChanged += Stile_changed;
            sPieces.Items.Add(PieceItem0 = new ComboBoxItem());
            sPieces.Items.Add(PieceItem1 = new ComboBoxItem());
            sPieces.Items.Add(PieceItem2 = new ComboBoxItem());
            sPieces.Items.Add(PieceItem3 = new ComboBoxItem());
            sBoardSize.Children.Add(sPieces);

            save = new CheckBox();
            save.Checked += Save_Checked;
            save.Unchecked += Save_Unchecked;
            sBoardSize.Children.Add(save);
            mouskb = new CheckBox();
            mouskb.Checked += Mousekb_Checked;
            mouskb.Unchecked += Mousekb_Unchecked;
            sBoardSize.Children.Add(mouskb);
            MouseLabel = new TextBlock();
            sBoardSize.Children.Add(MouseLabel);

            TextBlock linkText = new TextBlock();
            hyperlink = new Hyperlink();
            hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
            linkText.Inlines.Add(hyperlink);
            sBoardSize.Children.Add(linkText);
            productLink = new TextBlock();
            sBoardSize.Children.Add(productLink);
            version = new TextBlock();
            version.SetBinding(TextBlock.TextProperty, "Version");
            sBoardSize.Children.Add(version);

            // saisie du nom du joueur
            dlg = new Grid { Visibility = Visibility.Collapsed };
            root.Children.Add(dlg);
            playerNameDlg = new Grid { Visibility = Visibility.Collapsed };
            dlg.Children.Add(playerNameDlg);
            rectangle2 = new Rectangle();
            playerNameDlg.Children.Add(rectangle2);
            StackPanel namePanel = new StackPanel();
            playerNameDlg.Children.Add(namePanel);
            textBlock = new TextBlock();
            namePanel.Children.Add(textBlock);
            textBox = new TextBox();
            textBox.KeyUp += TextBox_KeyUp;
            namePanel.Children.Add(textBox);
            StackPanel nameButtons = new StackPanel { Orientation = Orientation.Horizontal };
            namePanel.Children.Add(nameButtons);
            button2 = new Button();
            button2.Click += CancelButton_Click;
            nameButtons.Children.Add(button2);
            button1 = new Button();
            button1.Click += OkButton_Click;
            nameButtons.Children.Add(button1);

            // tableau des scores
            HofDlg = new Grid { Visibility = Visibility.Collapsed };
            root.Children.Add(HofDlg);
            rectangle3 = new Rectangle { Fill = Brushes.White };
            HofDlg.Children.Add(rectangle3);
            StackPanel hofPanel = new StackPanel();
            HofDlg.Children.Add(hofPanel);
            Grid hofTable = new Grid();
            for (int column = 0; column < 6; column++)
            {
                hofTable.ColumnDefinitions.Add(new ColumnDefinition());
            }
            hofPanel.Children.Add(hofTable);

            AddHofRow(hofTable, 0, Rank = new TextBlock(), name = new TextBlock(), Time = new TextBlock(), Mode = new TextBlock(), Score = new TextBlock(), Date = new TextBlock());
            AddHofRow(hofTable, 1, Rank1 = new CheckBox(), Name1 = new TextBlock(), Time1 = new TextBlock(), Mode1 = new TextBlock(), Score1 = new TextBlock(), Date1 = new TextBlock());
            AddHofRow(hofTable, 2, Rank2 = new CheckBox(), Name2 = new TextBlock(), Time2 = new TextBlock(), Mode2 = new TextBlock(), Score2 = new TextBlock(), Date2 = new TextBlock());
            AddHofRow(hofTable, 3, Rank3 = new CheckBox(), Name3 = new TextBlock(), Time3 = new TextBlock(), Mode3 = new TextBlock(), Score3 = new TextBlock(), Date3 = new TextBlock());
            AddHofRow(hofTable, 4, Rank4 = new CheckBox(), Name4 = new TextBlock(), Time4 = new TextBlock(), Mode4 = new TextBlock(), Score4 = new TextBlock(), Date4 = new TextBlock());
            AddHofRow(hofTable, 5, Rank5 = new CheckBox(), Name5 = new TextBlock(), Time5 = new TextBlock(), Mode5 = new TextBlock(), Score5 = new TextBlock(), Date5 = new TextBlock());
            AddHofRow(hofTable, 6, Rank6 = new CheckBox(), Name6 = new TextBlock(), Time6 = new TextBlock(), Mode6 = new TextBlock(), Score6 = new TextBlock(), Date6 = new TextBlock());
            AddHofRow(hofTable, 7, Rank7 = new CheckBox(), Name7 = new TextBlock(), Time7 = new TextBlock(), Mode7 = new TextBlock(), Score7 = new TextBlock(), Date7 = new TextBlock());
            AddHofRow(hofTable, 8, Rank8 = new CheckBox(), Name8 = new TextBlock(), Time8 = new TextBlock(), Mode8 = new TextBlock(), Score8 = new TextBlock(), Date8 = new TextBlock());
            AddHofRow(hofTable, 9, Rank9 = new CheckBox(), Name9 = new TextBlock(), Time9 = new TextBlock(), Mode9 = new TextBlock(), Score9 = new TextBlock(), Date9 = new TextBlock());
            AddHofRow(hofTable, 10, Rank10 = new CheckBox(), Name10 = new TextBlock(), Time10 = new TextBlock(), Mode10 = new TextBlock(), Score10 = new TextBlock(), Date10 = new TextBlock());
            AddHofRow(hofTable, 11, null, Name11 = new TextBlock(), Time11 = new TextBlock(), Mode11 = new TextBlock(), Score11 = new TextBlock(), Date11 = new TextBlock());

            StackPanel hofButtons = new StackPanel { Orientation = Orientation.Horizontal };
            hofPanel.Children.Add(hofButtons);
            hofOk = new Button();
            hofOk.Click += HofokButton_Click;
            hofButtons.Children.Add(hofOk);
            hofDelete = new Button();
            hofDelete.Click += HofdelButton_Click;
            hofButtons.Children.Add(hofDelete);
            textBlock1 = new TextBlock();
            hofPanel.Children.Add(textBlock1);

            // écran de démarrage
            splash = new Grid();
            root.Children.Add(splash);
            splashtext = new TextBlock();
            splashtext.SetBinding(TextBlock.TextProperty, "SplashVersion");
            splash.Children.Add(splashtext);
        }

        /// <summary>
        /// Puts up to six cells into one row of table, in the column order rank, name, time, mode,
        /// score, date.
        /// </summary>
        private static void AddHofRow(Grid table, int row, UIElement rankCell, UIElement nameCell, UIElement timeCell, UIElement modeCell, UIElement scoreCell, UIElement dateCell)
        {
            // A RowDefinition is added on each call, so calls must come in row order 0, 1, 2, ...
            // for the row index to point at a defined row.
            table.RowDefinitions.Add(new RowDefinition());
            UIElement[] cells = { rankCell, nameCell, timeCell, modeCell, scoreCell, dateCell };
            for (int column = 0; column < cells.Length; column++)
            {
                // A null cell leaves its column empty; the last score row passes null for its
                // rank.
                if (cells[column] != null)
                {
                    Grid.SetRow(cells[column], row);
                    Grid.SetColumn(cells[column], column);
                    table.Children.Add(cells[column]);
                }
            }
        }

        #endregion layout

        #region methods
        #region interface
        /// <summary>
        /// Stays null until the board is drawn; the key handler uses null as the sign to call
        /// Draw_board first.
        /// </summary>
        public static Rectangle disCursRect = null;
        public static int mouseKb = 0;
        public delegate void clear_Interdit();
        public delegate void resize();
        public delegate void splashDelegate();
        /// <summary>
        /// Runs on key release, so each press acts once when the key comes up.
        /// </summary>
        private void KeyUpEventHandler(object sender, KeyEventArgs e)
        {
            // Keys do nothing while the game grid is hidden.
            if (myGame.Visibility != Visibility.Visible)
            {
                return;
            }
            // The cursor starts at the middle cell; with size 9 both X and Y become 9 / 2 = 4.
            if (disCursRect == null)
            {
                Draw_board();
                myDisCurs.X = GameSettings.size / 2;
                myDisCurs.Y = GameSettings.size / 2;
            }
            // Insert flips keyboard mode and keeps the checkbox, the setting and the cursor
            // visibility in step.
            if (e.Key == Key.Insert)
            {
                if (GameSettings.mouseKeyboard)
                {
                    // Setting IsChecked raises mouskb's Checked or Unchecked handler, but those
                    // act only while Setup is visible, so the state is written here directly as
                    // well.
                    mouskb.IsChecked = false;
                    GameSettings.mouseKeyboard = false;
                    Properties.Settings.Default.mouseKeyboard = false;
                    disCursRect.Visibility = Visibility.Collapsed;
                }
                else
                {
                    mouskb.IsChecked = true;
                    GameSettings.mouseKeyboard = true;
                    Properties.Settings.Default.mouseKeyboard = true;
                    disCursRect.Visibility = Visibility.Visible;
                }
                // Persists the new mode so it survives a restart.
                Properties.Settings.Default.Save();
            }
            // Cursor keys and Space act only in keyboard mode.
            if (GameSettings.mouseKeyboard)
            {
                // Each move reads the old and new screen points from the cell index Y * size + X
                // (size 9, cell X 3, Y 2 gives 21) and hands both to MoveCurs; moves stop at the
                // edges.
                if (e.Key == Key.Down && myDisCurs.Y < (GameSettings.size - 1))
                {
                    Point prev = GetPos(myDisCurs.Y * GameSettings.size + myDisCurs.X);
                    myDisCurs.Y++;
                    Point dest = GetPos(myDisCurs.Y * GameSettings.size + myDisCurs.X);
                    MoveCurs(prev, dest);
                }
                if (e.Key == Key.Up && myDisCurs.Y > 0)
                {
                    Point prev = GetPos(myDisCurs.Y * GameSettings.size + myDisCurs.X);
                    myDisCurs.Y--;
                    Point dest = GetPos(myDisCurs.Y * GameSettings.size + myDisCurs.X);
                    MoveCurs(prev, dest);
                }
                if (e.Key == Key.Left && myDisCurs.X > 0)
                {
                    Point prev = GetPos(myDisCurs.Y * GameSettings.size + myDisCurs.X);
                    myDisCurs.X--;
                    Point dest = GetPos(myDisCurs.Y * GameSettings.size + myDisCurs.X);
                    MoveCurs(prev, dest);
                }
                if (e.Key == Key.Right && myDisCurs.X < (GameSettings.size - 1))
                {
                    Point prev = GetPos(myDisCurs.Y * GameSettings.size + myDisCurs.X);
                    myDisCurs.X++;
                    Point dest = GetPos(myDisCurs.Y * GameSettings.size + myDisCurs.X);
                    MoveCurs(prev, dest);
                }
                // Home moves diagonally up-left, clamping each axis on its own: from X 0, Y 4 it
                // goes to X 0, Y 3; at X 0, Y 0 nothing happens.
                if (e.Key == Key.Home)
                {
                    if (myDisCurs.X > 0 || myDisCurs.Y > 0)
                    {
                        Point prev = GetPos(myDisCurs.Y * GameSettings.size + myDisCurs.X);
                        if (myDisCurs.X > 0)
                        {
                            myDisCurs.X--;
                        }
                        if (myDisCurs.Y > 0)
                        {
                            myDisCurs.Y--;
                        }
                        Point dest = GetPos(myDisCurs.Y * GameSettings.size + myDisCurs.X);
                        MoveCurs(prev, dest);
                    }
                }
                // Page Down moves diagonally down-right, clamping each axis at size - 1.
                if (e.Key == Key.Next)
                {
                    if (myDisCurs.X < (GameSettings.size - 1) || myDisCurs.Y < (GameSettings.size - 1))
                    {
                        Point prev = GetPos(myDisCurs.Y * GameSettings.size + myDisCurs.X);
                        if (myDisCurs.X < (GameSettings.size - 1))
                        {
                            myDisCurs.X++;
                        }
                        if (myDisCurs.Y < (GameSettings.size - 1))
                        {
                            myDisCurs.Y++;
                        }
                        Point dest = GetPos(myDisCurs.Y * GameSettings.size + myDisCurs.X);
                        MoveCurs(prev, dest);
                    }
                }
                // Page Up moves diagonally up-right.
                if (e.Key == Key.Prior)
                {
                    if (myDisCurs.X < (GameSettings.size - 1) || myDisCurs.Y > 0)
                    {
                        Point prev = GetPos(myDisCurs.Y * GameSettings.size + myDisCurs.X);
                        if (myDisCurs.X < (GameSettings.size - 1))
                        {
                            myDisCurs.X++;
                        }
                        if (myDisCurs.Y > 0)
                        {
                            myDisCurs.Y--;
                        }
                        Point dest = GetPos(myDisCurs.Y * GameSettings.size + myDisCurs.X);
                        MoveCurs(prev, dest);
                    }
                }
                // End moves diagonally down-left.
                if (e.Key == Key.End)
                {
                    if (myDisCurs.X > 0 || myDisCurs.Y < (GameSettings.size - 1))
                    {
                        Point prev = GetPos(myDisCurs.Y * GameSettings.size + myDisCurs.X);
                        if (myDisCurs.X > 0)
                        {
                            myDisCurs.X--;
                        }
                        if (myDisCurs.Y < (GameSettings.size - 1))
                        {
                            myDisCurs.Y++;
                        }
                        Point dest = GetPos(myDisCurs.Y * GameSettings.size + myDisCurs.X);
                        MoveCurs(prev, dest);
                    }
                }
                // busy is set for the duration of a move, so Space cannot start a second move
                // while one is still animating.
                if (e.Key == Key.Space && !busy)
                {
                    // Space acts like a left click on the cell under the cursor. This index uses
                    // X_tiles() as the row width, while cursor placement uses GameSettings.size.
                    LeftMouseClicked(myDisCurs.Y * X_tiles() + myDisCurs.X);
                }
            }
        }
        /// <summary>
        /// Handles one click on cell pos: a ball cell changes the selection, and an empty cell
        /// starts a move of the selected ball. It is async void, so callers do not wait for the
        /// move to finish.
        /// </summary>
        private async void LeftMouseClicked(int pos)
        {
            if (GetField(pos) != EMPTY)
            { //select ball
                // Clicking the selected ball again deselects it, and clicking another ball moves
                // the selection: with 10 selected, a click on 10 leaves mark_ord -1, a click on 12
                // sets it to 12.
                int prevPos_ord = mark_ord;
                if (mark_ord != -1)
                {
                    SetMark(mark_ord, 0);
                    UpdateFieldScale(mark_ord, 1);
                    mark_ord = -1;
                }
                // mark_ord is already -1 here, so the new selection is only recorded and scaled.
                if (prevPos_ord != pos)
                {
                    if (mark_ord != -1)
                    {
                        SetMark(mark_ord, pos);
                    }
                    mark_ord = pos;
                    UpdateFieldScale(mark_ord, 1);
                }
            }
            else
            { //click on empty : move ball
                // A click on an empty cell with no ball selected does nothing.
                if (mark_ord != -1)
                {
                    int endY, endX, beginY, beginX;
                    int markedOrd = mark_ord;
                    // Row-major index split into column and row; with _x_tiles 9, index 20 gives X
                    // 2, Y 2.
                    beginX = mark_ord % _x_tiles;
                    beginY = mark_ord / _x_tiles;
                    endX = pos % _x_tiles;
                    endY = pos / _x_tiles;
                    // Target coordinates come first and start coordinates second; the loop below
                    // reads MoveWaypoints and animmax once this returns true.
                    if (FindPath(endX, endY, beginX, beginY))
                    {
                        // The selection is cleared before the animation so the moving ball is not
                        // drawn as marked.
                        mark_ord = -1;
                        SetMark(markedOrd, 0);
                        UpdateFieldScale(markedOrd, 1);
                        ClearMark();
                        //animation
                        busy = true;
                        // Resetting HistPos starts a new history record: first the ball's colour
                        // and its start and end cells, then the current next-ball count.
                        HistPos = 0;
                        AddHist(HISTFIRST, GetField(beginX, beginY), beginX, beginY, endX, endY);
                        AddHist(HISTDISTCOUNT, nbCount, 0, 0, 0, 0);

                        int prevx = beginX;
                        int prevy = beginY;
                        // The first step goes from the start cell to MoveWaypoints[animmax - 1]
                        // and the ball ends on MoveWaypoints[0]; each step copies the ball
                        // forward, empties the cell behind it and redraws both.
                        for (int i = (animmax - 1); i >= 0; i--)
                        {
                            SetField(MoveWaypoints[i].x, MoveWaypoints[i].y, GetField(prevx, prevy));
                            SetField(prevx, prevy, EMPTY);
                            UpdateField(prevx, prevy);
                            prevx = MoveWaypoints[i].x;
                            prevy = MoveWaypoints[i].y;
                            UpdateField(prevx, prevy);
                            // Each step waits a quarter of the current animation delay.
                            await Task.Delay(TimeSpan.FromMilliseconds(GetDelay() / 4));
                        }
                        await Del5Balls();
                        // New balls come only when the move removed nothing; a move that completes
                        // a line skips placing balls.
                        if (deletedBalls == 0)
                        {
                            int x;
                            GetFree();
                            Random rnd = new Random();
                            await PutBalls();
                            // ballput false means the next balls could not be placed, which ends
                            // the game in the else branch below.
                            if (ballput)
                            {
                                await Del5Balls();
                                // No free cell left after removal means the board is blocked; the
                                // next-ball preview is emptied before the game ends.
                                if (GetFree() == 0)
                                { //blocé, fin de partie
                                    for (x = 0; x < nbCount; x++)
                                    {
                                        NextBalls[x] = EMPTY;
                                    }
                                    EndOfGame();
                                }
                                else if (GameSettings.gameMode < 3)
                                {
                                    // MODE >= 3 is fixed difficulty mode
                                    if (GetTimeForGame() > 480)
                                    { //time
                                        // The time checks run from the highest threshold down and
                                        // each needs the count the previous one produces, so one
                                        // move raises nbCount by at most one: at 500 s with
                                        // nbCount 3 only the 120 s check matches, giving 4, and
                                        // the next move gives 5.
                                        if (nbCount == 6)
                                        {
                                            nbCount++;
                                            // rnd.Next(7) gives 0 to 6, so the added ball takes
                                            // one of the first seven TileColor entries.
                                            NextBalls[nbCount - 1] = TileColor[rnd.Next(NUMCOLOR - 1)];
                                            // The indicator slots are 147 for the 4th ball, 148
                                            // for the 5th, 149 for the 6th and 150 for the 7th.
                                            UpdateFieldScale(150, 1.0);
                                        }
                                    }
                                    if (GetTimeForGame() > 360)
                                    { //time
                                        if (nbCount == 5)
                                        {
                                            nbCount++;
                                            NextBalls[nbCount - 1] = TileColor[rnd.Next(NUMCOLOR - 1)];
                                            UpdateFieldScale(149, 1.0);
                                        }
                                    }
                                    if (GetTimeForGame() > 240)
                                    { //time
                                        if (nbCount == 4)
                                        {
                                            nbCount++;
                                            NextBalls[nbCount - 1] = TileColor[rnd.Next(NUMCOLOR - 1)];
                                            UpdateFieldScale(148, 1.0);
                                        }
                                    }
                                    // At or under 120 s the count returns to 3, and modes 3 and
                                    // above always keep 3.
                                    if (GetTimeForGame() > 120)
                                    { //time
                                        if (nbCount == 3)
                                        {
                                            nbCount++;
                                            NextBalls[nbCount - 1] = TileColor[rnd.Next(NUMCOLOR - 1)];
                                            UpdateFieldScale(147, 1.0);
                                        }
                                    }
                                    else { nbCount = 3; }
                                }
                                else { nbCount = 3; }
                            }
                            else
                            {
                                // Same end of game as a blocked board, reached when the next balls
                                // could not be placed.
                                for (x = 0; x < nbCount; x++)
                                {
                                    NextBalls[x] = EMPTY;
                                }
                                EndOfGame();
                            }
                        }
                        // Clears the move state on every path that ran the animation, whether or
                        // not the game ended.
                        busy = false;
                        mark_ord = -1;
                        isAnimated = false;
                    }
                    else
                    {
                        //mouve rejected
                        Interdit(pos);
                    }
                }
            }
        }


        #endregion interface
        #region menulisteners

        /// <summary>
        /// Works only while the setup screen is visible, so IsChecked changes made elsewhere (such
        /// as by Insert) do not repeat the work.
        /// </summary>
        private void Mousekb_Checked(object sender, RoutedEventArgs e)
        {
            if (Setup.Visibility == Visibility.Visible)
            {
                GameSettings.mouseKeyboard = true;
                Properties.Settings.Default.mouseKeyboard = true;
                // If disCursRect is still null the access throws; the catch draws the board, which
                // the second assignment relies on to provide the cursor.
                try
                {
                    disCursRect.Visibility = Visibility.Visible;
                }
                catch
                {
                    Draw_board();
                    disCursRect.Visibility = Visibility.Visible;
                }
                Properties.Settings.Default.Save();
            }
        }
        /// <summary>
        /// Same Setup guard as the checked handler; a null cursor is simply skipped here because
        /// there is nothing to hide.
        /// </summary>
        private void Mousekb_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Setup.Visibility == Visibility.Visible)
            {
                GameSettings.mouseKeyboard = false;
                Properties.Settings.Default.mouseKeyboard = false;
                if (disCursRect != null)
                    disCursRect.Visibility = Visibility.Collapsed;
                Properties.Settings.Default.Save();
            }
        }
        #endregion menulisteners
        #endregion methods
    }
}
