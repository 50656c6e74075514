/*
 * Records CAN frames as fixed 16-byte records in a .raw file under the LOG folder and the device's
 * subfolder, and packs finished .raw files into one .azr file. Each record holds a 6-byte
 * timestamp, 2 ID bytes and 8 data bytes; bytes 6 to 15 are XORed with keys in APP mode, and
 * always for text records. All write methods share one open stream. When that stream passes 50 MB
 * it is closed, a one-shot timer zips it into the .azr and a new .raw file is opened. close zips
 * the last file together with the other .raw files from the archive's date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Text;

namespace CANDeviceSelector.CanBusSocket
{
    public class Log
    {
        /// <summary>
        /// Holds the device folder once the constructor has run; fname is the current .raw path and
        /// AllZipRawFName the full .azr path.
        /// </summary>
        public string filePath = "";
        public string zipFName = "";
        public string fname = "";
        public string AllZipRawFName = "";
        public byte[] Data;
        /// <summary>
        /// Stream for the current .raw file; initFilePath replaces it, and every write method
        /// writes through it.
        /// </summary>
        private FileStream fs;
        /// <summary>
        /// Ten-byte XOR mask applied to record bytes 6 to 15, the ID and data part of each record.
        /// </summary>
        private readonly byte[] keys = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        public Log(string _DeviceName, string _filePath)
        {
            Data = new byte[0];
            filePath = Path.Combine(_filePath, @"LOG");
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }
            filePath = Path.Combine(filePath, _DeviceName);
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }
            // Parts are not zero-padded: hour 9 and minute 5 give a name ending ".9.5.azr". A Log
            // built in the same minute reuses the existing archive.
            AllZipRawFName = DateTime.Now.Year.ToString() + "." + DateTime.Now.Month.ToString() + "." + DateTime.Now.Day.ToString() + "." + DateTime.Now.Hour.ToString() + "." + DateTime.Now.Minute.ToString() + ".azr";
            AllZipRawFName = Path.Combine(filePath, AllZipRawFName);
            if (!File.Exists(AllZipRawFName))
            {
                // Opened and closed at once so the archive exists even if nothing is ever zipped
                // into it.
                using (FileStream fs = new FileStream(AllZipRawFName, FileMode.Create))
                {
                }
            }
            initFilePath();
        }
        private void initFilePath()
        {
            // Named down to the second, so a second file created in the same second has the same
            // name.
            fname = DateTime.Now.Year.ToString() + "." + DateTime.Now.Month.ToString() + "." + DateTime.Now.Day.ToString() + "." + DateTime.Now.Hour.ToString() + "." + DateTime.Now.Minute.ToString() + "." + DateTime.Now.Second.ToString() + ".raw";
            fname = Path.Combine(filePath, fname);
            // An existing file with this name is deleted and replaced by an empty one.
            if (File.Exists(fname))
            {
                File.Delete(fname);
            }
            fs = File.Create(fname);
        }
        /// <summary>
        /// Writes UTF-8 text straight into the .raw stream with no record framing; GetBytes emits
        /// no byte-order mark, and empty strings are skipped.
        /// </summary>
        public void write(string _w)
        {
            if (_w != "")
            {
                UTF8Encoding utf8 = new UTF8Encoding(true);
                Byte[] encodedBytes = utf8.GetBytes(_w);
                fs.Write(encodedBytes, 0, encodedBytes.Length);
            }
        }
        /// <summary>
        /// Accepts only 20- or 19-byte buffers; other lengths write nothing, but the size check at
        /// the end still runs.
        /// </summary>
        public void writeByte(byte[] _buf)
        {
            if (_buf.Length == 20)
            {
                // Packs the local time as decimal digits YYMMDDhhmmssfff; the time of day
                // 14:07:09.123 contributes 140709123. Only the low 48 bits go into bytes 0 to 5,
                // most significant first.
                long time = 0;
                time = DateTime.Now.Year - 2000;
                time *= 10000000000000;
                time += DateTime.Now.Month * 100000000000;
                time += DateTime.Now.Day * 1000000000L;
                time += DateTime.Now.Hour * 10000000;
                time += DateTime.Now.Minute * 100000;
                time += DateTime.Now.Second * 1000;
                time += DateTime.Now.Millisecond;
                byte[] wtByte = new byte[16];
                wtByte[0] = Convert.ToByte((time >> 40) & 0xff);
                wtByte[1] = Convert.ToByte((time >> 32) & 0xff);
                wtByte[2] = Convert.ToByte((time >> 24) & 0xff);
                wtByte[3] = Convert.ToByte((time >> 16) & 0xff);
                wtByte[4] = Convert.ToByte((time >> 8) & 0xff);
                wtByte[5] = Convert.ToByte((time >> 0) & 0xff);
                // Source byte 6 then byte 5 become the two ID bytes, and source bytes 10 to 17
                // become the eight data bytes.
                wtByte[6] = _buf[6];
                wtByte[7] = _buf[5];
                wtByte[8] = _buf[10];
                wtByte[9] = _buf[11];
                wtByte[10] = _buf[12];
                wtByte[11] = _buf[13];
                wtByte[12] = _buf[14];
                wtByte[13] = _buf[15];
                wtByte[14] = _buf[16];
                wtByte[15] = _buf[17];
                if (CAN.LogMode == CAN._LOG_MODE_.APP)
                {
                    for (int i = 0; i < 10; i++)
                        wtByte[i + 6] ^= keys[i];
                }
                fs.Write(wtByte, 0, wtByte.Length);
            }
            else if (_buf.Length == 19)
            {
                long time = 0;
                time = DateTime.Now.Year - 2000;
                time *= 10000000000000;
                time += DateTime.Now.Month * 100000000000;
                time += DateTime.Now.Day * 1000000000L;
                time += DateTime.Now.Hour * 10000000;
                time += DateTime.Now.Minute * 100000;
                time += DateTime.Now.Second * 1000;
                time += DateTime.Now.Millisecond;
                byte[] wtByte = new byte[16];
                wtByte[0] = Convert.ToByte((time >> 40) & 0xff);
                wtByte[1] = Convert.ToByte((time >> 32) & 0xff);
                wtByte[2] = Convert.ToByte((time >> 24) & 0xff);
                wtByte[3] = Convert.ToByte((time >> 16) & 0xff);
                wtByte[4] = Convert.ToByte((time >> 8) & 0xff);
                wtByte[5] = Convert.ToByte((time >> 0) & 0xff);
                // The same layout as the 20-byte case, shifted down by one source byte.
                wtByte[6] = _buf[5];
                wtByte[7] = _buf[4];
                wtByte[8] = _buf[9];
                wtByte[9] = _buf[10];
                wtByte[10] = _buf[11];
                wtByte[11] = _buf[12];
                wtByte[12] = _buf[13];
                wtByte[13] = _buf[14];
                wtByte[14] = _buf[15];
                wtByte[15] = _buf[16];
                if (CAN.LogMode == CAN._LOG_MODE_.APP)
                {
                    for (int i = 0; i < 10; i++)
                        wtByte[i + 6] ^= keys[i];
                }
                fs.Write(wtByte, 0, wtByte.Length);
            }
            if (fs.Length > 52428800)//50mb
            {
                fs.Close();
                _ZipFilePath = fname;
                // The timer is never stored. It fires once, 100 ms later, and zips the closed file.
                new System.Threading.Timer(new TimerCallback(trZipFile_Tick), new AutoResetEvent(false), 100, Timeout.Infinite);
                initFilePath();
            }
        }
        /// <summary>
        /// Needs at least 8 data bytes; extra bytes are ignored and shorter buffers write nothing.
        /// The low 16 bits of CanID are stored most significant first, so 0x123 becomes 01 23.
        /// </summary>
        public void writeByte(uint CanID, byte[] _buf)
        {
            if (_buf.Length >= 8)
            {
                long time = 0;
                time = DateTime.Now.Year - 2000;
                time *= 10000000000000;
                time += DateTime.Now.Month * 100000000000;
                time += DateTime.Now.Day * 1000000000L;
                time += DateTime.Now.Hour * 10000000;
                time += DateTime.Now.Minute * 100000;
                time += DateTime.Now.Second * 1000;
                time += DateTime.Now.Millisecond;
                byte[] wtByte = new byte[16];
                wtByte[0] = Convert.ToByte((time >> 40) & 0xff);
                wtByte[1] = Convert.ToByte((time >> 32) & 0xff);
                wtByte[2] = Convert.ToByte((time >> 24) & 0xff);
                wtByte[3] = Convert.ToByte((time >> 16) & 0xff);
                wtByte[4] = Convert.ToByte((time >> 8) & 0xff);
                wtByte[5] = Convert.ToByte((time >> 0) & 0xff);
                wtByte[6] = Convert.ToByte((CanID >> 8) & 0xff);
                wtByte[7] = Convert.ToByte((CanID >> 0) & 0xff);
                wtByte[8] = _buf[0];
                wtByte[9] = _buf[1];
                wtByte[10] = _buf[2];
                wtByte[11] = _buf[3];
                wtByte[12] = _buf[4];
                wtByte[13] = _buf[5];
                wtByte[14] = _buf[6];
                wtByte[15] = _buf[7];
                if (CAN.LogMode == CAN._LOG_MODE_.APP)
                {
                    for (int i = 0; i < 10; i++)
                        wtByte[i + 6] ^= keys[i];
                }
                fs.Write(wtByte, 0, wtByte.Length);
                if (fs.Length > 52428800)//50mb
                {
                    fs.Close();
                    _ZipFilePath = fname;
                    new System.Threading.Timer(new TimerCallback(trZipFile_Tick), new AutoResetEvent(false), 100, Timeout.Infinite);
                    initFilePath();
                }
            }
        }
        /// <summary>
        /// Splits the UTF-8 text into 8-byte frames in the style of ISO 15765-2. Up to 7 bytes fit
        /// one frame: a length byte, the data, then zero padding. Longer text gets a first frame
        /// (0x1 plus the high length bits, the low length byte, 6 data bytes) and then numbered
        /// frames of 7 bytes each. A 20-byte string gives 10 14 plus 6 bytes, 21 plus 7 bytes, and
        /// 22 plus the last 7.
        /// </summary>
        public void writeASCIIStr(string _ASCIIStr)
        {
            List<byte> byteAry = new List<byte>(new UTF8Encoding(true).GetBytes(_ASCIIStr));
            Dictionary<int, List<byte>> frames = new Dictionary<int, List<byte>>();
            int indx = 0;
            frames.Add(indx, new List<byte>());
            if (byteAry.Count > 7)
            {
                byte flag = 0x10;
                byte datlen = 0;//數據長度
                // The bits of the length above the low byte are ORed into the low nibble next to
                // the 0x10 marker.
                flag |= (byte)(byteAry.Count >> 8);
                frames[indx].Add(flag);
                datlen = (byte)(byteAry.Count & 0xff);
                frames[indx].Add(datlen);
                int idx = 0;
                frames[indx].AddRange(byteAry.GetRange(idx, 6));
                indx++;
                idx += 6;
                byte sequence = 0x21;
                while (byteAry.Count - idx > 7)
                {
                    frames.Add(indx, new List<byte>());
                    frames[indx].Add(sequence);
                    frames[indx].AddRange(byteAry.GetRange(idx, 7));
                    indx++;
                    // Sequence bytes run 0x21 to 0x2F and then wrap to 0x20.
                    sequence = (sequence == 0x2f) ? (byte)0x20 : (byte)(sequence + 1);
                    idx += 7;
                }
                if (byteAry.Count > idx)
                {
                    frames.Add(indx, new List<byte>());
                    frames[indx].Add(sequence);
                    frames[indx].AddRange(byteAry.GetRange(idx, byteAry.Count - idx));
                    // The last frame is zero-padded to 8 bytes so every frame fills a record.
                    for (int i = frames[indx].Count; i < 8; i++)
                    {
                        frames[indx].Add(0);
                    }
                }
            }
            else
            {
                frames[indx].Add((byte)byteAry.Count);
                frames[indx].AddRange(byteAry.ToArray());
                for (int i = frames[indx].Count; i < 8; i++)
                {
                    frames[indx].Add(0);
                }
            }
            for (int i = 0; i < frames.Count; i++)
            {
                long time = 0;
                time = DateTime.Now.Year - 2000;
                time *= 10000000000000;
                time += DateTime.Now.Month * 100000000000;
                time += DateTime.Now.Day * 1000000000L;
                time += DateTime.Now.Hour * 10000000;
                time += DateTime.Now.Minute * 100000;
                time += DateTime.Now.Second * 1000;
                time += DateTime.Now.Millisecond;

                byte[] wtByte = new byte[16];
                wtByte[0] = Convert.ToByte((time >> 40) & 0xff);
                wtByte[1] = Convert.ToByte((time >> 32) & 0xff);
                wtByte[2] = Convert.ToByte((time >> 24) & 0xff);
                wtByte[3] = Convert.ToByte((time >> 16) & 0xff);
                wtByte[4] = Convert.ToByte((time >> 8) & 0xff);
                wtByte[5] = Convert.ToByte((time >> 0) & 0xff);
                // ID bytes 0xFF 0xFF mark text records, and the mask below is applied whatever
                // LogMode is.
                wtByte[6] = 0xFF;
                wtByte[7] = 0xFF;
                wtByte[8] = frames[i][0];
                wtByte[9] = frames[i][1];
                wtByte[10] = frames[i][2];
                wtByte[11] = frames[i][3];
                wtByte[12] = frames[i][4];
                wtByte[13] = frames[i][5];
                wtByte[14] = frames[i][6];
                wtByte[15] = frames[i][7];
                for (int j = 0; j < 10; j++)
                    wtByte[j + 6] ^= keys[j];
                fs.Write(wtByte, 0, wtByte.Length);
                if (fs.Length > 52428800)//50mb
                {
                    fs.Close();
                    _ZipFilePath = fname;
                    new System.Threading.Timer(new TimerCallback(trZipFile_Tick), new AutoResetEvent(false), 100, Timeout.Infinite);
                    initFilePath();
                }
            }
        }
        public void Flush()
        {
            fs.Flush();
        }
        /// <summary>
        /// Closes the current file and folds every .raw file from the archive's date into the
        /// archive.
        /// </summary>
        public void close()
        {
            fs.Close();
            // Clearing the path makes a pending timer callback do nothing; zipAllRawFile then
            // picks up the closed file.
            _ZipFilePath = "";
            zipAllRawFile(filePath, AllZipRawFName);
        }
        /// <summary>
        /// Returns false without touching anything when the folder does not exist.
        /// </summary>
        private bool zipAllRawFile(string _path, string _AZRFName)
        {
            if (Directory.Exists(_path))
            {
                string[] AllDirectoryFiles = Directory.GetFiles(_path);
                // Removing three dotted parts from the .azr path leaves the path prefix ending at
                // the day, and the dot kept after it stops day 1 from matching days 10 to 19. A
                // .raw file from another day is therefore skipped, even when it is from the same
                // session.
                string dateTime = _AZRFName.Substring(0, _AZRFName.LastIndexOf("."));
                dateTime = dateTime.Substring(0, dateTime.LastIndexOf("."));
                dateTime = dateTime.Substring(0, dateTime.LastIndexOf(".") + 1);
                foreach (string fileNameTemp in AllDirectoryFiles)
                {
                    if (fileNameTemp.IndexOf(".raw") != -1 && fileNameTemp.IndexOf(dateTime) != -1)
                    {
                        // Each file becomes its own zip archive appended to the .azr, so the .azr
                        // is a series of separate zip archives. The .raw file is deleted only
                        // after its bytes are appended.
                        AppendAllBytes(_AZRFName, ZipData(fileNameTemp, File.ReadAllBytes(fileNameTemp)));
                        File.Delete(fileNameTemp);
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds an in-memory zip holding a single entry named after the part of the path after
        /// the last backslash.
        /// </summary>
        public byte[] ZipData(string _ZipFilePath, byte[] data)
        {
            using (var input = new MemoryStream())
            {
                using (var archive = new ZipArchive(input, ZipArchiveMode.Update))
                {
                    using (Stream inputEntryStream = archive.CreateEntry(_ZipFilePath.Substring(_ZipFilePath.LastIndexOf(@"\") + 1)).Open())
                    {
                        inputEntryStream.Write(data, 0, data.Length);
                    }
                }
                // Disposing the archive writes its directory and closes the stream;
                // MemoryStream.ToArray still returns the bytes after the stream is closed.
                return input.ToArray();//這邊呼叫會將資料釋放 所以要返回資料
            }
        }
        /// <summary>
        /// FileMode.Append creates the file if it does not exist and writes at its end.
        /// </summary>
        public static void AppendAllBytes(string path, byte[] bytes)
        {
            using (var stream = new FileStream(path, System.IO.FileMode.Append))
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }
        /// <summary>
        /// Path of a rotated .raw file waiting for trZipFile_Tick; empty means nothing is waiting.
        /// </summary>
        private string _ZipFilePath = "";
        /// <summary>
        /// Runs on a thread-pool thread when the timer fires. The path is copied and cleared before
        /// the slow zip, so a later rotation can set a new one.
        /// </summary>
        public void trZipFile_Tick(object stateInfo)
        {
            if (_ZipFilePath != "")
            {
                string tempFileName = _ZipFilePath;
                _ZipFilePath = "";
                AppendAllBytes(AllZipRawFName, ZipData(tempFileName, File.ReadAllBytes(tempFileName)));
                File.Delete(tempFileName);
            }
        }
    }
}
