/*
 * Runs a falling-block game in a WPF window in which every block is a Rectangle placed on the
 * Field grid, so its Grid row and column are the board state. One DispatcherTimer moves the
 * current figure down each tick through Move_Figure, and a second counts seconds for the clock and
 * the records. A landed figure, whether it landed under gravity or after a drop animation, is
 * copied into all_figures. Destroy_Row then fades full rows and shifts the blocks above, score and
 * level update, and Next_To_Queue brings in the next of three previewed figures. Mouse, wheel and
 * menu handlers steer, drop, swap, rotate, pause, restart, save and load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Game_Tetris
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created once in the constructor, updated and saved on every clock tick, and shown as a
        /// window owned by this one when the records button is clicked.
        /// </summary>
        private Records records;
        Random random = new Random();
        /// <summary>
        /// Fills the six slot buttons at startup, stores a game under a slot number in
        /// Save_Button_Click and returns the stored game for a slot in Load_Button_Click.
        /// </summary>
        Saves_ saves = new Saves_();
        /// <summary>
        /// Ghost rectangles that are currently children of Field. RemoveProjection takes exactly
        /// these off the grid and empties the list, so any ghost added without being recorded here
        /// would stay on the board.
        /// </summary>
        private List<Rectangle> projected_figure = new List<Rectangle>();
        /// <summary>
        /// The blocks of the falling figure, already added to Field. Next_To_Queue replaces this
        /// reference with a list taken from the queue, and the landing code copies it into
        /// all_figures before clearing it.
        /// </summary>
        private List<Rectangle> current_figure = new List<Rectangle>();
        /// <summary>
        /// One inner list per landed figure. Row clears remove single blocks from these lists, so
        /// an inner list can hold fewer than four blocks or none. Collision, CanMoveTo, LineDefeat
        /// and Destroy_Row all scan every list.
        /// </summary>
        List<List<Rectangle>> all_figures = new List<List<Rectangle>>();
        /// <summary>
        /// Trail rectangles created by StartMoveDownAnimation. The list is shared by all blocks of
        /// a drop, so it can hold up to twenty entries at once (four blocks with five trails each).
        /// </summary>
        List<Rectangle> trails = new List<Rectangle>();
        /// <summary>
        /// isMove_animation is set by a left click before a drop and cleared when the drop
        /// finishes.
        /// </summary>
        bool isVolume = true, isMove_animation;
        /// <summary>
        /// Changed by 0.1 in Level_Up, and only when the level being left is 6.
        /// </summary>
        double time = 0.5;
        /// <summary>
        /// Set during a drop or rotation; gravity, swaps, mouse steering, rotation and further
        /// drops are ignored until it clears.
        /// </summary>
        private bool isAnimating = false;
        /// <summary>
        /// True while the row-clear fade storyboard runs. A left click does not start a drop while
        /// it is set.
        /// </summary>
        private bool isDestroying = false;

        /// <summary>
        /// Each value is one fixed orientation of a shape, 19 in all. Create_Figure casts a random
        /// index to this enum, so the order of the values decides which index gives which shape.
        /// </summary>
        public enum Figures
        {
            O1, S1, S2, Z1, Z2, L1, L2, L3, L4, J1, J2, J3, J4,
            T1, T2, T3, T4, I1, I2
        }

        /// <summary>
        /// Each sound is played only when isVolume is true, and every Play call catches
        /// FileNotFoundException and FormatException so that a missing or bad wav file does not
        /// stop the game. SoundPlayer.Play returns at once and plays in the background.
        /// </summary>
        SoundPlayer player_Stop = new SoundPlayer("Stop_Figure.wav");
        SoundPlayer player_Destroy = new SoundPlayer("Destroy_Figure.wav");
        SoundPlayer player_Defeat = new SoundPlayer("defeat.wav");
        SoundPlayer player_Click = new SoundPlayer("click.wav");
        SoundPlayer player_Switch = new SoundPlayer("switch.wav");
        /// <summary>
        /// Holds three figures that are not yet on Field. Next_To_Queue dequeues one and enqueues a
        /// new one, so the count stays at three, which matches the three preview grids in
        /// Draw_Queue.
        /// </summary>
        private Queue<List<Rectangle>> queue_figures = new Queue<List<Rectangle>>();
        /// <summary>
        /// Stays 0 until a slot button is clicked, then holds 1 to 6. It is not reset by Cancel, so
        /// the next Save or Load uses the last slot clicked.
        /// </summary>
        private int select_slot;
        int level = 1;
        /// <summary>
        /// Clock timer with a fixed 1 s interval. It drives Timer_Elapsed_time, and its stop and
        /// start calls always go together with those of timer_Figures.
        /// </summary>
        DispatcherTimer timer;
        /// <summary>
        /// Seconds of play since the last restart or load. It is saved with a game and turned back
        /// into hours, minutes and seconds by Update_Field.
        /// </summary>
        int tickCount = 0;
        /// <summary>
        /// Gravity timer. Level_Up shortens its interval, and Restart_ sets it back to 1000 ms.
        /// </summary>
        DispatcherTimer timer_Figures;
        int score = 0;
        /// <summary>
        /// Kept separately from tickCount and advanced in Timer_Elapsed_time. Update_Field rebuilds
        /// them from tickCount after a load.
        /// </summary>
        int seconds = 0, minuts = 0, hours = 0;
        /// <summary>
        /// The board has 20 rows and 10 columns. Rows 0 to 3 form the red zone outlined in the
        /// constructor and checked by LineDefeat.
        /// </summary>
        const int All_Rows = 20, All_Cols = 10;
        /// <summary>
        /// Overwritten by every Shift_Animation call. Each call's Completed handler captures its
        /// own transform and rectangle, so replacing the field does not affect a shift that is
        /// already running.
        /// </summary>
        private DoubleAnimationUsingKeyFrames animation;
        /// <summary>
        /// Sets up in this order: saved slots, records window, sounds, grid outline, both timers,
        /// the first figure on Field, and three queued figures shown in the previews.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because the slot buttons it fills are created
            // there.
            saves.Load_Saves(Slot_1, Slot_2, Slot_3, Slot_4, Slot_5, Slot_6);
            records = new Records();

            player_Stop.Load();
            player_Destroy.Load();
            player_Defeat.Load();
            player_Click.Load();
            player_Switch.Load();

            // Создаем рамку
            for (int row = 0; row < All_Rows; row++)
            {
                for (int col = 0; col < All_Cols; col++)
                {
                    // Every cell gets an outline Border. Borders are not Rectangles, so the
                    // Rectangle-only sweep in Update_Field leaves this outline in place.
                    if (row < 4) // Красный контур для первых четырёх строк
                    {
                        // Rows 0 to 3 are drawn red at half opacity. They are the rows where a
                        // landed block makes LineDefeat end the game.
                        Border border = new Border
                        {
                            BorderBrush = Brushes.Red,
                            Opacity = 0.5,
                            BorderThickness = new Thickness(1)
                        };
                        Grid.SetRow(border, row);
                        Grid.SetColumn(border, col);
                        Field.Children.Add(border);
                    }
                    else
                    {
                        // Cells in rows 4 to 19 get a faint light-blue outline at opacity 0.1.
                        Border border = new Border
                        {
                            BorderBrush = Brushes.LightBlue,
                            Opacity = 0.1,
                            BorderThickness = new Thickness(1)
                        };
                        Grid.SetRow(border, row);
                        Grid.SetColumn(border, col);
                        Field.Children.Add(border);
                    }
                }
            }
            // Создание таймера 
            timer = new DispatcherTimer();
            // Ticks once a second and drives both the on-screen clock and the records update.
            timer.Interval = TimeSpan.FromMilliseconds(1000);
            timer.Tick += Timer_Elapsed_time;
            timer.Start();
            // Создание таймера 
            timer_Figures = new DispatcherTimer();
            // 1000 ms is the level-1 value of the formula in Level_Up: 1100 - 100 * 1.
            timer_Figures.Interval = TimeSpan.FromMilliseconds(1000);
            timer_Figures.Tick += Timer_Elapsed;
            timer_Figures.Start();

            // Создать фигуру

            current_figure = Create_Figure();
            // Only the first figure goes onto Field. The queued figures stay off the grid until
            // Next_To_Queue dequeues them.
            foreach (var rect in current_figure)
            {
                Field.Children.Add(rect);
            }
            // Three figures are queued so that each of the three preview grids in Draw_Queue has
            // one to show.
            queue_figures.Enqueue(Create_Figure());
            queue_figures.Enqueue(Create_Figure());
            queue_figures.Enqueue(Create_Figure());
            Draw_Queue();
        }

        /// <summary>
        /// Создать созздать список фигур - следующие фигуры
        /// </summary>
        private void Next_To_Queue()
        {
            // The dequeued list becomes the new current_figure. Its rectangles already carry the
            // row and column that Create_Figure gave them, so adding them to Field puts them at
            // the spawn position.
            current_figure = queue_figures.Dequeue();
            foreach (var rect in current_figure)
            {
                Field.Children.Add(rect);
            }
            // Refills the queue to three before Draw_Queue runs, so the previews always show three
            // figures.
            queue_figures.Enqueue(Create_Figure());
            Draw_Queue();
        }
        /// <summary>
        /// Отрисовка следующих фигур
        /// </summary>
        private void Draw_Queue()
        {
            // The queued blocks go onto the field later, so the grids show copies of them, in
            // queue order, 15 px a cell to fit four cells into the 60 px height.
            Grid[] grids = { First_Figure, Second_Figure, Third_Figure };
            // Index into grids. It stays within 0 to 2 only while the queue holds no more than
            // three figures.
            int n = 0;
            foreach (List<Rectangle> figure in queue_figures)
            {
                // Subtracting the smallest row and column moves each figure to the top-left of its
                // preview. Example: I2 spawned at column 4 occupies columns 4 to 7 of row 1, which
                // gives left margins of 0, 15, 30 and 45 and a top margin of 0.
                int min_row = figure.Min(rect => Grid.GetRow(rect));
                int min_col = figure.Min(rect => Grid.GetColumn(rect));
                // Draw_Queue runs after every dequeue, so the old preview blocks are cleared
                // before the new ones are drawn.
                grids[n].Children.Clear();
                foreach (Rectangle rect in figure)
                {
                    // A WPF element can have only one visual parent. The preview therefore draws a
                    // new Rectangle with the same style, and the queued original stays free to be
                    // added to Field later. The 14 px size inside a 15 px step leaves a 1 px gap
                    // between cells.
                    grids[n].Children.Add(new Rectangle
                    {
                        Style = rect.Style,
                        Width = 14,
                        Height = 14,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalAlignment = VerticalAlignment.Top,
                        Margin = new Thickness((Grid.GetColumn(rect) - min_col) * 15, (Grid.GetRow(rect) - min_row) * 15, 0, 0)
                    });
                }
                n++;
            }
        }
        /// <summary>
        /// Повышение уровня
        /// </summary>
        private void Level_Up()
        {
             // One level for every 250 points, starting at 1. Example: a score of 740 gives 740 /
             // 250 + 1 = 3, and the gravity interval becomes 1100 - 300 = 800 ms.
             int new_level = score / 250 + 1;
            // The downward branch is needed because Change_Figure takes points away. Example: a
            // score of 250 is level 2; a swap brings it to 240, new_level becomes 1 and the
            // interval goes back to 1000 ms.
            if (new_level > level) // Если счёт повысился на 250 - меняем интервал таймера и уровень
            {
                // 100 ms faster per level from 1000 ms at level 1, down to 100 ms from level 10 on.
                timer_Figures.Interval = TimeSpan.FromMilliseconds(Math.Max(1100 - 100 * new_level, 100));
                // Tests the level before it is overwritten at the assignment below, so time
                // changes only when leaving level 6. A jump that starts at another level, for
                // example from 5 straight to 7, leaves time unchanged.
                if (level == 6)
                {
                    time -= 0.1;
                }
                    level = new_level;
                Level_Label.Content = "Level " + level.ToString();
            }
            else if(new_level < level)
            {
                // The same formula as the upward branch, so the interval always matches the level
                // just computed.
                timer_Figures.Interval = TimeSpan.FromMilliseconds(Math.Max(1100 - 100 * new_level, 100));
                if (level == 6)
                {
                    time += 0.1;
                }
                    level = new_level;
                Level_Label.Content = "Level " + level.ToString();
            }
        }
        /// <summary>
        /// Создание фигуры
        /// </summary>
        private List<Rectangle> Create_Figure()
        {
            // Each pass of the loop below creates one block and places it by the loop index i,
            // which decides where that block sits within the shape.
            int count_blocks = 4; // Кол-во блоков
            // Цвет фигуры
            int color_index = random.Next(0, 3);
            // Random.Next excludes its upper bound, so the shape index runs over all 19 enum
            // values and the colour index is 0, 1 or 2. Both are drawn once, so all four blocks
            // share one shape and one colour.
            int figure_index = random.Next(0, Enum.GetValues(typeof(Figures)).Length);
            // Столбец, где создастся фигура
            int col = random.Next(2, 7);
            // col is 2 to 6. With that range every shape stays inside columns 0 to 9. Example: I2
            // at col 6 fills columns 6 to 9, and J4 at col 2 reaches back to column 0.
            List<Rectangle> rectangles = new List<Rectangle>(); // Список фигур
            Figures figure = (Figures)figure_index; // Тип фигуры случайный

            for (int i = 0; i < count_blocks; i++)
            {
                // The style is looked up again for every block, but color_index does not change
                // inside the loop, so all four blocks get the same style.
                Rectangle rectangle = new Rectangle();
                // Определение цвета
                switch (color_index)
                {
                    case 0:
                        rectangle.Style = (Style)FindResource("Blue_Block_Rect");
                        break;
                    case 1:
                        rectangle.Style = (Style)FindResource("Green_Block_Rect");
                        break;
                    case 2:
                        rectangle.Style = (Style)FindResource("Red_Block_Rect");
                        break;
                }
                
                // Определение положени блоков фигуры на определённом столбце
                switch (figure)
                {
                    // Spawn rows start near the top. Most shapes fill rows 0 to 3, and S2 reaches
                    // row 4. The current figure is not in all_figures, so LineDefeat does not see
                    // it while it falls.
                    case Figures.O1:    // ##
                                        // ##
                        if (i < 2)
                        {
                            // Blocks 0 and 1 go to row 1 at col and col+1, and blocks 2 and 3 to
                            // row 2 at col-2+i, which is again col and col+1.
                            Grid.SetColumn(rectangle, col + i);
                            Grid.SetRow(rectangle, 1);
                        }
                        else
                        {
                            Grid.SetColumn(rectangle, col - 2 + i);
                            Grid.SetRow(rectangle, 2);
                        }
                        rectangle.Tag = "O1";
                        break;
                    case Figures.S1:    //  ##
                                        // ##
                        if (i < 2)
                        {
                            // Blocks 0 and 1 form the lower pair at col and col+1 in row 2. Blocks
                            // 2 and 3 form the upper pair at col-1+i, which is col+1 and col+2 in
                            // row 1.
                            Grid.SetColumn(rectangle, col + i);
                            Grid.SetRow(rectangle, 2);
                        }
                        else
                        {
                            Grid.SetColumn(rectangle, col - 1 + i);
                            Grid.SetRow(rectangle, 1);
                        }
                        rectangle.Tag = "S1";
                        break;
                    case Figures.S2:    // #
                                        // ##
                                        //  #
                        if (i < 2)
                        {
                            // Cells: (2,col), (3,col), then col+1 at rows 1+i, which is (3,col+1)
                            // and (4,col+1). The shape spans rows 2 to 4.
                            Grid.SetColumn(rectangle, col);
                            Grid.SetRow(rectangle, 2 + i);
                        }
                        else
                        {
                            Grid.SetColumn(rectangle, col + 1);
                            Grid.SetRow(rectangle, 1 + i);
                        }
                        rectangle.Tag = "S2";
                        break;
                    case Figures.Z1:    // ##    
                                        //  ##
                        if (i < 2)
                        {
                            // Upper pair at col and col+1 in row 1; lower pair at col-1+i, which
                            // is col+1 and col+2 in row 2.
                            Grid.SetColumn(rectangle, col + i);
                            Grid.SetRow(rectangle, 1);
                        }
                        else
                        {
                            Grid.SetColumn(rectangle, col - 1 + i);
                            Grid.SetRow(rectangle, 2);
                        }
                        rectangle.Tag = "Z1";
                        break;
                    case Figures.Z2:    //  #
                                        // ##
                                        // #
                        if (i < 2)
                        {
                            // Column col takes rows 2 and 1 as i rises, and column col+1 takes
                            // rows 3-i, which is 1 and 0, so the shape spans rows 0 to 2.
                            Grid.SetColumn(rectangle, col);
                            Grid.SetRow(rectangle, 2 - i);
                        }
                        else
                        {
                            Grid.SetColumn(rectangle, col + 1);
                            Grid.SetRow(rectangle, 3 - i);
                        }
                        rectangle.Tag = "Z2";
                        break;
                    case Figures.L1:    // #
                                        // #
                                        // ##
                        if (i < 3)
                        {
                            // Three blocks stack down column col in rows 1 to 3, and the fourth
                            // block sits at the bottom right at (3, col+1).
                            Grid.SetColumn(rectangle, col);
                            Grid.SetRow(rectangle, i + 1);
                        }
                        else
                        {
                            Grid.SetColumn(rectangle, col + 1);
                            Grid.SetRow(rectangle, 3);
                        }
                        rectangle.Tag = "L1";
                        break;
                    case Figures.L2:    // #
                                        // ###
                        if (i < 3)
                        {
                            // Row 2 takes col to col+2, and the fourth block goes above the left
                            // end at (1, col).
                            Grid.SetColumn(rectangle, col + i);
                            Grid.SetRow(rectangle, 2);
                        }
                        else
                        {
                            Grid.SetColumn(rectangle, col);
                            Grid.SetRow(rectangle, 1);
                        }
                        rectangle.Tag = "L2";
                        break;
                    case Figures.L3:    // ##
                                        //  #
                                        //  #
                        if (i < 3)
                        {
                            // Column col takes rows 0 to 2, and the fourth block sits at the top
                            // left at (0, col-1).
                            Grid.SetColumn(rectangle, col);
                            Grid.SetRow(rectangle, i);
                        }
                        else
                        {
                            Grid.SetColumn(rectangle, col - 1);
                            Grid.SetRow(rectangle, 0);
                        }
                        rectangle.Tag = "L3";
                        break;
                    case Figures.L4:    // ###
                                        //   #
                        if (i < 3)
                        {
                            // The row runs leftward from col to col-2, so col is its right end,
                            // and the fourth block hangs below that end at (2, col).
                            Grid.SetColumn(rectangle, col - i);
                            Grid.SetRow(rectangle, 1);
                        }
                        else
                        {
                            Grid.SetColumn(rectangle, col);
                            Grid.SetRow(rectangle, 2);
                        }
                        rectangle.Tag = "L4";
                        break;
                    case Figures.J1:    //  #
                                        //  #
                                        // ##
                        if (i < 3)
                        {
                            // Column col takes rows 0 to 2, and the fourth block sits at the
                            // bottom left at (2, col-1).
                            Grid.SetColumn(rectangle, col);
                            Grid.SetRow(rectangle, i);
                        }
                        else
                        {
                            Grid.SetColumn(rectangle, col - 1);
                            Grid.SetRow(rectangle, 2);
                        }
                        rectangle.Tag = "J1";
                        break;
                    case Figures.J2:    //   #
                                        // ###
                        if (i < 3)
                        {
                            // Row 2 takes col to col+2, and the fourth block goes above the right
                            // end at (1, col+2).
                            Grid.SetColumn(rectangle, col + i);
                            Grid.SetRow(rectangle, 2);
                        }
                        else
                        {
                            Grid.SetColumn(rectangle, col + 2);
                            Grid.SetRow(rectangle, 1);
                        }
                        rectangle.Tag = "J2";
                        break;
                    case Figures.J3:    // ##
                                        // #
                                        // #
                        if (i < 3)
                        {
                            // Column col takes rows 1 to 3, and the fourth block sits at the top
                            // right at (1, col+1).
                            Grid.SetColumn(rectangle, col);
                            Grid.SetRow(rectangle, i + 1);
                        }
                        else
                        {
                            Grid.SetColumn(rectangle, col + 1);
                            Grid.SetRow(rectangle, 1);
                        }
                        rectangle.Tag = "J3";
                        break;
                    case Figures.J4:    // ###
                                        // #
                        if (i < 3)
                        {
                            // The row runs leftward from col to col-2, and the fourth block hangs
                            // below the left end at (2, col-2).
                            Grid.SetColumn(rectangle, col - i);
                            Grid.SetRow(rectangle, 1);
                        }
                        else
                        {
                            Grid.SetColumn(rectangle, col - 2);
                            Grid.SetRow(rectangle, 2);
                        }
                        rectangle.Tag = "J4";
                        break;
                    case Figures.T1:    // ###
                                        //  #
                        if (i < 3)
                        {
                            // Row 1 takes col to col+2, and the fourth block hangs below the
                            // middle at (2, col+1).
                            Grid.SetColumn(rectangle, col + i);
                            Grid.SetRow(rectangle, 1);
                        }
                        else
                        {
                            Grid.SetColumn(rectangle, col + 1);
                            Grid.SetRow(rectangle, 2);
                        }
                        rectangle.Tag = "T1";
                        break;
                    case Figures.T2:    // #
                                        // ##
                                        // #
                        if (i < 3)
                        {
                            // Column col takes rows 1 to 3, and the fourth block sticks out to the
                            // right of the middle at (2, col+1).
                            Grid.SetColumn(rectangle, col);
                            Grid.SetRow(rectangle, i + 1);
                        }
                        else
                        {
                            Grid.SetColumn(rectangle, col + 1);
                            Grid.SetRow(rectangle, 2);
                        }
                        rectangle.Tag = "T2";
                        break;
                    case Figures.T3:    //  #
                                        // ###
                        if (i < 3)
                        {
                            // Row 2 takes col to col+2, and the fourth block sits above the middle
                            // at (1, col+1).
                            Grid.SetColumn(rectangle, col + i);
                            Grid.SetRow(rectangle, 2);
                        }
                        else
                        {
                            Grid.SetColumn(rectangle, col + 1);
                            Grid.SetRow(rectangle, 1);
                        }
                        rectangle.Tag = "T3";
                        break;
                    case Figures.T4:    //  #
                                        // ##
                                        //  #
                        if (i < 3)
                        {
                            // Column col takes rows 0 to 2, and the fourth block sticks out to the
                            // left of the middle at (1, col-1).
                            Grid.SetColumn(rectangle, col);
                            Grid.SetRow(rectangle, i);
                        }
                        else
                        {
                            Grid.SetColumn(rectangle, col - 1);
                            Grid.SetRow(rectangle, 1);
                        }
                        rectangle.Tag = "T4";
                        break;
                    case Figures.I1:    // #
                                        // #
                                        // #
                                        // #
                        Grid.SetColumn(rectangle, col);
                        Grid.SetRow(rectangle, i);
                        rectangle.Tag = "I1";
                        break;
                    case Figures.I2:    // ####

                        // The horizontal bar fills col to col+3 in row 1. With col at most 6 it
                        // ends at column 9 or earlier.
                        Grid.SetColumn(rectangle, col + i);
                        Grid.SetRow(rectangle, 1);
                        rectangle.Tag = "I2";
                        break;
                }
                // Block order matters beyond placement: RotateFigure turns the shape around the
                // block at index 1.
                rectangles.Add(rectangle);
            }
            return rectangles;
        }
        /// <summary>
        /// Конец игры
        /// </summary>
        private void LineDefeat()
        {
            // Checks only landed blocks. Any block in rows 0 to 3 shows the defeat panel and stops
            // both timers. It runs at the start of Destroy_Row, before full rows are removed, so a
            // landed block in the red zone ends the game even when its row would clear.
            foreach (var item in all_figures)
            {
                foreach (var rect in item)
                {
                    if (Grid.GetRow(rect) < 4)
                    {
                        if (isVolume)
                        {
                            try
                            {
                                player_Defeat.Play();
                            }
                            catch (FileNotFoundException) { }
                            catch (FormatException) { }
                        }
                        (FindResource("Menu_Animation_On") as Storyboard).Begin();
                        // The game stays stopped until Restart_ starts the timers, or until a load
                        // followed by Resume starts them.
                        Defeat_Panel.Visibility = Visibility.Visible;
                        Menu_Background.Visibility = Visibility.Visible;
                        timer.Stop();
                        timer_Figures.Stop();
                    }
                }
            }
        }
        /// <summary>
        /// Перемешение фигуры вниз
        /// </summary>
        private void Move_Down_Figure()
        {
            // A running drop or rotation is left to finish, so no second drop is stacked on the
            // same blocks.
            if (isAnimating) return;
            // The drop distance is the smallest free run below any block. Example: blocks at rows
            // 5 and 6 of column 3 above a landed block at row 15 give runs of 9 and 8, so the
            // figure moves 8 rows. Its own blocks are not in all_figures and do not block each
            // other.
            int maxDown = All_Rows;
            foreach (Rectangle rect in current_figure)
            {
                int rowStart = Grid.GetRow(rect);
                int down = 0;
                // Stops either at the last row or at the first landed block below, so down is 0
                // for a block that is already resting.
                while (rowStart + down + 1 < All_Rows && !Collision(rect, rowStart + down + 1, Grid.GetColumn(rect)))
                {
                    down++;
                }
                if (down < maxDown)
                {
                    maxDown = down;
                }
            }
            // A 0.3 s drop. The Grid rows change only when the animation completes, and the
            // landing steps run in that completion handler.
            StartMoveDownAnimation(current_figure, maxDown, 0.3);
        }

        /// <summary>
        /// Запускает анимацию спуска и добавляет фигуру в список всех фигур после завершения анимации.
        /// </summary>
        /// <param name="rectangles">
        /// Список объектов <see cref="Rectangle"/>, представляющих части фигуры, которая будет перемещаться.
        /// </param>
        /// <param name="maxDown">
        /// Максимальное количество строк, на которое фигура должна спуститься.
        /// </param>
        /// <param name="Seconds">
        /// Длительность анимации в секундах.
        /// </param>
        private void StartMoveDownAnimation(List<Rectangle> rectangles, int maxDown, double Seconds)
        {
            // Stays set until every block's animation has completed. Gravity, swaps, mouse
            // steering and rotation check it, so the figure cannot move in the grid while it is
            // drawn moving.
            isAnimating = true;
            // Shared by the Completed handlers of all blocks in this call. It counts finished
            // blocks, so the landing steps run once, after the last one.
            int counter = 0;
            foreach (Rectangle rect in rectangles)
            {
                int start_Row = Grid.GetRow(rect);
                int end_Row = Grid.GetRow(rect) + maxDown;
                TranslateTransform transform = new TranslateTransform();
                rect.RenderTransform = transform;
                // The pixel distance uses the height of row 0 for every row, which holds while all
                // rows of Field have the same height.
                double cell_Height = Field.RowDefinitions[0].ActualHeight;
                double start_Y = 0;

                double overshoot_Y = start_Y + cell_Height * 1.05;
                // Example: a drop of 8 rows with 30 px cells gives end_Y = 240. The block is drawn
                // moving by the transform, and its Grid row stays the same until Completed.
                double end_Y = (end_Row - start_Row) * cell_Height;

                // FillBehavior.Stop makes the transform fall back to its base value when the
                // animation ends. Completed then sets Y to 0 and moves the Grid row, so the final
                // position comes from the row.
                DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames
                {
                    Duration = TimeSpan.FromSeconds(Seconds), // Общая продолжительность
                    FillBehavior = FillBehavior.Stop
                };

                // Ключевые кадры для спуска и небольшого "прыжка"
                animation.KeyFrames.Add(new EasingDoubleKeyFrame
                {
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.6)), // Середина
                    Value = overshoot_Y, // Сдвиг вниз
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn }
                });

                animation.KeyFrames.Add(new EasingDoubleKeyFrame
                {
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1)), // Завершение
                    Value = end_Y, // Окончательная позиция
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
                });

                // Fades the block over the same duration. Because of FillBehavior.Stop, opacity
                // falls back to its base value afterwards, and Completed also sets it to 1.
                DoubleAnimation fadeOut = new DoubleAnimation
                {
                    From = 1,
                    To = 0,
                    Duration = TimeSpan.FromSeconds(Seconds),
                    FillBehavior = FillBehavior.Stop
                };

                fadeOut.Completed += (s, e) =>
                {
                    rect.Opacity = 1;
                };

                // Five trails per block, with opacity 0.5, 0.4, 0.3, 0.2 and 0.1. Each lasts 0.2 s
                // longer than the one before: 0.3, 0.5, 0.7, 0.9 and 1.1 s for a 0.3 s drop.
                for (int i = 0; i < 5; i++)
                {
                    Rectangle trail = new Rectangle
                    {
                        Width = rect.Width,
                        Height = rect.Height,
                        RadiusX = rect.RadiusX,
                        RadiusY = rect.RadiusY,
                        Fill = new SolidColorBrush(Colors.GreenYellow), // или другой эффект
                        Opacity = 0.5 - i * 0.1
                    };
                    trails.Add(trail);
                    // A trail starts in its block's own cell and slides by the same pixel offset,
                    // so it follows the block down.
                    Grid.SetRow(trail, Grid.GetRow(rect));
                    Grid.SetColumn(trail, Grid.GetColumn(rect));
                    Field.Children.Add(trail);

                    // Анимация каждого "хвоста"
                    DoubleAnimation trail_animation = new DoubleAnimation
                    {
                        From = start_Y,
                        To = end_Y,
                        Duration = TimeSpan.FromSeconds(Seconds + i * 0.2),
                        FillBehavior = FillBehavior.Stop
                    };
                    DoubleAnimation trail_fadeOut = new DoubleAnimation
                    {
                        From = 0.5 - i * 0.1,
                        To = 0,
                        Duration = TimeSpan.FromSeconds(Seconds + i * 0.2),
                        FillBehavior = FillBehavior.Stop
                    };
                    TranslateTransform trail_transform = new TranslateTransform();
                    trail.RenderTransform = trail_transform;
                    trail_transform.BeginAnimation(TranslateTransform.YProperty, trail_animation);
                    trail.BeginAnimation(Rectangle.OpacityProperty, trail_fadeOut);
                }
                

                // Runs once per block. The first block to finish removes every trail in the shared
                // list, including trails of other blocks that are still animating.
                animation.Completed += (s, e) =>
                {
                    // Resets the transform before moving the Grid row, so the block is not shifted
                    // twice.
                    transform.Y = 0;
                    Grid.SetRow(rect, end_Row);
                    counter++;

                    foreach (var t in trails)
                    {
                        Field.Children.Remove(t);
                    }
                    trails.Clear();
                    // Проверка на то, что все анимации закончились
                    if (counter == rectangles.Count)
                    {
                        // Reached only after the last block's completion. From here on, the
                        // landing steps are the same as in Move_Figure.
                        isMove_animation = false;
                        counter = 0;

                        isAnimating = false;

                        if(isVolume)
                        {
                            try
                            {
                                player_Stop.Play();
                            }
                            catch (FileNotFoundException) { }
                            catch (FormatException) { }
                        }

                        // Stores a copy, because current_figure is cleared two lines below.
                        // Storing the same list would empty the landed figure as well.
                        all_figures.Add(new List<Rectangle>(current_figure));
                        Destroy_Row(current_figure);
                        current_figure.Clear();
                        // Every locked figure scores 10 points.
                        score += 10;
                        Score.Content = score;
                        Level_Up();
                        // Must come last: it replaces current_figure with the next queued figure
                        // and puts that figure on Field.
                        Next_To_Queue();

                    }
                };
                // Both animations start together on each block. The landing steps then wait for
                // the block-level counter to reach the figure's block count.
                transform.BeginAnimation(TranslateTransform.YProperty, animation);
                rect.BeginAnimation(Rectangle.OpacityProperty, fadeOut);
            }            
        }

        /// <summary>
        /// Перемещение вниз
        /// </summary>
        private void Move_Figure()
        {
            // A drop or rotation still running commits the figure's rows itself.
            if (isAnimating) return;
            // True when any block sits on the last row or has a landed block directly below it.
            bool isLanded = false;
                foreach (Rectangle rect in current_figure)
                {
                    if (Grid.GetRow(rect) + 1 == All_Rows || Collision(rect, Grid.GetRow(rect) + 1, Grid.GetColumn(rect)))
                    {
                        isLanded = true;
                        break;
                    }
                }
                // A figure locks only on the tick after it comes to rest, so it lies still for one
                // full gravity interval and can still be moved sideways.
                if (isLanded)
                {
                    if (isVolume)
                    {
                        try
                        {
                            player_Stop.Play();
                        }
                        catch (FileNotFoundException) { }
                        catch (FormatException) { }
                    }

                    // Same landing steps as the drop completion: copy into all_figures, clear
                    // rows, clear the list, add 10 points, update the level, then take the next
                    // figure.
                    all_figures.Add(new List<Rectangle>(current_figure));
                    Destroy_Row(current_figure);
                    current_figure.Clear();
                    score += 10;
                    Score.Content = score;
                    Level_Up();
                    Next_To_Queue();


                }
                else
                {
                    // Every block moves down exactly one row. The check above has already made
                    // sure that every target cell is free.
                    foreach (Rectangle rect in current_figure)
                    {
                        Grid.SetRow(rect, Grid.GetRow(rect) + 1);
                    }
                }
        }
        /// <summary>
        /// Коллизии (столкновения фигур)
        /// </summary>
        /// <param name="rect">если есть картинка, то коллизию определям с ней, если нет, то коллизия с её координатами координатами</param>
        /// <param name="row">Строкой ряд</param>
        /// <param name="col">Столбец</param>
        private bool Collision(Rectangle rect, int row, int col)
        {
            // With a null rect, only the exact cell (row, col) is tested; the ghost code uses
            // this. Otherwise a landed block at row counts as a hit in either rect's own column or
            // col. For downward checks these two columns are the same. The current figure is never
            // in all_figures, so it never collides with itself.
            foreach (var items in all_figures)
            {
                foreach (var item in items)
                {
                    if (rect == null)
                    {
                        // Текущая фигура
                        if (Grid.GetRow(item) == row && Grid.GetColumn(item) == col)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // Если линия (верх)
                        if (Grid.GetRow(item) == row && Grid.GetColumn(item) == Grid.GetColumn(rect))
                        {
                            return true;
                        }

                        // Если столбец (бока)
                        if (Grid.GetColumn(item) == col && Grid.GetRow(item) == row)
                        {
                            return true;
                        }
                    }

                }
            }
            // With no landed blocks, as after a restart, the result is always false.
            return false;
        }
        /// <summary>
        /// Уничтожения линии
        /// </summary>
        private void Destroy_Row(List<Rectangle> figure)
        {
            // Checks for defeat before any full row is removed.
            LineDefeat();
                // Список фигур
                List<Rectangle> elements_delete = new List<Rectangle>(); // Список рамок для уничтожения
                List<Rectangle> rows = new List<Rectangle>();
                // Список индексов строк
                List<int> row_index = new List<int>();
                // Scans the rows from top to bottom. A row is full when every column holds at
                // least one landed block.
                for (int i = 0; i < All_Rows; i++)
                {
                    bool line_complete = true;
                    // rows collects the blocks of the row being scanned. It is cleared for each
                    // new row, so the partial entries from a row that was not full are dropped.
                    rows.Clear();
                    for (int j = 0; j < All_Cols; j++)
                    {
                        int count = 0; // Проверка на существование 
                        foreach (List<Rectangle> item in all_figures)
                        {
                            // Проход по всей фигуре
                            foreach (Rectangle rect2 in item)
                            {
                                if (Grid.GetColumn(rect2) == j && Grid.GetRow(rect2) == i)
                                {
                                    rows.Add(rect2); // Добавление рамки в ряд, если она попала в ряд
                                    count++;
                                }
                            }
                        }
                        // A single empty column ends the check for this row at once.
                        if (count == 0)
                        {
                            line_complete = false;
                            break;
                        }
                    }
                    if (line_complete)
                    {
                        // Indices are added in increasing order, so the last entry is the lowest
                        // cleared row, which AnimateRowDestruction passes to Shift_Row.
                        row_index.Add(i); // Добавление индекса ряда, который будет уничтожен
                        if(row_index.Count == 0)
                        {
                            return;
                        }
                        if(isVolume)
                        {
                            try
                            {
                                player_Destroy.Play();
                            }
                            catch (FileNotFoundException) { }
                            catch (FormatException) { }
                        }
                        // The blocks of a full row leave all_figures right away, so Collision and
                        // later scans stop seeing them while they fade. They stay on Field until
                        // the fade storyboard completes.
                        foreach (var rect2 in rows) // Проход по списку рамок в уничтоженном ряду
                        {
                            elements_delete.Add(rect2);
                            foreach (var item in all_figures) // Проход по фигурам
                            {
                                for (int k = item.Count - 1; k >= 0; k--)
                                {
                                    if (item[k] == rect2) // Удаление рамки
                                    {
                                        item.RemoveAt(k);
                                    }
                                }
                            }
                        }
                        // 100 points per full row on top of the 10 for the lock. Example: four
                        // rows at once give 410 in total for that landing.
                        score += 100; // Счёт прибавляется
                        Score.Content = score;
                    }
                }
                // Called even when no row was full. In that case the lists are empty and no shift
                // follows.
                AnimateRowDestruction(elements_delete, row_index, row_index.Count);
        }

        /// <summary>
        /// Анимация уничтожения ряда
        /// </summary>
        private void AnimateRowDestruction(List<Rectangle> elements_delete, List<int> rows, int all_shift)
        {
            // Fades one block after another: block i starts at 0.1 * i s and fades for 0.1 s. One
            // row of 10 blocks ends at 1.0 s, and two rows of 20 blocks end at 2.0 s.
            Storyboard storyboard = new Storyboard();
            for (int i = 0; i < elements_delete.Count; i++)
            {
                // Set only when at least one block is to fade, and cleared in Completed.
                isDestroying = true;
                var rect = elements_delete[i];
                DoubleAnimation fade = new DoubleAnimation
                {
                    From = 1,
                    To = 0,
                    Duration = TimeSpan.FromSeconds(0.1),
                    BeginTime = TimeSpan.FromSeconds(i * 0.1)
                };
                // Привязка анимации к элементу
                Storyboard.SetTarget(fade, rect);
                Storyboard.SetTargetProperty(fade, new PropertyPath(Rectangle.OpacityProperty));
                storyboard.Children.Add(fade);

            }
            // После завершения анимации удаляем элементы из Grid и из списка all_figures
            storyboard.Completed += (s, e) =>
            {
                // Takes the faded blocks off the grid. Their list entries were already removed in
                // Destroy_Row.
                foreach (var rect in elements_delete)
                {
                    Field.Children.Remove(rect);
                    foreach (var item in all_figures)
                    {
                        foreach (var rect2 in item)
                        {
                            if (rect2 == rect)
                            {
                                item.Remove(rect2);
                            }
                        }
                    }
                }
                // Cleared before the shift starts, so left clicks can drop again while the blocks
                // above are still sliding down.
                isDestroying = false;
                if (rows.Count == 0)
                {
                    return;
                }
                // Everything above the lowest cleared row moves down by the number of cleared
                // rows below it. Example: rows 15 and 18 cleared moves blocks in rows 16 and 17
                // down 1 and blocks above 15 down 2.
                Shift_Row(rows, rows[rows.Count - 1]); // Сдвиг оставшихся рамок вниз
                
            };
            storyboard.Begin();
        }
        /// <summary>
        /// Сдвиг рамок вниз
        /// </summary>
        private void Shift_Row(List<int> rows, int line_row)
        {
            // Starts only after the fade has finished. Until then the blocks above a cleared row
            // keep their rows.
            foreach (var item in all_figures)
            {
                foreach (var rect in item)
                {
                    // Only blocks above line_row move, each by the cleared rows below it.
                    if (Grid.GetRow(rect) < line_row) // Если рамки выше уничтоженного ряда, то сдвигаем их на количество уничтоженных рядов
                    {
                        // Each block gets its own target row. Blocks at or below line_row have no
                        // cleared row below them and stay where they are.
                        Shift_Animation(rect, Grid.GetRow(rect), Grid.GetRow(rect) + rows.Count(r => r > Grid.GetRow(rect)));
                    }
                }
            }
        }

        /// <summary>
        /// Анимация сдвига
        /// </summary>
        private void Shift_Animation(Rectangle rect, int start_row, int end_row)
        {
            int counter = 0;
            // Replaces whatever transform the block had, such as a RotateTransform left from a
            // rotation.
            TranslateTransform transform = new TranslateTransform();
            rect.RenderTransform = transform;
            double cell_Height = Field.RowDefinitions[0].ActualHeight;
            double start_Y = 0;
            
            double overshoot_Y = start_Y + cell_Height * 1.05;
            // A pixel offset in the same form as the drop. Example: moving 2 rows with 30 px cells
            // gives end_Y = 60.
            double end_Y = (end_row - start_row) * cell_Height;
            // A 0.5 s shift. FillBehavior.Stop returns the transform to its base value, and
            // Completed sets the row.
            animation = new DoubleAnimationUsingKeyFrames
            {
                Duration = TimeSpan.FromSeconds(0.5),
                FillBehavior = FillBehavior.Stop
            };

            // Ключевые кадры для спуска и небольшого "прыжка"
            animation.KeyFrames.Add(new EasingDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.3)), // Середина
                Value = overshoot_Y, // Сдвиг вниз
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn }
            });

            animation.KeyFrames.Add(new EasingDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1)), // Завершение
                Value = end_Y, // Окончательная позиция
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            });

            // Последний кадр удаляет анимацию и присваивает фигуре финальное положение
            animation.Completed += (s, e) =>
            {
                transform.Y = 0;
                Grid.SetRow(rect, end_row);
                counter++;
            };

            transform.BeginAnimation(TranslateTransform.YProperty, animation);
        }

        /// <summary>
        /// Перемещение фигуры влево
        /// </summary>
        private void Control_Left_Click(object sender, RoutedEventArgs e)
        {
            // All blocks are checked before any of them moves, so the figure moves as a whole or
            // not at all. Column 0 is the left edge.
            foreach (Rectangle rect in current_figure)
            {
                if (Grid.GetColumn(rect) - 1 < 0 || Collision(rect, Grid.GetRow(rect), Grid.GetColumn(rect) - 1))
                {
                    return;
                }
            }
            foreach (Rectangle rect in current_figure)
            {
                // Every block moves one column left, which keeps the shape unchanged.
                Grid.SetColumn(rect, Grid.GetColumn(rect) - 1);
            }
        }
        /// <summary>
        /// Перемещение фигуры вправо
        /// </summary>
        private void Control_Right_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of the left move: the right edge is All_Cols - 1, and a single blocked block
            // stops the whole move.
            foreach (Rectangle rect in current_figure)
            {
                if (Grid.GetColumn(rect) + 1 >= All_Cols || Collision(rect, Grid.GetRow(rect), Grid.GetColumn(rect) + 1))
                {
                    return;
                }
            }
            foreach (Rectangle rect in current_figure)
            {
                // Every block moves one column right, which keeps the shape unchanged.
                Grid.SetColumn(rect, Grid.GetColumn(rect) + 1);
            }
        }
        /// <summary>
        /// Фигура провалилась вниз
        /// </summary>
        private void Control_Down_Click(object sender, RoutedEventArgs e)
        {
            // The ghost comes off first, since the drop itself shows where the figure lands.
            // Move_Down_Figure does nothing while another animation runs.
            RemoveProjection();
            Move_Down_Figure();
        }
        /// <summary>
        /// переход в меню
        /// </summary>
        private void Menu_Button_Click(object sender, RoutedEventArgs e)
        {
            // Pausing plays a click sound when sound is on.
            if (isVolume)
            {
                try
                {
                    player_Click.Play();
                }
                catch (FileNotFoundException) { }
                catch (FormatException) { }
            }

            // Pausing shows the menu overlay and stops both timers, so neither gravity nor the
            // clock runs until Resume or Restart starts them again.
            Menu_Background.Visibility = Visibility.Visible;
            Menu_Panel.Visibility = Visibility.Visible;
            Restart_Button.Visibility = Visibility.Visible;
            Volume_Button.Visibility = Visibility.Visible;
            (FindResource("Menu_Animation_On") as Storyboard).Begin();

            timer.Stop();
            timer_Figures.Stop();
        }
        /// <summary>
        /// закрыть программу
        /// </summary>
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole application, not just this window.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Возможность перемещения окна
        /// </summary>
        private void Dock_Panel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is held, so the button state is checked
            // first.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        /// <summary>
        /// Обработчик события таймера, который вызывает метод Move_Figure() при каждом срабатывании
        /// </summary>
        private void Timer_Elapsed(object sender, EventArgs e)
        {
            // One row of gravity per tick. How often it ticks depends on the interval Level_Up has
            // set.
            Move_Figure();
        }

        /// <summary>
        /// Обработчик события таймера, который обновляет отображаемое время игры и сохраняет данные о рекордах.
        /// </summary>
        private void Timer_Elapsed_time(object sender, EventArgs e)
        {
            // tickCount counts every tick, and the separate h:m:s fields roll over. Example: at 59
            // seconds the next tick sets seconds to 0 and adds a minute.
            tickCount++;
            // Seconds roll into minutes first, then minutes into hours at 60.
            if (seconds == 59)
            {
                minuts++;
                seconds = 0;
            }
            else
            {
                seconds++;
            }
            // Minutes roll into hours at 60. Hours have no upper limit.
            if (minuts == 60)
            {
                hours++;
                minuts = 0;
            }
            // Each part is padded to at least two digits: 7 hours show as "07", and 123 hours show
            // as "123".
            string hours_string = "";
            if (hours < 10)
            {
                hours_string += "0" + hours.ToString();
            }
            else
            {
                hours_string += hours.ToString();
            }
            string minuts_string = "";
            if (minuts < 10)
            {
                minuts_string += "0" + minuts.ToString();
            }
            else
            {
                minuts_string += minuts.ToString();
            }
            string seconds_string = "";
            if (seconds < 10)
            {
                seconds_string += "0" + seconds.ToString();
            }
            else
            {
                seconds_string += seconds.ToString();
            }

            Time_Label.Content = hours_string + ":" + minuts_string + ":" + seconds_string;

            // The records get the level, score, tick count and padded time parts, and are written
            // out on every tick, once per second.
            records.Update_Records(level, score, tickCount, hours_string, minuts_string, seconds_string);
            records.Save_Records();
        }
        /// <summary>
        /// Закрыть программу
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Ends the application, the same as Close_Button_Click.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Смена фигуры
        /// </summary>
        private void Change_Figure()
        {
            // A swap costs 10 points and is refused at score 0 and during a drop or rotation.
            if (score != 0 && !isAnimating)
            {
                // The switch sound plays only when the swap goes ahead.
                if (isVolume)
                {
                    try
                    {
                        player_Switch.Play();
                    }
                    catch (FileNotFoundException) { }
                    catch (FormatException) { }
                }

                // The 10 points come off before Level_Up, so a swap that goes below a multiple of
                // 250 lowers the level and slows gravity at once.
                score -= 10;
                Score.Content = score;
                Level_Up();

                // The blocks are taken off the field before current_figure is cleared.
                foreach (var rect in current_figure)
                {
                    // The swapped-out figure is thrown away, not put back into the queue.
                    Field.Children.Remove(rect);
                }
                current_figure.Clear();
                // The next queued figure replaces it, and a new figure joins the back of the
                // queue.
                Next_To_Queue();
            }  
        }

        /// <summary>
        /// Возможность перемещения окна в меню игры
        /// </summary>
        private void Menu_Background_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                // DragMove is only valid while the left button is held.
                this.DragMove();
            }
        }

        /// <summary>
        /// Отображение проекции фигуры, если навести курсор мыши на кнопку 
        /// </summary>
        private void Control_Down_MouseMove(object sender, MouseEventArgs e)
        {
            // Builds ghost copies of the current figure at its present cells. The copies are not
            // part of the figure, so moving them does not touch the real blocks.
            List<Rectangle> temp_current_figure = new List<Rectangle>();
            foreach (Rectangle rect in current_figure)
            {
                Rectangle rect_new = new Rectangle
                {
                    Width = rect.Width,
                    Height = rect.Height,
                    Stroke = Brushes.Yellow,
                    StrokeThickness = 1,
                    Opacity = 0.5,
                    RadiusX = 5,
                    RadiusY = 5
                };
                Grid.SetColumn(rect_new, Grid.GetColumn(rect));
                Grid.SetRow(rect_new, Grid.GetRow(rect));
                temp_current_figure.Add(rect_new);
            }
            // Moves the whole ghost down one row at a time until any block would pass the last row
            // or land on a landed block. The loop ends at the latest when a block reaches row 19.
            while (true)
            {
                bool isOk = true;
                foreach (Rectangle rect in temp_current_figure)
                {
                    // Uses the exact-cell form of Collision (a null rect), so only a landed block
                    // in the cell below stops the ghost.
                    if (Grid.GetRow(rect) + 1 >= All_Rows || Collision(null, Grid.GetRow(rect) + 1, Grid.GetColumn(rect)))
                    {
                        isOk = false;
                        break;
                    }
                }
                if (!isOk)
                {
                    break;
                }
                foreach (Rectangle rect in temp_current_figure)
                {
                    Grid.SetRow(rect, Grid.GetRow(rect) + 1);
                }
            }

            // The ghost is added to Field and recorded, so RemoveProjection can take it off when
            // the mouse leaves or a drop starts.
            foreach (Rectangle rect in temp_current_figure)
            {
                Field.Children.Add(rect);
                projected_figure.Add(rect); // Сохраняем проекцию
            }
        }
        /// <summary>
        /// Убирает проецирование фигуры с сетки игрового поля.
        /// </summary>
        private void RemoveProjection()
        {
            // Removes exactly the recorded ghost rectangles and empties the list, so a second call
            // does nothing.
            foreach (Rectangle rect in projected_figure)
            {
                Field.Children.Remove(rect);
            }
            projected_figure.Clear();
        }

        /// <summary>
        /// Вызывается при выводе курсора мыши за пределы кнопки
        /// </summary>
        private void Control_Down_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the drop button removes the ghost it showed.
            RemoveProjection();
        }
        /// <summary>
        /// При движении мыши по игровому полю
        /// </summary>
        private void Field_MouseMove(object sender, MouseEventArgs e)
        {
            // While a drop or rotation is animating, the figure's Grid cells must not change under
            // it.
            if (isAnimating) return;

            // The old ghost is removed first, because a new one is built for the new column.
            RemoveProjection();
 
            Point mousePosition = e.GetPosition(Field);

            // Получаем столбец, над которым сейчас находится курсор
            int targetColumn = 0;
            double currentWidth = 0;

            // Adds up column widths until the cursor's X falls inside one. Example: with 30 px
            // columns, X = 95 passes 30, 60 and 90 and lands in column 3. An X beyond every column
            // leaves targetColumn at 0.
            for (int i = 0; i < Field.ColumnDefinitions.Count; i++)
            {
                currentWidth += Field.ColumnDefinitions[i].ActualWidth;
                if (mousePosition.X < currentWidth)
                {
                    targetColumn = i;
                    break;
                }
            }
            bool isValid = true;
            // Сначала определяем минимальную колонку фигуры
            int minColumnInFigure = int.MaxValue;
            // The figure's leftmost column is the anchor that is moved to the cursor's column.
            foreach (var rect in current_figure)
            {
                int col = Grid.GetColumn(rect);
                if (col < minColumnInFigure)
                {
                    minColumnInFigure = col;
                }
            }
            // Проверяем возможность перемещения всей фигуры
            foreach (var rect in current_figure)
            {
                // Вычисляем, где будет находиться фрагмент, относительно минимальной колонки
                int column = Grid.GetColumn(rect);
                // Every block moves by the same amount, targetColumn - minColumnInFigure. Example:
                // a figure in columns 4 to 6 with the cursor in column 8 would move by 4 to
                // columns 8 to 10; column 10 is off the board, so nothing moves.
                int targetFragmentColumn = column + (targetColumn - minColumnInFigure);

                // Проверяем выход за границы
                if (targetFragmentColumn < 0 || targetFragmentColumn >= Field.ColumnDefinitions.Count)
                {
                    isValid = false;
                    break;
                }

                // Проверяем столкновения
                if (Collision(rect, Grid.GetRow(rect), targetFragmentColumn))
                {
                    isValid = false;
                    break;
                }
            }

            // When any block fails a check, the figure stays where it is and no ghost is shown.
            if (!isValid) return;

            // Удаляем старую фигуру
            foreach (var rect in current_figure)
            {
                // The blocks are removed and then added again below, with the move itself made by
                // SetColumn. The blocks end up as the last children of Field.
                Field.Children.Remove(rect);
            }

            // Перемещаем фигуру, сохраняя относительную структуру
            foreach (var rect in current_figure)
            {
                int column = Grid.GetColumn(rect);
                Grid.SetColumn(rect, column + (targetColumn - minColumnInFigure));
                Field.Children.Add(rect);
            }
            // Создаём "проекцию" падения
            List<Rectangle> projectedRectangles = new List<Rectangle>();
            // The ghost copies the moved figure's cells, which is why the figure is moved first.
            foreach (var rect in current_figure)
            {
                // The block has already moved to its target column, so the ghost takes that column.
                int projectedColumn = Grid.GetColumn(rect);
                // After the checks above this is always in range. It only guards against adding a
                // ghost block outside the board.
                if (projectedColumn < 0 || projectedColumn >= Field.ColumnDefinitions.Count)
                {
                    return;
                }
                Rectangle projectedRect = new Rectangle
                {
                    Width = rect.Width,
                    Height = rect.Height,
                    Stroke = Brushes.Yellow,
                    StrokeThickness = 1,
                    Opacity = 0.5,
                    RadiusX = 5,
                    RadiusY = 5
                };

                Grid.SetColumn(projectedRect, projectedColumn);
                Grid.SetRow(projectedRect, Grid.GetRow(rect));

                projectedRectangles.Add(projectedRect);
            }

            // Перемещаем проекцию вниз
            while (true)
            {
                // Same slide as in Control_Down_MouseMove: the ghost drops one row at a time while
                // every block's next cell is on the board and free.
                bool canMoveDown = true;

                foreach (var projectedRect in projectedRectangles)
                {
                    if (Grid.GetRow(projectedRect) + 1 >= All_Rows ||
                        Collision(null, Grid.GetRow(projectedRect) + 1, Grid.GetColumn(projectedRect)))
                    {
                        canMoveDown = false;
                        break;
                    }
                }

                if (!canMoveDown) break;

                foreach (var projectedRect in projectedRectangles)
                {
                    Grid.SetRow(projectedRect, Grid.GetRow(projectedRect) + 1);
                }
            }

            // Добавляем проекцию на Grid
            foreach (var projectedRect in projectedRectangles)
            {
                // Added after the real blocks, so the ghost appears on top of them.
                Field.Children.Add(projectedRect);
                projected_figure.Add(projectedRect);
            }
        }

        /// <summary>
        /// При выводе мыши за пределы игрового поля
        /// </summary>
        private void Field_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the field removes the ghost, so no ghost stays when the cursor is away from
            // the board.
            RemoveProjection();
        } 

        /// <summary>
        /// Перезапуск игры
        /// </summary>
        private void Restart_()
        {
            // The ghost goes first, then the gravity interval returns to the level-1 value of 1000
            // ms.
            RemoveProjection();
            timer_Figures.Interval = TimeSpan.FromMilliseconds(1000);

            Menu_Background.Visibility = Visibility.Collapsed;
            Defeat_Panel.Visibility = Visibility.Collapsed;

            // Both timers start again, which resumes a game that was paused or ended.
            timer.Start();
            timer_Figures.Start();
            

            // The clock and tickCount, the value used by saves and records, start from zero.
            seconds = 0; minuts = 0; hours = 0; tickCount = 0;
            score = 0;
            Score.Content = 0;
            level = 1;
            Level_Label.Content = "Level " + level.ToString();
            // All landed blocks are collected before the lists are cleared, so they can still be
            // taken off Field afterwards.
            List<Rectangle> elements_delete = new List<Rectangle>();

            foreach (List<Rectangle> rects in all_figures)
            {
                foreach (var rect in rects)
                {
                    elements_delete.Add(rect);
                }
            }
            all_figures.Clear();

            foreach (var rect in elements_delete)
            {
                for (int i = 0; i < all_figures.Count; i++)
                {
                    for (int j = 0; j < all_figures[i].Count; j++)
                    {
                        if (all_figures[i][j] == rect)
                        {
                            all_figures[i].RemoveAt(j);

                        }
                    }
                }
                // Removes each former landed block from the grid. The falling figure and the queue
                // are kept, so play goes on with them.
                Field.Children.Remove(rect);
            }
        }

        /// <summary>
        /// Анимация и перезапуск игры
        /// </summary>
        private void Restart_Click(object sender, RoutedEventArgs e)
        {
            // Создаём локальный делегат для временного подключения
            Storyboard sb = (Storyboard)FindResource("Menu_Animation_Off");

            // Menu_Animation_Off is a shared resource that Resume and both restart paths also
            // begin, so a handler that stayed attached would run on every later Begin.
            EventHandler handler = null;
            handler = (s, ev) =>
            {
                // Отписываемся, чтобы не выполнилось многократно
                sb.Completed -= handler;

                // The restart runs only after the menu animation has finished, so the board is
                // rebuilt behind the closed menu.
                Restart_();
            };
            sb.Completed += handler;

            sb.Begin();
        }

        /// <summary>
        /// Анимация и перезапуск
        /// </summary>
        private void Restart_Button_Click(object sender, RoutedEventArgs e)
        {
            Storyboard sb = (Storyboard)FindResource("Menu_Animation_Off");

            EventHandler handler = null;
            handler = (s, ev) =>
            {
                // Отписываемся, чтобы не выполнилось многократно
                sb.Completed -= handler;

                // After the restart, this path also hides the menu buttons and starts the timers.
                // Restart_ has already started them.
                Restart_();

                // После, например, вернуться из меню в игру:
                Menu_Background.Visibility = Visibility.Collapsed;
                Menu_Panel.Visibility = Visibility.Collapsed;
                Restart_Button.Visibility = Visibility.Collapsed;
                Volume_Button.Visibility = Visibility.Collapsed;

                timer.Start();
                timer_Figures.Start();
            };
            sb.Completed += handler;

            sb.Begin();
        }

        private void Volume_Button_Click(object sender, RoutedEventArgs e)
        {
            // Toggles sound and swaps the button image. CacheOption.OnLoad reads the whole image
            // during EndInit.
            if(!isVolume)
            {
                isVolume = true;
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri("volume.png", UriKind.Relative);
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                Volume_Button_img.Source = bitmap;
            }
            else
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri("no_volume.png", UriKind.Relative);
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                Volume_Button_img.Source = bitmap;
                isVolume = false;
            }
        }

        private void Field_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right click on the field swaps the current figure, with the cost and limits of
            // Change_Figure.
            Change_Figure();
        }

        private void Field_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // No drop starts while rows are fading. Move_Down_Figure also refuses while a drop or
            // rotation is animating.
            if(!isDestroying)
            {
                isMove_animation = true;
                RemoveProjection();
                Move_Down_Figure();
            }
        }

        private void Resume_Button_Click(object sender, RoutedEventArgs e)
        {
            // Hides the menu and starts the timers only after the closing animation has finished,
            // using the same self-detaching handler as the restart paths.
            Storyboard sb = (Storyboard)FindResource("Menu_Animation_Off");
            // The handler unsubscribes itself, as in Restart_Click, so resumes do not pile up.
            EventHandler handler = null;
            handler = (s, ev) =>
            {
                sb.Completed -= handler;

                Menu_Background.Visibility = Visibility.Collapsed;
                Menu_Panel.Visibility = Visibility.Collapsed;
                Restart_Button.Visibility = Visibility.Collapsed;
                Volume_Button.Visibility = Visibility.Collapsed;

                timer.Start();
                timer_Figures.Start();
            };
            sb.Completed += handler;
            sb.Begin();
        }

        private void Load_Game_Button_Click(object sender, RoutedEventArgs e)
        {
            // Switches the menu to the slot panel in load mode. Only Load_Button is shown, so a
            // click on a slot followed by Load reads that slot.
            Menu_Panel.Visibility = Visibility.Collapsed;
            Restart_Button.Visibility = Visibility.Collapsed;
            Volume_Button.Visibility = Visibility.Collapsed;
            Menu_Save.Visibility = Visibility.Visible;
            Load_Button.Visibility = Visibility.Visible;
            Cancel_Button.Visibility = Visibility.Visible;
            Title_Bar.Visibility = Visibility.Visible;
            Title_Save_Load.Content = "Выбор загружаемой игры";
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            // Closes the slot panel in either mode and resets every slot to the default
            // background. select_slot keeps its value.
            Menu_Save.Visibility = Visibility.Collapsed;
            Load_Button.Visibility = Visibility.Collapsed;
            Menu_Save.Visibility = Visibility.Collapsed;
            Save_Button.Visibility = Visibility.Collapsed;
            Cancel_Button.Visibility = Visibility.Collapsed;
            Title_Bar.Visibility = Visibility.Collapsed;
            Menu_Panel.Visibility = Visibility.Visible;
            Restart_Button.Visibility = Visibility.Visible;
            Volume_Button.Visibility = Visibility.Visible;
            Slot_1.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81")); 
            Slot_2.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81")); 
            Slot_3.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_4.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_5.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_6.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
        }

        private void Save_Game_Button_Click(object sender, RoutedEventArgs e)
        {
            // Same slot panel as loading, but with Save_Button, so the picked slot is written
            // instead of read.
            Menu_Panel.Visibility = Visibility.Collapsed;
            Restart_Button.Visibility = Visibility.Collapsed;
            Volume_Button.Visibility = Visibility.Collapsed;
            Menu_Save.Visibility = Visibility.Visible;
            Save_Button.Visibility = Visibility.Visible;
            Cancel_Button.Visibility = Visibility.Visible;
            Title_Bar.Visibility = Visibility.Visible;
            Title_Save_Load.Content = "Выбор места сохранения";
        }

        /// <summary>
        /// Every slot handler paints the other five slots back to the default background,
        /// highlights its own slot in light blue and records its number in select_slot.
        /// </summary>
        private void Slot_1_Click(object sender, RoutedEventArgs e)
        {
            Slot_2.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_3.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_4.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_5.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_6.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_1.Background = new SolidColorBrush(Colors.LightBlue);
            select_slot = 1;
        }

        private void Slot_2_Click(object sender, RoutedEventArgs e)
        {
            Slot_1.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_3.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_4.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_5.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_6.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_2.Background = new SolidColorBrush(Colors.LightBlue);
            select_slot = 2;
        }

        private void Slot_3_Click(object sender, RoutedEventArgs e)
        {
            Slot_1.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_2.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_4.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_5.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_6.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_3.Background = new SolidColorBrush(Colors.LightBlue);
            select_slot = 3;
        }

        private void Slot_4_Click(object sender, RoutedEventArgs e)
        {
            Slot_1.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_2.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_3.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_5.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_6.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_4.Background = new SolidColorBrush(Colors.LightBlue);
            select_slot = 4;
        }

        private void Slot_5_Click(object sender, RoutedEventArgs e)
        {
            Slot_1.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_2.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_3.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_4.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_6.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_5.Background = new SolidColorBrush(Colors.LightBlue);
            select_slot = 5;
        }

        private void Slot_6_Click(object sender, RoutedEventArgs e)
        {
            Slot_1.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_2.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_3.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_4.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_5.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
            Slot_6.Background = new SolidColorBrush(Colors.LightBlue);
            select_slot = 6;
        }

        private void Save_Button_Click(object sender, RoutedEventArgs e)
        {
            // The save goes into the picked slot; with none picked (0) nothing is saved.
            saves.Add_Save(select_slot, level, score, current_figure, all_figures, tickCount);
            // The label shows the time without padding. Example: 0 h 5 min 7 s reads "0:5:7",
            // while the clock shows "00:05:07". The background is reset, so the slot no longer
            // looks selected.
            if (select_slot == 1)
            {
                Slot_1.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
                Slot_1.Content = "Уровень: " + level.ToString() + ", счёт: " + score.ToString() + ", время: " + hours.ToString() + ":" + minuts.ToString() + ":" + seconds.ToString();
            }
            else if(select_slot == 2)
            {
                Slot_2.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
                Slot_2.Content = "Уровень: " + level.ToString() + ", счёт: " + score.ToString() + ", время: " + hours.ToString() + ":" + minuts.ToString() + ":" + seconds.ToString();
            }
            else if(select_slot == 3)
            {
                Slot_3.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
                Slot_3.Content = "Уровень: " + level.ToString() + ", счёт: " + score.ToString() + ", время: " + hours.ToString() + ":" + minuts.ToString() + ":" + seconds.ToString();
            }
            else if(select_slot == 4)
            {
                Slot_4.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
                Slot_4.Content = "Уровень: " + level.ToString() + ", счёт: " + score.ToString() + ", время: " + hours.ToString() + ":" + minuts.ToString() + ":" + seconds.ToString();
            }
            else if(select_slot == 5)
            {
                Slot_5.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
                Slot_5.Content = "Уровень: " + level.ToString() + ", счёт: " + score.ToString() + ", время: " + hours.ToString() + ":" + minuts.ToString() + ":" + seconds.ToString();
            }
            else if(select_slot == 6)
            {
                Slot_6.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF124C81"));
                Slot_6.Content = "Уровень: " + level.ToString() + ", счёт: " + score.ToString() + ", время: " + hours.ToString() + ":" + minuts.ToString() + ":" + seconds.ToString();
            }
        }

        private void Load_Button_Click(object sender, RoutedEventArgs e)
        {
            // A slot that holds no save returns null, and nothing else changes.
            Save_ s = saves.Select_Save(select_slot);
            if(s == null)
            {
                return;
            }
            // A game loaded from the game-over panel is resumed through the menu.
            Defeat_Panel.Visibility = Visibility.Collapsed;
            // Level and score come from the save. The gravity interval is not set here, so it
            // keeps the value from the game before the load.
            level = s.Level;
            score = s.Score;

            // The lists are emptied, but the old rectangles stay on Field until Update_Field
            // removes every Rectangle child.
            current_figure.Clear();
            all_figures.Clear();

            foreach(SerializableFigure item in s.CurrentFigurePositions)
            {
                Rectangle rectangle = new Rectangle();
                // Colours are matched by name. A name other than Red, Blue or Green leaves the
                // block with no block style.
                if (item.Color == "Red")
                {
                    rectangle.Style = (Style)FindResource("Red_Block_Rect");
                }
                else if (item.Color == "Blue")
                {
                    rectangle.Style = (Style)FindResource("Blue_Block_Rect");
                }
                else if (item.Color == "Green")
                {
                    rectangle.Style = (Style)FindResource("Green_Block_Rect");
                }

                current_figure.Add(rectangle);
                Grid.SetRow(rectangle, item.Row);
                Grid.SetColumn(rectangle, item.Column);
            }
            // Each saved figure becomes one inner list again, which keeps the grouping of landed
            // figures that the rest of the code scans.
            foreach(List<SerializableFigure> figure in s.AllFiguresPositions)
            {
                List<Rectangle> temp = new List<Rectangle>();
                foreach(SerializableFigure item in figure)
                {
                    Rectangle rectangle = new Rectangle();
                    if (item.Color == "Red")
                    {
                        rectangle.Style = (Style)FindResource("Red_Block_Rect");
                    }
                    else if (item.Color == "Blue")
                    {
                        rectangle.Style = (Style)FindResource("Blue_Block_Rect");
                    }
                    else if (item.Color == "Green")
                    {
                        rectangle.Style = (Style)FindResource("Green_Block_Rect");
                    }
                    temp.Add(rectangle);
                    Grid.SetRow(rectangle, item.Row);
                    Grid.SetColumn(rectangle, item.Column);
                    
                }
                all_figures.Add(temp);
            }
            // tickCount is restored and the clock continues from it in Update_Field.
            tickCount = s.TimerTick;
            Level_Label.Content =  "Level " + level.ToString();
            Score.Content = score;
            

            // Rebuilds the grid from the restored lists. The timers are not started here, so play
            // continues when the menu is resumed.
            Update_Field();
        }

        /// <summary>
        /// Обновление игрового поля
        /// </summary>
        private void Update_Field()
        {
            // Turns tickCount back into clock fields. Example: 3725 gives 3725 % 60 = 5 seconds,
            // 3725 / 60 % 60 = 2 minutes and 3725 / 3600 = 1 hour.
            seconds = tickCount % 60;
            minuts = tickCount / 60 % 60;
            hours = tickCount / 3600;
            List<Rectangle> temp = new List<Rectangle> ();
            // Rectangles are collected first, so Field.Children is not changed while it is being
            // enumerated. The Border outline is not a Rectangle and stays.
            foreach (var item in Field.Children)
            {
                var rect = item as Rectangle;
                if(rect != null)
                {
                    temp.Add(rect);
                }
            }
            // Clears blocks, ghosts and trails alike, since all of them are Rectangles.
            foreach (var item in temp)
            {
                Field.Children.Remove(item);
            }
            // Landed blocks go back first and the current figure after them.
            foreach (var item in all_figures)
            {
                foreach (var item2 in item)
                {
                    Field.Children.Add(item2);
                }
            }
            foreach(var item in current_figure)
            {
                Field.Children.Add(item);
            }
        }

        private void Records_Button_Click(object sender, RoutedEventArgs e)
        {
            // The records window is owned by this one and shown without blocking, so the game
            // window stays usable.
            records.Owner = this; // Устанавливаем главное окно как владельца
            records.Show();
        }

        private void Field_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A positive Delta turns one way and a negative Delta the other. A Delta of 0 does
            // nothing.
            if (e.Delta > 0)
            {
                RotateFigureClockwise();
            }
            else if (e.Delta < 0)
            {
                RotateFigureCounterClockwise();
            }
        }
        private void RotateFigureClockwise()
        {
            RotateFigure(true);
        }

        private void RotateFigureCounterClockwise()
        {
            RotateFigure(false);
        }

        /// <summary>
        /// Вращение фигуры
        /// </summary>
        private void RotateFigure(bool clockwise)
        {
            // The guard also blocks a second wheel step while a rotation is still animating.
            if (isAnimating) return;
            if (current_figure.Count == 0)
            {
                return;
            }
            // Set before the checks and cleared on each early return, so a rejected rotation does
            // not block later moves.
            isAnimating = true;

            // Определяем точку вращения
            Rectangle pivot = current_figure[1];
            int pivotRow = Grid.GetRow(pivot);
            int pivotCol = Grid.GetColumn(pivot);

            // Храним новое положение фигуры
            var newPositions = new List<(Rectangle rect, int newRow, int newCol)>();

            // Рассчитываем новые координаты
            foreach (Rectangle rect in current_figure)
            {
                int currentRow = Grid.GetRow(rect);
                int currentCol = Grid.GetColumn(rect);

                // Смещение относительно точки вращения
                int relativeRow = currentRow - pivotRow;
                int relativeCol = currentCol - pivotCol;

                // Новые координаты после вращения
                int rotatedRow, rotatedCol;
                if (clockwise)
                {
                    rotatedRow = -relativeCol;   // Поворот по часовой
                    rotatedCol = relativeRow;
                }
                else
                {
                    rotatedRow = relativeCol;    // Поворот против часовой
                    rotatedCol = -relativeRow;
                }

                int newRow = pivotRow + rotatedRow;
                int newCol = pivotCol + rotatedCol;

                // Проверка границ поля
                if (!CanMoveTo(newRow, newCol))
                {
                    isAnimating = false;
                    return;
                }

                // Сохраняем новое положение
                newPositions.Add((rect, newRow, newCol));
            }


            // Применяем анимацию вращения
            foreach (var rect in current_figure)
            {
                // Если у элемента нет поворота, создаём
                var rotateTransform = rect.RenderTransform as RotateTransform;
                if (rotateTransform == null)
                {
                    rotateTransform = new RotateTransform();
                    rect.RenderTransform = rotateTransform;
                    rect.RenderTransformOrigin = new System.Windows.Point(0.4, 0.4);
                }
                // Создаём анимацию вращения
                var rotationAnimation = new DoubleAnimation
                {
                    To = clockwise ? 90 : -90,         // Конечный угол (90 или -90)
                    Duration = TimeSpan.FromSeconds(0.1),
                    FillBehavior = FillBehavior.Stop  // Не оставляем в стопе, иначе рябит
                };

                // После завершения -- показать новую позицию в Grid
                rotationAnimation.Completed += (s, e) =>
                {
                    // Every block's Completed applies all of newPositions. Running it again sets
                    // the same cells, and the first completion already clears isAnimating.
                    rotateTransform.Angle = 0;  // сбрасываем временный угол
                    // Переносим фигуру в новое положение
                    foreach (var (r, nr, nc) in newPositions)
                    {
                        Grid.SetRow(r, nr);
                        Grid.SetColumn(r, nc);
                    }
                    isAnimating = false;
                };

                rotateTransform.BeginAnimation(RotateTransform.AngleProperty, rotationAnimation);
                
            }

        }
        /// <summary>
        /// Метод проверяет, возможно ли переместить элемент игры в заданную позицию на игровом поле.
        /// </summary>
        private bool CanMoveTo(int row_, int col_)
        {
            // Off the board in any direction is refused before the landed blocks are scanned.
            if (row_ < 0 || row_ >= All_Rows || col_ < 0 || col_ >= All_Cols)
            {
                return false;
            }

            foreach (var figure in all_figures)
            {
                foreach (var rect in figure)
                {
                    // Only landed blocks are tested. The current figure's own cells do not block
                    // its rotation.
                    if (Grid.GetRow(rect) == row_ && Grid.GetColumn(rect) == col_)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private void Minimize_Button_Click(object sender, RoutedEventArgs e)
        {
            // Minimizing also opens the pause menu and stops both timers, so the game does not run
            // while the window is minimized.
            this.WindowState = WindowState.Minimized;
            Menu_Button_Click(sender, e);
        }
    }
}
