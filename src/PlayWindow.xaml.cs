/*
 * Runs one match of a jewel-swapping game on a 9-by-8 grid. Row 0 is a drop row holding each
 * column's next jewel, and rows 1 to 8 are the board; the first index is the row and the second
 * the column. On Loaded, the file's first eight lines fill the board and the next eight become
 * per-column jewel queues; one rectangle per cell is drawn, and the countdown starts if a limit
 * was given. A click selects a jewel or swaps it with a neighbour. DeterminateCombos finds lines
 * of three or more, DeterminatePoints scores them and PerformCombos animates their removal.
 * FindOtherCombos then repeats until no line remains. gameBuffer holds the values and rectangles
 * holds the brushes, and every step updates both together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.IO;
using System.Diagnostics;

namespace soutez_521
{
    /// <summary>
    /// Structure for combo identification.
    /// </summary>
    public struct Combo
    {
        /// <summary>
        /// Gets or sets the X1 coordinate
        /// </summary>
        public int X1 { get; set; }

        /// <summary>
        /// Gets or sets the Y1 coordinate
        /// </summary>
        public int Y1 { get; set; }

        /// <summary>
        /// Gets or sets the X2 coordinate
        /// </summary>
        public int X2 { get; set; }

        /// <summary>
        /// Gets or sets the Y2 coordinate
        /// </summary>
        public int Y2 { get; set; }

        /// <summary>
        /// Orientation of the combination
        /// </summary>
        public Orientation Orientation { get; set; }
    }

    /// <summary>
    /// Interaction logic for PlayWindow.xaml
    /// </summary>
    public partial class PlayWindow : Window
    {
        // Indicates if 'home' jewel has been selected
        private bool jewelSelected = false;

        // Coordinates of selected jewel
        private int selectedX = -1;
        /// <summary>
        /// Both coordinates stay -1 until the first selection. After that they keep the last
        /// selected cell even when jewelSelected is false again.
        /// </summary>
        private int selectedY = -1;

        // Store game score
        private int score = 0;

        // Disable mouse events
        private bool disableCursor = false;

        // Indexes of a current drop
        private int[] jewelBufferIndexes = new int[8];

        // Table with game input data about jewel drop
        private List<int>[] jewelBuffer = new List<int>[8];

        // Table with game input data about battle grid
        private int[,] gameBuffer = new int[9, 8];

        // Table with GUI about jewel buttons
        private Rectangle[,] rectangles = new Rectangle[9, 8];
        
        // File path
        private string filePath;

        /// <summary>
        /// The remaining time, of which only minutes and seconds count. new DateTime(0) stands for
        /// "no time limit".
        /// </summary>
        private DateTime time;

        /// <summary>
        /// Counts the remaining time down once a second. It runs only with a time limit.
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlayWindow"/> class.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="time">The match duration.</param>
        public PlayWindow(string filePath, DateTime time)
        {
            // Creates the named elements, such as canvas, timeBlock and pointsBlock, that the
            // later handlers use.
            this.InitializeComponent();

            this.filePath = filePath;
            // A value of new DateTime(0) means no time limit; any other value gives the minutes
            // and seconds to count down.
            this.time = time;

            // Reading the file and building the board wait for the Loaded event rather than
            // running in the constructor.
            this.Loaded += this.PlayWindow_Loaded;
        }

        /// <summary>
        /// Handles the Loaded event of the PlayWindow control.
        /// It reads the jewel button table from the selected file.
        /// After that it creates playable area.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private async void PlayWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Opens the path chosen in the main window and reads the whole file before any cell is
            // built.
            using (StreamReader sr = new StreamReader(new FileStream(this.filePath, FileMode.Open)))
            {
                var content = await sr.ReadToEndAsync();

                // Turning CRLF into LF lets the split on '\n' give lines without a trailing '\r'
                // on either line-ending style.
                content = content.Replace("\r\n", "\n");

                var lines = content.Split('\n');
                // Each of the first eight lines supplies one board row. Its queue is created and
                // its read index reset to 0 in the same pass.
                for (int i = 0; i < 8; i++)
                {
                    this.jewelBuffer[i] = new List<int>();
                    this.jewelBufferIndexes[i] = 0;
                    for (int j = 0; j < 8; j++)
                    {
                        // Each character is one digit. It is stored one row lower, at i + 1,
                        // because row 0 is kept for the drop row.
                        this.gameBuffer[i + 1, j] = int.Parse(lines[i][j].ToString());
                    }
                }

                for (int i = 8; i < 16; i++)
                {
                    foreach (var c in lines[i])
                    {
                        this.jewelBuffer[i - 8].Add(int.Parse(c.ToString()));
                    }
                }
            }

            for (int i = 0; i < 8; i++)
            {
                // The drop row starts with entry 0 of each queue, matching the read index of 0 set
                // above.
                this.gameBuffer[0, i] = this.jewelBuffer[i][0];
            }

            for (int i = 0; i < 8; i++)
            {
                // Builds the drop row. Its Bisque outline sets it apart from the Chocolate board
                // cells, and PerformCombos restores that outline on row 0 after each animation
                // step.
                Rectangle rect = new Rectangle();
                rect.Stroke = new SolidColorBrush(Colors.Bisque);
                rect.StrokeThickness = 2;
                rect.Fill = new SolidColorBrush(this.IntToColor(this.jewelBuffer[i].First()));
                // Only the column is set, so the rectangle keeps the default Grid row of 0.
                Grid.SetColumn(rect, i);
                this.canvas.Children.Add(rect);
                this.rectangles[0, i] = rect;

                // Drop-row cells are hooked too, so the click handler can find them, but it then
                // ignores any click on row 0.
                rect.MouseLeftButtonDown += this.Rect_MouseLeftButtonDown;
            }

            for (int i = 0; i < 8; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    Rectangle rect = new Rectangle();
                    rect.Stroke = new SolidColorBrush(Colors.Chocolate);
                    rect.StrokeThickness = 2;
                    // The fill is derived from the value just loaded, so buffer and brush start in
                    // step.
                    rect.Fill = new SolidColorBrush(this.IntToColor(this.gameBuffer[i + 1, j]));
                    Grid.SetRow(rect, i + 1);
                    Grid.SetColumn(rect, j);
                    this.canvas.Children.Add(rect);
                    this.rectangles[i + 1, j] = rect;

                    rect.MouseLeftButtonDown += this.Rect_MouseLeftButtonDown;
                }
            }

            // Writes a debug line for each cell whose brush colour differs from the colour of its
            // buffer value. This consistency check is repeated after each swap and animation.
            for (int i = 0; i < 9; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    if ((this.rectangles[i,j].Fill as SolidColorBrush).Color != this.IntToColor(this.gameBuffer[i,j]))
                    {
                        Debug.WriteLine((this.rectangles[i, j].Fill as SolidColorBrush).Color.ToString() + " " + this.IntToColor(this.gameBuffer[i, j]).ToString());
                    }
                }
            }

            // With a time limit the countdown starts once the board is shown. Without one no timer
            // runs and timeBlock stays empty.
            if (this.time != new DateTime(0))
            {
                // A DispatcherTimer raises Tick on the UI thread, so Timer_Tick can change time
                // and the text block directly.
                this.timer = new DispatcherTimer();
                this.timer.Interval = TimeSpan.FromSeconds(1);
                this.timer.Tick += this.Timer_Tick;
                this.timer.Start();
                // Showing the time at once puts the starting value on screen before the first
                // tick. A limit of 00:00 ends the game immediately.
                this.ShowTime();
            }
        }

        /// <summary>
        /// Handles the Tick event of the timer.
        /// It takes one second off the remaining time.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Only the minutes and seconds are shown, so a start of 01:05 reads 01:04 after one
            // tick. The date part never matters.
            this.time = this.time.AddSeconds(-1);
            this.ShowTime();
        }

        /// <summary>
        /// Shows the remaining time as mm:ss. At 00:00 it stops the timer and ends the game.
        /// </summary>
        private void ShowTime()
        {
            // The backslash makes the colon literal rather than the culture's time separator, so
            // the display always reads like 04:07.
            this.timeBlock.Text = this.time.ToString(@"mm\:ss");

            // Disabling the board stops every later click, also after Rect_MouseLeftButtonDown
            // clears disableCursor. A move still animating finishes and is scored.
            if (this.time.Minute == 0 && this.time.Second == 0)
            {
                // Stopping here keeps the clock at 00:00 instead of rolling over to 59:59 of the
                // previous hour.
                this.timer.Stop();
                this.canvas.IsEnabled = false;
            }
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the Rect control.
        /// It allows jewel selection and swapping.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private async void Rect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The handler awaits long animations, and the dispatcher keeps delivering clicks
            // meanwhile. The flag makes those clicks return at once until this move, including its
            // whole cascade, is done.
            if (!this.disableCursor)
            {
                this.disableCursor = true;
                Mouse.OverrideCursor = Cursors.Wait;
                Rectangle rect = sender as Rectangle;

                int x = -1;
                int y = -1;
                // A linear search over all 72 rectangles turns the clicked element into its row x
                // and column y.
                for (int i = 0; i < 9; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        if (this.rectangles[i, j].Equals(rect))
                        {
                            x = i;
                            y = j;
                        }
                    }
                }

                // Clicks on the drop row change nothing, but they still pass through the cursor
                // reset below.
                if (x != 0)
                {
                    if (this.jewelSelected)
                    {
                        // Replace items
                        if ((x - 1 == this.selectedX && y == this.selectedY) || (x + 1 == this.selectedX && y == this.selectedY) || (x == this.selectedX && y - 1 == this.selectedY) || (x == this.selectedX && y + 1 == this.selectedY))
                        {
                            // The swap is applied to the buffer and to the fills before any
                            // search, because DeterminateCombos reads gameBuffer as it is after
                            // the move.
                            int tmp = this.gameBuffer[x, y];
                            this.gameBuffer[x, y] = this.gameBuffer[selectedX, selectedY];
                            this.gameBuffer[selectedX, selectedY] = tmp;
                            Brush bTmp = this.rectangles[x, y].Fill;
                            this.rectangles[x, y].Fill = this.rectangles[selectedX, selectedY].Fill;
                            this.rectangles[selectedX, selectedY].Fill = bTmp;

                            // Lines are searched only through the two swapped cells. ToList fixes
                            // the result once, since it is counted, scored and animated in turn.
                            var combos = this.DeterminateCombos(x, y, selectedX, selectedY).ToList();

                            for (int i = 0; i < 9; i++)
                            {
                                for (int j = 0; j < 8; j++)
                                {
                                    if ((this.rectangles[i, j].Fill as SolidColorBrush).Color != this.IntToColor(this.gameBuffer[i, j]))
                                    {
                                        Debug.WriteLine((this.rectangles[i, j].Fill as SolidColorBrush).Color.ToString() + " " + this.IntToColor(this.gameBuffer[i, j]).ToString());
                                    }
                                }
                            }

                            if (combos.Count() > 0)
                            {
                                // Points are added before the animation starts, so the score
                                // updates at once.
                                int points = this.DeterminatePoints(combos);
                                this.score += points;
                                this.pointsBlock.Text = this.score.ToString() + " bodů";

                                // The selection outline is cleared before the animation, which
                                // re-colours outlines on its own.
                                this.rectangles[this.selectedX, this.selectedY].Stroke = new SolidColorBrush(Colors.Chocolate);
                                this.jewelSelected = false;

                                // Perform combos until there is no other
                                await this.PerformCombos(combos);
                                for (int i = 0; i < 9; i++)
                                {
                                    for (int j = 0; j < 8; j++)
                                    {
                                        if ((this.rectangles[i, j].Fill as SolidColorBrush).Color != this.IntToColor(this.gameBuffer[i, j]))
                                        {
                                            Debug.WriteLine((this.rectangles[i, j].Fill as SolidColorBrush).Color.ToString() + " " + this.IntToColor(this.gameBuffer[i, j]).ToString());
                                        }
                                    }
                                }
                                // Removing lines and refilling from the queues can form new lines
                                // anywhere, so the whole board is scanned again. Each round is
                                // scored and animated until a scan finds nothing.
                                List<Combo> otherCombos = new List<Combo>();
                                otherCombos.AddRange(this.FindOtherCombos());
                                while (otherCombos.Count > 0)
                                {
                                    points = this.DeterminatePoints(otherCombos);
                                    this.score += points;
                                    this.pointsBlock.Text = this.score.ToString() + " bodů";

                                    await this.PerformCombos(otherCombos);
                                    otherCombos.Clear();
                                    otherCombos.AddRange(this.FindOtherCombos());
                                }
                            }
                            else
                            {
                                // A swap that forms no line is undone in both the buffer and the
                                // fills, and the selection is dropped.
                                tmp = this.gameBuffer[x, y];
                                this.gameBuffer[x, y] = this.gameBuffer[selectedX, selectedY];
                                this.gameBuffer[selectedX, selectedY] = tmp;
                                bTmp = this.rectangles[x, y].Fill;
                                this.rectangles[x, y].Fill = this.rectangles[selectedX, selectedY].Fill;
                                this.rectangles[selectedX, selectedY].Fill = bTmp;

                                this.rectangles[this.selectedX, this.selectedY].Stroke = new SolidColorBrush(Colors.Chocolate);
                                this.jewelSelected = false;
                            }
                        }
                        else
                        {
                            // A click on a cell that is not adjacent moves the selection there.
                            // Clicking the selected cell again resets its outline and then
                            // blackens it, so it stays selected.
                            this.rectangles[this.selectedX, this.selectedY].Stroke = new SolidColorBrush(Colors.Chocolate);
                            rect.Stroke = new SolidColorBrush(Colors.Black);
                            this.jewelSelected = true;
                            this.selectedX = x;
                            this.selectedY = y;
                        }
                    }
                    else
                    {
                        // With nothing selected, the clicked board cell becomes the selected one
                        // and gets a black outline.
                        rect.Stroke = new SolidColorBrush(Colors.Black);
                        this.jewelSelected = true;
                        this.selectedX = x;
                        this.selectedY = y;
                    }
                }

                Mouse.OverrideCursor = Cursors.Arrow;
                this.disableCursor = false;
            }
        }

        /// <summary>
        /// Determines combos for two coordinates.
        /// </summary>
        /// <param name="x1">The x coordinate.</param>
        /// <param name="y1">The y coordinate.</param>
        /// <param name="x2">The x coordinate.</param>
        /// <param name="y2">The y coordinate.</param>
        /// <returns>Returns list of combo structs</returns>
        private IEnumerable<Combo> DeterminateCombos(int x1, int y1, int x2, int y2)
        {
            List<Combo> combos = new List<Combo>();

            // The same count runs four times: up and down the column, then left and right along
            // the row, for each of the two cells.
            int counter = 1;
            int startX = x1;
            int endX = x1;
            // The upward scan stops at row 1, so the drop row never joins a line. Example: column
            // 3 holds value 2 in rows 4, 5 and 6 and x1 is 5. Row 4 matches and row 3 does not,
            // and row 6 matches, so counter reaches 3 and a line covers rows 4 to 6.
            for (int i = x1 - 1; i > 0; i--)
            {
                if (this.gameBuffer[i, y1] == this.gameBuffer[x1, y1])
                {
                    startX = i;
                    counter++;
                }
                else
                {
                    break;
                }
            }
            // The downward scan may reach row 8, the last board row.
            for (int i = x1 + 1; i <= 8; i++)
            {
                if (this.gameBuffer[i, y1] == this.gameBuffer[x1, y1])
                {
                    endX = i;
                    counter++;
                }
                else
                {
                    break;
                }
            }
            if (counter >= 3)
            {
                // Vertical here means a line within one column. It covers rows X1 to X2 at column
                // Y1, and Y2 equals Y1.
                combos.Add(new Combo() { X1 = startX, X2 = endX, Y1 = y1, Y2 = y1, Orientation = Orientation.Vertical });
            }

            counter = 1;
            int startY = y1;
            int endY = y1;
            // Sideways scans cover columns 0 to 7 of the same row.
            for (int i = y1 - 1; i >= 0; i--)
            {
                if (this.gameBuffer[x1, i] == this.gameBuffer[x1, y1])
                {
                    startY = i;
                    counter++;
                }
                else
                {
                    break;
                }
            }
            for (int i = y1 + 1; i < 8; i++)
            {
                if (this.gameBuffer[x1, i] == this.gameBuffer[x1, y1])
                {
                    endY = i;
                    counter++;
                }
                else
                {
                    break;
                }
            }
            if (counter >= 3)
            {
                // Horizontal means a line within one row. It covers columns Y1 to Y2 at row X1,
                // and X2 equals X1.
                combos.Add(new Combo() { X1 = x1, X2 = x1, Y1 = startY, Y2 = endY, Orientation = Orientation.Horizontal });
            }

            // The second cell gets the same two scans, because the swap changed the jewel at both
            // positions.
            counter = 1;
            startX = x2;
            endX = x2;
            for (int i = x2 - 1; i > 0; i--)
            {
                if (this.gameBuffer[i, y2] == this.gameBuffer[x2, y2])
                {
                    startX = i;
                    counter++;
                }
                else
                {
                    break;
                }
            }
            for (int i = x2 + 1; i <= 8; i++)
            {
                if (this.gameBuffer[i, y2] == this.gameBuffer[x2, y2])
                {
                    endX = i;
                    counter++;
                }
                else
                {
                    break;
                }
            }
            if (counter >= 3)
            {
                combos.Add(new Combo() { X1 = startX, X2 = endX, Y1 = y2, Y2 = y2, Orientation = Orientation.Vertical });
            }

            counter = 1;
            startY = y2;
            endY = y2;
            for (int i = y2 - 1; i >= 0; i--)
            {
                if (this.gameBuffer[x2, i] == this.gameBuffer[x2, y2])
                {
                    startY = i;
                    counter++;
                }
                else
                {
                    break;
                }
            }
            for (int i = y2 + 1; i < 8; i++)
            {
                if (this.gameBuffer[x2, i] == this.gameBuffer[x2, y2])
                {
                    endY = i;
                    counter++;
                }
                else
                {
                    break;
                }
            }
            if (counter >= 3)
            {
                combos.Add(new Combo() { X1 = x2, X2 = x2, Y1 = startY, Y2 = endY, Orientation = Orientation.Horizontal });
            }

            // Distinct compares all five fields. If both swapped cells hold the same value in one
            // column run, both report the same line, and only one copy is kept.
            return combos.Distinct();
        }

        /// <summary>
        /// Determines combos for one coordinate
        /// </summary>
        /// <param name="x1">The x coordinate.</param>
        /// <param name="y1">The y coordinate.</param>
        /// <returns>Returns list of combo structs</returns>
        private IEnumerable<Combo> DeterminateCombos(int x1, int y1)
        {
            // This is the same column and row scan as the first half of the two-cell version.
            // FindOtherCombos calls it for every board cell.
            List<Combo> combos = new List<Combo>();

            int counter = 1;
            int startX = x1;
            int endX = x1;
            for (int i = x1 - 1; i > 0; i--)
            {
                if (this.gameBuffer[i, y1] == this.gameBuffer[x1, y1])
                {
                    startX = i;
                    counter++;
                }
                else
                {
                    break;
                }
            }
            for (int i = x1 + 1; i <= 8; i++)
            {
                if (this.gameBuffer[i, y1] == this.gameBuffer[x1, y1])
                {
                    endX = i;
                    counter++;
                }
                else
                {
                    break;
                }
            }
            if (counter >= 3)
            {
                combos.Add(new Combo() { X1 = startX, X2 = endX, Y1 = y1, Y2 = y1, Orientation = Orientation.Vertical });
            }

            counter = 1;
            int startY = y1;
            int endY = y1;
            for (int i = y1 - 1; i >= 0; i--)
            {
                if (this.gameBuffer[x1, i] == this.gameBuffer[x1, y1])
                {
                    startY = i;
                    counter++;
                }
                else
                {
                    break;
                }
            }
            for (int i = y1 + 1; i < 8; i++)
            {
                if (this.gameBuffer[x1, i] == this.gameBuffer[x1, y1])
                {
                    endY = i;
                    counter++;
                }
                else
                {
                    break;
                }
            }
            if (counter >= 3)
            {
                combos.Add(new Combo() { X1 = x1, X2 = x1, Y1 = startY, Y2 = endY, Orientation = Orientation.Horizontal });
            }

            return combos.Distinct();
        }

        /// <summary>
        /// Performs combos from list of combos.
        /// (Animates GUI rectangle changes)
        /// </summary>
        /// <param name="combos">The combos.</param>
        private async Task PerformCombos(IEnumerable<Combo> combos)
        {
            // Combos run from the top line down, a row before a column ending on the same row, so
            // that no earlier drop moves a later line. Every step waits 500 ms, so a cascade lasts
            // several seconds. Buffer and brushes are updated together at each step.
            foreach (var c in combos.OrderBy(o => o.X2).ThenBy(o => o.Orientation))
            {
                if (c.Orientation == Orientation.Horizontal)
                {
                    // Removes the row's cells by shifting each of its columns down one place, from
                    // the line's row up to row 1. The old drop-row value falls into row 1.
                    for (int i = c.X1; i > 0; i--)
                    {
                        for (int j = c.Y1; j <= c.Y2; j++)
                        {
                            // The two cells about to exchange content are outlined in pink for 500
                            // ms before the copy, so each step can be seen.
                            this.rectangles[i, j].Stroke = new SolidColorBrush(Colors.Pink);
                            this.rectangles[i - 1, j].Stroke = new SolidColorBrush(Colors.Pink);
                            await Task.Delay(500);
                            
                            // The fill and the buffer value both come from the cell above, so
                            // brush and value stay in step.
                            this.rectangles[i, j].Fill = this.rectangles[i - 1, j].Fill;
                            this.rectangles[i, j].Stroke = new SolidColorBrush(Colors.Chocolate);
                            this.rectangles[i - 1, j].Stroke = new SolidColorBrush(Colors.Chocolate);
                            // Row 0 takes back its Bisque drop-row outline instead of the board
                            // colour.
                            if (i - 1 == 0)
                            {
                                this.rectangles[i - 1, j].Stroke = new SolidColorBrush(Colors.Bisque);
                            }
                            this.gameBuffer[i, j] = this.gameBuffer[i - 1, j];
                        }

                        await Task.Delay(500);
                    }

                    // Each column in the cleared row now needs a new next jewel, because its
                    // drop-row value fell into the board.
                    for (int i = c.Y1; i <= c.Y2; i++)
                    {
                        this.jewelBufferIndexes[i]++;

                        // The read index wraps to 0 at the end of the queue, so a queue of three
                        // entries repeats them in order for as long as the game runs.
                        if (this.jewelBufferIndexes[i] >= this.jewelBuffer[i].Count)
                            this.jewelBufferIndexes[i] = 0;

                        // The new drop-row jewel is set in both the brush and the buffer from the
                        // same queue entry.
                        this.rectangles[0, i].Fill = new SolidColorBrush(this.IntToColor(this.jewelBuffer[i][this.jewelBufferIndexes[i]]));
                        this.gameBuffer[0, i] = this.jewelBuffer[i][this.jewelBufferIndexes[i]];

                        await Task.Delay(500);
                    }
                }
                else
                {
                    // Each row already cleared across this column took one of its cells and
                    // dropped the cells above it by one. One pass per remaining cell shifts the
                    // column down from the line's bottom, bottom-up, so the jewels above fall.
                    int x1 = c.X1 + combos.Count(h => h.Orientation == Orientation.Horizontal && h.X1 >= c.X1 && h.X1 <= c.X2 && c.Y1 >= h.Y1 && c.Y1 <= h.Y2);
                    // The number of passes is the line's length minus the cells already taken by
                    // rows cleared earlier. Example: a line over rows 3 to 5 in column 2, and a
                    // row line on row 5 through column 2, run first. Then x1 is 4, so there are
                    // two passes for the two cells left, now at rows 4 and 5.
                    for (int i2 = 0; i2 <= c.X2 - x1; i2++)
                    {
                        // Each pass copies rows X2 - 1 up to 0 one place down, bottom-up so no
                        // value is overwritten before it is copied. This drops the line's bottom
                        // cell.
                        for (int i = c.X2 - 1; i >= 0; i--)
                        {
                            this.rectangles[i, c.Y1].Stroke = new SolidColorBrush(Colors.Pink);
                            this.rectangles[i + 1, c.Y1].Stroke = new SolidColorBrush(Colors.Pink);
                            await Task.Delay(500);

                            this.rectangles[i + 1, c.Y1].Fill = this.rectangles[i, c.Y1].Fill;
                            this.rectangles[i, c.Y1].Stroke = new SolidColorBrush(Colors.Chocolate);
                            this.rectangles[i + 1, c.Y1].Stroke = new SolidColorBrush(Colors.Chocolate);
                            if (i == 0)
                            {
                                this.rectangles[i, c.Y1].Stroke = new SolidColorBrush(Colors.Bisque);
                            }
                            this.gameBuffer[i + 1, c.Y1] = this.gameBuffer[i, c.Y1];
                        }

                        await Task.Delay(500);


                        // Every pass takes one jewel from this column's queue into the drop row,
                        // wrapping at the end as for row lines.
                        this.jewelBufferIndexes[c.Y1]++;

                        if (this.jewelBufferIndexes[c.Y1] >= this.jewelBuffer[c.Y1].Count)
                            this.jewelBufferIndexes[c.Y1] = 0;

                        this.rectangles[0, c.Y1].Fill = new SolidColorBrush(this.IntToColor(this.jewelBuffer[c.Y1][this.jewelBufferIndexes[c.Y1]]));
                        this.gameBuffer[0, c.Y1] = this.jewelBuffer[c.Y1][this.jewelBufferIndexes[c.Y1]];
                    }
                }
            }
        }

        /// <summary>
        /// Determinates points for given combos.
        /// </summary>
        /// <param name="combos">The combos.</param>
        private int DeterminatePoints(IEnumerable<Combo> combos)
        {
            // Scores by counting, for each cell, how many lines cover it.
            int points = 0;
            int[,] res = new int[9, 8];
            for (int i = 0; i < 9; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    res[i, j] = 0;
                }
            }

            // A row line adds one to each cell of its row, and a column line to each cell of its
            // column.
            foreach (var c in combos)
            {
                if (c.Orientation == Orientation.Horizontal)
                {
                    for (int i = c.Y1; i <= c.Y2; i++)
                    {
                        res[c.X1, i] += 1;
                    }
                }
                else
                {
                    for (int i = c.X1; i <= c.X2; i++)
                    {
                        res[i, c.Y1] += 1;
                    }
                }
            }

            // The score is the total coverage. Two lines of three that cross at one cell give 6
            // points, because the shared cell counts twice.
            for (int i = 0; i < 9; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    points += res[i, j];
                }
            }

            return points;
        }

        /// <summary>
        /// Finds other combos in gameBuffer.
        /// </summary>
        private IEnumerable<Combo> FindOtherCombos()
        {
            List<Combo> combos = new List<Combo>();
            // Only board rows 1 to 8 are searched. Each cell of a line finds the same line with
            // the same end points, so one line of three is first found three times.
            for (int i = 1; i < 9; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    combos.AddRange(this.DeterminateCombos(i, j));
                }
            }

            // Distinct reduces these repeated finds to one entry per line.
            return combos.Distinct();
        }

        /// <summary>
        /// Determines color for integer
        /// </summary>
        /// <param name="i"></param>
        private Color IntToColor(int i)
        {
            // Values 1 to 6 are the six jewel colours.
            switch (i)
            {
                case 1: return Colors.Red;
                case 2: return Colors.Green;
                case 3: return Colors.Blue;
                case 4: return Colors.White;
                case 5: return Colors.Yellow;
                case 6: return Colors.Purple;
                // Any other value, 0 included, is drawn as transparent, but it still matches equal
                // values when lines are counted.
                default: return Colors.Transparent;
            }
        }
    }
}
