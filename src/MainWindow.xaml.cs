/*
 * Runs the main window of a ball-moving board game: a left click on a ball marks it, and a click
 * on an empty cell asks FindPath for a shortest four-direction route through empty cells. When a
 * route exists, the ball is stepped along the returned waypoints with a delay between frames, then
 * Del5Balls and PutBalls run and the end of the game is checked. With no route, a forbidden sign
 * flashes on the clicked cell. Board state lives in field, read and written through GetField,
 * SetField and the mark accessors, which turn (x, y) into y * _x_tiles + x. Several one-shot
 * System.Threading timers run work off the UI thread and fall back to the Dispatcher when touching
 * controls there fails.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace AlignCS
{
    public partial class MainWindow : Window
    {
        public System.Windows.Media.ImageBrush[] brush = new ImageBrush[8];
        /// <summary>
        /// Board width and height in cells, static so the values are shared across the type;
        /// GetField, SetField and the mark accessors use _x_tiles as the row length.
        /// </summary>
        public static int _x_tiles;
        public static int _y_tiles;
        /// <summary>
        /// One rectangle per drawable slot, created in Init and reused when Init runs again with
        /// changeSize set.
        /// </summary>
        private readonly System.Windows.Shapes.Rectangle[] myBoard = new System.Windows.Shapes.Rectangle[MAXRECT];
        private ImageBrush forbiddenBrush;
        /// <summary>
        /// A single forbidden-move sign: Interdit moves it and adds it to the canvas, and RemForbid
        /// removes it after GetDelay() milliseconds.
        /// </summary>
        private readonly System.Windows.Shapes.Rectangle forbidden = new System.Windows.Shapes.Rectangle();
        /// <summary>
        /// Init sets every slot to -1.
        /// </summary>
        private readonly int[] myPos = new int[MAXRECT];
        private int EMPTY;
        /// <summary>
        /// Cell codes used only inside FindPath's pole grid. The values 4 to 7 stay clear of the
        /// direction indexes 0 to 3 that the search writes into reached cells, so a visited cell is
        /// never mistaken for an open or blocked one.
        /// </summary>
        private int GO_EMPTY = 4;
        private int GO_A = 5;
        private int GO_B = 6;
        private int GO_BALL = 7;

        /// <summary>
        /// FindPath fills this from the target back to the start. animmax is the index of the start
        /// cell, so entries animmax-1 down to 0 are the steps the ball takes.
        /// </summary>
        private Waypoints[] MoveWaypoints;
        private int animmax;
        /// <summary>
        /// Ordinal of the currently marked ball, or -1 when none is marked.
        /// </summary>
        private int mark_ord = -1;
        /// <summary>
        /// Sized for a 12 by 12 board, the largest size ResizeW handles.
        /// </summary>
        private int[] freeList = new int[12 * 12];
        private int[] freeColorList = new int[12 * 12];

        MoveRecord link;
        /// <summary>
        /// Set while a move is animated and resolved. A click that arrives during the awaits finds
        /// it true and is ignored, so two moves cannot interleave on the board.
        /// </summary>
        private bool busy = false;
        private bool menubusy = false;
        private int freeCount;
        private int freeColorCount;
        /// <summary>
        /// Number of preview balls in play, from 3 to 7. The click handler raises it with game time
        /// and saves it into the history with each move.
        /// </summary>
        public static int nbCount = 3;

        private int[] NextBalls = new int[MAXNEXTBALL];
        private int[] TileColor = new int[NUMCOLOR];
        /// <summary>
        /// Move history. The click handler restarts it at HistPos 0 for each move, and Init zeroes
        /// it entirely.
        /// </summary>
        private int[] History = new int[MAXHISTORY];
        private int HistPos = 0;
        private int HISTFIRST = 1;
        private int HISTMOVE = 2;
        private int HISTSCORE = 3;
        private int HISTDIST = 200;
        private int HISTDISTCOUNT = 4;
        private int HISTDEL = 210;
        private int deletedBalls = 0;
        /// <summary>
        /// Starts true. HideSplash clears it and EndOfGame sets it again.
        /// </summary>
        private bool PauseTimer = true;
        private bool ballput = false;
        /// <summary>
        /// Base delay in milliseconds, set from GameSettings.speed in the constructor.
        /// </summary>
        public int _delay = 260;
        public static int Starttime;
        public System.Threading.Timer gameTimer;
        public System.Threading.Timer focusTimer;
        public System.Threading.Timer forbidTimer;
        public System.Threading.Timer splashTimer;
        private bool isAnimated = false;
        public bool Terminate = false;

        public static HighScore[] highscore;
        public static int HsCount;
        public static string playerName;
        private DisCurs myDisCurs;
        //
        // VERSION
        //
        public string Version
        {
            // Returns an empty string when the assembly carries no version, so nothing is shown
            // instead of a bare prefix.
            get
            {
                string version = "";
                Version v = Assembly.GetExecutingAssembly().GetName().Version;
                if (v != null) version = "Align version: " + v.ToString();

                return version;
            }
        }

        /// <summary>
        /// Same as Version but with a shorter prefix.
        /// </summary>
        public string SplashVersion
        {
            get
            {
                string version = "";
                Version v = Assembly.GetExecutingAssembly().GetName().Version;
                if (v != null) version = "Version: " + v.ToString();

                return version;
            }
        }

        //MAIN
        public MainWindow()
        {
            InitializeComponent();
            // Lets bindings in the window's markup resolve against this object's public
            // properties.
            DataContext = this;
            Loaded += PageLoaded;
            // Runs after InitializeComponent because FirstRun sets langBox, and named elements
            // from the markup exist only once InitializeComponent has run.
            FirstRun();
            MouseLeftButtonDown += Target_MouseLeftButtonDown;
            // Maps speed settings 1 to 5 onto 65, 130, 260, 400 and 550 ms. Any other value falls
            // back to 260, the same as speed 3.
            switch (GameSettings.speed)
            {
                case 1: _delay = 65;
                    break;
                case 2: _delay = 130;
                    break;
                case 3: _delay = 260;
                    break;
                case 4: _delay = 400;
                    break;
                case 5: _delay = 550;
                    break;
                default: _delay = 260;
                    break;
            }
        }

        private void FirstRun()
        {
            // Runs only on the first start: the flag is cleared and saved at the end, so later
            // starts skip language detection.
            if (Properties.Settings.Default.firstRun)
            {
                var ci = new System.Globalization.CultureInfo("en-US");
                // The system codes SV, NO and ZH differ from the program's codes SE, NB and CN, so
                // they are mapped first. A culture with no matching language still becomes
                // GameSettings.language unchanged, and the language box is then left without a
                // selection (-1).
                var name = System.Globalization.CultureInfo.CurrentCulture.Name.ToUpper().Substring(0, 2);
				if (name == "SV") name = "SE";
				if (name == "NO") name = "NB";
                if (name == "ZH") name = "CN";
                for (int i = 0; i < LinesNLS.numberOfLanguages; i++)
                {
                    // Contains on the two-letter name matches a two-letter list entry only when
                    // the codes are equal. On a match, curLanguage is set, and the saved language
                    // setting is overwritten when it differs.
                    if (name.Contains(LinesNLS.languageList[i]))
                    {
                        name = LinesNLS.languageList[i];
                        LinesNLS.curLanguage = LinesNLS.languageList[i];
                        if (LinesNLS.curLanguage == Properties.Settings.Default.language)
                        {
                            GameSettings.language = name;
                        }
                        else
                        {
                            Properties.Settings.Default.language = name;
                            LinesNLS.curLanguage = name;
                        }
                        break;
                    }
                }
                GameSettings.language = name;
                langBox.SelectedIndex = -1;
                // langBox indexes follow the order of the cases below, from EN at 0 through SE at
                // 16.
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
                LinesNLS.curLanguage = name;
                // Save persists the cleared flag together with any language written above.
                Properties.Settings.Default.firstRun = false;
                Properties.Settings.Default.Save();
            }
        }

        private void EndOfGame()
        {
            // On desktop the name dialog gets fixed sizes and margins. On mobile the hall-of-fame
            // dialog is stretched to the canvas width and split between its two buttons instead.
            if (!GameSettings.IsMobile)
            {
                playerNameDlg.Width = 454;
                playerNameDlg.Height = 300;
                rectangle2.Stroke = new SolidColorBrush(Colors.Green);
                rectangle2.StrokeThickness = 12;
                rectangle2.RadiusX = 50;
                rectangle2.RadiusY = 50;
                Thickness th;
                // Thickness is a struct, so a copy is edited and then assigned back; changing th
                // alone would not move the control.
                th = textBlock.Margin;
                th.Left = 31;
                th.Top = 42;
                th.Right = 31;
                th.Bottom = 0;
                textBlock.Margin = th;
                th = textBlock.Margin;
                th.Left = 31;
                th.Top = 103;
                th.Right = 31;
                th.Bottom = 0;
                textBox.Margin = th;
                th = button2.Margin;
                th.Left = 31;
                th.Top = 0;
                th.Right = 0;
                th.Bottom = 53;
                button2.Margin = th;
                button2.VerticalAlignment = VerticalAlignment.Bottom;
                th = button1.Margin;
                th.Left = 0;
                th.Top = 0;
                th.Right = 31;
                th.Bottom = 53;
                button1.Margin = th;
                button1.VerticalAlignment = VerticalAlignment.Bottom;
            }
            else
            {
                HofDlg.Width = myCanvas.ActualWidth;
                rectangle3.StrokeThickness = 0;
                rectangle3.RadiusX = 0;
                rectangle3.RadiusY = 0;
                // Each button takes half the width less 5, so a 400-wide canvas gives two buttons
                // 195 wide.
                hofDelete.Width = -5 + HofDlg.Width / 2;
                hofOk.Width = -5 + HofDlg.Width / 2;
                Thickness th;
                th = hofDelete.Margin;
                th.Left = 0;
                hofDelete.Margin = th;
                th = hofOk.Margin;
                th.Right = 0;
                hofOk.Margin = th;
            }
            // Shows the name dialog over the collapsed game and sets PauseTimer. Focus moves to
            // the text box so a name can be typed at once.
            playerNameDlg.Visibility = Visibility.Visible;
            dlg.Visibility = Visibility.Visible;
            myGame.Visibility = Visibility.Collapsed;
            PauseTimer = true;
            textBox.Focus();
        }
        
        private async void Target_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int ord, ox, oy, nx, ny, prevMark, prevx, prevy;
            Shape target;

            // Only rectangles named as a board layer, a ball or the cursor are handled. Clicks on
            // preview balls, other board layers or unnamed shapes go straight to the refill check
            // at the end.
            if (e.OriginalSource.GetType().Equals(typeof(System.Windows.Shapes.Rectangle)))
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    if (e.OriginalSource.ToString() == "System.Windows.Shapes.Rectangle" ||
                        e.OriginalSource.ToString() == "System.Windows.Shapes.Polygon")
                    {
                        target = (System.Windows.Shapes.Rectangle)e.OriginalSource;
                        if (target.Name != "nextBall" && target.Name != "Board12B" && target.Name != "Board12C" && target.Name != "Board9B" && target.Name != "" && target.Name != "Board9C" && (target.Name == "Board9A" || target.Name == "Board12A" || target.Name == "Ball" || target.Name == "DisCurs"))
                        {
                            // Mark or unmark the ball under the pointer
                            if (!busy)
                            {
                                try
                                {
                                    ord = GetballPos(e);  // ord = 0 .. X_tiles() * Y_tiles()-1
                                    // A click on a ball changes the mark, and a click on an empty
                                    // cell tries to move the marked ball there.
                                    if (GetField(ord) != EMPTY)
                                    {
                                        // prevMark keeps the previous mark, so a second click on
                                        // the same ball only clears the mark. A click on a
                                        // different ball moves the mark there.
                                        prevMark = mark_ord;
                                        if (mark_ord != -1)
                                        {
                                            SetMark(mark_ord, 0);
                                            // Redraws the previously marked cell after its marker
                                            // is cleared.
                                            UpdateFieldScale(mark_ord, 1);
                                            mark_ord = -1;
                                        }
                                        if (prevMark != ord)
                                        {
                                            if (mark_ord != -1)
                                            {
                                                SetMark(mark_ord, ord);
                                            }
                                            mark_ord = ord;
                                            UpdateFieldScale(mark_ord, 1);
                                        }
                                    }
                                    else
                                    {
                                        if (mark_ord != -1)//it is an empty cell and there is a selected marked ball
                                        {
                                            // Ordinals split into column and row using the board
                                            // width, so on a 9-wide board ordinal 29 is (2, 3).
                                            oy = mark_ord / _x_tiles;
                                            ox = mark_ord % _x_tiles;
                                            nx = ord % _x_tiles;
                                            ny = ord / _x_tiles;
                                            if (FindPath(nx, ny, ox, oy)) // find path, the ball from marked pos to clicked pos
                                            {
                                                // The mark is cleared and busy is set before the
                                                // first await, so the !busy test drops clicks made
                                                // during the animation.
                                                mark_ord = -1;
                                                SetMark(ord, 0);
                                                UpdateFieldScale(ord, 1);
                                                ClearMark();
                                                busy = true;
                                                // The history starts over for each move: first the
                                                // moved tile with its start and end cells, then the
                                                // current preview count.
                                                HistPos = 0;
                                                AddHist(HISTFIRST, GetField(ox, oy), ox, oy, nx, ny);
                                                AddHist(HISTDISTCOUNT, nbCount, 0, 0, 0, 0);

                                                prevx = ox;
                                                prevy = oy;
                                                // Walks the waypoints from the step next to the
                                                // start (index animmax-1) to the target (index 0).
                                                // At each step the tile moves one cell, the old cell
                                                // is emptied and redrawn, and the new cell is
                                                // redrawn, with a quarter of GetDelay() between
                                                // frames. Going from (0,0) to (2,0), the ball visits
                                                // (1,0) and then (2,0).
                                                for (int i = animmax - 1; i >= 0; i--)
                                                {
                                                    SetField(MoveWaypoints[i].x, MoveWaypoints[i].y, GetField(prevx, prevy));
                                                    SetField(prevx, prevy, EMPTY);
                                                    UpdateField(prevx, prevy);
                                                    prevx = MoveWaypoints[i].x;
                                                    prevy = MoveWaypoints[i].y;
                                                    UpdateField(prevx, prevy);
                                                    await Task.Delay(TimeSpan.FromMilliseconds(GetDelay() / 4));
                                                }
                                                // Del5Balls runs first. New balls are placed only
                                                // when deletedBalls stays 0, so otherwise the move
                                                // ends without PutBalls.
                                                await Del5Balls();
                                                if (deletedBalls == 0)
                                                {
                                                    GetFree();
                                                    Random rnd = new Random();
                                                    await PutBalls();
                                                    // When ballput is true after PutBalls, Del5Balls
                                                    // runs again and the game ends if GetFree then finds
                                                    // no free cell. When ballput is false, the game ends
                                                    // at once. On both ending paths the preview slots
                                                    // are emptied before EndOfGame.
                                                    if (ballput == true)
                                                    {
                                                        await Del5Balls();
                                                        if (GetFree() == 0)
                                                        {
                                                            for (int i = 0; i < nbCount; i++)
                                                            {
                                                                NextBalls[i] = EMPTY;
                                                            }
                                                            EndOfGame();
                                                        }
                                                        else
                                                        {
                                                            // The preview count grows with game time: above 120,
                                                            // 240, 360 and 480 it becomes 4, 5, 6 and 7. The
                                                            // checks run from the highest down and each needs
                                                            // the previous count, so one move raises it by at
                                                            // most one step. At time 500 with 3 previews, only
                                                            // the last check fires and the count becomes 4, then
                                                            // 5 on the next move. Each new slot gets a color
                                                            // from TileColor indexes 0 to NUMCOLOR-2 and is
                                                            // redrawn through ordinals 147 to 150.
                                                            if (GameSettings.gameMode < 3)//not hard or survival
                                                            {
                                                                if (GetTimeForGame() > 480 && nbCount == 6)
                                                                {
                                                                    nbCount = 7;
                                                                    NextBalls[6] = TileColor[rnd.Next(NUMCOLOR - 1)];
                                                                    UpdateFieldScale(150, 1);
                                                                }
                                                                if (GetTimeForGame() > 360 && nbCount == 5)
                                                                {
                                                                    nbCount = 6;
                                                                    NextBalls[5] = TileColor[rnd.Next(NUMCOLOR - 1)];
                                                                    UpdateFieldScale(149, 1);
                                                                }
                                                                if (GetTimeForGame() > 240 && nbCount == 4)
                                                                {
                                                                    nbCount = 5;
                                                                    NextBalls[4] = TileColor[rnd.Next(NUMCOLOR - 1)];
                                                                    UpdateFieldScale(148, 1);
                                                                }
                                                                if (GetTimeForGame() > 120)
                                                                {
                                                                    if (nbCount == 3)
                                                                    {
                                                                        nbCount = 4;
                                                                        NextBalls[3] = TileColor[rnd.Next(NUMCOLOR - 1)];
                                                                        UpdateFieldScale(147, 1);
                                                                    }
                                                                }
                                                                else nbCount = 3;
                                                            }
                                                            else
                                                            {
                                                                // Game modes 3 and above always keep three previews.
                                                                nbCount = 3;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        for (int i = 0; i < nbCount; i++)
                                                        {
                                                            NextBalls[i] = EMPTY;
                                                        }
                                                        EndOfGame();
                                                    }
                                                }
                                                // Cleared only after the whole move, including
                                                // placement and the end checks, so the next click is
                                                // accepted only then.
                                                busy = false;
                                                mark_ord = -1;
                                                isAnimated = false;
                                            }
                                            else
                                            {
                                                // No route was found, so the forbidden sign flashes
                                                // on the clicked cell and the mark stays on the
                                                // ball.
                                                Interdit(ord);
                                            }
                                        }
                                    }
                                    e.Handled = true;
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            // Runs for every left click that reaches the handler, even while busy or off the
            // board, so an empty board is refilled at once.
            if (HasBalls() == false)
            {
                await PutBalls();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Shows the forbidden sign on a cell for GetDelay() milliseconds. Any earlier sign is
        /// removed first, because WPF throws when a shape that already has a parent is added again.
        /// </summary>
        private void Interdit(int ord)
        {
            try
            {
                myCanvas.Children.Remove(forbidden);
            }
            catch { }
            forbidden.Height = _dx_tile;
            forbidden.Width = _dx_tile;
            // The name "Board9A" lets a click on the sign pass the name filter in
            // Target_MouseLeftButtonDown, so the cell under it stays clickable.
            forbidden.Name = "Board9A";
            forbidden.Fill = forbiddenBrush;
            PlaceBall(forbidden, ord, 1);
            myCanvas.Children.Add(forbidden);
            // A one-shot timer: with period Timeout.Infinite, RemForbid runs once, on a
            // thread-pool thread.
            forbidTimer = new System.Threading.Timer(RemForbid, null, GetDelay(), Timeout.Infinite);
        }

        /// <summary>
        /// Runs on a thread-pool thread, where touching the canvas throws. The catch then queues
        /// Hide_Interdit on the UI thread through the Dispatcher. The timer is stopped and disposed
        /// either way.
        /// </summary>
        private void RemForbid(object i)
        {
            try
            {
                myCanvas.Children.Remove(forbidden);
            }
            catch
            {
                this.Dispatcher.BeginInvoke(new clear_Interdit(Hide_Interdit));
            }
            forbidTimer.Change(-1, -1);
            forbidTimer.Dispose();
        }
        private void Hide_Interdit()
        {
            myCanvas.Children.Remove(forbidden);
        }
        /// <summary>
        /// Scans the board cells in order and returns true at the first non-empty one.
        /// </summary>
        private bool HasBalls()
        {
            int count;
            count = _x_tiles * _y_tiles;
            for (int i = 0; i < count; i++)
            {
                if (GetField(i) != EMPTY)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Turns the click point into a board ordinal. The board offset is subtracted (10 by 50 on
        /// mobile, 10 by 10 otherwise), each coordinate is divided by the tile size and truncated,
        /// and the row is scaled by GameSettings.size. On desktop with a 40 tile, a click at (95,
        /// 130) gives (2, 3) and ordinal 3 * 9 + 2 = 29 on a 9-wide board. Returns -1 if reading
        /// the position throws.
        /// </summary>
        private int GetballPos(MouseButtonEventArgs e)
        {
            int ordX;
            int ordY;
            int left = 0;
            int top = 0;
            double ax = 0;
            double ay = 0;
            if(GameSettings.IsMobile)
            {
                left = 10;
                top = 50;
            }
            else
            {
                left = 10;
                top = 10;
            }
            try
            {
                var position = e.GetPosition(myGame);
                ax = position.X - left;
                ay = position.Y - top;
                ordX = (int)(ax / _dx_tile);  // 0 .. X_tiles() - 1
                ordY = (int)(ay / _dx_tile);  // 0 .. Y_tiles() - 1
                return ordY * GameSettings.size + ordX;  // Ordinal number of ball position = 0 .. X_tile()*Y_tiles()-1
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Resets the board and history, adds every slot rectangle to the canvas, then restores a
        /// saved game or starts a new one. changeSize reuses the existing rectangles. With restore
        /// set, NewGame runs when NewLoadedGame returns nonzero. Init ends by centring the cursor
        /// and arming two one-shot timers: the splash hide after one second and a resize after 200
        /// ms.
        /// </summary>
        void Init(bool changeSize, bool restore)
        {
            for (int i = 0; i < MAXHISTORY; i++) History[i] = 0;
            HistPos = 0;
            // The brushes are built from the chosen tile set before any cell is drawn.
            CreateBrush(GameSettings.tileSet);
            for (int i = 0; i < MAXRECT; i++)
            {
                if (changeSize == false)
                    myBoard[i] = new System.Windows.Shapes.Rectangle();
                // Only board cells are cleared; for slots past the board, y is at least Y_tiles
                // and SetField returns without writing.
                SetField(i % _x_tiles, i / _x_tiles, 0);
                myPos[i] = -1;
                myBoard[i].Width = _dx_tile;
                myBoard[i].Height = _dx_tile;
                myBoard[i].Name = "Ball";
                // The rectangle is removed first when resizing because WPF throws when an element
                // that already has a parent is added again.
                if (changeSize == true) myCanvas.Children.Remove(myBoard[i]);
                myCanvas.Children.Add(myBoard[i]);
            }
            error_code = 0;

            if (restore == true)
            {
                if (NewLoadedGame() != 0)
                {
                    NewGame();
                }
            }
            else
            {
                NewGame();
            }

            // The cursor starts in the middle cell, for example (4, 4) on a 9 by 9 board.
            myDisCurs.X = _x_tiles / 2;
            myDisCurs.Y = _y_tiles / 2;
            SetTitle(GameSettings.language);
            splashTimer = new System.Threading.Timer(HideSplash, null, 1000, Timeout.Infinite);
            focusTimer = new System.Threading.Timer(ResizeW, null, 200, Timeout.Infinite);
        }

        /// <summary>
        /// Takes the tile size from the shorter canvas side less 40, with integer division, so the
        /// board stays square. A 700-high landscape canvas on size 9 gives (700 - 40) / 9 = 73.
        /// Sizes other than 9 and 12 keep the current tile size. Runs once on a thread-pool thread;
        /// if Draw_board throws there, the redraw is queued on the UI thread.
        /// </summary>
        private void ResizeW(object i)
        {
            if (myCanvas.ActualWidth > myCanvas.ActualHeight)
            {
                //resize to square board
                switch (GameSettings.size)
                {
                    case 9:
                        _dx_tile = (int)(myCanvas.ActualHeight - 40) / 9;
                        break;
                    case 12:
                        _dx_tile = (int)(myCanvas.ActualHeight - 40) / 12;
                        break;
                }
            }
            else
            {
                switch (GameSettings.size)
                {
                    case 9:
                        _dx_tile = (int)(myCanvas.ActualWidth - 40) / 9;
                        break;
                    case 12:
                        _dx_tile = (int)(myCanvas.ActualWidth - 40) / 12;
                        break;
                }
            }

            try
            {
                Draw_board();
            }
            catch
            {
                this.Dispatcher.BeginInvoke(new resize(Resize_Window));
            }

            focusTimer.Change(-1, -1);
            focusTimer.Dispose();
        }

        /// <summary>
        /// UI-thread target that ResizeW queues when drawing from the timer thread fails.
        /// </summary>
        private void Resize_Window()
        {
            Draw_board();
        }
        /// <summary>
        /// Clears PauseTimer before touching the splash, so the flag is cleared even when hiding
        /// fails. Setting Visibility from the timer thread throws, and a fade-out is queued on the
        /// Dispatcher instead.
        /// </summary>
        private void HideSplash(object i)
        {
            //Hide Splash on MainWindow
            PauseTimer = false;
            try
            {
                splash.Visibility = Visibility.Collapsed;
            }
            catch
            {
                this.Dispatcher.BeginInvoke(new splashDelegate(SplashAnim));
            }
            splashTimer.Change(-1, -1);
            splashTimer.Dispose();
        }

        /// <summary>
        /// Fades the splash opacity from 1 to 0 over 500 ms. SplashEnded then collapses it, since
        /// an element at zero opacity still takes clicks in WPF.
        /// </summary>
        private void SplashAnim()
        {
            //do a storyboard fadeout on splash panel
            Storyboard story = new Storyboard();
            DoubleAnimationUsingKeyFrames fadeoutanim = new DoubleAnimationUsingKeyFrames();
            EasingDoubleKeyFrame ka1 = new EasingDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0)),
                Value = 1
            };
            EasingDoubleKeyFrame ka2 = new EasingDoubleKeyFrame()
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(500)),
                Value = 0
            };
            fadeoutanim.KeyFrames.Add(ka1);
            fadeoutanim.KeyFrames.Add(ka2);
            story.Children.Add(fadeoutanim);
            story.Completed += SplashEnded;
            Storyboard.SetTarget(fadeoutanim, splash);
            Storyboard.SetTargetProperty(fadeoutanim, new PropertyPath("Opacity"));
            story.Begin();
        }

        private void SplashEnded(object sender, EventArgs e)
        {
            splash.Visibility = Visibility.Collapsed;
        }

        int X_tiles() => _x_tiles;
        int Y_tiles() => _y_tiles;


        /// <summary>
        /// Has no bounds check, unlike the (x, y) overload; Ord must index the field array.
        /// </summary>
        private int GetField(int Ord)
        {
            return field[Ord].Tile;     // 0..X_tiles() * Y_tiles()
        }

        private int GetMark(int Ord)
        {
            return field[Ord].Marker;     // 0..X_tiles() * Y_tiles()
        }

        /// <summary>
        /// Any coordinate off the board reads as EMPTY, including the ring just outside it, so edge
        /// neighbour checks need no bounds test of their own. For example, GetMark(-1, 3) and
        /// GetMark(X_tiles(), 0) both return EMPTY.
        /// </summary>
        private int GetMark(int x, int y) // Get field at position (x,y)
        {
            if (x == X_tiles() || x == -1)
                return EMPTY;
            if (y == Y_tiles() || y == -1)
                return EMPTY;
            if (x < -1 || x > X_tiles() || y < -1 || y > Y_tiles())
                return EMPTY;
            return field[y * X_tiles() + x].Marker;
        }

        /// <summary>
        /// Writes at or past the right or bottom edge are ignored; x and y are expected to be
        /// non-negative.
        /// </summary>
        private void SetMark(int x, int y, int value)   // Set mark in position (x,y)
        {
            if (x >= X_tiles() || y >= Y_tiles())
                return;
            field[y * X_tiles() + x].Marker = value;
        }

        /// <summary>
        /// Has no bounds check; Ord must index a board cell.
        /// </summary>
        private void SetMark(int Ord, int value)   // Set mark in position Ord
        {
            field[Ord].Marker = value;
        }

        private void SetField(int x, int y, int value) // Set field at position (x,y)
        {
            if (x >= X_tiles() || y >= Y_tiles())
                return;
            field[y * X_tiles() + x].Tile = value;
        }

        /// <summary>
        /// Like GetMark(x, y), this returns EMPTY for any cell off the board, so neighbour reads at
        /// the edges are valid.
        /// </summary>
        private int GetField(int x, int y)  // Get field at position (x,y)
        {
            if (x == X_tiles() || x == -1)
                return EMPTY;
            if (y == Y_tiles() || y == -1)
                return EMPTY;
            if (x < -1 || x > X_tiles() || y < -1 || y > Y_tiles())
                return EMPTY;
            return field[y * X_tiles() + x].Tile;
        }
        private void UpdateField(int x, int y)
        {
            // Uses GameSettings.size as the row width, while GetField and SetField use _x_tiles. The
            // two must be equal for the same cell to be addressed.
            int ord = y * GameSettings.size + x;
            UpdateFieldScale(ord, 1);
        }

        /// <summary>
        /// Breadth-first search from the start (ax, ay) to the target (bx, by) over empty cells in
        /// four directions. The click handler passes the clicked cell as b and the marked ball as
        /// a. Each reached cell records the direction index it was entered by, and the target is
        /// then walked back through those directions into MoveWaypoints. Returns false when the
        /// frontier empties before the target is reached, leaving MoveWaypoints and animmax
        /// untouched.
        /// </summary>
        private bool FindPath(int bx, int by, int ax, int ay)
        {
            int[] DirX = new int[4] { 1, -1, 0, 0 };
            int[] DirY = new int[4] { 0, 0, 1, -1 };
            int[] pole = new int[_y_tiles * _x_tiles];
            Waypoints[,] queue;
            int[] count = new int[2];
            int cq, nq;
            bool found;

            for (int y = 0; y < _y_tiles; y++)
            {
                for (int x = 0; x < _x_tiles; x++)
                {
                    // Every ball blocks, including the moving one, whose cell is overwritten with
                    // GO_A below.
                    pole[y * _x_tiles + x] = (GetField(x, y) == EMPTY) ? GO_EMPTY : GO_BALL;
                }
            }

            // The two rows of queue hold the current and the next frontier; cq and nq swap after
            // each round.
            queue = new Waypoints[2, _y_tiles * _x_tiles];

            cq = 0; nq = 1;

            queue[cq, 0].x = ax;
            queue[cq, 0].y = ay;
            count[cq] = 1;
            pole[ay * _x_tiles + ax] = GO_A;
            pole[by * _x_tiles + bx] = GO_B;
            found = false;
            do
            {
                int i, j;

                count[nq] = 0;
                // Directions form the outer loop, so within a round cells are queued direction by
                // direction. The break leaves only the inner loop, and later directions may reach
                // the target again in the same round. Each value written there still points back
                // to a cell of the current frontier, so the path stays shortest.
                for (i = 0; i < 4; i++)
                {
                    for (j = 0; j < count[cq]; j++)
                    {
                        int kx = queue[cq, j].x + DirX[i];
                        int ky = queue[cq, j].y + DirY[i];
                        if (kx >= 0 && kx < _x_tiles && ky >= 0 && ky < _y_tiles)
                        {
                            // The target is accepted even though it holds GO_B rather than
                            // GO_EMPTY. A cell that already holds a direction is not queued again.
                            if (pole[ky * _x_tiles + kx] == GO_EMPTY || (kx == bx && ky == by))
                            {
                                pole[ky * _x_tiles + kx] = i;
                                queue[nq, count[nq]].x = kx;
                                queue[nq, count[nq]].y = ky;
                                count[nq]++;
                            }
                            if (kx == bx && ky == by)
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                }
                // Swaps the rows so the queue just filled becomes current. The loop stops once the
                // target is found or when a round reached no new cell.
                nq ^= 1; cq = nq ^ 1;
            } while (found == false && count[cq] != 0);
            if (found)
            {
                int r;

                animmax = 0;
                int ix = bx;
                int iy = by;
                // Follows the stored directions back from the target until the start cell, which
                // still holds GO_A. On an open row from (0,0) to (2,0), cells (1,0) and (2,0) both
                // hold direction 0, giving waypoints (2,0) and (1,0), with (0,0) stored at index
                // animmax = 2.
                while ((r = pole[iy * _x_tiles + ix]) != GO_A)
                {
                    MoveWaypoints[animmax].x = ix;
                    MoveWaypoints[animmax].y = iy;
                    animmax++;
                    ix -= DirX[r];
                    iy -= DirY[r];
                }
                MoveWaypoints[animmax].x = ix;
                MoveWaypoints[animmax].y = iy;
            }
            return (found);
        }
    }
}
