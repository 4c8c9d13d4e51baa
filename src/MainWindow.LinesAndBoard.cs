/*
 * Finds and clears lines of five or more same-colored balls, scores them, and lays out and redraws
 * the WPF board. Del5Balls marks the cells of each line with SetMark, blinks and shrinks them in
 * timed async steps, then empties them through SetField and history entries before crediting the
 * score through Set_score. PageLoaded loads the persisted settings and initializes the game, and
 * only then subscribes Canvas_SizeChanged, which derives the tile size from the canvas and calls
 * Draw_board. Draw_board rebuilds one Rectangle per occupied cell and per next-ball slot from
 * index 144 on, positions them with PlaceBall, and places the keyboard cursor with PlaceCurs.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using AlignCS.Properties;

namespace AlignCS
{
	public partial class MainWindow
	{
		/// <summary>
		/// Scans rows, columns and both diagonals for runs of at least N equal non-empty cells,
		/// marks them with 0xF9, animates and removes them, and leaves the number of removed cells
		/// in deletedBalls; callers must await it, because the board changes only after the
		/// animation delays.
		/// </summary>
		private async Task Del5Balls()
		{
			int i;
			// Minimum run length; it also bounds which diagonals are scanned, since shorter
			// diagonals cannot hold a run.
			int N = 5;

			// Marks are cleared only once here, so in mode 4 marks from every joker color
			// accumulate, and a cell in both a row and a diagonal run is still counted once.
			ClearMark();

			// In game mode 4 JOKER cells match any color: the board is copied once per candidate
			// color with each joker replaced by that color, and every copy is scanned.
			if (GameSettings.gameMode == 4)
			{
				// Row-major scratch copy: cell (x, y) sits at x + y*_x_tiles, the same layout the
				// GetField(i) index uses.
				int[] SField = new int[(_x_tiles)*(_y_tiles)];

				// Covers TileColor[0] through TileColor[NUMCOLOR - 2]; each pass rebuilds SField
				// from the real board, so a joker takes only one color per pass.
				for (int color = 0; color < NUMCOLOR - 1; ++color)
				{
					for (i = 0; i < (_x_tiles)*(_y_tiles); ++i)
					{
						var t = GetField(i);
						if (t == JOKER)
						{
							t = TileColor[color];
						}
						SField[i] = t;

					}

					for (int y = 0; y < _y_tiles; ++y)
					{
						// The starting value of N0 does not matter: col0 starts EMPTY, so the
						// first non-empty cell always goes to the else branch and resets N0 to 1.
						int N0 = 1;
						int col0 = EMPTY;
						var x = 0;
						for (; x < _x_tiles; ++x)
						{
							var col = SField[x + y*(_x_tiles)];
							if (col == col0)
							{
								if (col0 != EMPTY)
								{
									++N0;
									// On the fifth equal cell all five are marked back along the
									// row; a sixth or later cell only marks itself, because the
									// earlier ones are already marked. A run of 6 gives 6 marks.
									if (N0 >= N)
									{
										if (N0 == N)
										{
											for (i = 0; i < N; ++i)
											{
												SetMark(x - i, y, 0xf9);
											}
										}
										else
										{
											SetMark(x, y, 0xF9);
										}
									}
								}
							}
							else
							{
								col0 = col;
								N0 = 1;
							}
						}
					}

					// Same run detection down each column, marking upward with y - i.
					for (var x = 0; x < _x_tiles; ++x)
					{
						int N0 = 0;
						int col0 = EMPTY;
						for (int y = 0; y < _y_tiles; ++y)
						{
							var col = SField[x + y*(_x_tiles)];
							if (col == col0)
							{
								if (col0 != EMPTY)
								{
									++N0;
									if (N0 >= N)
									{
										if (N0 == N)
										{
											for (i = 0; i < N; ++i)
											{
												SetMark(x, y - i, 0xf9);
											}
										}
										else
										{
											SetMark(x, y, 0xF9);
										}
									}
								}
							}
							else
							{
								col0 = col;
								N0 = 1;
							}
						}
					}

					// Anti-diagonals run down-left (x decreases, y increases). Starting points
					// climb the right column from row _y_tiles - N to row 0, then move left along
					// the top row down to column N - 1, so each scanned diagonal has at least N
					// cells; on a 9x9 board the first runs (8,4) to (4,8).
					int col1 = (_x_tiles) - 1;
					int row1 = (_y_tiles) - N;
					while (col1 >= N - 1)
					{
						int N0 = 0;
						int col0 = EMPTY;
						int x = col1;
						int y = row1;
						while (x >= 0 && y < _y_tiles)
						{
							var col = SField[x + y*(_x_tiles)];
							if (col == col0)
							{
								if (col0 != EMPTY)
								{
									++N0;
									if (N0 >= N)
									{
										if (N0 == N)
										{
											for (i = 0; i < N; ++i)
											{
												// Marks back along the diagonal toward the starting
												// point, which lies up and to the right.
												SetMark(x + i, y - i, 0xF9);
											}
										}
										else
										{
											SetMark(x, y, 0xF9);
										}
									}
								}
							}
							else
							{
								col0 = col;
								N0 = 1;
							}
							--x;
							++y;
						}
						// Moves the start up the right column first; once row 0 is reached, it
						// moves left along the top row.
						if (row1 > 0)
						{
							--row1;
						}
						else
						{
							--col1;
						}
					}

					// Main diagonals run down-right. Starts go from row _y_tiles - N up the left
					// column to row 0, then right along the top row up to column _x_tiles - N.
					col1 = 0;
					row1 = (_y_tiles) - N;
					while (col1 <= (_x_tiles) - N)
					{
						int N0 = 0;
						int col0 = EMPTY;
						int x = col1;
						int y = row1;
						while (x < _x_tiles && y < _y_tiles)
						{
							var col = SField[x + y*(_x_tiles)];
							if (col == col0)
							{
								if (col0 != EMPTY)
								{
									++N0;
									if (N0 >= N)
									{
										if (N0 == N)
										{
											for (i = 0; i < N; ++i)
											{
												SetMark(x - i, y - i, 0xf9);
											}
										}
										else
										{
											SetMark(x, y, 0xf9);
										}
									}
								}
							}
							else
							{
								col0 = col;
								N0 = 1;
							}
							++x;
							++y;
						}
						if (row1 > 0)
						{
							--row1;
						}
						else
						{
							++col1;
						}
					}
				}
			}
			else
			{
				// Without jokers the live board is scanned directly with GetField; the four scans
				// match the mode 4 ones, except that the current cell is marked before the four
				// behind it.
				for (int y = 0; y < _y_tiles; ++y)
				{
					int N0 = 1;
					int col0 = EMPTY;
					var x = 0;
					for (; x < _x_tiles; ++x)
					{
						var col = GetField(x, y);
						if (col == col0)
						{
							if (col0 != EMPTY)
							{
								++N0;
								if (N0 >= N)
								{
									if (N0 == N)
									{
										SetMark(x,  y, 0xF9);
										for (i = 1; i < N; ++i)
										{
											SetMark(x - i, y, 0xF9);
										}
									}
									else
									{
										SetMark(x, y, 0xF9);
									}
								}
							}
						}
						else
						{
							col0 = col;
							N0 = 1;
						}
					}
				}

				for (var x = 0; x < _x_tiles; ++x)
				{
					int N0 = 0;
					int col0 = EMPTY;
					for (int y = 0; y < _y_tiles; ++y)
					{
						var col = GetField(x, y);
						if (col == col0)
						{
							if (col0 != EMPTY)
							{
								++N0;
								if (N0 >= N)
								{
									if (N0 == N)
									{
										SetMark(x, y, 0xf9);
										for (i = 1; i < N; ++i)
										{
											SetMark(x, y - i, 0xF9);
										}
									}
									else
									{
										SetMark(x, y, 0xF9);
									}
								}
							}
						}
						else
						{
							col0 = col;
							N0 = 1;
						}
					}
				}

				int col1 = (_x_tiles) - 1;
				int row1 = (_y_tiles) - N;
				while (col1 >= N - 1)
				{
					int N0 = 0;
					int col0 = EMPTY;
					int x = col1;
					int y = row1;
					while (x >= 0 && y < _y_tiles)
					{
						var col = GetField(x,  y);
						if (col == col0)
						{
							if (col0 != EMPTY)
							{
								++N0;
								if (N0 >= N)
								{
									if (N0 == N)
									{
										SetMark(x, y, 0xf9);
										for (i = 1; i < N; ++i)
										{
											SetMark(x + i, y - i, 0xF9);
										}
									}
									else
									{
										SetMark(x, y, 0xF9);
									}
								}
							}
						}
						else
						{
							col0 = col;
							N0 = 1;
						}
						--x;
						++y;
					}
					if (row1 > 0)
					{
						--row1;
					}
					else
					{
						--col1;
					}
				}

				col1 = 0;
				row1 = (_y_tiles) - N;
				while (col1 <= (_x_tiles) - N)
				{
					int N0 = 0;
					int col0 = EMPTY;
					int x = col1;
					int y = row1;
					while (x < _x_tiles && y < _y_tiles)
					{
						var col = GetField(x, y);
						if (col == col0)
						{
							if (col0 != EMPTY)
							{
								++N0;
								if (N0 >= N)
								{
									if (N0 == N)
									{
										SetMark(x, y, 0xf9);
										for (i = 1; i < N; ++i)
										{
											SetMark(x - i, y - i, 0xF9);
										}
									}
									else
									{
										SetMark(x, y, 0xF9);
									}
								}
							}
						}
						else
						{
							col0 = col;
							N0 = 1;
						}
						++x;
						++y;
					}
					if (row1 > 0)
					{
						--row1;
					}
					else
					{
						++col1;
					}
				}
			}

			// Counts every marked cell after all scans, so overlapping runs share cells instead of
			// adding them twice.
			int cellsCount = 0;

			for (int y = 0; y < _y_tiles; ++y)
			{
				for (int x = 0; x < _x_tiles; ++x)
				{
					if (GetMark(x, y) != 0)
					{
						++cellsCount;
					}
				}
			}
			// A score history entry is written only when at least five cells were marked.
			if (cellsCount >= 5)
			{
			  AddHist(HISTSCORE, cellsCount, 0, 0, 0, 0);
			}
			if (cellsCount > 0)
			{
				for (int y = 0; y < _y_tiles; ++y)
				{
					for (int x = 0; x < _x_tiles; ++x)
					{
						// Blinks each marked ball's opacity 0, 1, 0, 1 at 0, delay/10, delay/3 and
						// delay/2 ms; at speed 3 (delay 300) that is 0, 30, 100 and 150 ms.
						if (GetMark(x, y) == 0xf9)
						{
							var s = new Storyboard();

							var anim = new DoubleAnimationUsingKeyFrames();

							var keyFrame1 = new EasingDoubleKeyFrame
							{
								Value = 0,
								KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0))
							};

							var keyFrame2 = new EasingDoubleKeyFrame()
							{
								Value = 1,
								KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(GetDelay()/10))
							};


							var keyFrame3 = new EasingDoubleKeyFrame()
							{
								Value = 0,
								KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(GetDelay()/3))
							};


							var keyFrame4 = new EasingDoubleKeyFrame()
							{
								Value = 1,
								KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(GetDelay()/2))
							};

							anim.KeyFrames.Add(keyFrame1);
							anim.KeyFrames.Add(keyFrame2);
							anim.KeyFrames.Add(keyFrame3);
							anim.KeyFrames.Add(keyFrame4);

							s.Children.Add(anim);
							Storyboard.SetTarget(anim, myBoard[x + y*_x_tiles]);
							Storyboard.SetTargetProperty(anim, new PropertyPath(OpacityProperty));
							s.Begin();
						}
					}
					// Waits 50 ms after each row, so the blink starts row by row from top to
					// bottom.
					await Task.Delay(50);
				}

				double scale = 1.0;

				// Runs eight steps 20 ms apart: steps 0 to 6 scale the marked balls down from 1 to
				// 0.3, and step 7 removes them.
				for (var j = 0; j < 8; ++j)
				{
					for (int y = 0; y < _y_tiles; ++y)
					{
						for (int x = 0; x < _x_tiles; ++x)
						{
							if (GetMark(x, y) == 0xf9)
							{
								// On removal each cell first gets a history entry with its old
								// color and position, then is emptied, unmarked and redrawn.
								if (j == 7)
								{
									AddHist(this.HISTMOVE, GetField(x, y), x, y, this.HISTDEL, 0);
									SetField(x, y, this.EMPTY);
									SetMark(x, y, 0);
									this.UpdateField(x, y);
								}
								else
								{
									switch (j)
									{
										case 0:
											scale = 1;
											break;
										case 1:
											scale = .8;
											break;
										case 2:
											scale = .7;
											break;
										case 3:
											scale = .6;
											break;
										case 4:
											scale = .5;
											break;
										case 5:
											scale = .4;
											break;
										case 6:
											scale = .3;
											break;
										case 7:
											scale = .2;
											break;
									}
									UpdateFieldScale(x + y*_x_tiles, scale);
								}
							}
						}
					}
					await Task.Delay(20);
				}
			}

			// Scoring matches the history rule: at least five cells, worth (cellsCount - 4)*100,
			// so 5 cells give 100 and 9 cells give 500.
			if (cellsCount >= 5)
			{
				totalDeletedBalls += cellsCount;
				Set_score((cellsCount - 4)*100);
			}

			// Set even when nothing was removed, so a result of 0 means no line was found.
			this.deletedBalls = cellsCount;
		}

		/// <summary>
		/// Adds value to the running score, clamps it at zero, and rewrites the status text with
		/// localized string 52, filled with the removed-ball total and GetScore().
		/// </summary>
		private void Set_score(int value)
		{
			score += value;
			if (score < 0)
			{
				score = 0;
			}
			leftText.Text = string.Format(LinesNLS.GetString(52, LinesNLS.curLanguage), totalDeletedBalls, GetScore());
		}

		/// <summary>
		/// Maps speed 1 to 5 onto 78, 150, 300, 450 and 700 ms; any other speed leaves _delay
		/// unchanged and returns its previous value.
		/// </summary>
		private int GetDelay()
		{
			switch (GameSettings.speed)
			{
				case 5:
					_delay = 700;
					break;
				case 4:
					_delay = 450;
					break;
				case 3:
					_delay = 300;
					break;
				case 2:
					_delay = 150;
					break;
				case 1:
					_delay = 78;
					break;
			}

			return _delay;
		}

		/// <summary>
		/// Copies the persisted settings into GameSettings; a size or speed of 0, a game mode of 0
		/// or an empty language counts as unset and falls back to 9, 3, 1 or "EN".
		/// </summary>
		private void PageLoaded(object sender, RoutedEventArgs e)
		{
			// The board is square: one size value sets both _x_tiles and _y_tiles.
			if (Settings.Default.size == 0)
			{
				GameSettings.size = 9;
				_x_tiles = 9;
				_y_tiles = 9;
			}
			else
			{
				try
				{
					GameSettings.size = Settings.Default.size;
					_x_tiles = GameSettings.size;
					_y_tiles = GameSettings.size;
				}
				catch
				{
					throw new Exception("Failed to retry size setting " + e);
				}
			}

			if (Settings.Default.language == "")
			{
				GameSettings.language = "EN";
				LinesNLS.curLanguage = GameSettings.language;
			}
			else
			{
				try
				{
					GameSettings.language = Settings.Default.language;
					LinesNLS.curLanguage = GameSettings.language;
				}
				catch
				{
					throw new Exception("Failed to retry language setting " + e);
				}
			}

			if (Settings.Default.speed == 0)
			{
				GameSettings.speed = 3;
			}
			else
			{
				try
				{
					GameSettings.speed = Settings.Default.speed;
				}
				catch
				{
					throw new Exception("Failed to retry speed setting " + e);
				}
			}

			if (Settings.Default.gameMode == 0)
			{
				GameSettings.gameMode = 1;
			}
			else
			{
				try
				{
					GameSettings.gameMode = Settings.Default.gameMode;
				}
				catch
				{
					throw new Exception("Failed to retry gameMode setting " + e);
				}
			}

			try
			{
				GameSettings.tileSet = Settings.Default.tileSet;
			}
			catch
			{
				throw new Exception("Failed to retry tileSet setting " + e);
			}

			try
			{
				GameSettings.save = Settings.Default.save;
			}
			catch
			{
				throw new Exception("Failed to retry save setting " + e);
			}
			try
			{
				GameSettings.mouseKeyboard = Settings.Default.mouseKeyboard;
			}
			catch
			{
				throw new Exception("Failed to retry mouseKeyboard setting " + e);
			}

			// Init runs after all settings are copied, so it sees the loaded size and mode.
			Init(false, true);
			GameSettings.IsMobile = false;

			SetMessageLanguage(LinesNLS.curLanguage);
			// Color numbers run 1 to NUMCOLOR; Draw_board turns a value back into brush index
			// value - 1.
			for (var i = 0; i < NUMCOLOR; i++)
			{
				TileColor[i] = 1 + i;
			}
			// The board exists only from here on, so a resize can draw it.
			myCanvas.SizeChanged += Canvas_SizeChanged;
		}

		/// <summary>
		/// Tile size comes from the smaller canvas side minus a 40-pixel margin, using integer
		/// division; for a 1000x700 canvas on a 9 board that is (700 - 40)/9 = 73. Sizes other than
		/// 9 and 12 keep the old _dx_tile.
		/// </summary>
		private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (myCanvas.ActualWidth > myCanvas.ActualHeight)
			{
				switch (GameSettings.size)
				{
					case 9:
						_dx_tile = ((int)(myCanvas.ActualHeight - 40))/9;
						break;

					case 12:
						_dx_tile = ((int)(myCanvas.ActualHeight - 40))/12;
						break;
				}
			}
			else
			{
				switch (GameSettings.size)
				{
					case 9:
						_dx_tile = ((int)(myCanvas.ActualWidth - 40))/9;
						break;

					case 12:
						_dx_tile = ((int)(myCanvas.ActualWidth - 40))/12;
						break;
				}
			}

			Draw_board();
		}

		/// <summary>
		/// Rebuilds the whole canvas for the current _dx_tile: it sizes the background grid and the
		/// next-ball strip, then recreates the ball rectangles and the cursor.
		/// </summary>
		private void Draw_board()
		{
			// Clearing removes every ball and the cursor, so all of them must be added again
			// below.
			myCanvas.Children.Clear();

			if (GameSettings.size == 9)
			{
				Board9A.Height = _dx_tile*9;
				Board9A.Width = _dx_tile*9;
				if (GameSettings.IsMobile)
				{
					Board9A.Margin = new Thickness(10, 50, 0, 0);
				}
				else
				{
					Board9A.Margin = new Thickness(10, 10, 0, 0);
				}
				Board9A.VerticalAlignment = VerticalAlignment.Top;
				Board9A.HorizontalAlignment = HorizontalAlignment.Left;
				Board9A.Visibility = Visibility.Visible;

				Board12A.Visibility = Visibility.Hidden;

				// In landscape the next-ball strip is a column (one tile wide, seven tall) to the
				// right of the grid at dx*10 + 10; in portrait it is a row below the grid. The
				// same offsets appear in PlaceBall.
				if (myCanvas.ActualWidth > myCanvas.ActualHeight)
				{
					Board9B.Height = _dx_tile*7;
					Board9B.Width = _dx_tile;
					if (GameSettings.IsMobile)
					{
						Board9B.Margin = new Thickness(_dx_tile*10 + 50, 50, 0, 0);
					}
					else
					{
						Board9B.Margin = new Thickness(_dx_tile*10 + 10, 50, 0, 0);
					}
					Board9B.VerticalAlignment = VerticalAlignment.Top;
					Board9B.HorizontalAlignment = HorizontalAlignment.Left;
					Board9B.Visibility = Visibility.Visible;

					Board9C.Visibility = Visibility.Hidden;

					Board12C.Visibility = Visibility.Hidden;
					Board12B.Visibility = Visibility.Hidden;
				}
				else
				{
					Board9C.Height = _dx_tile;
					Board9C.Width = _dx_tile*7;
					if (GameSettings.IsMobile)
					{
						Board9C.Margin = new Thickness(50, _dx_tile*10 + 50, 0, 0);
					}
					else
					{
						Board9C.Margin = new Thickness(50, _dx_tile*10 + 10, 0, 0);
					}
					Board9C.VerticalAlignment = VerticalAlignment.Top;
					Board9C.HorizontalAlignment = HorizontalAlignment.Left;
					Board9C.Visibility = Visibility.Visible;

					Board9B.Visibility = Visibility.Hidden;
					Board12B.Visibility = Visibility.Hidden;
					Board12C.Visibility = Visibility.Hidden;
				}
			}
			else
			{
				Board12A.Height = _dx_tile*12;
				Board12A.Width = _dx_tile*12;
				if (GameSettings.IsMobile)
				{
					Board12A.Margin = new Thickness(10, 50, 0, 0);
				}
				else
				{
					Board12A.Margin = new Thickness(10, 10, 0, 0);
				}
				Board12A.VerticalAlignment = VerticalAlignment.Top;
				Board12A.HorizontalAlignment = HorizontalAlignment.Left;
				Board12A.Visibility = Visibility.Visible;

				Board9A.Visibility = Visibility.Hidden;

				if (myCanvas.ActualWidth > myCanvas.ActualHeight)
				{
					Board12B.Height = _dx_tile*7;
					Board12B.Width = _dx_tile;
					if (GameSettings.IsMobile)
					{
						Board12B.Margin = new Thickness(_dx_tile*13 + 50, 50, 0, 0);
					}
					else
					{
						Board12B.Margin = new Thickness(_dx_tile*13 + 10, 50, 0, 0);
					}
					Board12B.VerticalAlignment = VerticalAlignment.Top;
					Board12B.HorizontalAlignment = HorizontalAlignment.Left;
					Board12B.Visibility = Visibility.Visible;

					Board9B.Visibility = Visibility.Hidden;
					Board9C.Visibility = Visibility.Hidden;

					Board12C.Visibility = Visibility.Hidden;
				}
				else
				{
					Board12C.Height = _dx_tile;
					Board12C.Width = _dx_tile*7;
					if (GameSettings.IsMobile)
					{
						Board12C.Margin = new Thickness(50, _dx_tile*13 + 50, 0, 0);
					}
					else
					{
						Board12C.Margin = new Thickness(50, _dx_tile*13 + 10, 0, 0);
					}
					Board12C.VerticalAlignment = VerticalAlignment.Top;
					Board12C.HorizontalAlignment = HorizontalAlignment.Left;
					Board12C.Visibility = Visibility.Visible;

					Board9B.Visibility = Visibility.Hidden;
					Board9C.Visibility = Visibility.Hidden;
					Board12B.Visibility = Visibility.Hidden;
				}
			}

			// Only occupied cells get a fresh Rectangle filled with brush[color - 1]; empty cells
			// get no shape.
			for (int x = 0; x < GameSettings.size*GameSettings.size; ++x)
			{
				if (GetField(x) != EMPTY)
				{
					try
					{
						myCanvas.Children.Remove(myBoard[x]);
					}
					catch
					{
					}
					// The new rectangle replaces the old one in myBoard, which is what Del5Balls
					// later animates through myBoard[x + y*_x_tiles].
					myBoard[x] = new Rectangle
					{
						Height = _dx_tile,
						Width = _dx_tile,
						Name = "Ball",
						Fill = brush[GetField(x) - 1]
					};
					PlaceBall(myBoard[x], x, 1);
					myCanvas.Children.Add(myBoard[x]);
				}
			}

			// Next-ball slots start at index 144, past the largest 12x12 board, so they never
			// collide with cell indices.
			for (var p = 0; p < nbCount; ++p)
			{
				try
				{
					myCanvas.Children.Remove(myBoard[144 + p]);
				}
				catch
				{
				}

				if (NextBalls[p] != 0)
				{
					myBoard[144 + p] = new Rectangle
					{
						Height = _dx_tile,
						Width = _dx_tile,
						Name = "Nextball",
						Fill = brush[NextBalls[p] - 1]
					};
					PlaceBall(myBoard[144 + p], 144 + p, 1);
					myCanvas.Children.Add(myBoard[144 + p]);
					UpdateFieldScale(144 + p, 1);
				}
				else
				{
					// An empty slot keeps its existing rectangle and only resizes and re-adds it,
					// so one must already be stored at that index.
					myBoard[144 + p].Height = _dx_tile;
					myBoard[144 + p].Width = _dx_tile;
					PlaceBall(myBoard[144 + p], 144 + p, 1);
					myCanvas.Children.Add(myBoard[144 + p]);
					UpdateFieldScale(144 + p, 1);
				}
			}

			// Builds the cursor once, then restyles it on each redraw: the outline is an eighth of
			// a tile and the corners a sixth, so the cursor scales with the board.
			if (mouseKb == 1)
			{
				if (disCursRect == null)
				{
					// A new cursor is added and then removed right away, so it ends up on the
					// canvas only once, through the Add at the end.
					disCursRect = new Rectangle();
					myCanvas.Children.Add(disCursRect);
				}
				myCanvas.Children.Remove(disCursRect);

				// The outline brush cycles from yellow to red and back every 500 ms, without end;
				// it stays hidden unless keyboard control is on.
				var disCursBorder = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
				var disCursAnimation = new ColorAnimation
				{
					From = Colors.Yellow,
					To = Color.FromArgb(255, 255, 0, 0),
					Duration = new Duration(TimeSpan.FromMilliseconds(500)),
					AutoReverse = true,
					RepeatBehavior = RepeatBehavior.Forever
				};

				disCursBorder.BeginAnimation(SolidColorBrush.ColorProperty, disCursAnimation);
				disCursRect.Height = _dx_tile;
				disCursRect.Width = _dx_tile;
				disCursRect.Stroke = disCursBorder;
				disCursRect.StrokeThickness = _dx_tile/8.0;
				disCursRect.Visibility = Visibility.Hidden;
				disCursRect.RadiusX = _dx_tile/6.0;
				disCursRect.RadiusY = _dx_tile/6.0;
				disCursRect.Name = "DisCurs";

				if (GameSettings.mouseKeyboard)
				{
					disCursRect.Visibility = Visibility.Visible;
				}
			}
			// Because mouseKb is set to 1 here, every later redraw restyles the cursor, and the
			// next check passes whenever a cursor exists.
			mouseKb = 1;

			if (mouseKb != 0)
			{
				if (disCursRect != null)
				{
					// The cursor's cell comes from myDisCurs in row-major order, Y*_x_tiles + X.
					PlaceCurs(disCursRect, myDisCurs.Y*_x_tiles + myDisCurs.X, 1);
					myCanvas.Children.Add(disCursRect);
				}
			}
		}

		/// <summary>
		/// Converts a place index to canvas pixels and centers a rectangle scaled by scale inside
		/// that tile; board cells are row-major, and slots 144 to MAXRECT - 1 sit in the next-ball
		/// strip.
		/// </summary>
		private void PlaceBall(Rectangle r, int place, double scale)
		{
			int x = 0, y = 0;

			int offsetX, offsetY;

			if (GameSettings.IsMobile)
			{
				offsetX = 10;
				offsetY = 0;
			}
			else
			{
				offsetX = 10;
				offsetY = 10;
			}

			// An index between size*size and 143, such as 81 on a 9 board, fits neither branch and
			// lands on cell (0, 0) with the default offsets.
			if (place < GameSettings.size*GameSettings.size)
			{
				x = place%GameSettings.size;
				y = place/GameSettings.size;
			}
			else
			{
				// For strip slots x and y stay 0, so the whole position is in the offsets: in
				// landscape, slot k sits at 10 + dx*(size + 1) across and 50 + dx*k down.
				if ((place > 143) && (place < MAXRECT))
				{
					if (GameSettings.IsMobile)
					{
						offsetX = 50 + _dx_tile*(place - 144);
						offsetY = _dx_tile*(GameSettings.size + 1);
					}
					else
					{
						if (myCanvas.ActualWidth > myCanvas.ActualHeight)
						{
							offsetX = 10 + _dx_tile*(GameSettings.size + 1);
							offsetY = 50 + _dx_tile*(place - 144);
						}
						else
						{
							offsetX = 50 + _dx_tile*(place - 144);
							offsetY = 10 + _dx_tile*(GameSettings.size + 1);
						}
					}
				}
			}

			// Centers by adding half a tile and subtracting half the scaled size: with dx 73,
			// place 10 on a 9 board and scale 0.5, left is 73 + 10 + 36 - 18 = 101.
			Canvas.SetLeft(r, _dx_tile*x + offsetX + _dx_tile/2 - (int)(_dx_tile*scale/2));
			Canvas.SetTop(r, _dx_tile*y + offsetY + _dx_tile/2 - (int)(_dx_tile*scale/2));
			return;
		}

		/// <summary>
		/// Uses the same place-to-pixel math as PlaceBall, for the keyboard cursor.
		/// </summary>
		private void PlaceCurs(Rectangle p, int place, double scale)
		{
			int x = 0, y = 0;

			int offsetX, offsetY;

			if (GameSettings.IsMobile)
			{
				offsetX = 10;
				offsetY = 0;
			}
			else
			{
				offsetX = 10;
				offsetY = 10;
			}

			if (place < GameSettings.size*GameSettings.size)
			{
				x = place%GameSettings.size;
				y = place/GameSettings.size;
			}
			else
			{
				if ((place > 143) && (place < MAXRECT))
				{
					if (GameSettings.IsMobile)
					{
						offsetX = 50 + _dx_tile*(place - 144);
						offsetY = _dx_tile*(GameSettings.size + 1);
					}
					else
					{
						if (myCanvas.ActualWidth > myCanvas.ActualHeight)
						{
							offsetX = 10 + _dx_tile*(GameSettings.size + 1);
							offsetY = 50 + _dx_tile*(place - 144);
						}
						else
						{
							offsetX = 50 + _dx_tile*(place - 144);
							offsetY = 10 + _dx_tile*(GameSettings.size + 1);
						}
					}
				}
			}

			// A finished MoveCurs animation keeps holding Left and Top; drop it so the new place
			// shows.
			p.BeginAnimation(Canvas.LeftProperty, null);
			p.BeginAnimation(Canvas.TopProperty, null);
			Canvas.SetLeft(p, _dx_tile*x + offsetX + _dx_tile/2 - (int)(_dx_tile*scale/2));
			Canvas.SetTop(p, _dx_tile*y + offsetY + _dx_tile/2 - (int)(_dx_tile*scale/2));
			return;
		}
	}
}
