/*
 * Three xUnit tests check how global variables and the UI language change. The first sends
 * SetVariable, ResetVariable and RemoveVariable messages through
 * ProcessChartForm.ContentProcessing and then inspects GlobalVariables. The second runs
 * PerformSettings against a local test server, reads back the message it sends and checks the
 * stored value. The third switches the form's language and checks the button texts.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Xunit;

namespace UniExpProcess.Tests
{
    public class VariableTests
    {
        [Fact]
        public void SetRemoveAndResetMessagesChangeTheGlobalVariables()
        {
            using (ProcessChartForm form = new ProcessChartForm())
            {
                form.ContentProcessing("[FOR_ALL][]SetVariable#SessionID:1;ConditionID:2;TrialID:3;StartTime:10:20:30");
                Assert.Equal("10:20:30", form.GlobalVariables["StartTime"]);

                // FROM:TrialID blanks TrialID and every key added after it, in insertion order,
                // while earlier keys keep their values.
                form.ContentProcessing("[FOR_ALL][]ResetVariable#FROM:TrialID");
                Assert.Equal(new Dictionary<string, string> { { "SessionID", "1" }, { "ConditionID", "2" }, { "TrialID", "" }, { "StartTime", "" } },
                             form.GlobalVariables);

                // FROM:ConditionID removes ConditionID and all later keys, so only SessionID is
                // left.
                form.ContentProcessing("[FOR_ALL][]RemoveVariable#FROM:ConditionID");
                Assert.Equal(new[] { "SessionID" }, form.GlobalVariables.Keys);

                // An unknown FROM name is expected not to throw and leaves SessionID in place for
                // the ALL reset that follows.
                form.ContentProcessing("[FOR_ALL][]RemoveVariable#FROM:Missing");
                form.ContentProcessing("[FOR_ALL][]ResetVariable#ALL");
                Assert.Equal(new Dictionary<string, string> { { "SessionID", "" } }, form.GlobalVariables);

                // Without FROM, each ';'-separated name is removed, and the absent one is passed
                // over.
                form.ContentProcessing("[FOR_ALL][]RemoveVariable#SessionID;Missing");
                Assert.Empty(form.GlobalVariables);
            }
        }

        [Fact]
        public void SettingsGoOutWithTheirReferencesSubstituted()
        {
            using (var server = TestSupport.Server())
            {
                UniExpProcess proc = new UniExpProcess();
                proc.GlobalVariables = new Dictionary<string, string> { { "ParticipantID", "P7" } };
                proc.netw = new UniExpCommon.UniExpNetwork();
                // The network port is set to the test server's port so the outgoing message can be
                // read back.
                proc.netw.Config.ServerPort = ((System.Net.IPEndPoint)server.Client.LocalEndPoint).Port;

                string settings = "Greeting:Hello $ParticipantID$;Other:$Unknown$";
                // $ParticipantID$ becomes P7, but $Unknown$ names no variable and is sent
                // unchanged.
                proc.PerformSettings(ref settings);

                Assert.Equal("[FOR_ALL][]SetVariable#Greeting:Hello P7;Other:$Unknown$", TestSupport.Receive(server));
                Assert.Equal("Hello P7", proc.GlobalVariables["Greeting"]);
            }
        }

        [Fact]
        public void SetLanguageSwitchesTheFormBetweenEnglishAndChinese()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentUICulture;
            using (ProcessChartForm form = new ProcessChartForm())
            {
                try
                {
                    form.MyTools.SetLanguage(form, typeof(ProcessChartForm), "En");
                    Assert.Equal("Start Exp", form.btn_Start_Pause.Text);
                    Assert.Equal("Start Session", form.btn_StartSession.Text);

                    form.MyTools.SetLanguage(form, typeof(ProcessChartForm), "zh-CN");
                    Assert.Equal("开始实验", form.btn_Start_Pause.Text);
                }
                finally
                {
                    // The saved culture is put back so any change made here does not carry into
                    // other tests on this thread.
                    Thread.CurrentThread.CurrentUICulture = saved;
                }
            }
        }
    }
}
