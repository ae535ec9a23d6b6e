/*
 * Helpers shared by the tests: temporary folders with files, free ports, a loopback UDP socket
 * that receives what the form sends to its server, and opening, searching and closing the form.
 * Open points the form's network at that socket and at a free master port before Show. Close stops
 * the receiver and then disposes the form, so each Open is paired with a Close in a finally block.
 * Test parallelization is disabled because the tests change the working directory and bind ports.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using UniExpProcess;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UniExpProcess.Tests
{
    static class TestSupport
    {
        /// <summary>
        /// Resolved from the test binaries' folder rather than the working directory, which
        /// FormTests changes.
        /// </summary>
        public static string ExamplesFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "examples");

        // A new folder holding the given files; returns its path.
        public static string Folder(params string[] NamesAndTexts)
        {
            string folder = Path.Combine(Path.GetTempPath(), "uniexp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Arguments come in name, text pairs, so their count must be even. With none, the
            // folder stays empty.
            for (int i = 0; i < NamesAndTexts.Length; i += 2)
                File.WriteAllText(Path.Combine(folder, NamesAndTexts[i]), NamesAndTexts[i + 1], Encoding.UTF8);
            return folder;
        }

        public static int FreePort()
        {
            // Binding port 0 lets the system pick an unused port. The socket closes on return, so
            // the port is known to be free only at that moment.
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        // A form whose network sends to Server (a socket of the test) and listens on a free port,
        // opened on the experiment file as the program opens it.
        public static ProcessChartForm Open(string ExpFileName, UdpClient Server)
        {
            ProcessChartForm form = new ProcessChartForm();
            // Both ports are changed after the constructor has read the config file and before
            // Show, because NetworkTests expects the registration to reach this socket right after
            // opening.
            form.netw.Config.ServerPort = ((IPEndPoint)Server.Client.LocalEndPoint).Port;
            form.netw.Config.MasterPort = FreePort();
            form.ExpFileName = ExpFileName;
            form.Show();
            return form;
        }

        public static UdpClient Server()
        {
            UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // With this timeout, Receive throws SocketException after 5 seconds instead of hanging
            // when an expected message never comes.
            server.Client.ReceiveTimeout = 5000;
            return server;
        }

        public static string Receive(UdpClient Server)
        {
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            return Encoding.UTF8.GetString(Server.Receive(ref from));
        }

        public static void Close(ProcessChartForm Form)
        {
            // Stopped first so that the receiver thread stops handing text to the form being
            // disposed.
            Form.netw.Stop();
            Form.Dispose();
        }

        public static Control Find(Form Form, string Name)
        {
            // Searches nested controls too. Indexing the empty result throws when no control has
            // the name.
            return Form.Controls.Find(Name, true)[0];
        }

        // Runs the window's message loop until the condition holds or the time is up.
        public static bool PumpUntil(Func<bool> Condition, int Milliseconds = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!Condition() && watch.ElapsedMilliseconds < Milliseconds)
            {
                Application.DoEvents();
                // Sleeping between passes keeps the poll from spinning. The final call checks
                // again, so a condition met at the deadline still counts.
                System.Threading.Thread.Sleep(10);
            }
            return Condition();
        }
    }
}
