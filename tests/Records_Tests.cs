/*
 * Checks that constructing Records_ loads records.dat and that Save_Records writes it back as
 * three Int32 values followed by three BinaryWriter strings. The constructor and Dispose move the
 * process into a private temporary directory and back, so the relative file name each test uses
 * never reaches real data.
 */
using System;
using System.IO;
using Game_Tetris;
using Xunit;

namespace Game_Tetris.Tests
{
    /// <summary>
    /// Records_ reads and writes records.dat in the working directory, so every test runs in a
    /// fresh temporary one.
    /// </summary>
    public class Records_Tests : IDisposable
    {
        /// <summary>
        /// Captured when the field is initialised, before the constructor changes directory, so
        /// Dispose can restore it.
        /// </summary>
        private readonly string old_directory = Directory.GetCurrentDirectory();
        private readonly string temp_directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public Records_Tests()
        {
            Directory.CreateDirectory(temp_directory);
            Directory.SetCurrentDirectory(temp_directory);
        }

        public void Dispose()
        {
            // The directory is restored before it is deleted, because Windows will not delete the
            // current directory.
            Directory.SetCurrentDirectory(old_directory);
            Directory.Delete(temp_directory, true);
        }

        [Fact]
        public void Records_Are_Read_And_Written_Back_Byte_For_Byte()
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create("records.dat")))
            {
                writer.Write(3);
                writer.Write(510);
                writer.Write(500);
                // Each string is written with a length prefix, here one byte, so "20" takes three
                // bytes.
                writer.Write("20");
                writer.Write("08");
                writer.Write("00");
            }
            byte[] written = File.ReadAllBytes("records.dat");

            Records_ records = new Records_();
            // Deleting the file after construction shows that the save comes from values held in
            // memory, not from a copy of the old file.
            File.Delete("records.dat");
            records.Save_Records();

            Assert.Equal(written, File.ReadAllBytes("records.dat"));
        }

        [Fact]
        public void A_Truncated_Records_File_Keeps_What_Was_Read()
        {
            // Save_Records truncates the file first, so a failed save can leave only part of it.
            using (BinaryWriter writer = new BinaryWriter(File.Create("records.dat")))
            {
                writer.Write(3);
            }

            new Records_().Save_Records();

            using (BinaryReader reader = new BinaryReader(File.OpenRead("records.dat")))
            {
                Assert.Equal(3, reader.ReadInt32());
                // The second value was never in the file, so it is saved as zero.
                Assert.Equal(0, reader.ReadInt32());
            }
        }

        [Fact]
        public void Without_A_Records_File_Save_Writes_Zeros_And_Empty_Times()
        {
            new Records_().Save_Records();

            using (BinaryReader reader = new BinaryReader(File.OpenRead("records.dat")))
            {
                Assert.Equal(0, reader.ReadInt32());
                Assert.Equal(0, reader.ReadInt32());
                Assert.Equal(0, reader.ReadInt32());
                Assert.Equal("", reader.ReadString());
                Assert.Equal("", reader.ReadString());
                Assert.Equal("", reader.ReadString());
                // Position equal to Length shows that nothing follows the six values.
                Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
            }
        }
    }
}
