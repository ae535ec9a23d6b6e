/*
 * Checks over loopback UDP which datagrams the opened form sends to the test socket, and how it
 * treats datagrams sent to its master port. On opening it expects a registration message, and on
 * Start three messages in a fixed order. A received SetVariable must reach GlobalVariables, and
 * one received while paused must not.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace UniExpProcess.Tests
{
    public class NetworkTests
    {
        [Fact]
        public void TheMasterRegistersSendsItsStartAndHandsOnWhatItReceivesUnlessPaused()
        {
            using (var server = TestSupport.Server())
            using (var client = new UdpClient())
            {
                ProcessChartForm form = TestSupport.Open(System.IO.Path.Combine(TestSupport.ExamplesFolder, "demo.exp.xml"), server);
                try
                {
                    int port = form.netw.Config.MasterPort;
                    // The registration carries the master port that the test chose, so the
                    // expected string is built from that port. Receive throws once the socket's
                    // 5-second timeout passes.
                    Assert.Equal("NewClient#Type:Master;Name:Master_1;IP:127.0.0.1;Port:" + port + ";InterestedData:FOR_MASTER",
                                 TestSupport.Receive(server));

                    form.btn_Start_Pause.PerformClick();
                    Assert.Equal("[MASTER_EVENT][]Start", TestSupport.Receive(server));
                    Assert.Equal("[FOR_ALL][]RemoveVariable#FROM:ExpConditionSetting", TestSupport.Receive(server));
                    Assert.Equal("[FOR_ALL][]SetVariable#ScreenWidth:1024;Site:实验室一", TestSupport.Receive(server));

                    IPEndPoint master = new IPEndPoint(IPAddress.Loopback, port);
                    byte[] data = Encoding.UTF8.GetBytes("[FOR_ALL][]SetVariable#Color:红");
                    client.Send(data, data.Length, master);
                    // The datagram is handled on the receiver thread. PumpUntil keeps the window's
                    // message loop running while it polls for up to 5 seconds.
                    Assert.True(TestSupport.PumpUntil(() => form.GlobalVariables.ContainsKey("Color")));
                    Assert.Equal("红", form.GlobalVariables["Color"]);

                    form.btn_Start_Pause.PerformClick(); // pause
                    data = Encoding.UTF8.GetBytes("[FOR_ALL][]SetVariable#Late:1");
                    client.Send(data, data.Length, master);
                    // The condition must stay false for the whole 500 ms, so the test takes at
                    // least that long to pass.
                    Assert.False(TestSupport.PumpUntil(() => form.GlobalVariables.ContainsKey("Late"), 500));
                }
                finally
                {
                    TestSupport.Close(form);
                }
            }
        }
    }
}
