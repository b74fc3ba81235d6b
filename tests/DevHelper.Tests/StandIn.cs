/*
 * Launches CentralServer.exe from the test output folder under mono, on a port chosen at run time.
 * The constructor returns only once that port accepts TCP connections. Standard output lines are
 * collected in Output so tests can see what the process logged. Dispose kills the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DevHelper.Tests
{
    /// <summary>
    /// Runs the central-server stand-in (CentralServer.exe, copied beside the tests) on a free port of 127.0.0.1.
    /// </summary>
    public class StandIn : IDisposable
    {
        private readonly Process process;
        public readonly int Port;
        /// <summary>
        /// Filled from the process's output thread, so readers must lock it, as the
        /// OnOutputDataReceived handler does.
        /// </summary>
        public readonly List<string> Output = new List<string>();
        public string Url { get { return "http://127.0.0.1:" + Port; } }

        public StandIn(params string[] args)
        {
            Port = FreePort();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CentralServer.exe");
            // Arguments are the quoted exe path, then "--port" with the chosen port, then any
            // extra args passed to the constructor, joined with spaces.
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --port " + Port + " " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (Output) Output.Add(e.Data); };
            process.BeginOutputReadLine();
            // Standard error is read and dropped; draining the redirected pipe keeps the child
            // from blocking when the pipe buffer fills.
            process.BeginErrorReadLine();
            // Up to 100 connection attempts spaced 100 ms apart give the process about ten seconds
            // to start listening.
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new Exception("stand-in did not start");
        }

        public static int FreePort()
        {
            // Port 0 asks the OS for any free loopback port; the listener is stopped right away
            // and only the number is kept.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            // Errors are swallowed, for example when the process has already exited.
            try { process.Kill(); process.WaitForExit(); } catch { }
        }
    }
}
