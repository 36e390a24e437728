using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;

namespace Game_Tetris{
    /// <summary>
    /// XmlSerializer needs public properties and the parameterless constructor below; the attribute
    /// alone does not affect XML output.
    /// </summary>
    [Serializable]
    public class Save_ //Save_ класс -- часть класса Saves_
    {
        //Здесь хранится конкретная информация для одного сохранения
        //level -- уровень сложности
        //score -- счёт игрока
        //Number -- номер сохранения, нужен для слота сохранения, чтобы в контекстном меню отображал,какое именно сохранение загружать, если их несколько.
        //TimerTick -- время игры
        //CurrentFigurePositions -- сериализованная фигура. Не можем сохранить целую Rectangle, поэтому будем конвертировать её в более простой класс - SerializableFigure
        //AllFiguresPositions -- сериализованные фигуры, которые игрок уже опустил на поле

        //Фигуры сериализуются в отдельном классе, так как у Rectangle нет полей для сохранения цвета в простом виде
        //Поэтому, используем класс SerializableFigure, который сохраняет позицию фигуры и её цвет в строковом формате
        //Таким образом, Rectangle сериализуется в более удобном формате.

        //Класс SerializableFigure -- это способ сохранения Rectangle фигуры
        //При загрузке, они преобразуются обратно в целую Rectangle(цвет загружается с файла)

        public int Level { get; set; }
        public int Score { get; set; }
        public int Number { get; set; }
        public int TimerTick {  get; set; }     
        public List<SerializableFigure> CurrentFigurePositions { get; set; }
        public List<List<SerializableFigure>> AllFiguresPositions { get; set; }


        /// <summary>
        /// Rectangles cannot be serialized directly, so each block is reduced to its grid row,
        /// column and a colour name.
        /// </summary>
        public Save_(int number, int level, int score, List<Rectangle> currentFigure, List<List<Rectangle>> allFigures, int timerTick)
        {
            Number = number;
            Level = level;
            Score = score;
            TimerTick = timerTick;

            // These must equal the exact brush colours used for blocks; any other colour is saved
            // as an empty string.
            var redColor = (Color)ColorConverter.ConvertFromString("#FFFA3B3B");       //Red
            var greenColor = (Color)ColorConverter.ConvertFromString("#FF3BFA69");     //Green
            var blueColor = (Color)ColorConverter.ConvertFromString("#FF3B46FA");      //Blue
            //Синхронизация цветов

            CurrentFigurePositions = new List<SerializableFigure>();
            foreach (var item in currentFigure)
            {
                string colorString="";

                // Non-solid brushes also leave the colour string empty.
                if (item.Fill is SolidColorBrush solidColorBrush) //Для конвертации цвета фигуры в строковый формат
                {
                    Color color = solidColorBrush.Color;

                    if (color == redColor) 
                    {
                        colorString = "Red";
                    }
                    else if (color == greenColor)
                    {
                        colorString = "Green";
                    }
                    else if (color == blueColor)
                    {
                        colorString = "Blue";
                    }
                }
                CurrentFigurePositions.Add(new SerializableFigure
                {
                    Row = Grid.GetRow(item),
                    Column = Grid.GetColumn(item),
                    Color = colorString
                });
            }

            // One inner list per landed figure, preserving grouping of blocks as they were on the
            // field.
            AllFiguresPositions = new List<List<SerializableFigure>>();
            foreach (var list in allFigures)
            {
                List<SerializableFigure> temp = new List<SerializableFigure>();
                foreach (var item in list)
                {
                    string colorString="";

                    if (item.Fill is SolidColorBrush solidColorBrush) //Для конвертации цвета фигуры в строковый формат
                    {
                        Color color = solidColorBrush.Color;

                        if (color == redColor)
                        {
                            colorString = "Red";
                        }
                        else if (color == greenColor)
                        {
                            colorString = "Green";
                        }
                        else if (color == blueColor)
                        {
                            colorString = "Blue";
                        }
                    }
                    temp.Add(new SerializableFigure
                    {
                        Row = Grid.GetRow(item),
                        Column = Grid.GetColumn(item),
                        Color = colorString
                    });
                }
                AllFiguresPositions.Add(temp);
            }
            //Таким образом, сохраняются все заполненные фигурами блоки игрового поля
        }

        /// <summary>
        /// Required by XmlSerializer to create instances during Deserialize.
        /// </summary>
        public Save_() { }
    }

    [Serializable]
    public class SerializableFigure
    {
        public int Row { get; set; }
        public int Column { get; set; }
        public string Color { get; set; }

        public SerializableFigure() { }
    }
    //Таким образом, сохраняются идентичные копии фигуры на момент сохранения




    class Saves_ //contains all saves
    {
        //Сохранения хранятся в xml
        //Будут сохранны только заполненные фигурами блоки
        //Каждый файл содержит 6 переменных:
        //Level -- Уровень сложности
        //Score -- Счёт игрока
        //Number -- Номер сохранения, чтобы контекстное меню загружало нужное
        //TimerTick -- Время игры
        //CurrentFigurePositions -- Сериализованная текущая фигура
        //AllFigurePositions -- Список сериализованных фигур, уже лежащих на поле


        private List<Save_> saves;
        /// <summary>
        /// Slots are numbered 1 to count - 1; Add_Save writes nothing for any other number.
        /// </summary>
        private int count = 7; //7 -- Количество сохранений (!!Лучше не изменять!!)
        public Saves_() { saves = new List<Save_>(); }

        /// <summary>
        /// Добавление сохранения в выбранный слот
        /// </summary>
        /// <param name="number"></param>
        /// <param name="level"></param>
        /// <param name="score"></param>
        /// <param name="current_figure"></param>
        /// <param name="all_figures"></param>
        public void Add_Save(int number, int level, int score, List<Rectangle> current_figure, List<List<Rectangle>> all_figures, int timer_tick)
        {
            // Outside slots 1 to 6 (none picked) the call does nothing and no file is written.
            if (number > 0 && number < count)
            {
                // The file name and Number match the slot: slot 1 is save1.xml. A new save
                // replaces the slot's earlier one.
                Save_ save = new Save_(number, level, score, current_figure, all_figures, timer_tick);
                saves.RemoveAll(old => old.Number == number);
                saves.Add(save);

                XmlSerializer ser = new XmlSerializer(typeof(Save_));

                // FileMode.Create overwrites an existing file with the same slot number.
                using (FileStream fs = new FileStream("save"+ number.ToString() + ".xml", FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    ser.Serialize(fs, save);
                }
            }
        }

        /// <summary>
        /// Запрос на выбор сохранения
        /// </summary>
        /// <param name="sel"></param>
        /// <returns></returns>
        public Save_ Select_Save(int sel)
        {
            // sel is the slot number; null when no save holds it.
            return saves.Find(save => save.Number == sel);
        }

        public void Load_Saves(Button Slot_1, Button Slot_2, Button Slot_3, Button Slot_4, Button Slot_5, Button Slot_6)
        {
            Find_Saves(Slot_1, Slot_2, Slot_3, Slot_4, Slot_5, Slot_6);
        }

        /// <summary>
        /// Загрузка сохранений в область сохранений, отрисовка в слоты, пока возможно
        /// </summary>
        private void Find_Saves(Button Slot_1, Button Slot_2, Button Slot_3, Button Slot_4, Button Slot_5, Button Slot_6)
        {

            // Saves are looked up in the current working directory, which is also where Add_Save
            // writes them.
            DirectoryInfo folder = new DirectoryInfo(Directory.GetCurrentDirectory());
            if (folder.Exists)
            {
                try
                {
                    // Only files named as Add_Save names them (save1.xml to save6.xml) are read,
                    // in the order GetFiles returns them.
                    FileInfo[] files = folder.GetFiles("save?.xml");

                    foreach (FileInfo file in files) {
                        var ser = new XmlSerializer(typeof(Save_));

                        // The file is opened by name relative to the working directory, the same
                        // folder that was listed.
                        using (Stream reader = File.OpenRead(file.Name))
                        {
                            Save_ sav;
                            try
                            {
                                sav = (Save_)ser.Deserialize(reader);
                            }
                            catch (InvalidOperationException)
                            {
                                // A file that is not a save is skipped; the files after it are
                                // still read.
                                continue;
                            }

                            // Select_Save finds a save by its Number, the slot button filled here.
                            saves.Add(sav);

                            // A Number outside 1 to 6 is still loaded into the list but gets no
                            // slot button.
                            if (sav.Number == 1)
                            {
                                Slot_1.Content = "Уровень: " + sav.Level + ", счёт: " + sav.Score + ", время: " + sav.TimerTick;
                            }
                            else if (sav.Number == 2)
                            {
                                Slot_2.Content = "Уровень: " + sav.Level + ", счёт: " + sav.Score + ", время: " + sav.TimerTick;
                            }
                            else if (sav.Number == 3)
                            {
                                Slot_3.Content = "Уровень: " + sav.Level + ", счёт: " + sav.Score + ", время: " + sav.TimerTick;
                            }
                            else if (sav.Number == 4)
                            {
                                Slot_4.Content = "Уровень: " + sav.Level + ", счёт: " + sav.Score + ", время: " + sav.TimerTick;
                            }
                            else if (sav.Number == 5)
                            {
                                Slot_5.Content = "Уровень: " + sav.Level + ", счёт: " + sav.Score + ", время: " + sav.TimerTick;
                            }
                            else if (sav.Number == 6)
                            {
                                Slot_6.Content = "Уровень: " + sav.Level + ", счёт: " + sav.Score + ", время: " + sav.TimerTick;
                            }
                            
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Listing or opening the files failed; saves read before that stay loaded and
                    // shown.
                    Console.WriteLine(ex.Message);
                }
            }

            else
            {
                Console.WriteLine("Path is not exists");
            }
        }
    }
}
