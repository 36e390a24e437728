/*
 * Shows the best level, score and time in a draggable window and passes loading, updating and
 * saving to one Records_ object, which already reads the records file when the window is
 * constructed.
 */
using System.Windows;
using System.Windows.Input;

namespace Game_Tetris{
    /// <summary>
    /// Логика взаимодействия для Records.xaml
    /// </summary>
    public partial class Records : Window
    {
        Records_ records = new Records_();
        public Records()
        {
            InitializeComponent();
        }

        private void Dock_Panel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            // Hiding keeps the window and its records alive so it can be shown again.
            Hide();
        }
        public void Load_Records()
        {
            records.Load_Records();
        }
        public void Update_Records(int new_level, int new_score, int tick_count_, string hours, string minuts, string seconds)
        {
            // A tick count of 1 makes the time label show the stored record instead of the new
            // time.
            records.Update_Records(new_level, new_score, tick_count_, Time_Record, Score_Record, Level_Record, hours, minuts, seconds);
        }
        public void Save_Records()
        {
            records.Save_Records();
        }
    }
}
