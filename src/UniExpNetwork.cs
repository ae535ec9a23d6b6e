/*
 * Reads the server address and two ports from a "Name:Value;" config file beside the program, and
 * carries text messages as single UTF-8 UDP datagrams. UniExpNetwork sends each message on a fresh
 * socket to the configured server. Start binds LocalPort once and runs a background thread that
 * passes each received text to the ContentProcessing delegate. Pause, Resume and Stop set flags
 * that this thread reads, and Stop also closes the socket so that a blocked Receive returns. Send
 * and receive errors go through Report to the optional DisplayMsg delegate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UniExpCommon
{
    /// <summary>
    /// Settings read from UniExpNetwork.cfg beside the program: "ServerIP:...;ServerPort:...;MasterPort:...".
    /// </summary>
    public class UniExpNetworkConfig
    {
        public string ServerIP;
        public int ServerPort;
        public int MasterPort;

        /// <summary>
        /// Throws if the file cannot be read, if any of the three names is absent (the indexer
        /// finds no key), or if a port is not a whole number. For example, "ServerPort: 9000" sets
        /// ServerPort to 9000, because GetPairs trims both sides of each pair.
        /// </summary>
        public UniExpNetworkConfig(string FileName)
        {
            Dictionary<string, string> Pairs = new Dictionary<string, string>();
            new UniExpTools.UniExpTools().GetPairs(Pairs, File.ReadAllText(FileName));
            ServerIP = Pairs["ServerIP"];
            ServerPort = Convert.ToInt32(Pairs["ServerPort"]);
            MasterPort = Convert.ToInt32(Pairs["MasterPort"]);
        }
    }

    /// <summary>
    /// Sends each message as one UTF-8 UDP datagram to the message server and hands the text of
    /// each datagram received on LocalPort to ContentProcessing.
    /// </summary>
    public class UniExpNetwork
    {
        public string LocalClientName = "";
        public int LocalPort;
        /// <summary>
        /// This is read when the object is constructed, so creating a UniExpNetwork throws if the
        /// config file is missing or malformed. The tests overwrite the ports afterwards.
        /// </summary>
        public UniExpNetworkConfig Config = new UniExpNetworkConfig(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UniExpNetwork.cfg"));

        public delegate void ExternalMsgDisplay(string MsgTxt);
        /// <summary>
        /// Optional. Report skips it when it is null and discards anything it throws.
        /// </summary>
        public ExternalMsgDisplay DisplayMsg = null;

        public delegate void ExternalContentProcessing(string ContentTxt);
        /// <summary>
        /// Called on the receiver thread, not on the UI thread, once for each datagram received
        /// while not paused. Datagrams that arrive while it is null are read and dropped.
        /// </summary>
        public ExternalContentProcessing ContentProcessing = null;

        UdpClient Listener = null;
        /// <summary>
        /// These flags are volatile because the caller's thread writes them and the receiver thread
        /// reads them on every pass of its loop.
        /// </summary>
        volatile bool IfPaused = false;
        volatile bool IfStopped = false;

        // The local address that this machine uses to reach the server.
        public IPAddress LocalIP
        {
            get
            {
                // Connecting a UDP socket sends no packet. It only makes the system choose a route
                // and a local address for the server, which LocalEndPoint then reports. Each read
                // of the property opens a new socket.
                using (Socket Probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    Probe.Connect(Config.ServerIP, Config.ServerPort);
                    return ((IPEndPoint)Probe.LocalEndPoint).Address;
                }
            }
        }

        public void SendMessage(string MsgTxt)
        {
            try
            {
                byte[] Data = Encoding.UTF8.GetBytes(MsgTxt);
                // Each message uses a new socket that is disposed at once. A send failure is
                // reported rather than thrown, so callers do not see it.
                using (UdpClient Sender = new UdpClient())
                    Sender.Send(Data, Data.Length, Config.ServerIP, Config.ServerPort);
            }
            catch (Exception ex)
            {
                Report("Sending to " + Config.ServerIP + ":" + Config.ServerPort + " failed: " + ex.Message);
            }
        }

        // The first call binds LocalPort and starts receiving; later calls only resume.
        public void Start()
        {
            // Cleared before the null check, so a repeated Start also resumes a paused network.
            IfPaused = false;
            if (Listener != null)
                return;
            try
            {
                // IPAddress.Any accepts datagrams on every local interface. If the port cannot be
                // bound, Listener stays null and no thread starts, so a later Start tries to bind
                // again.
                Listener = new UdpClient(new IPEndPoint(IPAddress.Any, LocalPort));
            }
            catch (Exception ex)
            {
                Report("Port " + LocalPort + " cannot be bound: " + ex.Message);
                return;
            }
            Thread Receiver = new Thread(ReceiveLoop);
            // A background thread does not keep the process alive once the window's message loop
            // has ended.
            Receiver.IsBackground = true;
            Receiver.Start();
        }

        public void Pause()
        {
            IfPaused = true;
        }

        public void Resume()
        {
            IfPaused = false;
        }

        public void Stop()
        {
            IfStopped = true;
            // Closing the socket makes the blocking Receive in ReceiveLoop throw, which lets the
            // loop see IfStopped and end. Stop before Start only sets the flag.
            if (Listener != null)
                Listener.Close();
        }

        void ReceiveLoop()
        {
            // Receive overwrites this with each datagram's source; nothing else reads it.
            IPEndPoint Sender = new IPEndPoint(IPAddress.Any, 0);
            while (!IfStopped)
            {
                try
                {
                    string Text = Encoding.UTF8.GetString(Listener.Receive(ref Sender));
                    // Datagrams received while paused are discarded, not queued for Resume.
                    if (!IfPaused && ContentProcessing != null)
                        ContentProcessing(Text);
                }
                catch (ThreadAbortException)
                {
                    return; // the program is ending
                }
                catch (Exception ex)
                {
                    // The exception caused by Stop closing the socket goes unreported. Any other
                    // receive error is reported, and the loop goes on to the next datagram.
                    if (!IfStopped)
                        Report("Receiving failed: " + ex.Message);
                }
            }
        }

        void Report(string MsgTxt)
        {
            // A form that is already closed cannot show it, and that must not end the network thread.
            try
            {
                if (DisplayMsg != null)
                    DisplayMsg(MsgTxt);
            }
            catch (Exception)
            {
            }
        }
    }
}
