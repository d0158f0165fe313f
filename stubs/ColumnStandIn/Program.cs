// Stand-in for the HG1/817 measuring column (its controller firmware): opens the serial port named on the command line
// and answers the frames of src/DM.cs (format at the top of DM.cs): streams Z positions at the measuring rate while
// measuring is on, drives up/down at the commanded speed (mm/s) until aStopMotor, stops on the top face of a workpiece
// (driving down from above it), answers
// reference, temperature, length-correction state, correction tables and the other queries.
// Usage: ColumnStandIn <port> [face height mm = 100] [start height mm = 200]
// Console input: 1, 2, 3 = dock key 1..3 pressed, r = reference lost, q = quit.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Text;
using System.Threading;

static class ColumnStandIn
{
    // action codes of DM.tAction
    const byte aMeasure = 1, aMeasureOff = 2, aStopMotor = 3, aDriveUp = 4, aDriveDown = 5, aRefRun = 6, aGetRefStatus = 7,
        aHeat = 8, aHeatHR = 9, aLenCorrOn = 14, aLenCorrOff = 15, aLenCorrState = 16, aGetAllZCorrFacts = 17,
        aSetAllZCorrFacts = 18, aGetAllXCorrFacts = 19, aSetAllXCorrFacts = 20, aGetCalibDate = 21, aGetVersion = 25,
        aHorzSystemOn = 30, aHorzSystemOff = 31, aBslData = 37;
    const byte kZPos = 0x81, kXPos = 0x82, kTasten = 0x83, kRefStatus = 0x84;
    const double RohProMm = 10000.0, MaxMm = 600.0;

    static SerialPort Port;
    static readonly object PortLock = new object();
    static double Pos, Face;                 // raw
    static int Rate = 20, Dir = 0, Speed = 0;
    static bool Measuring, Ref, LenCorr = true, Horz;
    static long RefDoneMs = -1;
    static byte[] ZTable = Rows(0, 0, 0, 5000000, 5000000, 5000020);
    static byte[] XTable = new byte[0];
    static readonly Queue<string> Input = new Queue<string>();

    static int Main(string[] args)
    {
        if (args.Length < 1) { Console.WriteLine("usage: ColumnStandIn <port> [face mm] [start mm]"); return 1; }
        Face = (args.Length > 1 ? double.Parse(args[1], CultureInfo.InvariantCulture) : 100) * RohProMm;
        Pos = (args.Length > 2 ? double.Parse(args[2], CultureInfo.InvariantCulture) : 200) * RohProMm;
        Port = new SerialPort(args[0], 115200, Parity.None, 8, StopBits.One);
        Port.Open();
        Console.WriteLine("column stand-in on " + args[0] + ", face " + Face / RohProMm + " mm, position " + Pos / RohProMm + " mm");
        new Thread(() => { string s; while ((s = Console.ReadLine()) != null) lock (Input) Input.Enqueue(s.Trim()); }) { IsBackground = true }.Start();

        List<byte> rx = new List<byte>();
        byte[] b = new byte[4096];
        Stopwatch sw = Stopwatch.StartNew();
        long lastMove = 0, lastSample = 0;
        while (true)
        {
            int n = Port.BytesToRead > 0 ? Port.Read(b, 0, Math.Min(b.Length, Port.BytesToRead)) : 0;
            for (int i = 0; i < n; i++) rx.Add(b[i]);
            while (true)
            {
                while (rx.Count > 0 && rx[0] != 0xA5) rx.RemoveAt(0);
                if (rx.Count < 5) break;
                int len = rx[2] | (rx[3] << 8);
                if (rx.Count < len + 5) break;
                byte[] f = rx.GetRange(0, len + 5).ToArray();
                rx.RemoveRange(0, len + 5);
                int s = 0;
                for (int i = 1; i < len + 4; i++) s += f[i];
                if ((byte)s != f[len + 4]) { Console.WriteLine("checksum error"); continue; }
                byte[] p = new byte[len];
                Array.Copy(f, 4, p, 0, len);
                Command(f[1], p, sw.ElapsedMilliseconds);
            }

            long now = sw.ElapsedMilliseconds;
            double dt = (now - lastMove) / 1000.0;
            lastMove = now;
            if (Dir != 0)
            {
                double np = Pos + Dir * Speed * RohProMm * dt;
                if (Pos >= Face && np < Face) np = Face;   // workpiece top face: probing down finds contact
                Pos = Math.Max(0, Math.Min(MaxMm * RohProMm, np));
            }
            if (RefDoneMs >= 0 && now >= RefDoneMs)
            {
                RefDoneMs = -1;
                Ref = true;
                Dir = 0;
                Send(kRefStatus, new byte[] { 1 });
            }
            if (Measuring && now - lastSample >= 1000 / Math.Max(1, Rate))
            {
                lastSample = now;
                Send(kZPos, BitConverter.GetBytes((int)Math.Round(Pos)));
                if (Horz) Send(kXPos, BitConverter.GetBytes(0));
            }
            lock (Input)
                while (Input.Count > 0)
                {
                    string c = Input.Dequeue();
                    if (c == "q") return 0;
                    if (c == "r") { Ref = false; Send(kRefStatus, new byte[] { 2 }); }
                    if (c == "1" || c == "2" || c == "3") Send(kTasten, new byte[] { (byte)(1 << (c[0] - '1')) });
                }
            Thread.Sleep(1);
        }
    }

    static void Command(byte code, byte[] p, long now)
    {
        byte[] a = new byte[0];
        switch (code)
        {
            case aMeasure: Measuring = true; Rate = p.Length > 0 ? p[0] : 20; break;
            case aMeasureOff: Measuring = false; break;
            case aStopMotor: Dir = 0; break;
            case aDriveUp: Dir = 1; Speed = p.Length > 0 ? p[0] : 10; break;
            case aDriveDown: Dir = -1; Speed = p.Length > 0 ? p[0] : 10; break;
            case aRefRun: Ref = false; Dir = 0; RefDoneMs = now + 2000; break;
            case aGetRefStatus: a = new byte[] { (byte)(Ref ? 1 : 0) }; break;
            case aHeat: a = BitConverter.GetBytes((short)200); break;
            case aHeatHR: a = BitConverter.GetBytes(200000); break;
            case aLenCorrOn: LenCorr = true; break;
            case aLenCorrOff: LenCorr = false; break;
            case aLenCorrState: a = new byte[] { (byte)(LenCorr ? 1 : 0) }; break;
            case aGetAllZCorrFacts: a = Concat(new byte[] { 0 }, ZTable); break;
            case aSetAllZCorrFacts: if (p.Length > 0) { ZTable = new byte[p.Length - 1]; Array.Copy(p, 1, ZTable, 0, ZTable.Length); } break;
            case aGetAllXCorrFacts: a = XTable; break;
            case aSetAllXCorrFacts: XTable = p; break;
            case aGetCalibDate: a = Encoding.ASCII.GetBytes("01.01.26"); break;
            case aGetVersion: a = Encoding.ASCII.GetBytes("ColumnStandIn 1.0"); break;
            case aHorzSystemOn: Horz = true; a = Concat(Concat(new byte[] { 1 }, BitConverter.GetBytes(12345678u)), Concat(BitConverter.GetBytes(1u), Encoding.ASCII.GetBytes("StandIn X"))); break;
            case aHorzSystemOff: Horz = false; break;
            case aBslData: a = new byte[] { 1, p.Length > 0 ? p[0] : (byte)0 }; break;
        }
        Console.WriteLine("cmd " + code + " [" + BitConverter.ToString(p) + "] pos " + (Pos / RohProMm).ToString("0.0000", CultureInfo.InvariantCulture) + " mm");
        Send(code, a);
    }

    static void Send(byte kind, byte[] d)
    {
        byte[] f = new byte[d.Length + 5];
        f[0] = 0x5A;
        f[1] = kind;
        f[2] = (byte)(d.Length & 0xFF);
        f[3] = (byte)(d.Length >> 8);
        Array.Copy(d, 0, f, 4, d.Length);
        int s = 0;
        for (int i = 1; i < d.Length + 4; i++) s += f[i];
        f[d.Length + 4] = (byte)s;
        lock (PortLock) Port.Write(f, 0, f.Length);
    }

    static byte[] Rows(params int[] v)
    {
        List<byte> l = new List<byte>();
        foreach (int i in v) l.AddRange(BitConverter.GetBytes(i));
        return l.ToArray();
    }

    static byte[] Concat(byte[] x, byte[] y)
    {
        byte[] r = new byte[x.Length + y.Length];
        x.CopyTo(r, 0);
        y.CopyTo(r, x.Length);
        return r;
    }
}
