/*
 * xUnit tests that open ProcessChartForm against a local UDP socket serving as the server and
 * check what the window shows. The first test switches the working directory and opens the example
 * script by bare name. It then checks the title, the description, the procedure tree, the
 * participant list and the button states. The second expects a form opened with an empty file name
 * to dispose itself without an unhandled UI exception. The third checks that start, pause and
 * continue leave session 1 current.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace UniExpProcess.Tests
{
    public class FormTests
    {
        [Fact]
        public void OpeningTheExampleShowsItsTreeTitleDescriptionAndParticipants()
        {
            string saved = Directory.GetCurrentDirectory();
            // The file is passed by bare name, so the working directory must be the examples
            // folder. The finally block restores the directory even when an assertion fails.
            Directory.SetCurrentDirectory(TestSupport.ExamplesFolder);
            using (var server = TestSupport.Server())
            {
                ProcessChartForm form = TestSupport.Open("demo.exp.xml", server);
                try
                {
                    Assert.Equal("视觉搜索示例: demo.exp.xml", form.Text);
                    Assert.StartsWith("两个会话的小实验", TestSupport.Find(form, "label_ExpDescription").Text);

                    TreeNode root = form.treeview_ExpProcedure.Nodes[0];
                    // The expected texts follow the contents of the demo script, so editing that
                    // example file changes what these asserts need.
                    Assert.Equal(new[] { "Session_1_指导语", "Session_2_搜索" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
                    Assert.Equal("Action_1.1_Instruction", root.Nodes[0].Nodes[0].Text);
                    // These indexes reach the second condition of the second session and then its
                    // second trial. That trial's children are expected in the order before-action,
                    // action, after-action.
                    TreeNode hard = root.Nodes[1].Nodes[1];
                    Assert.Equal("Condition_2_Hard_Trials:2", hard.Text);
                    Assert.Equal(new[] { "Trial_2_1", "Trial_2_2" }, hard.Nodes.Cast<TreeNode>().Select(n => n.Text));
                    Assert.Equal(new[] { "BeforeAction_2.0_Fixation", "Action_2.2_Search", "AfterAction_2.9_Feedback" },
                                 hard.Nodes[1].Nodes.Cast<TreeNode>().Select(n => n.Text));

                    ComboBox participants = (ComboBox)TestSupport.Find(form, "comboBox_ParticipantID");
                    Assert.Equal(new[] { "P01", "P02" }, participants.Items.Cast<string>());
                    Assert.Equal("开始实验", form.btn_Start_Pause.Text);
                    // Right after opening, before any start, the session button is expected to be
                    // disabled.
                    Assert.False(form.btn_StartSession.Enabled);
                }
                finally
                {
                    TestSupport.Close(form);
                    Directory.SetCurrentDirectory(saved);
                }
            }
        }

        [Fact]
        public void WithoutAnExperimentFileTheFormClosesItself()
        {
            System.Exception thrown = null;
            // With a handler attached, an exception thrown in a UI event goes to
            // Application.ThreadException instead of ending the test. The handler records it for
            // the Assert.Null check.
            System.Threading.ThreadExceptionEventHandler handler = (sender, e) => thrown = e.Exception;
            Application.ThreadException += handler;
            using (var server = TestSupport.Server())
            {
                ProcessChartForm form = TestSupport.Open("", server);
                // TestSupport.Close would dispose the form again, and this test expects it to be
                // disposed already, so only the receiver is stopped.
                form.netw.Stop();
                Application.ThreadException -= handler;
                Assert.True(form.IsDisposed);
                Assert.Null(thrown);
            }
        }

        [Fact]
        public void StartPauseContinueKeepsTheCurrentSession()
        {
            using (var server = TestSupport.Server())
            {
                ProcessChartForm form = TestSupport.Open(Path.Combine(TestSupport.ExamplesFolder, "demo.exp.xml"), server);
                try
                {
                    // Three clicks mean start, pause and continue. After the second click the
                    // button shows the continue label, and after the third the pause label.
                    form.btn_Start_Pause.PerformClick();
                    form.btn_Start_Pause.PerformClick();
                    Assert.Equal("继续实验", form.btn_Start_Pause.Text);
                    form.btn_Start_Pause.PerformClick();

                    Assert.Equal("暂停实验", form.btn_Start_Pause.Text);
                    // Both the label and the process object must still show session 1, so
                    // continuing after a pause must not advance to the next session.
                    Assert.Equal("1", form.label_SessionID.Text);
                    Assert.Equal("1", form.proc.CurrentSession.ID);
                }
                finally
                {
                    TestSupport.Close(form);
                }
            }
        }
    }
}
