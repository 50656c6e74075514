// Stand-in for the CAN adapters and the radars behind them (hardware these machines lack).
// Usage: CanBusStandIn dongle|cub <n>=<version> ...   speaks that adapter's serial protocol on
//                                                     stdin/stdout (socat ties them to a pty)
//        CanBusStandIn peak <tcp port> <n>=<version> ... plays the bus for the PCAN-Basic stand-in
//                                                     on 127.0.0.1, 13-byte frames (ID, length, 8 data)
// Radar n with the given version answers a request (code c on 0xFF, 0x70 or 0x80) on 0x71 (0x81 for
// 0x80) with [c + 0x40, n, six version characters, NUL padded], and a console command on 0x760 + n
// (ended by a chunk with NUL padding) with its version text on 0x770 + n in 8-byte chunks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

class CanBusStandIn
{
    static SortedDictionary<int, string> radars = new SortedDictionary<int, string>();
    static Dictionary<uint, string> consoleText = new Dictionary<uint, string>();
    static HashSet<uint> filter = new HashSet<uint>();
    static bool filterOn;
    static bool cubReceiving;
    static string mode;
    static Stream input;
    static Stream output;

    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: CanBusStandIn dongle|cub|peak [port] n=version ...");
            return 2;
        }
        foreach (string arg in args)
        {
            string[] pair = arg.Split('=');
            if (pair.Length == 2)
            {
                radars[int.Parse(pair[0])] = pair[1];
            }
        }
        mode = args[0];
        if (mode == "peak")
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[1]));
            listener.Start();
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    input = output = client.GetStream();
                    serve(peakFrame);
                }
            }
        }
        input = Console.OpenStandardInput();
        output = Console.OpenStandardOutput();
        serve(mode == "cub" ? (Func<bool>)cubCommand : dongleCommand);
        return 0;
    }

    static void serve(Func<bool> command)
    {
        try
        {
            while (command()) { }
        }
        catch (EndOfStreamException) { }
        catch (IOException) { }
    }

    static byte[] read(byte[] head, int total)
    {
        byte[] buf = new byte[total];
        Array.Copy(head, buf, head.Length);
        for (int got = head.Length; got < total;)
        {
            int n = input.Read(buf, got, total - got);
            if (n <= 0)
            {
                throw new EndOfStreamException();
            }
            got += n;
        }
        return buf;
    }

    // Drops bytes until the AA 55 header, then returns it with the command byte.
    static byte[] header()
    {
        byte[] b = read(new byte[0], 1);
        while (true)
        {
            if (b[0] == 0xAA)
            {
                byte[] next = read(new byte[0], 1);
                if (next[0] == 0x55)
                {
                    return read(new byte[] { 0xAA, 0x55 }, 3);
                }
                b = next;
            }
            else
            {
                b = read(new byte[0], 1);
            }
        }
    }

    static bool dongleCommand()
    {
        byte[] h = header();
        switch (h[2])
        {
            case 0x01:
                byte[] f = read(h, 20);
                byte[] data = new byte[Math.Min((int)f[9], 8)];
                Array.Copy(f, 10, data, 0, data.Length);
                bus(BitConverter.ToUInt32(f, 5), data);
                break;
            case 0x10:
                byte[] head = read(h, 4);
                byte[] cmd = read(head, (head[3] + 1) * 4 + 1);
                filter.Clear();
                for (int i = 0; i < head[3]; i++)
                {
                    filter.Add(BitConverter.ToUInt32(cmd, 4 + i * 4));
                }
                filterOn = head[3] > 0;
                break;
            default:
                read(h, 20);
                break;
        }
        return true;
    }

    static bool cubCommand()
    {
        byte[] h = header();
        switch (h[2])
        {
            case 0x02:
                byte[] f = read(h, 19);
                byte[] data = new byte[Math.Min((int)f[8], 8)];
                Array.Copy(f, 9, data, 0, data.Length);
                bus(BitConverter.ToUInt32(f, 4), data);
                break;
            case 0x03:
                cubReceiving = read(h, 6)[3] == 1;
                break;
            case 0x05:
                byte[] sub = read(h, 4);
                if (sub[3] == 0x02)
                {
                    filter.Add(BitConverter.ToUInt32(read(sub, 11), 5));
                }
                else
                {
                    filterOn = read(sub, 7)[4] == 1;
                    if (!filterOn)
                    {
                        filter.Clear();
                    }
                }
                break;
            case 0x01:
                read(h, 9);
                break;
            default:
                read(h, 7);
                break;
        }
        return true;
    }

    static bool peakFrame()
    {
        byte[] f = read(new byte[0], 13);
        byte[] data = new byte[Math.Min((int)f[4], 8)];
        Array.Copy(f, 5, data, 0, data.Length);
        bus(BitConverter.ToUInt32(f, 0), data);
        return true;
    }

    // The radars on the bus take a frame and answer through toHost.
    static void bus(uint id, byte[] data)
    {
        if ((id == 0xFF || id == 0x70 || id == 0x80) && data.Length > 0)
        {
            foreach (var radar in radars)
            {
                byte[] reply = new byte[8];
                reply[0] = (byte)(data[0] + 0x40);
                reply[1] = (byte)radar.Key;
                byte[] version = Encoding.ASCII.GetBytes(radar.Value);
                Array.Copy(version, 0, reply, 2, Math.Min(version.Length, 6));
                toHost(id == 0x80 ? 0x81u : 0x71u, reply);
            }
        }
        else if (id > 0x760 && id < 0x770 && radars.ContainsKey((int)id - 0x760))
        {
            string text;
            consoleText.TryGetValue(id, out text);
            consoleText[id] = text + Encoding.ASCII.GetString(data).TrimEnd('\0');
            if (Array.IndexOf(data, (byte)0) != -1 || data.Length < 8)
            {
                consoleText.Remove(id);
                byte[] answer = Encoding.ASCII.GetBytes(radars[(int)id - 0x760]);
                for (int i = 0; i < answer.Length; i += 8)
                {
                    byte[] chunk = new byte[8];
                    Array.Copy(answer, i, chunk, 0, Math.Min(8, answer.Length - i));
                    toHost(id + 0x10, chunk);
                }
            }
        }
    }

    static void toHost(uint id, byte[] data)
    {
        if (filterOn && !filter.Contains(id))
        {
            return;
        }
        byte[] f;
        if (mode == "peak")
        {
            f = new byte[13];
            BitConverter.GetBytes(id).CopyTo(f, 0);
            f[4] = 8;
            data.CopyTo(f, 5);
        }
        else if (mode == "cub")
        {
            if (!cubReceiving)
            {
                return;
            }
            f = new byte[19];
            f[0] = 0xAA; f[1] = 0x55; f[2] = 0x02; f[3] = 0x01;
            BitConverter.GetBytes(id).CopyTo(f, 4);
            f[8] = 8;
            data.CopyTo(f, 9);
            ushort crc = 0xFFFF;
            for (int i = 0; i < 17; i++)
            {
                crc ^= f[i];
                for (int j = 0; j < 8; j++)
                {
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
                }
            }
            f[17] = (byte)(crc >> 8);
            f[18] = (byte)crc;
        }
        else
        {
            f = new byte[20];
            f[0] = 0xAA; f[1] = 0x55; f[2] = 0x01; f[3] = 0x01; f[4] = 0x01;
            BitConverter.GetBytes(id).CopyTo(f, 5);
            f[9] = 8;
            data.CopyTo(f, 10);
            for (int i = 2; i < 19; i++)
            {
                f[19] += f[i];
            }
        }
        output.Write(f, 0, f.Length);
        output.Flush();
    }
}
