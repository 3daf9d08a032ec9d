// ScannerStandIn: a plain stand-in for the microarray scanner instrument's TCP "scan server"
// (the device the host program drives through CommLib). Not the instrument's firmware: it keeps
// the small machine state the host waits for (axis modes and positions, door sensor, slides in
// the cassette slots, laser and DAQ modes, scan lines while the DAQ scans) and answers with the
// wire format in StandIn.cs. The instrument's file side (configuration, firmware) is served by
// stubs/InstrumentFtp/start.sh.
//
//   mono bin/ScannerStandIn.exe <port> [--address=<loopback address>] [--slots=1,2,3] [--barcodes=1:<label>,2:<label>] [--version=<line>] [--door-closed=<position>]
//
// --address is where it listens (default 127.0.0.1; all of 127.0.0.0/8 is this machine).
// --barcodes gives the barcode labels of the slides in those slots (read when the host scans the
// cassette's barcodes); slides without one give no barcode.
//
// The version line defaults to the MD5 of Firmware/VersionManifest.csv beside the program (the
// manifest the stand-in instrument holds), as the host compares it with the installed manifest.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;

namespace ScannerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: ScannerStandIn.exe <port> [--address=<loopback address>] [--slots=1,2,3] [--barcodes=1:<label>,...] [--version=<line>] [--door-closed=<position>]");
                return 2;
            }
            StandIn standIn = Create(args);
            standIn.Start();
            Console.WriteLine("Scanner stand-in listening on {0}:{1}", standIn.Address, standIn.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>Builds the stand-in from the command-line arguments (used by tests too).</summary>
        public static StandIn Create(string[] args)
        {
            int port = int.Parse(args[0]);
            List<int> slots = new List<int>();
            Dictionary<int, string> barcodes = new Dictionary<int, string>();
            string version = null;
            float? doorClosed = null;
            IPAddress address = IPAddress.Loopback;
            foreach (string arg in args)
            {
                if (arg.StartsWith("--slots="))
                {
                    foreach (string s in arg.Substring(8).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        slots.Add(int.Parse(s));
                }
                else if (arg.StartsWith("--barcodes="))
                {
                    foreach (string s in arg.Substring(11).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        barcodes[int.Parse(s.Substring(0, s.IndexOf(':')))] = s.Substring(s.IndexOf(':') + 1);
                }
                else if (arg.StartsWith("--version="))
                    version = arg.Substring(10);
                else if (arg.StartsWith("--address="))
                    address = IPAddress.Parse(arg.Substring(10));
                else if (arg.StartsWith("--door-closed="))
                    doorClosed = float.Parse(arg.Substring(14), CultureInfo.InvariantCulture);
            }
            if (version == null)
                version = ManifestHash();
            return new StandIn(address, port, version, slots, barcodes, doorClosed);
        }

        private static string ManifestHash()
        {
            string manifest = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Firmware", "VersionManifest.csv");
            if (!File.Exists(manifest))
                return "STANDIN";
            using (var md5 = System.Security.Cryptography.MD5.Create())
            using (FileStream fs = File.OpenRead(manifest))
                return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "").ToLowerInvariant();
        }
    }
}
