using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Elvator.Util.Card;
using Xunit;

namespace Elvator.Util.Card.Tests
{
    /// <summary>
    /// D8Util on the rfapi stand-in, whose card is the file named by RFAPI_CARD: here a Mifare 1K
    /// image of 0xFF bytes, so every sector has the factory key.
    /// </summary>
    public class D8UtilTests : IDisposable
    {
        private readonly string card = Path.GetTempFileName();

        public D8UtilTests()
        {
            File.WriteAllBytes(card, Enumerable.Repeat((byte)0xFF, 1024).ToArray());
            Environment.SetEnvironmentVariable("RFAPI_CARD", card);
        }

        public void Dispose()
        {
            File.Delete(card);
        }

        [Fact]
        public void WriteThenReadBackWithFactoryKey()
        {
            D8Util.Write(1, 1, null, "ABCDEFGHIJKLMNOP");
            Assert.Equal("ABCDEFGHIJKLMNOP", D8Util.Read(1, 1, null));
        }

        /// <summary>
        /// Runs in new processes of the example: in this warmed-up one the memory after a short
        /// array happens to be zero, so bytes written from past its end would not show.
        /// </summary>
        [Fact]
        public void ShortDataIsPaddedWithZeros()
        {
            Example("d8-write 1 2 - hello");
            Assert.Equal("hello" + new string('\0', 11) + Environment.NewLine, Example("d8-read 1 2 -"));
        }

        private static string Example(string arguments)
        {
            var start = new ProcessStartInfo("mono", "Example.exe " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        [Fact]
        public void PasswordMustBeKeyAOfSector()
        {
            D8Util.Write(2, 1, null, "ABCDEFGHIJKLMNOP");
            D8Util.Write(2, 3, null, "123456ABCDEFGHIJ");
            Assert.Equal("ABCDEFGHIJKLMNOP", D8Util.Read(2, 1, "123456"));
            Assert.Equal("密码验证失败", Assert.Throws<Exception>(() => D8Util.Read(2, 1, "654321")).Message);
            Assert.Equal("密码验证失败", Assert.Throws<Exception>(() => D8Util.Read(2, 1, null)).Message);
        }

        [Fact]
        public void NoCardAsksToPlaceItAgain()
        {
            File.Delete(card);
            var ex = Assert.Throws<Exception>(() => D8Util.Read(1, 1, null));
            Assert.Equal("读卡失败,请重新放置", ex.Message);
        }

        [Fact]
        public void PieceOutsideSectorFailsToRead()
        {
            var ex = Assert.Throws<Exception>(() => D8Util.Read(1, 4, null));
            Assert.Equal("数据读取失败", ex.Message);
        }
    }
}
