/*
 * Builds small experiment scripts and a participant file in new temporary folders and checks how
 * they are read, saved and run. Run drives the form as a user would: it picks a participant and
 * invokes the private validation handler by reflection. It then lets a callback inspect the state,
 * starts the experiment and the first session, and reads the condition column of the trial-time
 * log. The other tests use UniExpExperiment, UniExpSession and UniExpProcess directly to cover
 * copied sessions, release events, saved action fields and generated conditions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace UniExpProcess.Tests
{
    public class SessionTests
    {
        /// <summary>
        /// Tab-separated like a real participant file. The first non-blank line is the header, and
        /// the blank line is skipped by the reader. P01 has an empty order; P02 has order 2,1, one
        /// between-subjects setting and two within-subjects settings.
        /// </summary>
        const string Participants = "ParticipantID\tExpSequence\tBetween\tWithin\n\nP01\t\tGroup:A\tHand:Left\nP02\t2,1\tGroup:B\tHand:Right;Speed:Fast\n";

        static string Script(string Session)
        {
            // Run replaces PARTICIPANTS with the full path of the participant file.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Experiment Name=\"T\">\n\t<ParticipantFile>PARTICIPANTS</ParticipantFile>\n" +
                   Session + "</Experiment>\n";
        }

        /// <summary>
        /// ACTION1 and ACTION2 are markers that each test replaces with action XML or with nothing.
        /// Both conditions have two trials, so a full run logs four trial rows.
        /// </summary>
        const string TwoConditions =
            "\t<Session ID=\"1\" Name=\"S\">\n" +
            "\t\t<ExperimentCondition ID=\"c1\" Name=\"One\" TrialNum=\"2\">\n\t\t\t<Settings>Level:1</Settings>\nACTION1" +
            "\t\t</ExperimentCondition>\n" +
            "\t\t<ExperimentCondition ID=\"c2\" Name=\"Two\" TrialNum=\"2\">\n\t\t\t<Settings>Level:2</Settings>\nACTION2" +
            "\t\t</ExperimentCondition>\n\t</Session>\n";

        static string Action(string ID)
        {
            return "\t\t\t<Action ID=\"" + ID + "\" Name=\"Show\">\n\t\t\t\t<Command>ShowPicture#File:x.png</Command>\n" +
                   "\t\t\t\t<WaitForExit>No</WaitForExit>\n\t\t\t</Action>\n";
        }

        // Opens the script as the program does, picks the participant, starts the experiment and
        // runs the first session; returns the condition IDs of the trial-time rows.
        static List<string> Run(string Session, string ParticipantID, Action<ProcessChartForm> Check = null)
        {
            string folder = TestSupport.Folder("p.txt", Participants);
            string file = Path.Combine(folder, "t.exp.xml");
            // The script and the participant file share one new folder, so the log file that the
            // run writes beside the script can be read back from there.
            File.WriteAllText(file, Script(Session).Replace("PARTICIPANTS", Path.Combine(folder, "p.txt")));
            using (var server = TestSupport.Server())
            {
                ProcessChartForm form = TestSupport.Open(file, server);
                try
                {
                    Control combo = TestSupport.Find(form, "comboBox_ParticipantID");
                    // Setting Text raises no Validated event without a focus change, so the
                    // handler is invoked by reflection, as leaving the box would do. Renaming that
                    // private handler makes GetMethod return null and the call throw.
                    combo.Text = ParticipantID;
                    typeof(ProcessChartForm).GetMethod("comboBox_ParticipantID_Validated", BindingFlags.NonPublic | BindingFlags.Instance)
                                            .Invoke(form, new object[] { combo, EventArgs.Empty });
                    if (Check != null)
                        Check(form);
                    form.btn_Start_Pause.PerformClick();
                    form.btn_StartSession.PerformClick();
                }
                finally
                {
                    TestSupport.Close(form);
                }
            }
            // Skips the header row and takes the fourth tab-separated field of each row, which the
            // expected lists treat as the condition ID. The log is t.TrialTime.txt beside
            // t.exp.xml.
            return File.ReadAllLines(Path.Combine(folder, "t.TrialTime.txt")).Skip(1).Select(l => l.Split('\t')[3]).ToList();
        }

        [Fact]
        public void APickedParticipantsSettingsAndConditionOrderAreUsed()
        {
            List<string> order = Run(TwoConditions.Replace("ACTION1", Action("a1")).Replace("ACTION2", Action("a2")), "P02", form =>
            {
                // P02's within-subjects pairs (Hand, Speed) and between-subjects pair (Group) all
                // land in GlobalVariables, and ExpConditionSetting starts empty. Only the
                // between-subjects pair goes into ConditionSettings.
                Assert.Equal("Right", form.GlobalVariables["Hand"]);
                Assert.Equal("Fast", form.GlobalVariables["Speed"]);
                Assert.Equal("B", form.GlobalVariables["Group"]);
                Assert.Equal("", form.GlobalVariables["ExpConditionSetting"]);
                Assert.Equal(new Dictionary<string, string> { { "Group", "B" } }, form.ConditionSettings);
                // The order text "2,1" is expected to be split into its parts as strings.
                Assert.Equal(new[] { "2", "1" }, form.Experiment.ParticipantExpSequence);
            });
            // Order 2,1 runs the second condition's two trials before the first condition's two,
            // which gives c2, c2, c1, c1.
            Assert.Equal(new[] { "c2", "c2", "c1", "c1" }, order);
        }

        [Fact]
        public void AnUnknownParticipantChangesNothing()
        {
            Run(TwoConditions.Replace("ACTION1", Action("a1")).Replace("ACTION2", Action("a2")), "P99", form =>
            {
                // P99 is not in the file, so picking it must leave the variables, the settings and
                // the order untouched.
                Assert.Empty(form.GlobalVariables);
                Assert.Empty(form.ConditionSettings);
                Assert.Null(form.Experiment.ParticipantExpSequence);
            });
        }

        [Fact]
        public void ASessionWhoseConditionsHaveNoActionsLogsEveryTrial()
        {
            // P01 has no order, so the conditions run in script order. Conditions without actions
            // still log one row per trial, four in all.
            Assert.Equal(new[] { "c1", "c1", "c2", "c2" }, Run(TwoConditions.Replace("ACTION1", "").Replace("ACTION2", ""), "P01"));
        }

        [Fact]
        public void ACopiedSessionTakesTheSourcesMarkUnlessItHasOne()
        {
            string file = Path.Combine(TestSupport.Folder(), "copy.exp.xml");
            // Session 2 has no Mark and should take 5 from session 1. Session 3's written Mark 0
            // must be kept, so an explicit 0 cannot be treated as an unset mark.
            File.WriteAllText(file, Script(
                "\t<Session ID=\"1\" Name=\"S\" Mark=\"5\">\n" + "\t\t<Action ID=\"a\" Name=\"A\">\n\t\t</Action>\n\t</Session>\n" +
                "\t<Session ID=\"2\">\n\t\t<CopySession>1</CopySession>\n\t</Session>\n" +
                "\t<Session ID=\"3\" Mark=\"0\">\n\t\t<CopySession>1</CopySession>\n\t</Session>\n"));
            UniExpExperiment experiment = new UniExpExperiment();

            Assert.True(experiment.ReadExperiment(file));

            Assert.Equal(new[] { 5, 5, 0 }, experiment.Sessions.Select(s => s.Mark));
            // A copy without its own Name takes the source's Name, and session 3 gets session 1's
            // single action, a.
            Assert.Equal("S", experiment.Sessions[1].Name);
            Assert.Equal("a", experiment.Sessions[2].Actions.Single().ID);
        }

        [Fact]
        public void AReleaseEventIsLoggedAsFinishedEvenWithoutANetwork()
        {
            // Built without a form or network: one session with one release action, an empty
            // variable set, and delegates that collect log lines and ignore status text.
            UniExpSession session = new UniExpSession { ID = "1" };
            session.Actions.Add(new UniExpAction { ID = "r", Name = "Release", Command = "ReleaseEvent#Content:[FOR_ALL][]Go" });
            List<string> log = new List<string>();
            UniExpProcess proc = new UniExpProcess();
            proc.Experiment = new UniExpExperiment();
            proc.Experiment.Sessions.Add(session);
            proc.GlobalVariables = new Dictionary<string, string>();
            proc.WriteLog = log.Add;
            proc.ShowStatus = text => { };
            proc.StartSession(0);

            proc.ProcessSession(0);

            // Only the ending is compared, so the leading time stamp may vary. Single also
            // requires the release to log exactly one line.
            Assert.EndsWith(" at \tSession 1 Action r(Release) is finished", log.Single());
        }

        [Fact]
        public void ActionDescriptionsAndEndConditionsAreReadAndSurviveASave()
        {
            string folder = TestSupport.Folder("a.exp.xml", Script(
                "\t<Session ID=\"1\" Name=\"S\">\n\t\t<Action ID=\"a\" Name=\"A\">\n\t\t\t<Description>Look here</Description>\n" +
                "\t\t\t<EndCondition>Key:F;Time:2</EndCondition>\n\t\t\t<OrEndCondition>Time:5</OrEndCondition>\n\t\t</Action>\n\t</Session>\n"));
            UniExpExperiment experiment = new UniExpExperiment();
            Assert.True(experiment.ReadExperiment(Path.Combine(folder, "a.exp.xml")));
            // Saving to a second file and reading that file back shows that Description and both
            // end conditions are written out, not only read.
            Assert.True(experiment.SaveExperiment(Path.Combine(folder, "b.exp.xml")));
            UniExpExperiment saved = new UniExpExperiment();

            Assert.True(saved.ReadExperiment(Path.Combine(folder, "b.exp.xml")));

            UniExpAction action = saved.Sessions.Single().Actions.Single();
            Assert.Equal("Look here", action.Description);
            // The ';' inside one EndCondition is expected as '|' in the list, and each
            // OrEndCondition adds a further entry. So "Key:F;Time:2" becomes "Key:F|Time:2",
            // followed by "Time:5".
            Assert.Equal(new[] { "Key:F|Time:2", "Time:5" }, action.ListEndConditionText);
        }

        [Fact]
        public void GeneratedConditionsCombineTheWithinSubjectsLevelsOnly()
        {
            UniExpSession none = new UniExpSession();
            // A session generated with no IV settings gets no conditions.
            new UniExpExperiment().GenerateExpConditions(none, 0, "");
            Assert.Empty(none.Conditions);

            UniExpExperiment experiment = new UniExpExperiment();
            experiment.TrialNumPerCondition = 3;
            experiment.IVSettings.Add(new UniExpIVSetting { IV_Name = "A", IV_Levels = new[] { "a1", "a2" } });
            // G is between-subjects, so it must not appear in any generated name or setting.
            experiment.IVSettings.Add(new UniExpIVSetting { IV_Name = "G", IV_Levels = new[] { "g1", "g2" }, IfBetweenSubjects = true });
            experiment.IVSettings.Add(new UniExpIVSetting { IV_Name = "B", IV_Levels = new[] { "b1", "b2" } });
            UniExpSession session = new UniExpSession();

            experiment.GenerateExpConditions(session, 0, "");

            // Two within-subjects variables of two levels each give 2 x 2 = 4 conditions, with the
            // later variable varying fastest: a1 with b1, then b2, then a2 with b1, then b2. IDs
            // count from 1, and each condition takes TrialNumPerCondition, 3, as its TrialNum.
            Assert.Equal(new[] { "A:a1;B:b1", "A:a1;B:b2", "A:a2;B:b1", "A:a2;B:b2" }, session.Conditions.Select(c => c.Name));
            Assert.Equal(new[] { "1", "2", "3", "4" }, session.Conditions.Select(c => c.ID));
            Assert.Equal(new Dictionary<string, string> { { "A", "a2" }, { "B", "b1" } }, session.Conditions[2].Settings);
            Assert.All(session.Conditions, c => Assert.Equal(3, c.TrialNum));
        }
    }
}
