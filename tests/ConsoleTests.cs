/*
 * Checks the console text the I2C API produces: the note for a pin the control block lacks, and
 * the line layout of a buffer dumped to the log.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

// Console.SetOut is process-wide, and every TestHost logs through the console.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class ConsoleTests
    {
        private readonly TestHost _host = new TestHost();

        /// <summary>
        /// Returns the lines written while the action runs; finally restores the previous writer
        /// even if the action throws, so later tests still reach the real console.
        /// </summary>
        private static string[] Capture(Action action)
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString().Split(Environment.NewLine);
        }

        [Fact]
        public void ReadingAPinTheControlLacksGivesFalseAndANote()
        {
            // Starts true so the assertion shows ReadPin really returned false.
            var result = true;
            var lines = Capture(() => result = _host.Api.ReadPin("EX99"));
            Assert.False(result);
            Assert.Contains("DUT1 - Pin does not exist - Can not be read.", lines);
        }

        [Fact]
        public void BufferLogHasTheStartTextThen64HexBytesALine()
        {
            // 65 bytes: the first 64 fill one line as two hex digits and a space each, and byte 64
            // (0x40) spills alone onto a third line.
            var buffer = Enumerable.Range(0, 65).Select(i => (byte)i).ToArray();
            var lines = Capture(() => _host.Api.WriteBufferToLogFile("Page 0", buffer));
            Assert.Equal("Page 0", lines[0]);
            Assert.Equal(string.Concat(buffer.Take(64).Select(b => $"{b:X2} ")), lines[1]);
            Assert.Equal("40 ", lines[2]);
        }
    }
}
