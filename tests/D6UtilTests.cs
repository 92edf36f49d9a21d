/*
 * Each test gets its own temporary card file, because xUnit builds a new instance per test: the
 * constructor points HY14S_CARD at that file and Dispose deletes it. MakeCard fills the file
 * before the D6Util calls under test, and a test that skips it runs on an empty or deleted file.
 */
using System;
using System.IO;
using System.Text;
using Elvator.Util.Card;
using Xunit;

namespace Elvator.Util.Card.Tests
{
    /// <summary>
    /// D6Util on the Hy14s stand-in, whose card is the file named by HY14S_CARD.
    /// </summary>
    public class D6UtilTests : IDisposable
    {
        private readonly string card = Path.GetTempFileName();

        public D6UtilTests()
        {
            Environment.SetEnvironmentVariable("HY14S_CARD", card);
        }

        public void Dispose()
        {
            File.Delete(card);
        }

        /// <summary>
        /// 256 bytes of main memory holding text at offset, then the PSC as 6 hex characters.
        /// </summary>
        private void MakeCard(int offset, string text, string psc)
        {
            var bytes = new byte[256];
            // The text must end by byte 256, or CopyTo throws; MakeCard(32, "OLD", ...) fills
            // bytes 32 to 34 and leaves the rest zero.
            Encoding.ASCII.GetBytes(text).CopyTo(bytes, offset);
            File.WriteAllBytes(card, bytes);
            // The PSC follows as ASCII, which makes the file 262 bytes long.
            File.AppendAllText(card, psc);
        }

        [Fact]
        public void WriteThenReadBack()
        {
            MakeCard(0, "", "A1B2C3");
            // A lower-case password against an upper-case PSC must still write, so the check has
            // to ignore letter case.
            D6Util.Write(32, 8, "a1b2c3", "HELLO123");
            Assert.Equal("HELLO123", D6Util.Read(32, 8));
        }

        [Fact]
        public void NoCardAsksToInsertIt()
        {
            File.Delete(card);
            var ex = Assert.Throws<Exception>(() => D6Util.Read(32, 8));
            Assert.Equal("插入IC会员卡(注意芯片朝小键盘)", ex.Message);
        }

        [Fact]
        public void WrongPasswordLeavesCardAsItWas()
        {
            MakeCard(32, "OLD", "123456");
            var before = File.ReadAllBytes(card);
            var ex = Assert.Throws<Exception>(() => D6Util.Write(32, 8, "654321", "HELLO123"));
            Assert.Equal("密码验证失败", ex.Message);
            // The whole file, PSC included, must be byte-identical after the failed write.
            Assert.Equal(before, File.ReadAllBytes(card));
        }

        [Fact]
        public void FactoryPscWritesWithAnyPassword()
        {
            MakeCard(0, "", "FFFFFF");
            D6Util.Write(32, 8, "123456", "HELLO123");
            Assert.Equal("HELLO123", D6Util.Read(32, 8));
        }

        [Fact]
        public void ReadsOneByteAndMoreThanSixteen()
        {
            MakeCard(0, "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmn", "FFFFFF");
            Assert.Equal("A", D6Util.Read(0, 1));
            Assert.Equal("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmn", D6Util.Read(0, 40));
        }

        [Fact]
        public void ReadRetriesAtNextOffsetUntilLengthRunsOut()
        {
            MakeCard(32, "XY", "FFFFFF");
            // Bytes 31 and 34 are zero, yet reading bytes 31 to 34 must yield "XY"; bytes 40 to 42
            // are all zero, so that read must fail.
            Assert.Equal("XY", D6Util.Read(31, 4));
            var ex = Assert.Throws<Exception>(() => D6Util.Read(40, 3));
            Assert.Equal("数据读取失败", ex.Message);
        }
    }
}
