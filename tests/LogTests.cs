/*
 * Checks the 16-byte log records that Log writes to a .raw file and that close packs into the
 * .azr. Records closes a log and unpacks its single zip; Zips walks an .azr backwards one zip at a
 * time. Two tests run Log in a separate csharp process: one to survive the rollover past the size
 * limit, the other to run the close under faketime. The remaining tests check which writeByte
 * calls yield a record and how writeASCIIStr splits text.
 */
using CANDeviceSelector.CanBusSocket;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Log: 16-byte records (6 timestamp bytes YYMMDDhhmmssfff, 2 ID bytes, 8 data bytes) in
    /// LOG/&lt;device&gt;/*.raw, packed into the .azr on close.
    /// </summary>
    public class LogTests
    {
        /// <summary>
        /// Closes the log, which must leave one .azr holding the zipped .raw and no .raw beside
        /// it, and returns the records the .raw held.
        /// </summary>
        private static byte[][] Records(Log log)
        {
            // Closing is what zips the .raw into the .azr, so the directory checks only hold after
            // this call.
            log.close();
            Assert.Empty(Directory.GetFiles(log.filePath, "*.raw"));
            Assert.Equal(new[] { log.AllZipRawFName }, Directory.GetFiles(log.filePath, "*.azr"));
            byte[] all = Assert.Single(Zips(log.AllZipRawFName));
            // The content is cut into whole 16-byte records; a trailing part shorter than 16 bytes
            // would be dropped by the integer division.
            return Enumerable.Range(0, all.Length / 16).Select(i => all.Skip(i * 16).Take(16).ToArray()).ToArray();
        }

        /// <summary>
        /// Splits the .azr, a concatenation of one-entry zips, into the content of each entry,
        /// first zip first.
        /// </summary>
        private static byte[][] Zips(string azr)
        {
            byte[] all = File.ReadAllBytes(azr);
            var entries = new List<byte[]>();
            // The zips are read from the end of the file backwards, because only a zip's final
            // bytes say where it begins.
            for (int end = all.Length; end > 0; )
            {
                // Each zip ends in a 22-byte record giving its central directory's size and offset.
                int start = end - 22 - BitConverter.ToInt32(all, end - 10) - BitConverter.ToInt32(all, end - 6);
                using (var zip = new ZipArchive(new MemoryStream(all, start, end - start), ZipArchiveMode.Read))
                using (var entry = new MemoryStream())
                {
                    Assert.Single(zip.Entries).Open().CopyTo(entry);
                    // Inserting at 0 undoes the backwards walk, so the result lists the first zip
                    // first.
                    entries.Insert(0, entry.ToArray());
                }
                end = start;
            }
            return entries.ToArray();
        }

        private static Log NewLog()
        {
            // A fresh directory named by a GUID keeps each test's .raw and .azr files apart from
            // other runs.
            return new Log("Dongle", Path.Combine(Path.GetTempPath(), "log-" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void Writers_MakeRecordsOfTimestampIdAndData_ThatCloseZipsIntoTheAzr()
        {
            var log = NewLog();
            byte[] frame20 = new byte[20];
            // In a 20-byte frame the ID is at bytes 5 and 6 and the data at 10 to 17; the record
            // stores the ID bytes in the opposite order, giving 0x07, 0x71.
            frame20[5] = 0x71; frame20[6] = 0x07;
            for (int i = 0; i < 8; i++) frame20[10 + i] = (byte)(i + 1);
            byte[] frame19 = new byte[19];
            // A 19-byte frame carries the ID at bytes 4 and 5 and the data at 9 to 16, one byte
            // earlier than the 20-byte form.
            frame19[4] = 0x81; frame19[5] = 0x00;
            for (int i = 0; i < 8; i++) frame19[9 + i] = (byte)(0x10 + i);

            log.writeByte(frame20);
            log.writeByte(frame19);
            // A 10-byte frame, and below a 7-byte data array, yield no record, which is why five
            // writes produce three records.
            log.writeByte(new byte[10]);
            log.writeByte(0x12771, new byte[] { 9, 8, 7, 6, 5, 4, 3, 2 });
            log.writeByte(0x771, new byte[7]);
            var records = Records(log);

            Assert.Equal(3, records.Length);
            Assert.Equal(new byte[] { 0x07, 0x71, 1, 2, 3, 4, 5, 6, 7, 8 }, records[0].Skip(6));
            Assert.Equal(new byte[] { 0x00, 0x81, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17 }, records[1].Skip(6));
            // Only the low two bytes of the ID reach the record: 0x12771 is stored as 0x27, 0x71.
            Assert.Equal(new byte[] { 0x27, 0x71, 9, 8, 7, 6, 5, 4, 3, 2 }, records[2].Skip(6));
            long time = records[0].Take(6).Aggregate(0L, (t, b) => (t << 8) | b);
            // The six timestamp bytes form a big-endian number of 15 decimal digits; dividing by
            // 10^9 drops the nine digits of hhmmssfff and leaves yyMMdd.
            Assert.Equal(long.Parse(DateTime.Now.ToString("yyMMdd")), time / 1000000000);
        }

        [Fact]
        public void PastFiftyMegabytes_TheRawRollsOverOntoTheAzr_AndTheProgramSurvivesTheClose()
        {
            string root = Path.Combine(Path.GetTempPath(), "log-" + Guid.NewGuid().ToString("N"));
            string dir = Path.Combine(root, "LOG", "Big");
            Directory.CreateDirectory(root);
            // The log runs in a program of its own, because an exception on the rollover timer's
            // thread ends a program but not this test host. A new .raw named in the same second
            // would replace the first, so the rollover waits a second.
            string program = @"var log = new CANDeviceSelector.CanBusSocket.Log(""Big"", System.IO.Directory.GetCurrentDirectory());
                var data = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
                for (int i = 0; i < 52428800 / 16; i++) log.writeByte(0x123, data);
                System.Threading.Thread.Sleep(1000);
                for (int i = 0; i < 1000; i++) log.writeByte(0x123, data);
                System.Console.WriteLine(""rolled over"");
                System.Console.ReadLine();
                log.close();
                System.Threading.Thread.Sleep(500);";
            var start = new ProcessStartInfo("csharp", "-r:" + typeof(Log).Assembly.Location + " -e \"" + program.Replace("\"", "\\\"") + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = root
            };
            using (var run = Process.Start(start))
            {
                Assert.Equal("rolled over", run.StandardOutput.ReadLine());
                // The old .raw may still exist while it is being zipped, so this polls for up to
                // five seconds until one .raw is left.
                for (int i = 0; i < 50 && Directory.GetFiles(dir, "*.raw").Length > 1; i++) Thread.Sleep(100);
                Assert.Single(Directory.GetFiles(dir, "*.raw"));
                string azr = Assert.Single(Directory.GetFiles(dir, "*.azr"));
                // The child writes 52428800 / 16 = 3,276,800 records, then 1,000 more; the first
                // zip holds 3,276,801 records (52,428,816 bytes), so one record from the second
                // batch lands in the rolled-over file and 999 stay in the new .raw.
                Assert.Equal(52428816, Assert.Single(Zips(azr)).Length);

                // The empty line releases the child's ReadLine so it goes on to close the log;
                // exit code 0 shows the close did not end the program with an exception.
                run.StandardInput.WriteLine();
                Assert.True(run.WaitForExit(60000));
                Assert.Equal(0, run.ExitCode);
                Assert.Empty(Directory.GetFiles(dir, "*.raw"));
                var zips = Zips(azr);
                Assert.Equal(new[] { 52428816, 999 * 16 }, zips.Select(z => z.Length));
                byte[] record = { 0x01, 0x23, 1, 2, 3, 4, 5, 6, 7, 8 };
                // Bytes 0 to 5 of each record are the timestamp and are skipped; every other byte
                // must match the ID and data the child wrote.
                Assert.All(zips, z => Assert.True(Enumerable.Range(0, z.Length).All(i => i % 16 < 6 || z[i] == record[i % 16 - 6])));
            }
            Directory.Delete(root, true);
        }

        [Fact]
        public void Close_OnTheFirstOfAMonth_LeavesTheRawFileOfThe15th()
        {
            string root = Path.Combine(Path.GetTempPath(), "log-" + Guid.NewGuid().ToString("N"));
            string dir = Path.Combine(root, "LOG", "Dongle");
            Directory.CreateDirectory(dir);
            string other = Path.Combine(dir, "2026.12.15.8.0.0.raw");
            File.WriteAllBytes(other, new byte[16]);
            // The log runs in a program of its own under faketime, on 1 December.
            string program = @"var log = new CANDeviceSelector.CanBusSocket.Log(""Dongle"", System.IO.Directory.GetCurrentDirectory());
                log.writeByte(0x123, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
                log.close();";
            // timeout ends the child after 60 seconds, and the 70-second wait below leaves margin
            // for it.
            var start = new ProcessStartInfo("timeout", "60 faketime \"2026-12-01 10:05:00\" csharp -r:" + typeof(Log).Assembly.Location + " -e \"" + program.Replace("\"", "\\\"") + "\"")
            {
                UseShellExecute = false, WorkingDirectory = root
            };
            using (var run = Process.Start(start))
            {
                Assert.True(run.WaitForExit(70000));
                Assert.Equal(0, run.ExitCode);
            }
            // The existing .raw of 16 zero bytes, named for another day of the month, must come
            // through the close untouched.
            Assert.Equal(new byte[16], File.ReadAllBytes(other));
            string azr = Assert.Single(Directory.GetFiles(dir, "*.azr"));
            // The .azr is named from the faked clock with unpadded fields and no seconds.
            Assert.Equal("2026.12.1.10.5.azr", Path.GetFileName(azr));
            Assert.Equal(new byte[] { 0x01, 0x23, 1, 2, 3, 4, 5, 6, 7, 8 }, Assert.Single(Zips(azr)).Skip(6));
            Directory.Delete(root, true);
        }

        [Fact]
        public void WriteASCIIStr_PadsAShortTextAndSplitsALongOneIntoNumberedFrames()
        {
            var log = NewLog();
            log.writeASCIIStr("abc");
            log.writeASCIIStr("abcdefghijklmnopqrst");
            var records = Records(log);

            Assert.Equal(4, records.Length);
            Assert.All(records, r => Assert.Equal(new byte[] { 0xFF, 0xFF }, r.Skip(6).Take(2)));
            // A short text becomes one record whose first data byte is its length, zero-padded to
            // eight bytes; the ID bytes are 0xFF, 0xFF.
            Assert.Equal(new byte[] { 3, (byte)'a', (byte)'b', (byte)'c', 0, 0, 0, 0 }, records[0].Skip(8));
            // A 20-character text starts with 0x10 and the length, carrying 6 characters; records
            // 0x21 and 0x22 carry 7 each, so 6 + 7 + 7 = 20.
            Assert.Equal(new byte[] { 0x10, 20 }.Concat(System.Text.Encoding.ASCII.GetBytes("abcdef")), records[1].Skip(8));
            Assert.Equal(new byte[] { 0x21 }.Concat(System.Text.Encoding.ASCII.GetBytes("ghijklm")), records[2].Skip(8));
            Assert.Equal(new byte[] { 0x22 }.Concat(System.Text.Encoding.ASCII.GetBytes("nopqrst")), records[3].Skip(8));
        }
    }
}
