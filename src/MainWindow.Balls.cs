/*
 * Keeps the ball grid of a board game drawn on a WPF canvas: it tracks free cells, drops the
 * queued next balls onto the board according to the game mode, animates moves and a blinking
 * selection, records placements in a history buffer, and starts new or loaded games with a
 * one-second timer. Board cells are numbered x + y * width, and myBoard indices from 144 up hold
 * the preview row of next balls. GetFree fills freeList and freeCount, which the two color filters
 * and the random picks in PutBalls then read. PutBalls calls SetField before MoveBall because
 * MoveBall colors the new rectangle from the field, and it refills NextBalls at the end.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace AlignCS
{
    public partial class MainWindow
    {
        /// <summary>
        /// Called by the timer callback once per tick unless paused, so Starttime counts elapsed
        /// seconds rather than holding a start instant.
        /// </summary>
        private void UpdateStarttime()
        {
            Starttime++;
        }
        /// <summary>
        /// Returns the number of timer ticks counted since the last ClearStarttime, which is
        /// seconds of unpaused play.
        /// </summary>
        public int GetTimeForGame()
        {
            return Starttime;
        }
        private void ClearStarttime()
        {
            Starttime = 0;
        }

        /// <summary>
        /// Makes the rectangle at myBoard[pos] blink by fading its opacity from 1 to 0.2 and back,
        /// forever. It sets isAnimated so UpdateFieldScale can tell on its next call that the mark
        /// is already blinking. With anim false the method does nothing.
        /// </summary>
        private void Anim(int pos, bool anim)
        {
            if (anim == true)
            {

                DoubleAnimation OpacityAnimation = new DoubleAnimation();

                OpacityAnimation.From = 1;
                OpacityAnimation.To = 0.2;
                OpacityAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(GetDelay()));

                Storyboard story = new Storyboard();
                // The storyboard lasts one fade, and AutoReverse plays it backward, so a full
                // blink takes twice GetDelay(). With a delay of 200 ms, one dim-and-brighten cycle
                // is 400 ms.
                story.Duration = OpacityAnimation.Duration;
                story.AutoReverse = true;
                story.RepeatBehavior = RepeatBehavior.Forever;

                story.Children.Add(OpacityAnimation);
                Storyboard.SetTarget(OpacityAnimation, myBoard[pos]);
                Storyboard.SetTargetProperty(OpacityAnimation, new PropertyPath(Rectangle.OpacityProperty));
                story.Begin();
                isAnimated = true;
            }
        }

        /// <summary>
        /// Rebuilds and redraws the rectangle for one position. An ord below 144 is a board cell:
        /// it is rebuilt at _dx_tile * scale only when it holds a ball, and colored brush[col - 1],
        /// so color 1 uses brush 0. An ord of 144 or more is preview slot ord - 144, colored from
        /// NextBalls. After PlaceBall positions the rectangle, it is put on the canvas exactly
        /// once, and it is taken off again when the board cell is empty.
        /// </summary>
        void UpdateFieldScale(int ord, double scale)
        {
            int col = 0;

            if (ord < 144)
            {
                col = GetField(ord);
                if (col != EMPTY)
                {
                    try
                    {
                        // The old rectangle is taken off the canvas before myBoard[ord] is pointed
                        // at a new one, because once the reference is replaced nothing could
                        // remove the old rectangle. Any exception from the removal is ignored.
                        myCanvas.Children.Remove(myBoard[ord]);
                    }
                    catch { }
                    myBoard[ord] = new Rectangle
                    {
                        Height = _dx_tile * scale,
                        Width = _dx_tile * scale,
                        Name = "Ball",
                        Fill = brush[col - 1]
                    };

                    // For the marked cell, the first call starts the blink on the new rectangle. A
                    // later call while isAnimated is set clears the mark to -1 instead, so this
                    // redraw shows a still ball and ends the selection.
                    if (mark_ord == ord)
                    {
                        if (isAnimated == false)
                        {
                            Anim(ord, true);
                        }
                        else
                        {
                            isAnimated = false;
                            mark_ord = -1;
                        }
                    }
                    else
                    {
                        // Unmarked cells are taken off here; the shared code below adds them back
                        // after PlaceBall has set their position.
                        try
                        {
                            myCanvas.Children.Remove(myBoard[ord]);
                        }
                        catch { }
                    }
                }
            }
            else
            {
                try
                {
                    myCanvas.Children.Remove(myBoard[ord]);
                }
                catch { }
                // A NextBalls value of 0 means the slot has no ball. The existing rectangle is
                // then only resized and not rebuilt, so myBoard[ord] must already exist for that
                // slot.
                if (NextBalls[ord - 144] != 0)
                {
                    myBoard[ord] = new Rectangle
                    {
                        Height = _dx_tile,
                        Width = _dx_tile,
                        Name = "nextBall",
                        Fill = brush[NextBalls[ord - 144] - 1]
                    };
                }
                else
                {
                    myBoard[ord].Height = _dx_tile;
                    myBoard[ord].Width = _dx_tile;
                }

            }
            // PlaceBall is given the same scale used for the size. Removing the rectangle before
            // adding it keeps the Add from receiving an element the collection already holds.
            PlaceBall(myBoard[ord], ord, scale);
            try
            {
                myCanvas.Children.Remove(myBoard[ord]);
            }
            catch
            {
                ;
            }
            myCanvas.Children.Add(myBoard[ord]);
            // An empty board cell keeps its old rectangle in myBoard. Removing it right after the
            // Add leaves nothing drawn for that cell.
            if (ord < 144 && GetField(ord) == EMPTY)
            {
                try
                {
                    myCanvas.Children.Remove(myBoard[ord]);
                }
                catch { }

            }
        }


        /// <summary>
        /// Goes through every column i and row j. Each cell whose mark is not zero gets its mark
        /// set to 0 and is redrawn through UpdateField, so unmarked cells are not redrawn.
        /// </summary>
        private void ClearMark()
        {
            int i, j;
            for (i = 0; i < X_tiles(); i++)
            {
                for (j = 0; j < Y_tiles(); j++)
                {
                    if (GetMark(i, j) != 0)
                    {
                        SetMark(i, j, 0);
                        UpdateField(i, j);
                    }
                }
            }
        }

        /// <summary>
        /// Rescans all cells in index order and writes each empty cell index to the front of
        /// freeList. The count is both stored in freeCount and returned. For example, on a 3x3
        /// board where only cell 4 is filled, freeList starts with 0,1,2,3,5,6,7,8 and freeCount is
        /// 8. Entries past freeCount are left over from earlier scans. freeList must hold at least
        /// _x_tiles * _y_tiles entries.
        /// </summary>
        private int GetFree()
        {
            int currBall = 0;
            freeCount = 0;
            for (int i = 0; i < _y_tiles * _x_tiles; i++)
            {
                if (GetField(i) == EMPTY)
                {
                    freeList[currBall++] = i;
                    freeCount++;
                }
            }
            return freeCount;
        }

        /// <summary>
        /// Packs one move into link.cmove, turning both coordinate pairs into indices as x + y *
        /// _x_tiles, and stores link.imove at History[HistPos]. It returns 0 while the position can
        /// advance. Once HistPos reaches MAXHISTORY - 1 it stays there: the write returns 1, and
        /// every later entry overwrites that last slot.
        /// </summary>
        private int AddHist(int type, int color, int x1, int y1, int x2, int y2)
        {
            link.cmove.Operation = type;
            link.cmove.color = color;
            link.cmove.from = x1 + y1 * _x_tiles;
            link.cmove.ToIndex = x2 + y2 * _x_tiles;

            History[HistPos] = link.imove;
            if (HistPos < MAXHISTORY - 1)
                HistPos++;
            else
                return 1;

            return 0;
        }

        /// <summary>
        /// Narrows freeList[0..freeCount) into freeColorList, keeping each free cell that has a
        /// ball of the given color among its eight neighbours. GetFree must have run first. The
        /// checks go left, up-left, up, up-right, right, down-right, down, down-left, and continue
        /// stops at the first match, so no cell is listed twice. The count is returned and also
        /// kept in freeColorCount.
        /// </summary>
        private int GetFreeBesideColor(int color)
        {
            int i, j;
            int currBall;
            int pos;

            freeColorCount = 0;
            for (currBall = 0; currBall < freeCount; currBall++)
            {
                pos = freeList[currBall];
                // GetField takes column then row here. With width 9, pos 20 gives j = 2 and i = 2,
                // and the first test reads cell (1, 2).
                j = pos % X_tiles();
                i = pos / X_tiles();
                if (j > 0)
                {
                    if (GetField(j - 1, i) == color)
                    {
                        freeColorList[freeColorCount++] = pos;
                        continue;
                    }
                    if (i > 0 && GetField(j - 1, i - 1) == color)
                    {
                        freeColorList[freeColorCount++] = pos;
                        continue;
                    }
                }
                if (i > 0)
                {
                    if (GetField(j, i - 1) == color)
                    {
                        freeColorList[freeColorCount++] = pos;
                        continue;
                    }
                    if (j < X_tiles() && GetField(j + 1, i - 1) == color)
                    {
                        freeColorList[freeColorCount++] = pos;
                        continue;
                    }
                }
                if (j < X_tiles())
                {
                    if (GetField(j + 1, i) == color)
                    {
                        freeColorList[freeColorCount++] = pos;
                        continue;
                    }
                    if (i < Y_tiles() && GetField(j + 1, i + 1) == color)
                    {
                        freeColorList[freeColorCount++] = pos;
                        continue;
                    }
                }

                if (i < Y_tiles())
                {
                    if (GetField(j, i + 1) == color)
                    {
                        freeColorList[freeColorCount++] = pos;
                        continue;
                    }

                    if (j > 0 && GetField(j - 1, i + 1) == color)
                    {
                        freeColorList[freeColorCount++] = pos;
                    }
                }
            }

            return freeColorCount;
        }

        /// <summary>
        /// Keeps each free cell that would extend a same-colored pair into a line of three: the two
        /// cells next to it in one of the eight directions must both hold the color. With width 9,
        /// pos 22 gives j = 4 and i = 2; it is kept if (3, 2) and (2, 2) both hold the color. A
        /// free cell that sits between two matching balls does not qualify.
        /// </summary>
        private int GetFreeInlineColor(int color)
        {
            int i, j;
            int currBall;
            int pos;

            freeColorCount = 0;
            for (currBall = 0; currBall < freeCount; currBall++)
            {
                pos = freeList[currBall];
                j = pos % X_tiles();
                i = pos / X_tiles();
                // j > 1 keeps j - 2 at least 0. In the same way, i > 1 and the "- 1" limits below
                // keep the second cell away from the board edges.
                if (j > 1)
                {
                    if (GetField(j - 1, i) == color
                        && GetField(j - 2, i) == color
                        )
                    {
                        freeColorList[freeColorCount++] = pos;
                        continue;
                    }
                    if (i > 1
                        && GetField(j - 1, i - 1) == color
                        && GetField(j - 2, i - 2) == color
                        )
                    {
                        freeColorList[freeColorCount++] = pos;
                        continue;
                    }
                }
                if (i > 1)
                {
                    if (GetField(j, i - 1) == color
                        && GetField(j, i - 2) == color
                        )
                    {
                        freeColorList[freeColorCount++] = pos;
                        continue;
                    }
                    if (j < X_tiles() - 1
                        && GetField(j + 1, i - 1) == color
                        && GetField(j + 2, i - 2) == color
                        )
                    {
                        freeColorList[freeColorCount++] = pos;
                        continue;
                    }
                }
                if (j < X_tiles() - 1)
                {
                    if (GetField(j + 1, i) == color
                        && GetField(j + 2, i) == color
                        )
                    {
                        freeColorList[freeColorCount++] = pos;
                        continue;
                    }
                    if (i < Y_tiles() - 1
                        && GetField(j + 1, i + 1) == color
                        && GetField(j + 2, i + 2) == color
                        )
                    {
                        freeColorList[freeColorCount++] = pos;
                        continue;
                    }
                }

                if (i < Y_tiles() - 1)
                {
                    if (GetField(j, i + 1) == color
                        && GetField(j, i + 2) == color
                    )
                    {
                        freeColorList[freeColorCount++] = pos;
                        continue;
                    }

                    if (j > 1
                        && GetField(j - 1, i + 1) == color
                        && GetField(j - 2, i + 2) == color
                        )
                    {
                        freeColorList[freeColorCount++] = pos;
                    }
                }
            }

            return freeColorCount;
        }

        /// <summary>
        /// Drops nbCount preview balls onto the board. Modes 3 and 4 pick random free cells. Mode 2
        /// prefers cells beside a ball of the same color, and mode 1 prefers cells that extend a
        /// pair; both fall back to a random cell. Each placement sets the field, removes the
        /// preview rectangle, animates a new rectangle from the preview slot to the cell, and
        /// writes a history entry. After a pause of one animation time, new preview colors are
        /// drawn if GetField(144) reports EMPTY.
        /// </summary>
        private async Task PutBalls()
        {
            // Cleared first so that ballput ends true only when the placements leave at least one
            // free cell.
            ballput = false;
            Random rnd = new Random();

            Random rnd2 = new Random();

            switch (GameSettings.gameMode)
            {
                case 3:
                case 4:
                    // These modes use freeList and freeCount as left by the last GetFree or by
                    // NewGame. They keep the list current by removing each chosen cell themselves.
                    for (int i = 0; i < nbCount; i++)
                    {
                        // On a full board, Del5Balls is awaited so complete lines can be cleared,
                        // and the free list is rebuilt. If the board is still full, placement
                        // stops early.
                        if (freeCount < 1)
                        {
                            await Del5Balls();

                            GetFree();
                        }
                        if (freeCount < 1)
                        {

                            break;
                        }

                        // This is a swap-remove. rnd.Next gets the old count and returns an index
                        // from 0 to count - 1, the count drops by one, and the last live entry
                        // moves into the chosen slot. For example, freeList [3,7,8,12,15] with
                        // count 5 and pick 1 gives ball 7, count 4, and list [3,15,8,12].
                        int currBall = rnd.Next(freeCount--);
                        int ball = freeList[currBall];
                        freeList[currBall] = freeList[freeCount];
                        int x = ball % X_tiles();
                        int y = ball / X_tiles();

                        // The color must be in the field before MoveBall, which fills the new
                        // rectangle from GetField(ball).
                        SetField(x, y, NextBalls[i]);

                        myCanvas.Children.Remove(myBoard[144 + i]);
                        try
                        {
                            myCanvas.Children.Remove(myBoard[ball]);
                        }
                        catch {; }
                        // Moves the ball from preview slot i to its cell with easing. The old
                        // rectangle of the cell was removed just above, because MoveBall only
                        // adds.
                        MoveBall(GetPos(144 + i), GetPos(ball), ball, false);

                        // The source is given as column HISTDIST + i on row 0, so the stored from
                        // index is HISTDIST + i, which names preview slot i instead of a board
                        // cell.
                        AddHist(HISTMOVE, NextBalls[i], HISTDIST + i, 0, x, y);
                        // No immediate del check in this mode
                    }
                    if (freeCount >= 1)
                    {
                        ballput = true;
                    }
                    break;


                case 2:
                    // Unlike modes 3 and 4, this mode rebuilds the free list before it starts.
                    GetFree();

                    if (freeCount < 1)
                    {
                        await Del5Balls();

                        GetFree();
                    }

                    if (freeCount >= 1)
                    {

                        for (int i = 0; i < nbCount; i++)
                        {
                            // The color filter reads the current freeList. When it finds
                            // candidates, one is drawn at random from freeColorList using the same
                            // swap-remove as the random path.
                            if (GetFreeBesideColor(NextBalls[i]) > 0)
                            {

                                int currBall = rnd2.Next(freeColorCount--);
                                int ball = freeColorList[currBall];
                                freeColorList[currBall] = freeColorList[freeColorCount];

                                //recheck, a completly new set of free balls may be available
                                GetFree();

                                if (freeCount < 1)
                                {
                                    await Del5Balls();

                                    GetFree();
                                }

                                GetFree();

                                int x = ball % X_tiles();
                                int y = ball / X_tiles();

                                SetField(x, y, NextBalls[i]);
                                // Rebuilding after SetField drops the newly filled cell. The next
                                // ball's color filter and its random fallback then see only cells
                                // that are still empty.
                                GetFree();

                                myCanvas.Children.Remove(myBoard[144 + i]);
                                try
                                {
                                    myCanvas.Children.Remove(myBoard[ball]);
                                }
                                catch
                                {
                                    ;
                                }

                                MoveBall(
                                    GetPos(144 + i),
                                    GetPos(ball),
                                    ball,
                                    false
                                        );

                                AddHist(HISTMOVE, NextBalls[i], HISTDIST + i, 0, x, y);
                                // No immediate del check in this mode
                            }
                            else
                            {
                                // This fallback draws from freeList exactly like modes 3 and 4,
                                // and stops when no free cell is left.
                                if (freeCount < 1)
                                {

                                    break;
                                }

                                int currBall = rnd.Next(freeCount--);
                                int ball = freeList[currBall];
                                freeList[currBall] = freeList[freeCount];

                                int x = ball % X_tiles();
                                int y = ball / X_tiles();

                                SetField(x, y, NextBalls[i]);

                                myCanvas.Children.Remove(myBoard[144 + i]);
                                try
                                {
                                    myCanvas.Children.Remove(myBoard[ball]);
                                }
                                catch { ; }
                                MoveBall(GetPos(144 + i), GetPos(ball), ball, false);
                                AddHist(HISTMOVE, NextBalls[i], HISTDIST + i, 0, x, y);

                                // No immediate del check in this mode
                            }
                        }

                        // As in the other modes, ballput is set only when free cells remain after
                        // this round.
                        if (freeCount >= 1)
                        {
                            ballput = true;
                        }
                    }

                    break;

                   
                case 1:
                    
                    // This mode has the same flow as mode 2, but it prefers cells chosen by
                    // GetFreeInlineColor, which extend a same-colored pair.
                    GetFree();

                    if (freeCount < 1)
                    {
                        await Del5Balls();

                        GetFree();
                    }

                    if (freeCount >= 1)
                    {

                        for (int i = 0; i < nbCount; i++)
                        {
                                // Cells that would complete three in a row come first. When there
                                // are none, the else branch takes a random free cell.
                                if (GetFreeInlineColor(NextBalls[i]) > 0)
                                {

                                    int currBall = rnd2.Next(freeColorCount--);
                                    int ball = freeColorList[currBall];
                                    freeColorList[currBall] = freeColorList[freeColorCount];

                                //recheck, a completly new set of free balls may be available
                                GetFree();

                                if (freeCount < 1)
                                {
                                    await Del5Balls();

                                    GetFree();
                                }

                                GetFree();

                                int x = ball % X_tiles();
                                    int y = ball / X_tiles();

                                    SetField(x, y, NextBalls[i]);
                                    // The refreshed list leaves out the cell just filled, so the
                                    // next iteration does not pick it again.
                                    GetFree();

                                    myCanvas.Children.Remove(myBoard[144 + i]);
                                    try
                                    {
                                        myCanvas.Children.Remove(myBoard[ball]);
                                    }
                                    catch 
                                    { 
                                        ;
                                    }

                                    MoveBall(
                                        GetPos(144 + i),
                                        GetPos(ball),
                                        ball,
                                        false
                                            );

                                    AddHist(HISTMOVE, NextBalls[i], HISTDIST + i, 0, x, y);
                                    // No immediate del check in this mode
                                }
                                else
                                {
                                if (freeCount < 1)
                                {

                                    break;
                                }

                                // This is the random fallback, with the same swap-remove on
                                // freeList as the other modes.
                                int currBall = rnd.Next(freeCount--);
                                int ball = freeList[currBall];
                                freeList[currBall] = freeList[freeCount];

                                int x = ball % X_tiles();
                                    int y = ball / X_tiles();

                                    SetField(x, y, NextBalls[i]);

                                    myCanvas.Children.Remove(myBoard[144 + i]);
                                    try
                                    {
                                        myCanvas.Children.Remove(myBoard[ball]);
                                    }
                                    catch { ; }
                                    MoveBall(GetPos(144 + i), GetPos(ball), ball, false);
                                    AddHist(HISTMOVE, NextBalls[i], HISTDIST + i, 0, x, y);
                                    
                                    // No immediate del check in this mode
                                }
                        }
                        if (freeCount >= 1)
                        {
                            ballput = true;
                        }
                    }
       
                    break;
            }

            // Waits as long as one move animation so the balls land before the preview row is
            // redrawn.
            await Task.Delay(GetDelay());

            // Display row of next balls
            if (GetField(144) == EMPTY)
            {
                // Draws a new color for each preview slot and redraws it at full scale.
                for (int i = 0; i < nbCount; i++)
                {
                    if (GameSettings.gameMode != 4)
                    {
                        // Outside mode 4, rnd.Next(NUMCOLOR - 1) picks from
                        // TileColor[0..NUMCOLOR-2], so the last color only shows up in mode 4.
                        // With NUMCOLOR 7 and NewGame's fill, the colors are 1 to 6, or 1 to 7 in
                        // mode 4.
                        NextBalls[i] = TileColor[rnd.Next(NUMCOLOR - 1)];
                    }
                    else
                    {
                        NextBalls[i] = TileColor[rnd.Next(NUMCOLOR)];
                    }

                    UpdateFieldScale(144 + i, 1);
                }
            }
        }

        /// <summary>
        /// Turns a position into canvas coordinates. Board cells use GameSettings.size as the row
        /// width, with an offset of (10,10) on desktop or (10,0) on mobile. For preview slots 144
        /// to MAXRECT-1, x and y stay 0, so the result is just (dx, dy): a row under the board on
        /// mobile or in portrait, and a column to its right in landscape. Any other place returns
        /// the bare offset.
        /// </summary>
        private System.Windows.Point GetPos(int place)
        {
            int x = 0, y = 0;
            int dx, dy;

            if (GameSettings.IsMobile == true)
            {
                dx = 10;
                dy = 0;
            }
            else
            {
                dx = 10;
                dy = 10;
            }

            if (place < GameSettings.size* GameSettings.size)
            {
                // Example on desktop with GameSettings.size 9 and place 20: x 2 and y 2 give
                // (2 * tile + 10, 2 * tile + 10).
                x = place % GameSettings.size;
                y = place / GameSettings.size;
            }
            else
                if (place > 143 && place < MAXRECT)
            {
                if (GameSettings.IsMobile == true)
                {
                    // Placing the row at _dx_tile * (size + 1) leaves one empty tile of space
                    // below the board, and the slots begin 50 to the right and step by one tile
                    // each.
                    dx = 50 + _dx_tile * (place - 144);
                    dy = _dx_tile * (GameSettings.size + 1);
                }
                else if (myCanvas.ActualWidth > myCanvas.ActualHeight)
                {
                    // For example, with size 9, a tile of 40 and place 145, this gives dx = 10 +
                    // 40 * 10 = 410 and dy = 50 + 40 = 90.
                    dx = 10 + _dx_tile * (GameSettings.size + 1);
                    dy = 50 + _dx_tile * (place - 144);
                }
                else
                {
                    dx = 50 + _dx_tile * (place - 144);
                    dy = 10 + _dx_tile * (GameSettings.size + 1);
                }
            }
            return new Point { X = _dx_tile * x + dx, Y = _dx_tile * y + dy };
        }

        /// <summary>
        /// Replaces myBoard[Ordinal] with a new rectangle colored from GetField(Ordinal), adds it
        /// to the canvas, and animates Canvas.Left and Canvas.Top from fromHere to toThere over
        /// GetDelay() ms. The cell must already hold its color, because brush[GetField - 1] is read
        /// here. When noEasing is true, both axes move linearly.
        /// </summary>
        private void MoveBall(Point fromHere, Point toThere, int Ordinal, bool noEasing)
        {
            myBoard[Ordinal] = new Rectangle
            {
                Height = _dx_tile,
                Width = _dx_tile,
                Name = "Ball",
                Fill = brush[GetField(Ordinal) - 1]
            };

            DoubleAnimation XPositionAnimation = new DoubleAnimation();

            XPositionAnimation.From = fromHere.X;
            XPositionAnimation.To = toThere.X;
            XPositionAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(GetDelay()));


            // Both axes share one easing curve and one duration, so they progress together and the
            // ball travels in a straight line.
            SineEase ease = new SineEase();

            if (noEasing == false)
            {
                ease.EasingMode = EasingMode.EaseInOut;
                XPositionAnimation.EasingFunction = ease;
            }

            DoubleAnimation YPositionAnimation = new DoubleAnimation();

            YPositionAnimation.From = fromHere.Y;
            YPositionAnimation.To = toThere.Y;
            YPositionAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(GetDelay()));

            if (noEasing == false)
            {
                YPositionAnimation.EasingFunction = ease;
            }

            Storyboard story = new Storyboard();

            // The storyboard runs once. Because the default fill behavior holds the end value, the
            // rectangle stays at the target after the animation ends.
            story.Duration = XPositionAnimation.Duration;

            story.Children.Add(XPositionAnimation);
            story.Children.Add(YPositionAnimation);

            Storyboard.SetTarget(XPositionAnimation, myBoard[Ordinal]);
            Storyboard.SetTarget(YPositionAnimation, myBoard[Ordinal]);

            Storyboard.SetTargetProperty(XPositionAnimation, new PropertyPath(Canvas.LeftProperty));
            Storyboard.SetTargetProperty(YPositionAnimation, new PropertyPath(Canvas.TopProperty));

            myCanvas.Children.Add(myBoard[Ordinal]);

            story.Begin();
        }
        /// <summary>
        /// Glides disCursRect from one point to another with the same eased timing as ball moves.
        /// It does not rebuild or add the rectangle, so disCursRect must already be on the canvas.
        /// </summary>
        private void MoveCurs(Point fromHere, Point toThere)
        {
            
            DoubleAnimation XPositionAnimation = new DoubleAnimation();

            XPositionAnimation.From = fromHere.X;
            XPositionAnimation.To = toThere.X;
            XPositionAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(GetDelay()));

            SineEase ease = new SineEase();
            ease.EasingMode = EasingMode.EaseInOut;
            XPositionAnimation.EasingFunction = ease;


            DoubleAnimation YPositionAnimation = new DoubleAnimation();

            YPositionAnimation.From = fromHere.Y;
            YPositionAnimation.To = toThere.Y;
            YPositionAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(GetDelay()));
            YPositionAnimation.EasingFunction = ease;

            Storyboard story = new Storyboard();

            story.Duration = XPositionAnimation.Duration;

            story.Children.Add(XPositionAnimation);
            story.Children.Add(YPositionAnimation);

            Storyboard.SetTarget(XPositionAnimation, disCursRect);
            Storyboard.SetTarget(YPositionAnimation, disCursRect);

            Storyboard.SetTargetProperty(XPositionAnimation, new PropertyPath(Canvas.LeftProperty));
            Storyboard.SetTargetProperty(YPositionAnimation, new PropertyPath(Canvas.TopProperty));

            story.Begin();
        }

        /// <summary>
        /// Resets the score, marks and selection, and when GameSettings.save is set it loads a
        /// board from DEFLINE.LIN in the user's Personal folder. It returns the loader's nonzero
        /// code, or 2 when the board has no ball. Otherwise it clears markers, rebuilds the
        /// free-cell arrays, draws new preview colors, restarts the one-second timer and returns 0.
        /// No balls are placed here.
        /// </summary>
        private int NewLoadedGame()
        {


            ClearMark();

            totalDeletedBalls = 0;
            leftText.Text = ""; // score
            score = 0;

            mark_ord = -1;         // mark a selected ball    
            isAnimated = false;

            int x;
            int max_x = _x_tiles * _y_tiles;
            bool hasBall;

            // Load From File
            if (GameSettings.save == true)
            {

                // The path is built by plain string joining with a backslash separator.
                string filename = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\" + "DEFLINE.LIN";
                int error;
                error = LoadBoard(filename);
                if (error != 0)
                    return (error);
            }
            // Avoid Loading and Displaying an Empty and Meaningless Set
            max_x = _x_tiles * _y_tiles;
            // hasBall is set to true as soon as any tile holds a ball. If it stays false, the load
            // is rejected with 2.
            hasBall = false;
            // Looks at every cell. One ball anywhere is enough to accept the board.
            for (x = 0; x < max_x; x++)
            {

                if (field[x].Tile != EMPTY)
                {
                    hasBall = true;
                }
            }
            if (hasBall == false)
            {
                // The code is also stored in error_code for callers that read the field instead of
                // the return value.
                error_code = 2;
                return (2);
            }

            Set_score(0);

            // reset board
            max_x = _x_tiles * _y_tiles;
            // Only the markers are reset; the loaded tiles stay as they are.
            for (x = 0; x < max_x; x++)
            {
                field[x].Marker = 0;
            }


            // freeList is sized to the board before GetFree fills it. freeColorList gets the same
            // size so the color filters can list every free cell.
            freeList = new int[max_x];
            GetFree();
            freeColorList = new int[_x_tiles * _y_tiles];

            freeCount = max_x;
            MoveWaypoints = new Waypoints[_x_tiles * _y_tiles];

            System.Random rnd = new Random();

            for (int i = 0; i < nbCount; i++)
            {

                if (GameSettings.gameMode != 4)
                {
                    NextBalls[i] = TileColor[rnd.Next(NUMCOLOR - 1)];
                }
                else
                {
                    NextBalls[i] = TileColor[rnd.Next(NUMCOLOR)];
                }
            }
            if (gameTimer != null)
            {
                // The old timer is disposed so that only one timer advances Starttime. Any
                // exception from Dispose is ignored.
                try { gameTimer.Dispose(); }
                catch { ;}
            }
            // The timer first fires at once and then every 1000 ms. leftText is passed as the
            // state object, which UpdateGameDuration does not use.
            gameTimer = new Timer(UpdateGameDuration, leftText, 0, 1000);
            return 0;
        }

        /// <summary>
        /// Starts a fresh game. It empties every cell, makes freeList the identity 0..n-1 with
        /// freeCount n, and sets three balls per round with colors 1 to NUMCOLOR. It then draws a
        /// first set of preview colors and awaits PutBalls to drop them on the board, draws and
        /// shows the next set, resets Starttime and restarts the timer. Because the method is async
        /// void, callers cannot await its end.
        /// </summary>
        private async void NewGame()
        {

            ClearMark();

            totalDeletedBalls = 0;
            leftText.Text = ""; // score
            score = 0; 
            Set_score(0);

            mark_ord = -1;          // mark a selected ball       
            isAnimated = false;
            int x;
            int max_x = _x_tiles * _y_tiles;
            for (x = 0; x < max_x; x++)
            {
                field[x].Tile = EMPTY;

                field[x].Marker = 0;
            }

            freeList = new int[max_x];
            // An identity list matches an all-empty board. PutBalls modes 3 and 4 do not call
            // GetFree first, so this list is what they draw from.
            for (int i=0; i < max_x; i++)
            {
                freeList[i] = i;
            }
            freeColorList = new int[_x_tiles * _y_tiles];

            freeCount = max_x;
            MoveWaypoints = new Waypoints[_x_tiles * _y_tiles];

            nbCount = 3;
            Random rnd = new Random();

            // Colors start at 1, which matches the brush[col - 1] lookups and keeps them apart
            // from a NextBalls value of 0, which means no ball.
            for (int i = 0; i < NUMCOLOR; i++)
            {
                TileColor[i] = 1 + i;
            }

            for (int i = 0; i < nbCount; i++)
            {
                if (GameSettings.gameMode != 4)
                {
                    NextBalls[i] = TileColor[rnd.Next(NUMCOLOR - 1)];
                }
                else
                {
                    NextBalls[i] = TileColor[rnd.Next(NUMCOLOR)];
                }
            }
          
            // The first set is placed on the board. The loop after it then draws and shows the
            // preview set for the player's next turn, whatever PutBalls drew itself.
            await PutBalls();

            for (int i = 0; i < nbCount; i++)
            {
                if (GameSettings.gameMode != 4)
                {
                    NextBalls[i] = TileColor[rnd.Next(NUMCOLOR - 1)];
                }
                else
                {
                    NextBalls[i] = TileColor[rnd.Next(NUMCOLOR)];
                }
                UpdateFieldScale(144 + i, 1);
            }

            // The elapsed-time count starts only after the opening balls are placed.
            ClearStarttime();
            // If gameTimer is null, the Dispose call throws and the catch ignores it.
            try { gameTimer.Dispose(); }
            catch { ;}

            gameTimer = new Timer(UpdateGameDuration, leftText, 0, 1000);
            score = 0;
        }

        /// <summary>
        /// Timer callback that runs on a thread-pool thread. It adds one second unless PauseTimer
        /// is set, and it ignores obj.
        /// </summary>
        public void UpdateGameDuration(System.Object obj)
        {
                if (PauseTimer == false)
                {
                    UpdateStarttime();
                }
        }
    }
}
