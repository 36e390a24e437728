using System;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace Game_Tetris{
    /// <summary>
    /// Plain binary fields; the on-disk layout is fixed by the write order in Save_Records, not by
    /// this attribute.
    /// </summary>
    [Serializable]
    public class Records_ //Records_ класс -- часть класса Records
    {
        //Содержит время прохождения уровня, счёт и самый высокий уровень 
        //При каждом прохождении уровня обновляет данные, если достигли лучшего результата
        //При загрузке приложения выгружает данные из файла(при их наличии), иначе-- устанавливает по умолчанию

        private int level;
        private int score;
        /// <summary>
        /// Compared against new tick counts to decide whether the stored time strings are replaced.
        /// </summary>
        private int tick_count;
        private string seconds;
        private string minuts;
        private string hours;

        public Records_(){Load_Records();}

        /// <summary>
        /// Загрузка рекордов из файла
        /// </summary>
        public void Load_Records()
        {
            // With no file, fields keep their defaults: zero numbers and null time strings.
            if (!File.Exists("records.dat"))
            {
                return;
            }
            try
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead("records.dat")))
                {
                    // Read order must match the write order in Save_Records exactly; reordering
                    // either side corrupts every value after the change.
                    level = reader.ReadInt32();
                    score = reader.ReadInt32();
                    tick_count = reader.ReadInt32();
                    seconds = reader.ReadString();
                    minuts = reader.ReadString();
                    hours = reader.ReadString();
                }
            }
            // A locked or truncated file (a failed save empties it first) keeps what was read and
            // the defaults for the rest.
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Обновление рекордов, если лучше прошлых
        /// </summary>
        /// <param name="new_level"></param>
        /// <param name="new_score"></param>
        /// <param name="new_tick_count"></param>
        /// <param name="Time_Record"></param>
        /// <param name="Score_Record"></param>
        /// <param name="Level_Record"></param>
        /// <param name="hours"></param>
        /// <param name="minuts"></param>
        /// <param name="seconds"></param>
        public void Update_Records(int new_level, int new_score, int new_tick_count, Label Time_Record, Label Score_Record, Label Level_Record, string hours, string minuts, string seconds)
        {
            if (new_level > level)
            {
                level = new_level;
            }
            if(new_score > score)
            {
                score = new_score;
            }
            // A tick count of 1 shows the stored best time without replacing it, so the label is
            // filled at the start of a game.
            if(new_tick_count == 1)
            {
                Time_Record.Content = this.hours + ":" + this.minuts + ":" + this.seconds;
            }
            else if (new_tick_count > tick_count)
            {
                // The time strings are kept only together with the tick count that produced them,
                // so the stored time always matches tick_count.
                tick_count = new_tick_count;

                Time_Record.Content = hours + ":" + minuts + ":" + seconds;

                this.hours = hours;
                this.minuts = minuts;
                this.seconds = seconds;
            }
            // Score and level labels are refreshed on every call, even when neither improved.
            Score_Record.Content = score;
            Level_Record.Content = level;
        }

        /// <summary>
        /// Выгрузка рекордов
        /// </summary>
        public void Save_Records()
        {
            try
            {
                // FileMode.Create truncates any previous file, so the whole record set is
                // rewritten each time.
                using (BinaryWriter writer = new BinaryWriter(new FileStream("records.dat", FileMode.Create, FileAccess.Write, FileShare.None)))
                {
                    writer.Write(level);
                    writer.Write(score);
                    writer.Write(tick_count);
                    // BinaryWriter cannot write a null string; empty strings keep the layout
                    // readable by Load_Records.
                    writer.Write(seconds ?? "");
                    writer.Write(minuts ?? "");
                    writer.Write(hours ?? "");
                }
            }
            catch
            {
            }
        }
    }
}
