/*
 * Holds an experiment definition in memory as sessions, conditions and actions, and moves it to
 * and from a line-based, XML-like script. ReadExperiment reads the script one line at a time. It
 * strips comments and normalizes spacing, then passes each line to ProcessingExpText,
 * ProcessingSessionText, ProcessingConditionText or ProcessingActionText, depending on which tag
 * is open. CopySession and ReplaceSessionText let a session reuse and edit an earlier one.
 * SaveExperiment writes the same structure back in the tag forms that ReadExperiment parses.
 * GenerateExpFromSettings instead builds a fixed set of sessions and has GenerateExpConditions
 * derive conditions from IVSettings, and the two tree methods show the model in a WinForms
 * TreeView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Tools = UniExpTools.UniExpTools;

namespace UniExpProcess
{
    /// <summary>
    /// Experiment
    /// </summary>
    public class UniExpExperiment
    {
        ///// <summary>
        ///// 实验名称
        ///// </summary>
        public String Name = "";

        ///// <summary>
        ///// 实验应用软件文件名
        ///// </summary>
        public String ApplicationFile = "";

        ///// <summary>
        ///// 实验描述
        ///// </summary>
        public String Description = "";

        ///// <summary>
        ///// 实验者
        ///// </summary>
        public String ExperimenterName = "";

        ///// <summary>
        ///// 本实验的可取值
        ///// </summary>
        public String PossibleSettingText = "";

        ///// <summary>
        ///// 设置值
        ///// </summary>
        public String SettingText = "";

        ///// <summary>
        ///// 设置值列表
        ///// </summary>
        public Dictionary<String, String> Settings = new Dictionary<String, String>();

        ///// <summary>
        ///// 相关参数及相关控件
        ///// </summary>
        public Dictionary<String, String> RelatedPairs = new Dictionary<String, String>();


        ///// <summary>
        ///// 每个条件下的试次数
        ///// </summary>
        public int TrialNumPerCondition = 1;

        /// <summary>
        /// 天数/段数
        /// </summary>
        public int ParticipantNum;

        /// <summary>
        /// 多日/段实验中本次简述
        /// </summary>
        public string[] ParticipantExpSequence;

        /// <summary>
        /// 实验会话
        /// </summary>
        public List<UniExpSession> Sessions = new List<UniExpSession>();

        /// <summary>
        /// 实验被试间操控
        /// </summary>
        public List<UniExpIVSetting> IVSettings = new List<UniExpIVSetting>();

        /// <summary>
        /// 实验参与者和人口学变量设置文件名
        /// </summary>
        public String ParticipantFile = "";

        /// <summary>
        /// 参试者清单
        /// </summary>
        public UniExpParticipants Participants = new UniExpParticipants();

        /// <summary>
        /// 公共方法
        /// </summary>
        public Tools MyTools = new Tools();

        /// <summary>
        /// Number of within-subjects conditions. GenerateExpConditions sets it to the product of
        /// the level counts of every IV whose IfBetweenSubjects is false, so IVs with 2 and 3
        /// levels give 6. When IVs exist but all are between-subjects it becomes 1. With no
        /// IVSettings it keeps its previous value, which starts at 1.
        /// </summary>
        public int WithinSubjectsConditionNum = 1;

        /// <summary>
        /// 实验已进行时间
        /// </summary>
        public double ExpElapsedTime;

        /// <summary>
        /// Next ID to give a generated condition. GenerateExpFromSettings resets it to 1, and
        /// GenerateExpConditions assigns it and then increments it once per condition, so generated
        /// conditions are numbered 1, 2, 3 and so on in creation order.
        /// </summary>
        private int Condition_ID = 1;

        //运行时参试者参数
        public string ParticipantID = "";
        public string ParticipantName = "";
        public DateTime ExpDateTime = new DateTime();

        /// <summary>
        /// constructor
        /// </summary>
        public UniExpExperiment()
        {
            // Replaces the field's default value with the current time, so ExpDateTime holds the
            // moment this object was constructed unless it is assigned later.
            ExpDateTime = DateTime.Now;
        }
        /// <summary>
        /// 根据行测处理格式
        /// </summary>
        /// <param name="LineText"></param>
        public void PreprocessingLineText(ref string LineText)
        {
            // Collapses every run of spaces into one space. The loop is needed because a single
            // Replace pass shortens a run without always removing it: four spaces become two after
            // the first pass and one after the second. Tabs are left untouched. After this step
            // the spacing rules below only have to deal with single spaces.
            while (LineText.Contains("  "))
            {
                LineText = LineText.Replace("  ", " ");
            }
            // Removes one space on either side of '=', '<' and '>'. Example: '< Session ID = "2"
            // >' becomes '<Session ID="2">'. This lets tests such as 'ID="' and '<Session ' match
            // however the script was spaced. It works on the whole line, so a value like 'a = b'
            // inside a description is stored as 'a=b'.
            LineText = LineText.Replace(" =", "=");
            LineText = LineText.Replace("= ", "=");
            LineText = LineText.Replace("< ", "<");
            LineText = LineText.Replace(" <", "<");
            LineText = LineText.Replace("> ", ">");
            LineText = LineText.Replace(" >", ">");
        }

        /// <summary>
        /// 获取某个参数的值
        /// </summary>
        /// <param name="SourceText"></param>
        /// <param name="TargetContent"></param>
        /// <param name="EndMark"></param>
        /// <returns></returns>
        public String GetValue(String SourceText, String TargetContent, String EndMark)
        {
            // Takes the text after the first occurrence of TargetContent and cuts it at the first
            // EndMark that follows, then trims it. Example: for '<Name>Task A</Name>' with
            // '<Name>' and '</', the rest is 'Task A</Name>' and the end mark is at 6, giving
            // 'Task A'. For the attribute form 'ID="3" Name="x"' with 'ID="' and a quote, the
            // result is '3'. Every caller in this class tests Contains first, so TargetContent is
            // present.
            String ResultStr;
            int index;

            ResultStr = SourceText.Substring(SourceText.IndexOf(TargetContent) + TargetContent.Length);
            index = ResultStr.IndexOf(EndMark);
            // The index decides the cut. A positive index cuts the value before the end mark. A
            // value of 0 means the end mark comes straight after the opening tag, as in
            // '<Name></Name>', so the value is empty. A value of -1 means there is no end mark on
            // the line, so the whole rest of the line is kept.
            if (index > 0)
            {
                ResultStr = ResultStr.Substring(0, ResultStr.IndexOf(EndMark));
            }
            if (index == 0)
            {
                ResultStr = "";
            }
            // Trim also strips tabs, which PreprocessingLineText leaves in place, so a value
            // padded with tabs still reaches Convert.ToInt32 in its bare form.
            return ResultStr.Trim();
        }

        /// <summary>
        /// 处理实验定义文本中实验内容定义行
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="LineText"></param>
        public void ProcessingExpText(UniExpExperiment exp, String LineText)
        {
            // Handles one top-level line outside any session. It tests the known tags in a fixed
            // order and stores the value of the first one found. Each branch returns, so a line
            // carrying two tags sets only the one tested earlier. A line matching no tag, such as
            // the closing '</Experiment>' or the XML declaration, changes nothing.
            String TempStr;

            //获得实验名
            TempStr = "<Experiment Name=\"";
            // The name comes either from the Name attribute of the opening <Experiment> tag, which
            // is how SaveExperiment writes it, or from a <Name> element. The attribute value ends
            // at the next quote.
            if (LineText.Contains(TempStr))
            {
                exp.Name = GetValue(LineText, TempStr, "\"");
                return;
            }

            TempStr = "<Name>";
            if (LineText.Contains(TempStr))
            {
                exp.Name = GetValue(LineText, TempStr, "</");
                return;
            }
            //获得实验描述
            TempStr = "<Description>";
            if (LineText.Contains(TempStr))
            {
                exp.Description = GetValue(LineText, TempStr, "</");
                return;
            }
            //获得实验使用的应用软文件名
            TempStr = "<ApplicationFile>";
            if (LineText.Contains(TempStr))
            {
                exp.ApplicationFile = GetValue(LineText, TempStr, "</");
                return;
            }
            //获取被试文件名
            TempStr = "<ParticipantFile>";
            if (LineText.Contains(TempStr))
            {
                // ParticipantFile is stored as written. ReadExperiment uses it once the whole
                // script has parsed, to load participants if that file exists.
                exp.ParticipantFile = GetValue(LineText, TempStr, "</");
                return;
            }
            //参与者数量
            TempStr = "<ParticipantNum>";
            // <ParticipantNum> must hold an integer. Convert.ToInt32 throws on text such as 'two',
            // and on the empty string GetValue returns for '<ParticipantNum></ParticipantNum>'.
            // The exception ends ReadExperiment with its error message.
            if (LineText.Contains(TempStr))
            {
                String TempExpTimes = GetValue(LineText, TempStr, "</");
                exp.ParticipantNum = Convert.ToInt32(TempExpTimes);
                return;
            }
            //获取实验者名
            TempStr = "<ExperimenterName>";
            if (LineText.Contains(TempStr))
            {
                exp.ExperimenterName = GetValue(LineText, TempStr, "</");
                return;
            }

            TempStr = "<PossibleSettings>";
            if (LineText.Contains(TempStr))
            {
                // Full-width semicolons and full-width commas both become ';' before the value is
                // cut out, so 'A:1，B:2' and 'A:1；B:2' are both stored as 'A:1;B:2'. An ASCII comma
                // is left as it is.
                if (LineText.Contains("；")) LineText = LineText.Replace("；", ";");
                if (LineText.Contains("，")) LineText = LineText.Replace("，", ";");
                LineText = GetValue(LineText, TempStr, "</");
                // Repeated <PossibleSettings> lines are joined with ';', so lines 'A:1' and 'B:2'
                // give 'A:1;B:2'. The text is kept as read, and no dictionary is filled from it.
                if (String.IsNullOrEmpty(exp.PossibleSettingText))
                {
                    exp.PossibleSettingText = LineText;
                }
                else
                {
                    exp.PossibleSettingText = exp.PossibleSettingText + ";" + LineText;
                }
                return;
            }

            // <Settings> and the <Setting> branch below are handled alike. SettingText collects
            // the raw text of every such line joined with ';', and SaveExperiment writes it back
            // as one <Settings> line.
            TempStr = "<Settings>";
            if (LineText.Contains(TempStr))
            {
                if (LineText.Contains("；")) LineText = LineText.Replace("；", ";");
                if (LineText.Contains("，")) LineText = LineText.Replace("，", ";");
                LineText = GetValue(LineText, TempStr, "</");
                if (String.IsNullOrEmpty(exp.SettingText))
                {
                    exp.SettingText = LineText;
                }
                else
                {
                    exp.SettingText = exp.SettingText + ";" + LineText;
                }
                // GetPairs gets only this line's text and adds to the Settings dictionary built
                // from earlier lines. The dictionary therefore grows line by line while
                // SettingText holds the joined text. ReadExperiment clears both before reading.
                MyTools.GetPairs(exp.Settings, LineText);
                return;
            }

            TempStr = "<Setting>";
            if (LineText.Contains(TempStr))
            {
                if (LineText.Contains("；")) LineText = LineText.Replace("；", ";");
                if (LineText.Contains("，")) LineText = LineText.Replace("，", ";");
                LineText = GetValue(LineText, TempStr, "</");
                if (String.IsNullOrEmpty(exp.SettingText))
                {
                    exp.SettingText = LineText;
                }
                else
                {
                    exp.SettingText = exp.SettingText + ";" + LineText;
                }
                MyTools.GetPairs(exp.Settings, LineText);
                return;
            }

            // <RelatedPairs> goes straight into the RelatedPairs dictionary through GetPairs, with
            // no separator conversion and no text copy kept. It is the last test, so it needs no
            // return.
            TempStr = "<RelatedPairs>";
            if (LineText.Contains(TempStr))
            {
                LineText = GetValue(LineText, TempStr, "</");
                MyTools.GetPairs(exp.RelatedPairs, LineText);
            }
        }

        /// <summary>
        /// 处理实验定义文本中会话定义行
        /// </summary>
        /// <param name="session"></param>
        /// <param name="LineText"></param>
        public void ProcessingSessionText(UniExpSession session, String LineText)
        {
            // Fills a session from one line. The ID, Name and Mark attribute tests do not return,
            // so an opening tag such as '<Session ID="2" Name="Test" Mark="1">' sets all three in
            // one call. The element tests further down return after the first match.
            // SaveExperiment and CopySession treat a negative Mark as unset.
            String TempStr;
            //获得ID号
            TempStr = "ID=\"";
            if (LineText.Contains(TempStr))
            {
                // Session IDs stay text, and CopySession compares them exactly, so '2' and '02'
                // name different sessions.
                session.ID = GetValue(LineText, TempStr, "\"");
            }
            //获得名称
            TempStr = "Name=\"";
            if (LineText.Contains(TempStr))
            {
                session.Name = GetValue(LineText, TempStr, "\"");
            }
            //获得标记
            TempStr = "Mark=\"";
            if (LineText.Contains(TempStr))
            {
                // Mark must be an integer. Text that Convert.ToInt32 rejects throws, and
                // ReadExperiment reports the line count reached.
                String TempLoop = GetValue(LineText, TempStr, "\"");
                session.Mark = Convert.ToInt32(TempLoop);
            }

            // Element forms of ID, Name and Mark return, so a body line of the session can
            // override the value its opening tag gave.
            TempStr = "<ID>";
            if (LineText.Contains(TempStr))
            {
                session.ID = GetValue(LineText, TempStr, "</");
                return;
            }
            TempStr = "<Name>";
            if (LineText.Contains(TempStr))
            {
                session.Name = GetValue(LineText, TempStr, "</");
                return;
            }
            TempStr = "<Mark>";
            if (LineText.Contains(TempStr))
            {
                String TempLoop = GetValue(LineText, TempStr, "</");
                session.Mark = Convert.ToInt32(TempLoop);
                return;
            }
            //获得会话描述信息
            TempStr = "<Description>";
            if (LineText.Contains(TempStr))
            {
                session.Description = GetValue(LineText, TempStr, "</");
                return;
            }
            //获得会话参与人
            TempStr = "<Performer>";
            if (LineText.Contains(TempStr))
            {
                session.Performer = GetValue(LineText, TempStr, "</");
                return;
            }
            //获得会话条件设置
            TempStr = "<Settings>";
            // Session settings accumulate like experiment settings. Full-width separators become
            // ';', SettingText is joined with ';', and only the new text is passed to GetPairs.
            // SaveExperiment writes the session's <Settings> from the dictionary, not from
            // SettingText.
            if (LineText.Contains(TempStr))
            {
                if (LineText.Contains("；")) LineText = LineText.Replace("；", ";");
                if (LineText.Contains("，")) LineText = LineText.Replace("，", ";");
                String TempSettings = GetValue(LineText, TempStr, "</");
                if (String.IsNullOrEmpty(session.SettingText))
                {
                    session.SettingText = TempSettings;
                }
                else
                {
                    session.SettingText = session.SettingText + ";" + TempSettings;
                }
                MyTools.GetPairs(session.Settings, TempSettings);
                return;
            }
            //获得会话条件设置
            TempStr = "<Setting>";
            if (LineText.Contains(TempStr))
            {
                if (LineText.Contains("；")) LineText = LineText.Replace("；", ";");
                if (LineText.Contains("，")) LineText = LineText.Replace("，", ";");
                String TempSettings = GetValue(LineText, TempStr, "</");
                if (String.IsNullOrEmpty(session.SettingText))
                {
                    session.SettingText = TempSettings;
                }
                else
                {
                    session.SettingText = session.SettingText + ";" + TempSettings;
                }
                MyTools.GetPairs(session.Settings, TempSettings);
                return;
            }
            //获得会话时限设置
            TempStr = "<TimeLimit>";
            // <TimeLimit> must be an integer. SaveExperiment writes it only when it is non-zero,
            // and CopySession treats 0 as unset, so a saved limit of 0 reads back the same as no
            // limit.
            if (LineText.Contains(TempStr))
            {
                String TempSettings = GetValue(LineText, TempStr, "</");
                session.TimeLimit = Convert.ToInt32(TempSettings);
                return;
            }
        }

        /// <summary>
        /// 处理实验定义文本中动作定义行
        /// </summary>
        /// <param name="action"></param>
        /// <param name="LineText"></param>
        public void ProcessingActionText(UniExpAction action, String LineText)
        {
            // Fills an action from one line of its definition. It is called for the opening tag
            // and then for each body line up to the closing tag. The ID, Name, Mark and Command
            // attribute tests do not return, while the element tests return on the first match. A
            // line that matches none of the elements tested before the default-flag block reaches
            // that block. The first such call, normally the one for the opening tag, builds the
            // default StartSettingText and EndSettingText.
            String TempStr;
            //获得ID号
            TempStr = "ID=\"";
            if (LineText.Contains(TempStr))
            {
                // The action ID is the text used in its own default flags, 'Action_<ID>_Started'
                // and 'Action_<ID>_Ended'. It is also used in the 'Action_<ID>_Ended:Yes' start
                // conditions that ReadExperiment builds for actions naming it as predecessor.
                action.ID = GetValue(LineText, TempStr, "\"");
            }
            //获得动作名
            TempStr = "Name=\"";
            if (LineText.Contains(TempStr))
            {
                action.Name = GetValue(LineText, TempStr, "\"");
            }
            //获得动作标记
            TempStr = "Mark=\"";
            if (LineText.Contains(TempStr))
            {
                String TempText = GetValue(LineText, TempStr, "\"");
                action.Mark = Convert.ToInt32(TempText);
            }
            //获得动作命令
            TempStr = "Command=\"";
            // GetActionType is called straight after Command is set from the attribute, so the
            // action type follows the Command on the opening tag, including the tags
            // SaveExperiment writes.
            if (LineText.Contains(TempStr))
            {
                action.Command = GetValue(LineText, TempStr, "\"");
                action.GetActionType();
            }

            TempStr = "<ID>";
            if (LineText.Contains(TempStr))
            {
                action.ID = GetValue(LineText, TempStr, "</");
                return;
            }
            TempStr = "<Name>";
            if (LineText.Contains(TempStr))
            {
                action.Name = GetValue(LineText, TempStr, "</");
                return;
            }
            TempStr = "<Mark>";
            if (LineText.Contains(TempStr))
            {
                String TempText = GetValue(LineText, TempStr, "</");
                action.Mark = Convert.ToInt32(TempText);
                return;
            }
            TempStr = "<Command>";
            if (LineText.Contains(TempStr))
            {
                action.Command = GetValue(LineText, TempStr, "</");
                return;
            }
            TempStr = "<Description>";
            if (LineText.Contains(TempStr))
            {
                action.Description = GetValue(LineText, TempStr, "</");
                return;
            }
            //获得动作前驱动作
            TempStr = "<PredecessorActionIDs>";
            // Predecessor IDs keep ';' as separator, with full-width forms converted to it. After
            // the closing tag, ReadExperiment splits this text on ';' and turns each ID into a
            // start condition. <BeforeActionIDs> below fills the same field, so whichever of the
            // two lines comes later sets the value.
            if (LineText.Contains(TempStr))
            {
                if (LineText.Contains("；")) LineText = LineText.Replace("；", ";");
                if (LineText.Contains("，")) LineText = LineText.Replace("，", ";");
                action.PredecessorActionIDs = GetValue(LineText, TempStr, "</");
                return;
            }
            TempStr = "<BeforeActionIDs>";
            if (LineText.Contains(TempStr))
            {
                if (LineText.Contains("；")) LineText = LineText.Replace("；", ";");
                if (LineText.Contains("，")) LineText = LineText.Replace("，", ";");
                action.PredecessorActionIDs = GetValue(LineText, TempStr, "</");
                return;
            }
            //获得动作启动条件
            TempStr = "<StartCondition>";
            // Start conditions are kept as a list of groups. A <StartCondition> line adds to group
            // 0: its own ';' become '|' at once, and it is appended to an existing group 0 with
            // ';'. ReadExperiment turns that joining ';' into '|' when the action closes. Example:
            // the lines 'A:1;B:2' then 'C:3' give group 0 'A:1|B:2;C:3', which finally becomes
            // 'A:1|B:2|C:3'.
            if (LineText.Contains(TempStr))
            {
                if (LineText.Contains("；")) LineText = LineText.Replace("；", ";");
                if (LineText.Contains("，")) LineText = LineText.Replace("，", ";");
                String AdditionText;
                AdditionText = GetValue(LineText, TempStr, "</");
                if (!String.IsNullOrEmpty(AdditionText) && AdditionText.Contains(";"))
                {
                    AdditionText = AdditionText.Replace(';', '|');
                }
                if (action.ListStartConditionText.Count == 0)
                {
                    action.ListStartConditionText.Add(AdditionText);
                }
                else
                {
                    action.ListStartConditionText[0] = action.ListStartConditionText[0] + ";" + AdditionText;
                }
                return;
            }
            // An <OrStartCondition> line always opens a new group, so each such line becomes its
            // own list entry. SaveExperiment writes entry 0 as <StartCondition> and later entries
            // as <OrStartCondition>, which this reading turns back into the same groups. If no
            // group existed yet, this line becomes entry 0.
            TempStr = "<OrStartCondition>";
            if (LineText.Contains(TempStr))
            {
                if (LineText.Contains("；")) LineText = LineText.Replace("；", ";");
                if (LineText.Contains("，")) LineText = LineText.Replace("，", ";");
                String AdditionText;
                AdditionText = GetValue(LineText, TempStr, "</");
                if (!String.IsNullOrEmpty(AdditionText) && AdditionText.Contains(";"))
                {
                    AdditionText = AdditionText.Replace(';', '|');
                }
                action.ListStartConditionText.Add(AdditionText);
                return;
            }
            // The plural forms <StartConditions> and <OrStartConditions> behave exactly like their
            // singular forms.
            TempStr = "<StartConditions>";
            if (LineText.Contains(TempStr))
            {
                if (LineText.Contains("；")) LineText = LineText.Replace("；", ";");
                if (LineText.Contains("，")) LineText = LineText.Replace("，", ";");
                String AdditionText;
                AdditionText = GetValue(LineText, TempStr, "</");
                if (!String.IsNullOrEmpty(AdditionText) && AdditionText.Contains(";"))
                {
                    AdditionText = AdditionText.Replace(';', '|');
                }
                if (action.ListStartConditionText.Count == 0)
                {
                    action.ListStartConditionText.Add(AdditionText);
                }
                else
                {
                    action.ListStartConditionText[0] = action.ListStartConditionText[0] + ";" + AdditionText;
                }
                return;
            }
            TempStr = "<OrStartConditions>";
            if (LineText.Contains(TempStr))
            {
                if (LineText.Contains("；")) LineText = LineText.Replace("；", ";");
                if (LineText.Contains("，")) LineText = LineText.Replace("，", ";");
                String AdditionText;
                AdditionText = GetValue(LineText, TempStr, "</");
                if (!String.IsNullOrEmpty(AdditionText) && AdditionText.Contains(";"))
                {
                    AdditionText = AdditionText.Replace(';', '|');
                }
                action.ListStartConditionText.Add(AdditionText);
                return;
            }

            //获得动作终止条件
            TempStr = "<EndCondition>";
            // End conditions use the same group scheme as start conditions. <EndCondition> and
            // <EndConditions> add to group 0, and the Or forms open new groups. No predecessor
            // entries are ever added to end conditions.
            if (LineText.Contains(TempStr))
            {
                if (LineText.Contains("；")) LineText = LineText.Replace("；", ";");
                if (LineText.Contains("，")) LineText = LineText.Replace("，", ";");
                String AdditionText;
                AdditionText = GetValue(LineText, TempStr, "</");
                if (!String.IsNullOrEmpty(AdditionText) && AdditionText.Contains(";"))
                {
                    AdditionText = AdditionText.Replace(';', '|');
                }
                if (action.ListEndConditionText.Count == 0)
                {
                    action.ListEndConditionText.Add(AdditionText);
                }
                else
                {
                    action.ListEndConditionText[0] = action.ListEndConditionText[0] + ";" + AdditionText;
                }
                return;
            }
            TempStr = "<OrEndCondition>";
            if (LineText.Contains(TempStr))
            {
                if (LineText.Contains("；")) LineText = LineText.Replace("；", ";");
                if (LineText.Contains("，")) LineText = LineText.Replace("，", ";");
                String AdditionText;
                AdditionText = GetValue(LineText, TempStr, "</");
                if (!String.IsNullOrEmpty(AdditionText) && AdditionText.Contains(";"))
                {
                    AdditionText = AdditionText.Replace(';', '|');
                }
                action.ListEndConditionText.Add(AdditionText);
                return;
            }
            TempStr = "<EndConditions>";
            if (LineText.Contains(TempStr))
            {
                if (LineText.Contains("；")) LineText = LineText.Replace("；", ";");
                if (LineText.Contains("，")) LineText = LineText.Replace("，", ";");
                String AdditionText;
                AdditionText = GetValue(LineText, TempStr, "</");
                if (!String.IsNullOrEmpty(AdditionText) && AdditionText.Contains(";"))
                {
                    AdditionText = AdditionText.Replace(';', '|');
                }
                if (action.ListEndConditionText.Count == 0)
                {
                    action.ListEndConditionText.Add(AdditionText);
                }
                else
                {
                    action.ListEndConditionText[0] = action.ListEndConditionText[0] + ";" + AdditionText;
                }
                return;
            }
            TempStr = "<OrEndConditions>";
            if (LineText.Contains(TempStr))
            {
                if (LineText.Contains("；")) LineText = LineText.Replace("；", ";");
                if (LineText.Contains("，")) LineText = LineText.Replace("，", ";");
                String AdditionText;
                AdditionText = GetValue(LineText, TempStr, "</");
                if (!String.IsNullOrEmpty(AdditionText) && AdditionText.Contains(";"))
                {
                    AdditionText = AdditionText.Replace(';', '|');
                }
                action.ListEndConditionText.Add(AdditionText);
                return;
            }

            // The default state flags are built once, from the action ID known at the first call
            // that gets this far. The ID, Name, Mark, Command and Description elements return
            // earlier, so this is normally the opening tag line. As a result, an ID given only by
            // a later <ID> element does not appear in the flags. Example: ID 3 gives start flags
            // 'Action_3_Started:Yes|Action_3_Ended:No' and end flags
            // 'Action_3_Started:No|Action_3_Ended:Yes'.
            if (String.IsNullOrEmpty(action.StartSettingText))
            {
                action.StartSettingText = "Action_" + action.ID + "_Started:Yes|Action_" + action.ID + "_Ended:No";
            }
            if (String.IsNullOrEmpty(action.EndSettingText))
            {
                action.EndSettingText = "Action_" + action.ID + "_Started:No|Action_" + action.ID + "_Ended:Yes";
            }
            //获得动作启动参数设置
            TempStr = "<StartSetting>";
            if (LineText.Contains(TempStr))
            {
                if (LineText.Contains("；")) LineText = LineText.Replace("；", ";");
                if (LineText.Contains("，")) LineText = LineText.Replace("，", ";");
                String TempSettings = GetValue(LineText, TempStr, "</");
                // A StartSetting value is appended to the default state flags, unless it already
                // begins with them, as a saved one does. All ';' then become '|'. Example: the
                // default plus "Light:On" becomes "Action_3_Started:Yes|Action_3_Ended:No|Light:On".
                action.StartSettingText = TempSettings.StartsWith(action.StartSettingText) ? TempSettings : action.StartSettingText + ";" + TempSettings;
                if (!String.IsNullOrEmpty(action.StartSettingText) && action.StartSettingText.Contains(";"))
                {
                    action.StartSettingText = action.StartSettingText.Replace(';', '|');
                }
                return;
            }
            //获得动作启动参数设置
            TempStr = "<StartSettings>";
            // <StartSettings> always appends to the current text, without the StartsWith test that
            // <StartSetting> uses, and then every ';' becomes '|'. Example: the default flags of
            // ID 3 plus 'Light:On;Fan:Off' give
            // 'Action_3_Started:Yes|Action_3_Ended:No|Light:On|Fan:Off'.
            if (LineText.Contains(TempStr))
            {
                if (LineText.Contains("；")) LineText = LineText.Replace("；", ";");
                if (LineText.Contains("，")) LineText = LineText.Replace("，", ";");
                String TempSettings = GetValue(LineText, TempStr, "</");
                action.StartSettingText = action.StartSettingText + ";" + TempSettings;
                if (!String.IsNullOrEmpty(action.StartSettingText) && action.StartSettingText.Contains(";"))
                {
                    action.StartSettingText = action.StartSettingText.Replace(';', '|');
                }
                return;
            }
            //获得动作终止参数设置
            TempStr = "<EndSetting>";
            // <EndSetting> works like <StartSetting> but on EndSettingText. A value that already
            // starts with the default end flags, as a saved one does, replaces them. Anything else
            // is appended after them, and ';' becomes '|'.
            if (LineText.Contains(TempStr))
            {
                if (LineText.Contains("；")) LineText = LineText.Replace("；", ";");
                if (LineText.Contains("，")) LineText = LineText.Replace("，", ";");
                String TempSettings = GetValue(LineText, TempStr, "</");
                action.EndSettingText = TempSettings.StartsWith(action.EndSettingText) ? TempSettings : action.EndSettingText + ";" + TempSettings;
                if (!String.IsNullOrEmpty(action.EndSettingText) && action.EndSettingText.Contains(";"))
                {
                    action.EndSettingText = action.EndSettingText.Replace(';', '|');
                }

                return;
            }
            //获得动作终止参数设置
            TempStr = "<EndSettings>";
            // <EndSettings> always appends to EndSettingText, like <StartSettings> does for the
            // start text.
            if (LineText.Contains(TempStr))
            {
                if (LineText.Contains("；")) LineText = LineText.Replace("；", ";");
                if (LineText.Contains("，")) LineText = LineText.Replace("，", ";");
                String TempSettings = GetValue(LineText, TempStr, "</");
                action.EndSettingText = action.EndSettingText + ";" + TempSettings;
                if (!String.IsNullOrEmpty(action.EndSettingText) && action.EndSettingText.Contains(";"))
                {
                    action.EndSettingText = action.EndSettingText.Replace(';', '|');
                }
                return;
            }
            //获得动作执行人
            TempStr = "<Performer>";
            if (LineText.Contains(TempStr))
            {
                action.Performer = GetValue(LineText, TempStr, "</");
                return;
            }
            //获得动作响应类型
            TempStr = "<ResponseType>";
            // ResponseType is stored exactly as written, with no separator conversion.
            if (LineText.Contains(TempStr))
            {
                action.ResponseType = GetValue(LineText, TempStr, "</");
                return;
            }
            //获得动作响应提示
            TempStr = "<ResponseTips>";
            // In ResponseTips only the ASCII ';' becomes '|'. Full-width separators are not
            // converted here, unlike in the settings and condition tags.
            if (LineText.Contains(TempStr))
            {
                action.ResponseTips = GetValue(LineText, TempStr, "</");
                if (!String.IsNullOrEmpty(action.ResponseTips) && action.ResponseTips.Contains(";"))
                {
                    action.ResponseTips = action.ResponseTips.Replace(';', '|');
                }
                return;
            }
            //获得动作WaitForExit
            TempStr = "<WaitForExit>";
            // Only the exact text 'Yes' sets WaitForExit. 'yes', 'No' or an empty element all give
            // false. SaveExperiment always writes Yes or No, so a saved value reads back
            // unchanged.
            if (LineText.Contains(TempStr))
            {
                String TempValue = GetValue(LineText, TempStr, "</");
                if (TempValue == "Yes")
                {
                    action.WaitForExit = true;
                }
                else
                {
                    action.WaitForExit = false;
                }
                return;
            }
        }

        /// <summary>
        /// 处理实验定义文本中条件定义行
        /// </summary>
        /// <param name="ec"></param>
        /// <param name="LineText"></param>
        public void ProcessingConditionText(UniExpCondition ec, String LineText)
        {
            // Fills an experiment condition from one line. As with sessions, the ID, TrialNum,
            // Name and Mark attributes are read without returning, so an opening tag such as
            // '<ExperimentCondition ID="1" Mark="0" TrialNum="5" Name="A:1">' sets all four. The
            // element forms return after the first match.
            String TempStr;
            //获得ID号
            TempStr = "ID=\"";
            if (LineText.Contains(TempStr))
            {
                ec.ID = GetValue(LineText, TempStr, "\"");
            }
            //获得试次
            TempStr = "TrialNum=\"";
            // TrialNum must be an integer. GenerateTreeViewWithTrials adds one trial node per
            // count, so 0 or a negative value gives no trial nodes at all.
            if (LineText.Contains(TempStr))
            {
                String TempStrid = GetValue(LineText, TempStr, "\"");
                ec.TrialNum = Convert.ToInt32(TempStrid);
            }
            //获得条件名
            TempStr = "Name=\"";
            if (LineText.Contains(TempStr))
            {
                ec.Name = GetValue(LineText, TempStr, "\"");
            }
            //获得条件标记
            TempStr = "Mark=\"";
            if (LineText.Contains(TempStr))
            {
                String TempText = GetValue(LineText, TempStr, "\"");
                ec.Mark = Convert.ToInt32(TempText);
            }


            TempStr = "<ID>";
            if (LineText.Contains(TempStr))
            {
                ec.ID = GetValue(LineText, TempStr, "</");
                return;
            }
            TempStr = "<Name>";
            if (LineText.Contains(TempStr))
            {
                ec.Name = GetValue(LineText, TempStr, "</");
                return;
            }
            TempStr = "<Mark>";
            if (LineText.Contains(TempStr))
            {
                String TempText = GetValue(LineText, TempStr, "</");
                ec.Mark = Convert.ToInt32(TempText);
                return;
            }
            TempStr = "<TrialNum>";
            if (LineText.Contains(TempStr))
            {
                String TempStrid = GetValue(LineText, TempStr, "</");
                ec.TrialNum = Convert.ToInt32(TempStrid);
                return;
            }
            TempStr = "<Description>";
            if (LineText.Contains(TempStr))
            {
                ec.Description = GetValue(LineText, TempStr, "</");
                return;
            }

            // Condition settings accumulate as session settings do: SettingText is joined with
            // ';', and the Settings dictionary receives the pairs of each line.
            TempStr = "<Settings>";
            if (LineText.Contains(TempStr))
            {
                if (LineText.Contains("；")) LineText = LineText.Replace("；", ";");
                if (LineText.Contains("，")) LineText = LineText.Replace("，", ";");
                String TempSettings = GetValue(LineText, TempStr, "</");
                if (String.IsNullOrEmpty(ec.SettingText))
                {
                    ec.SettingText = TempSettings;
                }
                else
                {
                    ec.SettingText = ec.SettingText + ";" + TempSettings;
                }
                MyTools.GetPairs(ec.Settings, TempSettings);
                return;
            }

            TempStr = "<Setting>";
            if (LineText.Contains(TempStr))
            {
                if (LineText.Contains("；")) LineText = LineText.Replace("；", ";");
                if (LineText.Contains("，")) LineText = LineText.Replace("，", ";");
                String TempSettings = GetValue(LineText, TempStr, "</");
                if (String.IsNullOrEmpty(ec.SettingText))
                {
                    ec.SettingText = TempSettings;
                }
                else
                {
                    ec.SettingText = ec.SettingText + ";" + TempSettings;
                }
                MyTools.GetPairs(ec.Settings, TempSettings);
                return;
            }

            // <TimeLimitPerTrial> is the last test, so it needs no return. A non-integer value
            // throws and ends the read.
            TempStr = "<TimeLimitPerTrial>";
            if (LineText.Contains(TempStr))
            {
                String TempSettings = GetValue(LineText, TempStr, "</");
                ec.TimeLimitPerTrial = Convert.ToInt32(TempSettings);
            }
        }

        /// <summary>
        /// 从本地磁盘文档读取实验定义文档
        /// </summary>
        /// <param name="ExpFileName"></param>
        /// <returns></returns>
        public bool ReadExperiment(String ExpFileName)
        {
            // Sessions, IV settings and experiment settings with their text are cleared first, so
            // a read replaces the model and does not merge into it. Other experiment fields keep
            // their old values unless the file sets them.
            Sessions.Clear();
            IVSettings.Clear();
            Settings.Clear();
            SettingText = "";
            PossibleSettingText = "";

            // LineNo counts every physical line taken from the reader, in all nested loops,
            // including blank lines, comment lines and lines skipped inside block comments. The
            // error message therefore gives the count at the line being handled when something
            // threw.
            String LineText;
            int LineNo = 0;
            try
            {
                // The file is read as UTF-8, and the using block closes it even when parsing
                // throws. The nested loops below pull lines directly from this one reader, so each
                // line is seen by exactly one loop level.
                using (StreamReader sr = new StreamReader(ExpFileName, Encoding.UTF8))
                {
                    // The outer loop handles top-level lines. A '<Session ' line switches into the
                    // session loop, which runs until '</Session>' and then hands control back
                    // here.
                    while ((LineText = sr.ReadLine()) != null)
                    {
                        #region //获取实验定义文档的一行文字
                        LineNo++;
                        LineText.Trim();
                        //忽略空行
                        if (LineText.Length == 0) continue;
                        //忽略注释
                        if (LineText.Contains("//") && LineText.IndexOf("//") == 0) continue;
                        // Lines that begin with '//' or '&' are comment lines and are skipped. The
                        // empty-line test just before keeps LineText[0] from being read on an
                        // empty string.
                        if (LineText[0] == '&') continue;
                        // Everything from a later '//' or '&' to the end of the line is dropped,
                        // even inside values. A command containing a URL, or a name containing
                        // '&', is cut there. Example: '<Name>A & B</Name>' is left as '<Name>A ',
                        // and GetValue returns 'A' because no end mark remains.
                        if (LineText.Contains("//"))
                        {
                            LineText = LineText.Substring(0, LineText.IndexOf("//"));
                        }
                        if (LineText.Contains("&"))
                        {
                            LineText = LineText.Substring(0, LineText.IndexOf("&"));
                        }
                        // A line containing '<!--' is dropped as a whole, even if other text comes
                        // before the marker. When that line has no '-->', the following lines are
                        // read and dropped up to and including the first one that contains '-->'.
                        // Any text after '-->' on that line is dropped too.
                        if (LineText.Contains("<!--"))
                        {
                            if (!LineText.Contains("-->"))
                            {
                                while ((LineText = sr.ReadLine()) != null)
                                {
                                    LineNo++;
                                    if (LineText.Contains("-->"))
                                    {
                                        break;
                                    }
                                }
                            }
                            continue;
                        }
                        // Spacing is normalized after comment removal and before any tag test.
                        // This is what lets tests like '<Session ' and 'ID="' work on lines
                        // written with extra spaces.
                        PreprocessingLineText(ref LineText);
                        #endregion

                        // The opening session tag must carry at least one attribute. '<Session>'
                        // has no space after the name, and normalization turns '<Session >' into
                        // '<Session>', so such a line goes to ProcessingExpText instead.
                        if (LineText.Contains("<Session "))
                        {
                            UniExpSession ses = new UniExpSession();
                            // The session is added to Sessions before its body is read, so
                            // Sessions keeps file order. CopySession looks sources up in this list
                            // by ID, so a <CopySession> can only reach sessions that were read
                            // before it.
                            Sessions.Add(ses);
                            ProcessingSessionText(ses, LineText);
                            // Session body loop. Each line gets the same filtering as at top level
                            // and is then handled by the first matching case below. It shares the
                            // reader and LineNo with the outer loop.
                            while ((LineText = sr.ReadLine()) != null)
                            {
                                #region //获取实验定义文档的一行文字
                                LineNo++;
                                LineText.Trim();
                                //忽略空行
                                if (LineText.Length == 0) continue;
                                //忽略注释
                                if (LineText.Contains("//") && LineText.IndexOf("//") == 0) continue;
                                if (LineText[0] == '&') continue;
                                if (LineText.Contains("//"))
                                {
                                    LineText = LineText.Substring(0, LineText.IndexOf("//"));
                                }
                                if (LineText.Contains("&"))
                                {
                                    LineText = LineText.Substring(0, LineText.IndexOf("&"));
                                }
                                if (LineText.Contains("<!--"))
                                {
                                    if (!LineText.Contains("-->"))
                                    {
                                        while ((LineText = sr.ReadLine()) != null)
                                        {
                                            LineNo++;
                                            if (LineText.Contains("-->"))
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    continue;
                                }
                                PreprocessingLineText(ref LineText);
                                #endregion

                                //会话结束退出循环
                                if (LineText.Contains("</Session>")) break;

                                //检查多行定义会话时使用了拷贝模式
                                if (LineText.Contains("<CopySession>"))
                                {
                                    // The text after <CopySession> up to '</' is taken as the
                                    // source session ID, so '<CopySession>2</CopySession>' gives
                                    // '2'. CopySession then replaces this session's actions and
                                    // conditions with copies from session 2. Any action listed
                                    // above this line in the same session is discarded, so
                                    // <CopySession> belongs before the session's own actions and
                                    // before any <Replace>.
                                    String SourceSessionName = LineText.Substring(LineText.IndexOf("<CopySession>") + "<CopySession>".Length);
                                    if (SourceSessionName.IndexOf("</") > 0)
                                    {
                                        SourceSessionName = SourceSessionName.Substring(0, SourceSessionName.IndexOf("</"));
                                    }
                                    SourceSessionName = SourceSessionName.Trim();
                                    //拷贝会话数据
                                    this.CopySession(ref ses, SourceSessionName);
                                }

                                //检查多行定义会话时使用了替换模式
                                if (LineText.Contains("<Replace>"))
                                {
                                    // The text of <Replace> is cut out the same way.
                                    // ReplaceSessionText then substitutes its pairs throughout the
                                    // session, and only content already in the session when this
                                    // line is read is changed.
                                    String ReplacedText = LineText.Substring(LineText.IndexOf("<Replace>") + "<Replace>".Length);
                                    if (ReplacedText.IndexOf("</") > 0)
                                    {
                                        ReplacedText = ReplacedText.Substring(0, ReplacedText.IndexOf("</"));
                                    }
                                    ReplacedText = ReplacedText.Trim();
                                    //替换
                                    this.ReplaceSessionText(ref ses, ReplacedText);
                                }

                                //定义会话时使用了常规模式
                                if (LineText.Contains("<Action ") || LineText.Contains("<BeforeAction ") || LineText.Contains("<RepeatedActionBefore ") ||
                                    LineText.Contains("<AfterAction ") || LineText.Contains("<RepeatedActionAfter ") || LineText.Contains("<ExperimentCondition "))
                                {
                                    // An ExperimentCondition gets its own nested loop, which runs
                                    // up to '</ExperimentCondition>'. Inside it, only '<Action '
                                    // lines open actions, and every other line goes to
                                    // ProcessingConditionText.
                                    if (LineText.Contains("<ExperimentCondition "))
                                    {
                                        UniExpCondition ec = new UniExpCondition();
                                        // The condition is attached to the session and its
                                        // opening-tag attributes are parsed before any body line
                                        // is read.
                                        ses.Conditions.Add(ec);
                                        ProcessingConditionText(ec, LineText);
                                        while ((LineText = sr.ReadLine()) != null)
                                        {
                                            #region //获取实验定义文档的一行文字
                                            LineNo++;
                                            LineText.Trim();
                                            //忽略空行
                                            if (LineText.Length == 0) continue;
                                            //忽略注释
                                            if (LineText.Contains("//") && LineText.IndexOf("//") == 0) continue;
                                            if (LineText[0] == '&') continue;
                                            if (LineText.Contains("//"))
                                            {
                                                LineText = LineText.Substring(0, LineText.IndexOf("//"));
                                            }
                                            if (LineText.Contains("&"))
                                            {
                                                LineText = LineText.Substring(0, LineText.IndexOf("&"));
                                            }
                                            if (LineText.Contains("<!--"))
                                            {
                                                if (!LineText.Contains("-->"))
                                                {
                                                    while ((LineText = sr.ReadLine()) != null)
                                                    {
                                                        LineNo++;
                                                        if (LineText.Contains("-->"))
                                                        {
                                                            break;
                                                        }
                                                    }
                                                }
                                                continue;
                                            }
                                            PreprocessingLineText(ref LineText);
                                            #endregion

                                            // The closing condition tag ends only this loop.
                                            // Control goes back to the session loop through the
                                            // continue after it.
                                            if (LineText.Contains("</ExperimentCondition>")) break;
                                            // Within a condition, an '<Action ' line opens an
                                            // action that goes into the condition's own Actions
                                            // list. Its lines are read until '</Action>'.
                                            if (LineText.Contains("<Action "))
                                            {
                                                UniExpAction action1 = new UniExpAction();
                                                ec.Actions.Add(action1);
                                                ProcessingActionText(action1, LineText);
                                                while ((LineText = sr.ReadLine()) != null)
                                                {
                                                    #region //获取实验定义文档的一行文字
                                                    LineNo++;
                                                    LineText.Trim();
                                                    //忽略空行
                                                    if (LineText.Length == 0) continue;
                                                    //忽略注释
                                                    if (LineText.Contains("//") && LineText.IndexOf("//") == 0) continue;
                                                    if (LineText[0] == '&') continue;
                                                    if (LineText.Contains("//"))
                                                    {
                                                        LineText = LineText.Substring(0, LineText.IndexOf("//"));
                                                    }
                                                    if (LineText.Contains("&"))
                                                    {
                                                        LineText = LineText.Substring(0, LineText.IndexOf("&"));
                                                    }
                                                    if (LineText.Contains("<!--"))
                                                    {
                                                        if (!LineText.Contains("-->"))
                                                        {
                                                            while ((LineText = sr.ReadLine()) != null)
                                                            {
                                                                LineNo++;
                                                                if (LineText.Contains("-->"))
                                                                {
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                        continue;
                                                    }
                                                    PreprocessingLineText(ref LineText);
                                                    #endregion

                                                    if (LineText.Contains("</Action>")) break;
                                                    ProcessingActionText(action1, LineText);
                                                }

                                                // After an action closes, each predecessor ID is put
                                                // in front of every start-condition group as
                                                // 'Action_<ID>_Ended:Yes', and then ';' become '|'.
                                                // Example: predecessors '1;2' and group 'Light:On'
                                                // give
                                                // 'Action_2_Ended:Yes|Action_1_Ended:Yes|Light:On',
                                                // with the later ID first. If the action has no
                                                // start-condition group, this loop does not run and
                                                // predecessors add nothing.
                                                for (int j = 0; j < action1.ListStartConditionText.Count; j++)
                                                {
                                                    if (!String.IsNullOrEmpty(action1.PredecessorActionIDs))
                                                    {
                                                        string[] TempPreActionIDs = action1.PredecessorActionIDs.Split(';');
                                                        for (int k = 0; k < TempPreActionIDs.Length; k++)
                                                        {
                                                            if (String.IsNullOrEmpty(action1.ListStartConditionText[j]))
                                                            {
                                                                action1.ListStartConditionText[j] = "Action_" + TempPreActionIDs[k] + "_Ended:Yes";
                                                            }
                                                            else
                                                            {
                                                                action1.ListStartConditionText[j] = "Action_" + TempPreActionIDs[k] + "_Ended:Yes" + ";" + action1.ListStartConditionText[j];
                                                            }
                                                        }
                                                    }
                                                    if (!String.IsNullOrEmpty(action1.ListStartConditionText[j]) && action1.ListStartConditionText[j].Contains(";"))
                                                    {
                                                        action1.ListStartConditionText[j] = action1.ListStartConditionText[j].Replace(';', '|');
                                                    }
                                                }
                                                // End-condition groups only have their remaining ';'
                                                // turned into '|'. They receive no predecessor
                                                // entries.
                                                for (int j = 0; j < action1.ListEndConditionText.Count; j++)
                                                {
                                                    if (!String.IsNullOrEmpty(action1.ListEndConditionText[j]) && action1.ListEndConditionText[j].Contains(";"))
                                                    {
                                                        action1.ListEndConditionText[j] = action1.ListEndConditionText[j].Replace(';', '|');
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                //添加一项条件设置
                                                ProcessingConditionText(ec, LineText);
                                            }
                                        }
                                        // Returns to the session loop for the next line. This
                                        // skips the plain-action code below, which the condition
                                        // tag would otherwise also enter, because the test above
                                        // matched it through '<ExperimentCondition '.
                                        continue;
                                    }
                                    //添加一个动作
                                    UniExpAction action = new UniExpAction();
                                    // The opening tag picks the list. '<Action ' goes to the
                                    // session's Actions, the Before forms to BeforeActions, and
                                    // the After forms to AfterActions. The Repeated variants share
                                    // lists with the plain ones, so SaveExperiment writes them
                                    // back as <BeforeAction> and <AfterAction>.
                                    if (LineText.Contains("<Action "))
                                    {
                                        ses.Actions.Add(action);
                                    }
                                    if (LineText.Contains("<BeforeAction ") || LineText.Contains("<RepeatedActionBefore "))
                                    {
                                        ses.BeforeActions.Add(action);
                                    }
                                    if (LineText.Contains("<AfterAction ") || LineText.Contains("<RepeatedActionAfter "))
                                    {
                                        ses.AfterActions.Add(action);
                                    }
                                    // The opening line is processed first, which sets the
                                    // attributes and the default state flags before any body line
                                    // is read.
                                    ProcessingActionText(action, LineText);
                                    while ((LineText = sr.ReadLine()) != null)
                                    {
                                        #region //获取实验定义文档的一行文字
                                        LineNo++;
                                        LineText.Trim();
                                        //忽略空行
                                        if (LineText.Length == 0) continue;
                                        //忽略注释
                                        if (LineText.Contains("//") && LineText.IndexOf("//") == 0) continue;
                                        if (LineText[0] == '&') continue;
                                        if (LineText.Contains("//"))
                                        {
                                            LineText = LineText.Substring(0, LineText.IndexOf("//"));
                                        }
                                        if (LineText.Contains("&"))
                                        {
                                            LineText = LineText.Substring(0, LineText.IndexOf("&"));
                                        }
                                        if (LineText.Contains("<!--"))
                                        {
                                            if (!LineText.Contains("-->"))
                                            {
                                                while ((LineText = sr.ReadLine()) != null)
                                                {
                                                    LineNo++;
                                                    if (LineText.Contains("-->"))
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                            continue;
                                        }
                                        PreprocessingLineText(ref LineText);
                                        #endregion

                                        // Any of the five closing tags ends the action, whichever
                                        // opening tag was used.
                                        if (LineText.Contains("</Action>") ||
                                            LineText.Contains("</BeforeAction>") || LineText.Contains("</RepeatedActionBefore>") ||
                                            LineText.Contains("</AfterAction>") || LineText.Contains("</RepeatedActionAfter>")) break;
                                        ProcessingActionText(action, LineText);
                                    }
                                    // Predecessor IDs and separators are handled as for actions
                                    // inside conditions: every start-condition group gets
                                    // 'Action_<ID>_Ended:Yes' in front for each predecessor, and
                                    // ';' then becomes '|'.
                                    for (int i = 0; i < action.ListStartConditionText.Count; i++)
                                    {
                                        if (!String.IsNullOrEmpty(action.PredecessorActionIDs))
                                        {
                                            string[] TempPreActionIDs = action.PredecessorActionIDs.Split(';');
                                            for (int j = 0; j < TempPreActionIDs.Length; j++)
                                            {
                                                if (String.IsNullOrEmpty(action.ListStartConditionText[i]))
                                                {
                                                    action.ListStartConditionText[i] = "Action_" + TempPreActionIDs[j] + "_Ended:Yes";
                                                }
                                                else
                                                {
                                                    action.ListStartConditionText[i] = "Action_" + TempPreActionIDs[j] + "_Ended:Yes" + ";" + action.ListStartConditionText[i];
                                                }
                                            }
                                        }
                                        if (!String.IsNullOrEmpty(action.ListStartConditionText[i]) && action.ListStartConditionText[i].Contains(";"))
                                        {
                                            action.ListStartConditionText[i] = action.ListStartConditionText[i].Replace(';', '|');
                                        }
                                    }
                                    for (int j = 0; j < action.ListEndConditionText.Count; j++)
                                    {
                                        if (!String.IsNullOrEmpty(action.ListEndConditionText[j]) && action.ListEndConditionText[j].Contains(";"))
                                        {
                                            action.ListEndConditionText[j] = action.ListEndConditionText[j].Replace(';', '|');
                                        }
                                    }
                                }
                                else
                                {
                                    //添加一项会话设置
                                    ProcessingSessionText(ses, LineText);
                                }
                            }
                        }
                        else
                        {
                            // Lines outside any session, including the opening <Experiment> tag
                            // and elements such as <Settings>, set experiment-level fields.
                            ProcessingExpText(this, LineText);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from opening or parsing, such as a file that does not exist or a
                // non-numeric Mark, is shown with the file name and the line count reached, and
                // the method returns false. The model keeps whatever was read before that point,
                // because sessions and their parts are added as they are met.
                MessageBox.Show("Error encounted when reading experiment script file " + ExpFileName + ", Line " + LineNo.ToString() + ": " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            //读入被试文件
            if (File.Exists(ParticipantFile))
            {
                // The participant list is read only after a successful parse, and only when
                // ParticipantFile names an existing file. An empty ParticipantFile fails the
                // File.Exists test. A relative path is resolved against the process's current
                // directory.
                Participants.ReadParticipants(ParticipantFile);
            }

            return true;
        }

        /// <summary>
        /// 把实验定义文档保存到本地磁盘
        /// </summary>
        /// <param name="ExpFileName"></param>
        /// <returns></returns>
        public bool SaveExperiment(String ExpFileName)
        {
            // Writes the model in the tag forms ReadExperiment parses. The file is overwritten
            // rather than appended to, and it is encoded as UTF-8. Sessions are written in list
            // order, each containing its actions, before-actions, after-actions and conditions.
            StreamWriter sw;
            try
            {
                sw = new StreamWriter(ExpFileName, false, Encoding.UTF8);

                // The XML declaration line matches none of ReadExperiment's tests and is ignored
                // when the file is read.
                sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                // The root tag is written only when Name is set, and it carries the name as the
                // attribute that ProcessingExpText reads back.
                if (!String.IsNullOrEmpty(Name))
                {
                    sw.WriteLine("<Experiment Name=\"" + Name + "\">");
                }
                if (!String.IsNullOrEmpty(Description))
                {
                    sw.WriteLine("\t<Description>" + Description + "</Description>");
                }
                if (!String.IsNullOrEmpty(ApplicationFile))
                {
                    sw.WriteLine("\t<ApplicationFile>" + ApplicationFile + "</ApplicationFile>");
                }
                if (!String.IsNullOrEmpty(ParticipantFile))
                {
                    sw.WriteLine("\t<ParticipantFile>" + ParticipantFile + "</ParticipantFile>");
                }
                if (!String.IsNullOrEmpty(ExperimenterName))
                {
                    sw.WriteLine("\t<ExperimenterName>" + ExperimenterName + "</ExperimenterName>");
                }
                if (!String.IsNullOrEmpty(PossibleSettingText))
                {
                    sw.WriteLine("\t<PossibleSettings>" + PossibleSettingText + "</PossibleSettings>");
                }
                // Experiment settings are written from the joined SettingText. Session and
                // condition settings below are rebuilt from their dictionaries instead.
                if (!String.IsNullOrEmpty(SettingText))
                {
                    sw.WriteLine("\t<Settings>" + SettingText + "</Settings>");
                }

                // A ParticipantNum of 0 is not written. Reading such a file leaves ParticipantNum
                // at whatever value it already had.
                if (ParticipantNum != 0)
                {
                    sw.WriteLine("\t<ParticipantNum>" + ParticipantNum.ToString() + "</ParticipantNum>");
                }

                for (int i = 0; i < Sessions.Count; i++)
                {
                    UniExpSession ses = Sessions[i];
                    // Mark is written only when it is zero or more. A negative Mark means unset
                    // and is left out of the tag.
                    if (ses.Mark >= 0)
                    {
                        // The session tag always writes ID and Name as attributes, even when they
                        // are empty, so it always contains '<Session ' and ReadExperiment opens a
                        // session on it.
                        sw.WriteLine("\t<Session ID=\"" + ses.ID + "\" Name=\"" + ses.Name + "\" Mark=\"" + ses.Mark.ToString() + "\">");
                    }
                    else
                    {
                        sw.WriteLine("\t<Session ID=\"" + ses.ID + "\" Name=\"" + ses.Name + "\">");
                    }
                    if (!String.IsNullOrEmpty(ses.Description))
                    {
                        sw.WriteLine("\t\t<Description>" + ses.Description + "</Description>");
                    }
                    if (!String.IsNullOrEmpty(ses.Performer))
                    {
                        sw.WriteLine("\t\t<Performer>" + ses.Performer + "</Performer>");
                    }
                    // Session settings are written from the dictionary as 'key:value' entries
                    // joined by ';'. Example: A=1 and B=2 give '<Settings>A:1;B:2</Settings>'.
                    // Entries follow the dictionary's enumeration order.
                    if (ses.Settings.Count != 0)
                    {
                        bool IfFirst = true;
                        string SettingString = "\t\t<Settings>";
                        foreach (string key in ses.Settings.Keys)
                        {
                            if (IfFirst)
                            {
                                IfFirst = false;
                                SettingString = SettingString + key + ":" + ses.Settings[key];
                            }
                            else
                            {
                                SettingString = SettingString + ";" + key + ":" + ses.Settings[key];
                            }
                        }
                        sw.WriteLine(SettingString + "</Settings>");
                    }
                    // A TimeLimit of 0 is left out, in line with CopySession, which treats 0 as
                    // not set.
                    if (ses.TimeLimit != 0)
                    {
                        sw.WriteLine("\t\t<TimeLimit>" + ses.TimeLimit.ToString() + "</TimeLimit>");
                    }

                    // Session actions, before-actions, after-actions and conditions are written in
                    // that order. ReadExperiment sorts them back into lists by tag, so each list
                    // keeps its own order.
                    for (int j = 0; j < ses.Actions.Count; j++)
                    {
                        UniExpAction action = ses.Actions[j];
                        if (action.Mark >= 0)
                        {
                            // Every action tag carries ID, Name and Command attributes, so reading
                            // it back goes through the Command attribute branch that calls
                            // GetActionType. ReadExperiment finds attributes by their text, not by
                            // their position.
                            sw.WriteLine("\t\t<Action ID=\"" + action.ID + "\" Name=\"" + action.Name + "\" Mark=\"" + action.Mark.ToString() + "\" Command=\"" + action.Command + "\">");
                        }
                        else
                        {
                            sw.WriteLine("\t\t<Action ID=\"" + action.ID + "\" Name=\"" + action.Name + "\" Command=\"" + action.Command + "\">");
                        }
                        if (!String.IsNullOrEmpty(action.Description))
                        {
                            sw.WriteLine("\t\t\t<Description>" + action.Description + "</Description>");
                        }
                        if (!String.IsNullOrEmpty(action.Performer))
                        {
                            sw.WriteLine("\t\t\t<Performer>" + action.Performer + "</Performer>");
                        }
                        // Start-condition groups are written one per line, entry 0 as
                        // <StartCondition> and later entries as <OrStartCondition>, so they read
                        // back as separate groups. Empty entries are skipped.
                        for (int k = 0; k < action.ListStartConditionText.Count; k++)
                        {
                            if (!String.IsNullOrEmpty(action.ListStartConditionText[k]))
                            {
                                if (k == 0)
                                {
                                    sw.WriteLine("\t\t\t<StartCondition>" + action.ListStartConditionText[k] + "</StartCondition>");
                                }
                                else
                                {
                                    sw.WriteLine("\t\t\t<OrStartCondition>" + action.ListStartConditionText[k] + "</OrStartCondition>");
                                }
                            }
                        }
                        // End-condition groups follow the same scheme, with <EndCondition> and
                        // <OrEndCondition>.
                        for (int k = 0; k < action.ListEndConditionText.Count; k++)
                        {
                            if (!String.IsNullOrEmpty(action.ListEndConditionText[k]))
                            {
                                if (k == 0)
                                {
                                    sw.WriteLine("\t\t\t<EndCondition>" + action.ListEndConditionText[k] + "</EndCondition>");
                                }
                                else
                                {
                                    sw.WriteLine("\t\t\t<OrEndCondition>" + action.ListEndConditionText[k] + "</OrEndCondition>");
                                }
                            }
                        }
                        // StartSettingText already holds the default Started/Ended flags. When
                        // read back, it takes the place of the newly built default.
                        if (!String.IsNullOrEmpty(action.StartSettingText))
                        {
                            sw.WriteLine("\t\t\t<StartSetting>" + action.StartSettingText + "</StartSetting>");
                        }
                        if (!String.IsNullOrEmpty(action.EndSettingText))
                        {
                            sw.WriteLine("\t\t\t<EndSetting>" + action.EndSettingText + "</EndSetting>");
                        }
                        if (!String.IsNullOrEmpty(action.ResponseTips))
                        {
                            sw.WriteLine("\t\t\t<ResponseTips>" + action.ResponseTips + "</ResponseTips>");
                        }
                        if (!String.IsNullOrEmpty(action.ResponseType))
                        {
                            sw.WriteLine("\t\t\t<ResponseType>" + action.ResponseType + "</ResponseType>");
                        }
                        // WaitForExit is always written, as Yes or No, so reading it back sets the
                        // field explicitly.
                        if (action.WaitForExit)
                        {
                            sw.WriteLine("\t\t\t<WaitForExit>Yes</WaitForExit>");
                        }
                        else
                        {
                            sw.WriteLine("\t\t\t<WaitForExit>No</WaitForExit>");
                        }
                        sw.WriteLine("\t\t</Action>");
                    }
                    // Before-actions are written the same way as session actions, under the
                    // <BeforeAction> tag.
                    for (int j = 0; j < ses.BeforeActions.Count; j++)
                    {
                        UniExpAction action = ses.BeforeActions[j];
                        if (action.Mark >= 0)
                        {
                            sw.WriteLine("\t\t<BeforeAction ID=\"" + action.ID + "\" Name=\"" + action.Name + "\" Mark=\"" + action.Mark.ToString() + "\" Command=\"" + action.Command + "\">");
                        }
                        else
                        {
                            sw.WriteLine("\t\t<BeforeAction ID=\"" + action.ID + "\" Name=\"" + action.Name + "\" Command=\"" + action.Command + "\">");
                        }
                        if (!String.IsNullOrEmpty(action.Description))
                        {
                            sw.WriteLine("\t\t\t<Description>" + action.Description + "</Description>");
                        }
                        if (!String.IsNullOrEmpty(action.Performer))
                        {
                            sw.WriteLine("\t\t\t<Performer>" + action.Performer + "</Performer>");
                        }
                        for (int k = 0; k < action.ListStartConditionText.Count; k++)
                        {
                            if (!String.IsNullOrEmpty(action.ListStartConditionText[k]))
                            {
                                if (k == 0)
                                {
                                    sw.WriteLine("\t\t\t<StartCondition>" + action.ListStartConditionText[k] + "</StartCondition>");
                                }
                                else
                                {
                                    sw.WriteLine("\t\t\t<OrStartCondition>" + action.ListStartConditionText[k] + "</OrStartCondition>");
                                }
                            }
                        }
                        for (int k = 0; k < action.ListEndConditionText.Count; k++)
                        {
                            if (!String.IsNullOrEmpty(action.ListEndConditionText[k]))
                            {
                                if (k == 0)
                                {
                                    sw.WriteLine("\t\t\t<EndCondition>" + action.ListEndConditionText[k] + "</EndCondition>");
                                }
                                else
                                {
                                    sw.WriteLine("\t\t\t<OrEndCondition>" + action.ListEndConditionText[k] + "</OrEndCondition>");
                                }
                            }
                        }
                        if (!String.IsNullOrEmpty(action.StartSettingText))
                        {
                            sw.WriteLine("\t\t\t<StartSetting>" + action.StartSettingText + "</StartSetting>");
                        }
                        if (!String.IsNullOrEmpty(action.EndSettingText))
                        {
                            sw.WriteLine("\t\t\t<EndSetting>" + action.EndSettingText + "</EndSetting>");
                        }
                        if (!String.IsNullOrEmpty(action.ResponseTips))
                        {
                            sw.WriteLine("\t\t\t<ResponseTips>" + action.ResponseTips + "</ResponseTips>");
                        }
                        if (!String.IsNullOrEmpty(action.ResponseType))
                        {
                            sw.WriteLine("\t\t\t<ResponseType>" + action.ResponseType + "</ResponseType>");
                        }
                        if (action.WaitForExit)
                        {
                            sw.WriteLine("\t\t\t<WaitForExit>Yes</WaitForExit>");
                        }
                        else
                        {
                            sw.WriteLine("\t\t\t<WaitForExit>No</WaitForExit>");
                        }
                        sw.WriteLine("\t\t</BeforeAction>");
                    }

                    // After-actions are written the same way, under the <AfterAction> tag.
                    for (int j = 0; j < ses.AfterActions.Count; j++)
                    {
                        UniExpAction action = ses.AfterActions[j];
                        if (action.Mark >= 0)
                        {
                            sw.WriteLine("\t\t<AfterAction ID=\"" + action.ID + "\" Name=\"" + action.Name + "\" Mark=\"" + action.Mark.ToString() + "\" Command=\"" + action.Command + "\">");
                        }
                        else
                        {
                            sw.WriteLine("\t\t<AfterAction ID=\"" + action.ID + "\" Name=\"" + action.Name + "\" Command=\"" + action.Command + "\">");
                        }
                        if (!String.IsNullOrEmpty(action.Description))
                        {
                            sw.WriteLine("\t\t\t<Description>" + action.Description + "</Description>");
                        }
                        if (!String.IsNullOrEmpty(action.Performer))
                        {
                            sw.WriteLine("\t\t\t<Performer>" + action.Performer + "</Performer>");
                        }
                        for (int k = 0; k < action.ListStartConditionText.Count; k++)
                        {
                            if (!String.IsNullOrEmpty(action.ListStartConditionText[k]))
                            {
                                if (k == 0)
                                {
                                    sw.WriteLine("\t\t\t<StartCondition>" + action.ListStartConditionText[k] + "</StartCondition>");
                                }
                                else
                                {
                                    sw.WriteLine("\t\t\t<OrStartCondition>" + action.ListStartConditionText[k] + "</OrStartCondition>");
                                }
                            }
                        }
                        for (int k = 0; k < action.ListEndConditionText.Count; k++)
                        {
                            if (!String.IsNullOrEmpty(action.ListEndConditionText[k]))
                            {
                                if (k == 0)
                                {
                                    sw.WriteLine("\t\t\t<EndCondition>" + action.ListEndConditionText[k] + "</EndCondition>");
                                }
                                else
                                {
                                    sw.WriteLine("\t\t\t<OrEndCondition>" + action.ListEndConditionText[k] + "</OrEndCondition>");
                                }
                            }
                        }
                        if (!String.IsNullOrEmpty(action.StartSettingText))
                        {
                            sw.WriteLine("\t\t\t<StartSetting>" + action.StartSettingText + "</StartSetting>");
                        }
                        if (!String.IsNullOrEmpty(action.EndSettingText))
                        {
                            sw.WriteLine("\t\t\t<EndSetting>" + action.EndSettingText + "</EndSetting>");
                        }
                        if (!String.IsNullOrEmpty(action.ResponseTips))
                        {
                            sw.WriteLine("\t\t\t<ResponseTips>" + action.ResponseTips + "</ResponseTips>");
                        }
                        if (!String.IsNullOrEmpty(action.ResponseType))
                        {
                            sw.WriteLine("\t\t\t<ResponseType>" + action.ResponseType + "</ResponseType>");
                        }
                        if (action.WaitForExit)
                        {
                            sw.WriteLine("\t\t\t<WaitForExit>Yes</WaitForExit>");
                        }
                        else
                        {
                            sw.WriteLine("\t\t\t<WaitForExit>No</WaitForExit>");
                        }
                        sw.WriteLine("\t\t</AfterAction>");
                    }

                    for (int j = 0; j < ses.Conditions.Count; j++)
                    {
                        UniExpCondition ec = ses.Conditions[j];
                        // Conditions carry ID, the optional Mark, TrialNum and Name as attributes,
                        // and ProcessingConditionText reads all of them from the opening tag. A
                        // generated name such as 'B:p;C:r' goes into the Name attribute unchanged
                        // and reads back up to the closing quote.
                        if (ec.Mark >= 0)
                        {
                            sw.WriteLine("\t\t<ExperimentCondition ID=\"" + ec.ID + "\" Mark=\"" + ec.Mark.ToString() + "\" TrialNum=\"" + ec.TrialNum.ToString() + "\" Name=\"" + ec.Name + "\">");
                        }
                        else
                        {
                            sw.WriteLine("\t\t<ExperimentCondition ID=\"" + ec.ID + "\" TrialNum=\"" + ec.TrialNum.ToString() + "\" Name=\"" + ec.Name + "\">");
                        }
                        // Condition settings are written from the dictionary, like session
                        // settings.
                        if (ec.Settings.Count != 0)
                        {
                            bool IfFirst = true;
                            string SettingString = "\t\t\t<Settings>";
                            foreach (string key in ec.Settings.Keys)
                            {
                                if (IfFirst)
                                {
                                    IfFirst = false;
                                    SettingString = SettingString + key + ":" + ec.Settings[key];
                                }
                                else
                                {
                                    SettingString = SettingString + ";" + key + ":" + ec.Settings[key];
                                }
                            }
                            sw.WriteLine(SettingString + "</Settings>");
                        }

                        // Condition actions are written inside the condition block with the
                        // <Action> tag. The condition loop in ReadExperiment reads them back into
                        // that condition's Actions.
                        for (int k = 0; k < ec.Actions.Count; k++)
                        {
                            UniExpAction action = ec.Actions[k];
                            if (action.Mark >= 0)
                            {
                                sw.WriteLine("\t\t<Action ID=\"" + action.ID + "\" Name=\"" + action.Name + "\" Mark=\"" + action.Mark.ToString() + "\" Command=\"" + action.Command + "\">");
                            }
                            else
                            {
                                sw.WriteLine("\t\t\t<Action ID=\"" + action.ID + "\" Name=\"" + action.Name + "\" Command=\"" + action.Command + "\">");
                            }
                            if (!String.IsNullOrEmpty(action.Description))
                            {
                                sw.WriteLine("\t\t\t<Description>" + action.Description + "</Description>");
                            }
                            if (!String.IsNullOrEmpty(action.Performer))
                            {
                                sw.WriteLine("\t\t\t<Performer>" + action.Performer + "</Performer>");
                            }
                            for (int m = 0; m < action.ListStartConditionText.Count; m++)
                            {
                                if (!String.IsNullOrEmpty(action.ListStartConditionText[m]))
                                {
                                    if (m == 0)
                                    {
                                        sw.WriteLine("\t\t\t<StartCondition>" + action.ListStartConditionText[m] + "</StartCondition>");
                                    }
                                    else
                                    {
                                        sw.WriteLine("\t\t\t<OrStartCondition>" + action.ListStartConditionText[m] + "</OrStartCondition>");
                                    }
                                }
                            }
                            for (int m = 0; m < action.ListEndConditionText.Count; m++)
                            {
                                if (!String.IsNullOrEmpty(action.ListEndConditionText[m]))
                                {
                                    if (m == 0)
                                    {
                                        sw.WriteLine("\t\t\t<EndCondition>" + action.ListEndConditionText[m] + "</EndCondition>");
                                    }
                                    else
                                    {
                                        sw.WriteLine("\t\t\t<OrEndCondition>" + action.ListEndConditionText[m] + "</OrEndCondition>");
                                    }
                                }
                            }
                            if (!String.IsNullOrEmpty(action.StartSettingText))
                            {
                                sw.WriteLine("\t\t\t<StartSetting>" + action.StartSettingText + "</StartSetting>");
                            }
                            if (!String.IsNullOrEmpty(action.EndSettingText))
                            {
                                sw.WriteLine("\t\t\t<EndSetting>" + action.EndSettingText + "</EndSetting>");
                            }
                            if (!String.IsNullOrEmpty(action.ResponseTips))
                            {
                                sw.WriteLine("\t\t\t<ResponseTips>" + action.ResponseTips + "</ResponseTips>");
                            }
                            if (!String.IsNullOrEmpty(action.ResponseType))
                            {
                                sw.WriteLine("\t\t\t<ResponseType>" + action.ResponseType + "</ResponseType>");
                            }
                            if (action.WaitForExit)
                            {
                                sw.WriteLine("\t\t\t\t<WaitForExit>Yes</WaitForExit>");
                            }
                            else
                            {
                                sw.WriteLine("\t\t\t\t<WaitForExit>No</WaitForExit>");
                            }
                            sw.WriteLine("\t\t\t</Action>");
                        }
                        sw.WriteLine("\t\t</ExperimentCondition>");
                    }
                    sw.WriteLine("\t</Session>");
                }
                sw.WriteLine("</Experiment>");

                // Flush and Close write the buffered text to the file and release it.
                sw.Flush();
                sw.Close();
            }
            catch (Exception ex)
            {
                // Any error while creating or writing the file is shown in a message box and
                // reported as false.
                MessageBox.Show("Error encounted when saving experiment script file " + ExpFileName + ": " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 拷贝Session数据
        /// </summary>
        /// <param name="TargetSession"></param>
        /// <param name="SourceSessionID"></param>
        public void CopySession(ref UniExpSession TargetSession, String SourceSessionID)
        {
            //查找SourceSession的位置
            int index;
            // Finds the first session whose ID equals SourceSessionID by a linear search. The
            // comparison is exact text equality.
            for (index = 0; index < Sessions.Count; index++)
            {
                if (Sessions[index].ID == SourceSessionID)
                {
                    break;
                }
            }
            // When no session has that ID, the target is left unchanged.
            if (index == Sessions.Count)
            {
                return;
            }
            //拷贝Session
            if (String.IsNullOrEmpty(TargetSession.Name))
            {
                // Name, Description and Performer are taken from the source only where the target
                // has none. Values given on the target's own tag, or by elements before
                // <CopySession>, therefore take precedence.
                TargetSession.Name = Sessions[index].Name;
            }
            if (String.IsNullOrEmpty(TargetSession.Description))
            {
                TargetSession.Description = Sessions[index].Description;
            }
            if (String.IsNullOrEmpty(TargetSession.Performer))
            {
                TargetSession.Performer = Sessions[index].Performer;
            }
            // An unset Mark (negative) or a TimeLimit of 0 takes the source value.
            if (TargetSession.Mark < 0)
            {
                TargetSession.Mark = Sessions[index].Mark;
            }
            if (TargetSession.TimeLimit == 0)
            {
                TargetSession.TimeLimit = Sessions[index].TimeLimit;
            }

            // The target's four lists are emptied before copying, so everything the target gained
            // in these lists before the <CopySession> line is replaced by the source's content.
            TargetSession.Conditions.Clear();
            TargetSession.BeforeActions.Clear();
            TargetSession.AfterActions.Clear();
            TargetSession.Actions.Clear();

            // Each action is rebuilt as a new UniExpAction with its fields and condition lists
            // copied. A later <Replace> on the target therefore changes only the copy, and the
            // source session's actions stay as they were. Empty condition entries are dropped
            // during the copy.
            for (int j = 0; j < Sessions[index].Actions.Count; j++)
            {
                UniExpAction act = new UniExpAction();
                TargetSession.Actions.Add(act);

                act.ID = Sessions[index].Actions[j].ID;
                act.Name = Sessions[index].Actions[j].Name;
                act.Mark = Sessions[index].Actions[j].Mark;
                act.Command = Sessions[index].Actions[j].Command;
                act.Performer = Sessions[index].Actions[j].Performer;
                for (int k = 0; k < Sessions[index].Actions[j].ListStartConditionText.Count; k++)
                {
                    if (!String.IsNullOrEmpty(Sessions[index].Actions[j].ListStartConditionText[k]))
                    {
                        act.ListStartConditionText.Add(Sessions[index].Actions[j].ListStartConditionText[k]);
                    }
                }
                for (int k = 0; k < Sessions[index].Actions[j].ListEndConditionText.Count; k++)
                {
                    if (!String.IsNullOrEmpty(Sessions[index].Actions[j].ListEndConditionText[k]))
                    {
                        act.ListEndConditionText.Add(Sessions[index].Actions[j].ListEndConditionText[k]);
                    }
                }
                act.StartSettingText = Sessions[index].Actions[j].StartSettingText;
                act.EndSettingText = Sessions[index].Actions[j].EndSettingText;
                act.ResponseType = Sessions[index].Actions[j].ResponseType;
                act.ResponseTips = Sessions[index].Actions[j].ResponseTips;
                act.WaitForExit = Sessions[index].Actions[j].WaitForExit;
            }
            // Before-actions are copied the same way into their own list.
            for (int j = 0; j < Sessions[index].BeforeActions.Count; j++)
            {
                UniExpAction act = new UniExpAction();
                TargetSession.BeforeActions.Add(act);

                act.ID = Sessions[index].BeforeActions[j].ID;
                act.Name = Sessions[index].BeforeActions[j].Name;
                act.Mark = Sessions[index].BeforeActions[j].Mark;
                act.Command = Sessions[index].BeforeActions[j].Command;
                act.Performer = Sessions[index].BeforeActions[j].Performer;
                for (int k = 0; k < Sessions[index].BeforeActions[j].ListStartConditionText.Count; k++)
                {
                    if (!String.IsNullOrEmpty(Sessions[index].BeforeActions[j].ListStartConditionText[k]))
                    {
                        act.ListStartConditionText.Add(Sessions[index].BeforeActions[j].ListStartConditionText[k]);
                    }
                }
                for (int k = 0; k < Sessions[index].BeforeActions[j].ListEndConditionText.Count; k++)
                {
                    if (!String.IsNullOrEmpty(Sessions[index].BeforeActions[j].ListEndConditionText[k]))
                    {
                        act.ListEndConditionText.Add(Sessions[index].BeforeActions[j].ListEndConditionText[k]);
                    }
                }
                act.StartSettingText = Sessions[index].BeforeActions[j].StartSettingText;
                act.EndSettingText = Sessions[index].BeforeActions[j].EndSettingText;
                act.ResponseType = Sessions[index].BeforeActions[j].ResponseType;
                act.ResponseTips = Sessions[index].BeforeActions[j].ResponseTips;
                act.WaitForExit = Sessions[index].BeforeActions[j].WaitForExit;
            }
            // After-actions are copied the same way into their own list.
            for (int j = 0; j < Sessions[index].AfterActions.Count; j++)
            {
                UniExpAction act = new UniExpAction();
                TargetSession.AfterActions.Add(act);

                act.ID = Sessions[index].AfterActions[j].ID;
                act.Name = Sessions[index].AfterActions[j].Name;
                act.Mark = Sessions[index].AfterActions[j].Mark;
                act.Command = Sessions[index].AfterActions[j].Command;
                act.Performer = Sessions[index].AfterActions[j].Performer;
                for (int k = 0; k < Sessions[index].AfterActions[j].ListStartConditionText.Count; k++)
                {
                    if (!String.IsNullOrEmpty(Sessions[index].AfterActions[j].ListStartConditionText[k]))
                    {
                        act.ListStartConditionText.Add(Sessions[index].AfterActions[j].ListStartConditionText[k]);
                    }
                }
                for (int k = 0; k < Sessions[index].AfterActions[j].ListEndConditionText.Count; k++)
                {
                    if (!String.IsNullOrEmpty(Sessions[index].AfterActions[j].ListEndConditionText[k]))
                    {
                        act.ListEndConditionText.Add(Sessions[index].AfterActions[j].ListEndConditionText[k]);
                    }
                }
                act.StartSettingText = Sessions[index].AfterActions[j].StartSettingText;
                act.EndSettingText = Sessions[index].AfterActions[j].EndSettingText;
                act.ResponseType = Sessions[index].AfterActions[j].ResponseType;
                act.ResponseTips = Sessions[index].AfterActions[j].ResponseTips;
                act.WaitForExit = Sessions[index].AfterActions[j].WaitForExit;
            }



            // Conditions are copied with their scalar fields and SettingText. The new condition's
            // Settings dictionary is rebuilt from that text with GetPairs instead of being shared
            // with the source.
            for (int j = 0; j < Sessions[index].Conditions.Count; j++)
            {
                UniExpCondition con = new UniExpCondition();
                TargetSession.Conditions.Add(con);

                con.ID = Sessions[index].Conditions[j].ID;
                con.TrialNum = Sessions[index].Conditions[j].TrialNum;
                con.Name = Sessions[index].Conditions[j].Name;
                con.Mark = Sessions[index].Conditions[j].Mark;
                con.Description = Sessions[index].Conditions[j].Description;
                con.SettingText = Sessions[index].Conditions[j].SettingText;
                MyTools.GetPairs(con.Settings, con.SettingText);
                con.TimeLimitPerTrial = Sessions[index].Conditions[j].TimeLimitPerTrial;
                // Each condition action is copied as a new object, like the session actions.
                for (int k = 0; k < Sessions[index].Conditions[j].Actions.Count; k++)
                {
                    UniExpAction act = new UniExpAction();
                    con.Actions.Add(act);

                    act.ID = Sessions[index].Conditions[j].Actions[k].ID;
                    act.Name = Sessions[index].Conditions[j].Actions[k].Name;
                    act.Mark = Sessions[index].Conditions[j].Actions[k].Mark;
                    act.Command = Sessions[index].Conditions[j].Actions[k].Command;
                    act.Performer = Sessions[index].Conditions[j].Actions[k].Performer;
                    for (int m = 0; m < Sessions[index].Conditions[j].Actions[k].ListStartConditionText.Count; m++)
                    {
                        if (!String.IsNullOrEmpty(Sessions[index].Conditions[j].Actions[k].ListStartConditionText[m]))
                        {
                            act.ListStartConditionText.Add(Sessions[index].Conditions[j].Actions[k].ListStartConditionText[m]);
                        }
                    }
                    for (int m = 0; m < Sessions[index].Conditions[j].Actions[k].ListEndConditionText.Count; m++)
                    {
                        if (!String.IsNullOrEmpty(Sessions[index].Conditions[j].Actions[k].ListEndConditionText[m]))
                        {
                            act.ListEndConditionText.Add(Sessions[index].Conditions[j].Actions[k].ListEndConditionText[m]);
                        }
                    }
                    act.StartSettingText = Sessions[index].Conditions[j].Actions[k].StartSettingText;
                    act.EndSettingText = Sessions[index].Conditions[j].Actions[k].EndSettingText;
                    act.ResponseType = Sessions[index].Conditions[j].Actions[k].ResponseType;
                    act.ResponseTips = Sessions[index].Conditions[j].Actions[k].ResponseTips;
                    act.WaitForExit = Sessions[index].Conditions[j].Actions[k].WaitForExit;
                }
            }
        }

        /// <summary>
        /// 替换Session数据
        /// </summary>
        /// <param name="TargetSession"></param>
        /// <param name="ReplaceText"></param>
        public void ReplaceSessionText(ref UniExpSession TargetSession, String ReplaceText)
        {
            //将替换文本转换为替换数据对
            Dictionary<string, string> ReplaceStrings = new Dictionary<string, string>();
            // GetPairs turns the replace text into a key-to-value dictionary. Each key is then
            // replaced by its value as a plain, case-sensitive substring in the session's text
            // fields, in its actions of all three lists, and in its conditions together with their
            // actions.
            MyTools.GetPairs(ReplaceStrings, ReplaceText);
            //逐一替换
            foreach (string key in ReplaceStrings.Keys)
            {
                // Keys are applied one after another, so a replacement value that contains another
                // key may be replaced again when that key's pass comes later.
                string TheReplaceText = ReplaceStrings[key];
                //替换Sessiom项目
                if (!String.IsNullOrEmpty(TargetSession.Name) && TargetSession.Name.Contains(key))
                {
                    TargetSession.Name = TargetSession.Name.Replace(key, TheReplaceText);
                }
                if (!String.IsNullOrEmpty(TargetSession.Description) && TargetSession.Description.Contains(key))
                {
                    TargetSession.Description = TargetSession.Description.Replace(key, TheReplaceText);
                }
                if (!String.IsNullOrEmpty(TargetSession.Performer) && TargetSession.Performer.Contains(key))
                {
                    TargetSession.Performer = TargetSession.Performer.Replace(key, TheReplaceText);
                }
                // When SettingText changes, the Settings dictionary is cleared and rebuilt from
                // the new text, so the two stay in step.
                if (!String.IsNullOrEmpty(TargetSession.SettingText) && TargetSession.SettingText.Contains(key))
                {
                    TargetSession.SettingText = TargetSession.SettingText.Replace(key, TheReplaceText);
                    TargetSession.Settings.Clear();
                    MyTools.GetPairs(TargetSession.Settings, TargetSession.SettingText);

                }
                // For actions, the replacement covers IDs, names, commands, performers, every
                // condition group, the start and end settings and the response fields. Mark and
                // WaitForExit are not text and stay as they are. Because IDs and condition texts
                // are changed in the same pass, a key such as '3' with value '7' turns ID '3' into
                // '7' and 'Action_3_Ended:Yes' into 'Action_7_Ended:Yes'.
                for (int i = 0; i < TargetSession.Actions.Count; i++)
                {
                    //替换action项目
                    if (!String.IsNullOrEmpty(TargetSession.Actions[i].ID) && TargetSession.Actions[i].ID.Contains(key))
                    {
                        TargetSession.Actions[i].ID = TargetSession.Actions[i].ID.Replace(key, TheReplaceText);
                    }
                    if (!String.IsNullOrEmpty(TargetSession.Actions[i].Name) && TargetSession.Actions[i].Name.Contains(key))
                    {
                        TargetSession.Actions[i].Name = TargetSession.Actions[i].Name.Replace(key, TheReplaceText);
                    }
                    if (!String.IsNullOrEmpty(TargetSession.Actions[i].Command) && TargetSession.Actions[i].Command.Contains(key))
                    {
                        TargetSession.Actions[i].Command = TargetSession.Actions[i].Command.Replace(key, TheReplaceText);
                    }
                    if (!String.IsNullOrEmpty(TargetSession.Actions[i].Performer) && TargetSession.Actions[i].Performer.Contains(key))
                    {
                        TargetSession.Actions[i].Performer = TargetSession.Actions[i].Performer.Replace(key, TheReplaceText);
                    }
                    for (int j = 0; j < TargetSession.Actions[i].ListStartConditionText.Count; j++)
                    {
                        if (!String.IsNullOrEmpty(TargetSession.Actions[i].ListStartConditionText[j]) && TargetSession.Actions[i].ListStartConditionText[j].Contains(key))
                        {
                            TargetSession.Actions[i].ListStartConditionText[j] = TargetSession.Actions[i].ListStartConditionText[j].Replace(key, TheReplaceText);
                        }
                    }
                    for (int j = 0; j < TargetSession.Actions[i].ListEndConditionText.Count; j++)
                    {
                        if (!String.IsNullOrEmpty(TargetSession.Actions[i].ListEndConditionText[j]) && TargetSession.Actions[i].ListEndConditionText[j].Contains(key))
                        {
                            TargetSession.Actions[i].ListEndConditionText[j] = TargetSession.Actions[i].ListEndConditionText[j].Replace(key, TheReplaceText);
                        }
                    }

                    if (!String.IsNullOrEmpty(TargetSession.Actions[i].StartSettingText) && TargetSession.Actions[i].StartSettingText.Contains(key))
                    {
                        TargetSession.Actions[i].StartSettingText = TargetSession.Actions[i].StartSettingText.Replace(key, TheReplaceText);
                    }
                    if (!String.IsNullOrEmpty(TargetSession.Actions[i].EndSettingText) && TargetSession.Actions[i].EndSettingText.Contains(key))
                    {
                        TargetSession.Actions[i].EndSettingText = TargetSession.Actions[i].EndSettingText.Replace(key, TheReplaceText);
                    }
                    if (!String.IsNullOrEmpty(TargetSession.Actions[i].ResponseType) && TargetSession.Actions[i].ResponseType.Contains(key))
                    {
                        TargetSession.Actions[i].ResponseType = TargetSession.Actions[i].ResponseType.Replace(key, TheReplaceText);
                    }
                    if (!String.IsNullOrEmpty(TargetSession.Actions[i].ResponseTips) && TargetSession.Actions[i].ResponseTips.Contains(key))
                    {
                        TargetSession.Actions[i].ResponseTips = TargetSession.Actions[i].ResponseTips.Replace(key, TheReplaceText);
                    }
                }
                // Before-actions get the same replacements as session actions.
                for (int i = 0; i < TargetSession.BeforeActions.Count; i++)
                {
                    //替换action项目
                    if (!String.IsNullOrEmpty(TargetSession.BeforeActions[i].ID) && TargetSession.BeforeActions[i].ID.Contains(key))
                    {
                        TargetSession.BeforeActions[i].ID = TargetSession.BeforeActions[i].ID.Replace(key, TheReplaceText);
                    }
                    if (!String.IsNullOrEmpty(TargetSession.BeforeActions[i].Name) && TargetSession.BeforeActions[i].Name.Contains(key))
                    {
                        TargetSession.BeforeActions[i].Name = TargetSession.BeforeActions[i].Name.Replace(key, TheReplaceText);
                    }
                    if (!String.IsNullOrEmpty(TargetSession.BeforeActions[i].Command) && TargetSession.BeforeActions[i].Command.Contains(key))
                    {
                        TargetSession.BeforeActions[i].Command = TargetSession.BeforeActions[i].Command.Replace(key, TheReplaceText);
                    }
                    if (!String.IsNullOrEmpty(TargetSession.BeforeActions[i].Performer) && TargetSession.BeforeActions[i].Performer.Contains(key))
                    {
                        TargetSession.BeforeActions[i].Performer = TargetSession.BeforeActions[i].Performer.Replace(key, TheReplaceText);
                    }
                    for (int j = 0; j < TargetSession.BeforeActions[i].ListStartConditionText.Count; j++)
                    {
                        if (!String.IsNullOrEmpty(TargetSession.BeforeActions[i].ListStartConditionText[j]) && TargetSession.BeforeActions[i].ListStartConditionText[j].Contains(key))
                        {
                            TargetSession.BeforeActions[i].ListStartConditionText[j] = TargetSession.BeforeActions[i].ListStartConditionText[j].Replace(key, TheReplaceText);
                        }
                    }
                    for (int j = 0; j < TargetSession.BeforeActions[i].ListEndConditionText.Count; j++)
                    {
                        if (!String.IsNullOrEmpty(TargetSession.BeforeActions[i].ListEndConditionText[j]) && TargetSession.BeforeActions[i].ListEndConditionText[j].Contains(key))
                        {
                            TargetSession.BeforeActions[i].ListEndConditionText[j] = TargetSession.BeforeActions[i].ListEndConditionText[j].Replace(key, TheReplaceText);
                        }
                    }

                    if (!String.IsNullOrEmpty(TargetSession.BeforeActions[i].StartSettingText) && TargetSession.BeforeActions[i].StartSettingText.Contains(key))
                    {
                        TargetSession.BeforeActions[i].StartSettingText = TargetSession.BeforeActions[i].StartSettingText.Replace(key, TheReplaceText);
                    }
                    if (!String.IsNullOrEmpty(TargetSession.BeforeActions[i].EndSettingText) && TargetSession.BeforeActions[i].EndSettingText.Contains(key))
                    {
                        TargetSession.BeforeActions[i].EndSettingText = TargetSession.BeforeActions[i].EndSettingText.Replace(key, TheReplaceText);
                    }
                    if (!String.IsNullOrEmpty(TargetSession.BeforeActions[i].ResponseType) && TargetSession.BeforeActions[i].ResponseType.Contains(key))
                    {
                        TargetSession.BeforeActions[i].ResponseType = TargetSession.BeforeActions[i].ResponseType.Replace(key, TheReplaceText);
                    }
                    if (!String.IsNullOrEmpty(TargetSession.BeforeActions[i].ResponseTips) && TargetSession.BeforeActions[i].ResponseTips.Contains(key))
                    {
                        TargetSession.BeforeActions[i].ResponseTips = TargetSession.BeforeActions[i].ResponseTips.Replace(key, TheReplaceText);
                    }
                }
                // After-actions get the same replacements as session actions.
                for (int i = 0; i < TargetSession.AfterActions.Count; i++)
                {
                    //替换action项目
                    if (!String.IsNullOrEmpty(TargetSession.AfterActions[i].ID) && TargetSession.AfterActions[i].ID.Contains(key))
                    {
                        TargetSession.AfterActions[i].ID = TargetSession.AfterActions[i].ID.Replace(key, TheReplaceText);
                    }
                    if (!String.IsNullOrEmpty(TargetSession.AfterActions[i].Name) && TargetSession.AfterActions[i].Name.Contains(key))
                    {
                        TargetSession.AfterActions[i].Name = TargetSession.AfterActions[i].Name.Replace(key, TheReplaceText);
                    }
                    if (!String.IsNullOrEmpty(TargetSession.AfterActions[i].Command) && TargetSession.AfterActions[i].Command.Contains(key))
                    {
                        TargetSession.AfterActions[i].Command = TargetSession.AfterActions[i].Command.Replace(key, TheReplaceText);
                    }
                    if (!String.IsNullOrEmpty(TargetSession.AfterActions[i].Performer) && TargetSession.AfterActions[i].Performer.Contains(key))
                    {
                        TargetSession.AfterActions[i].Performer = TargetSession.AfterActions[i].Performer.Replace(key, TheReplaceText);
                    }
                    for (int j = 0; j < TargetSession.AfterActions[i].ListStartConditionText.Count; j++)
                    {
                        if (!String.IsNullOrEmpty(TargetSession.AfterActions[i].ListStartConditionText[j]) && TargetSession.AfterActions[i].ListStartConditionText[j].Contains(key))
                        {
                            TargetSession.AfterActions[i].ListStartConditionText[j] = TargetSession.AfterActions[i].ListStartConditionText[j].Replace(key, TheReplaceText);
                        }
                    }
                    for (int j = 0; j < TargetSession.AfterActions[i].ListEndConditionText.Count; j++)
                    {
                        if (!String.IsNullOrEmpty(TargetSession.AfterActions[i].ListEndConditionText[j]) && TargetSession.AfterActions[i].ListEndConditionText[j].Contains(key))
                        {
                            TargetSession.AfterActions[i].ListEndConditionText[j] = TargetSession.AfterActions[i].ListEndConditionText[j].Replace(key, TheReplaceText);
                        }
                    }

                    if (!String.IsNullOrEmpty(TargetSession.AfterActions[i].StartSettingText) && TargetSession.AfterActions[i].StartSettingText.Contains(key))
                    {
                        TargetSession.AfterActions[i].StartSettingText = TargetSession.AfterActions[i].StartSettingText.Replace(key, TheReplaceText);
                    }
                    if (!String.IsNullOrEmpty(TargetSession.AfterActions[i].EndSettingText) && TargetSession.AfterActions[i].EndSettingText.Contains(key))
                    {
                        TargetSession.AfterActions[i].EndSettingText = TargetSession.AfterActions[i].EndSettingText.Replace(key, TheReplaceText);
                    }
                    if (!String.IsNullOrEmpty(TargetSession.AfterActions[i].ResponseType) && TargetSession.AfterActions[i].ResponseType.Contains(key))
                    {
                        TargetSession.AfterActions[i].ResponseType = TargetSession.AfterActions[i].ResponseType.Replace(key, TheReplaceText);
                    }
                    if (!String.IsNullOrEmpty(TargetSession.AfterActions[i].ResponseTips) && TargetSession.AfterActions[i].ResponseTips.Contains(key))
                    {
                        TargetSession.AfterActions[i].ResponseTips = TargetSession.AfterActions[i].ResponseTips.Replace(key, TheReplaceText);
                    }
                }

                // Conditions get replacements in ID, Name, Description and SettingText, and then
                // in each of their actions.
                for (int i = 0; i < TargetSession.Conditions.Count; i++)
                {
                    //替换ExperimentCondition项目
                    if (!String.IsNullOrEmpty(TargetSession.Conditions[i].ID) && TargetSession.Conditions[i].ID.Contains(key))
                    {
                        TargetSession.Conditions[i].ID = TargetSession.Conditions[i].ID.Replace(key, TheReplaceText);
                    }
                    if (!String.IsNullOrEmpty(TargetSession.Conditions[i].Name) && TargetSession.Conditions[i].Name.Contains(key))
                    {
                        TargetSession.Conditions[i].Name = TargetSession.Conditions[i].Name.Replace(key, TheReplaceText);
                    }
                    if (!String.IsNullOrEmpty(TargetSession.Conditions[i].Description) && TargetSession.Conditions[i].Description.Contains(key))
                    {
                        TargetSession.Conditions[i].Description = TargetSession.Conditions[i].Description.Replace(key, TheReplaceText);
                    }
                    // As at session level, a changed SettingText rebuilds the condition's Settings
                    // dictionary.
                    if (!String.IsNullOrEmpty(TargetSession.Conditions[i].SettingText) && TargetSession.Conditions[i].SettingText.Contains(key))
                    {
                        TargetSession.Conditions[i].SettingText = TargetSession.Conditions[i].SettingText.Replace(key, TheReplaceText);
                        TargetSession.Conditions[i].Settings.Clear();
                        MyTools.GetPairs(TargetSession.Conditions[i].Settings, TargetSession.Conditions[i].SettingText);
                    }
                    for (int j = 0; j < TargetSession.Conditions[i].Actions.Count; j++)
                    {
                        //替换action项目
                        if (!String.IsNullOrEmpty(TargetSession.Conditions[i].Actions[j].ID) && TargetSession.Conditions[i].Actions[j].ID.Contains(key))
                        {
                            TargetSession.Conditions[i].Actions[j].ID = TargetSession.Conditions[i].Actions[j].ID.Replace(key, TheReplaceText);
                        }
                        if (!String.IsNullOrEmpty(TargetSession.Conditions[i].Actions[j].Name) && TargetSession.Conditions[i].Actions[j].Name.Contains(key))
                        {
                            TargetSession.Conditions[i].Actions[j].Name = TargetSession.Conditions[i].Actions[j].Name.Replace(key, TheReplaceText);
                        }
                        if (!String.IsNullOrEmpty(TargetSession.Conditions[i].Actions[j].Command) && TargetSession.Conditions[i].Actions[j].Command.Contains(key))
                        {
                            TargetSession.Conditions[i].Actions[j].Command = TargetSession.Conditions[i].Actions[j].Command.Replace(key, TheReplaceText);
                        }
                        if (!String.IsNullOrEmpty(TargetSession.Conditions[i].Actions[j].Performer) && TargetSession.Conditions[i].Actions[j].Performer.Contains(key))
                        {
                            TargetSession.Conditions[i].Actions[j].Performer = TargetSession.Conditions[i].Actions[j].Performer.Replace(key, TheReplaceText);
                        }
                        for (int k = 0; k < TargetSession.Conditions[i].Actions[j].ListStartConditionText.Count; k++)
                        {
                            if (!String.IsNullOrEmpty(TargetSession.Conditions[i].Actions[j].ListStartConditionText[k]) && TargetSession.Conditions[i].Actions[j].ListStartConditionText[k].Contains(key))
                            {
                                TargetSession.Conditions[i].Actions[j].ListStartConditionText[k] = TargetSession.Conditions[i].Actions[j].ListStartConditionText[k].Replace(key, TheReplaceText);
                            }
                        }
                        for (int k = 0; k < TargetSession.Conditions[i].Actions[j].ListEndConditionText.Count; k++)
                        {
                            if (!String.IsNullOrEmpty(TargetSession.Conditions[i].Actions[j].ListEndConditionText[k]) && TargetSession.Conditions[i].Actions[j].ListEndConditionText[k].Contains(key))
                            {
                                TargetSession.Conditions[i].Actions[j].ListEndConditionText[k] = TargetSession.Conditions[i].Actions[j].ListEndConditionText[k].Replace(key, TheReplaceText);
                            }
                        }

                        if (!String.IsNullOrEmpty(TargetSession.Conditions[i].Actions[j].StartSettingText) && TargetSession.Conditions[i].Actions[j].StartSettingText.Contains(key))
                        {
                            TargetSession.Conditions[i].Actions[j].StartSettingText = TargetSession.Conditions[i].Actions[j].StartSettingText.Replace(key, TheReplaceText);
                        }
                        if (!String.IsNullOrEmpty(TargetSession.Conditions[i].Actions[j].EndSettingText) && TargetSession.Conditions[i].Actions[j].EndSettingText.Contains(key))
                        {
                            TargetSession.Conditions[i].Actions[j].EndSettingText = TargetSession.Conditions[i].Actions[j].EndSettingText.Replace(key, TheReplaceText);
                        }
                        if (!String.IsNullOrEmpty(TargetSession.Conditions[i].Actions[j].ResponseType) && TargetSession.Conditions[i].Actions[j].ResponseType.Contains(key))
                        {
                            TargetSession.Conditions[i].Actions[j].ResponseType = TargetSession.Conditions[i].Actions[j].ResponseType.Replace(key, TheReplaceText);
                        }
                        if (!String.IsNullOrEmpty(TargetSession.Conditions[i].Actions[j].ResponseTips) && TargetSession.Conditions[i].Actions[j].ResponseTips.Contains(key))
                        {
                            TargetSession.Conditions[i].Actions[j].ResponseTips = TargetSession.Conditions[i].Actions[j].ResponseTips.Replace(key, TheReplaceText);
                        }
                    }
                }
            }
        }

        public void GenerateTreeView(TreeView TargetTreeView)
        {
            // Clears the tree and rebuilds it from the model. It adds a root node for the
            // experiment and one child per session. Under each session come its actions,
            // before-actions, after-actions and conditions, with condition actions placed under
            // their condition.
            String TheTag;
            char Mark = '_';

            TargetTreeView.Nodes.Clear();

            TreeNode ExpNode = TargetTreeView.Nodes.Add(this.Name);

            // Each node's Name is set to its text, so the node can be found by key in the
            // TreeView's node collections.
            ExpNode.Name = this.Name;
            for (int i = 0; i < Sessions.Count; i++)
            {
                UniExpSession thisSession = Sessions[i];
                // Node text joins a kind word, the ID and the name with '_'. Example: session ID
                // '4' named 'Main' gives 'Session_4_Main'.
                TheTag = "Session" + Mark + thisSession.ID + Mark + thisSession.Name;
                TreeNode thisNode = ExpNode.Nodes.Add(TheTag);
                thisNode.Name = TheTag;
                for (int j = 0; j < thisSession.Actions.Count; j++)
                {
                    UniExpAction thisAction = thisSession.Actions[j];
                    TheTag = "Action" + Mark + thisAction.ID + Mark + thisAction.Name;
                    TreeNode thisNode1 = thisNode.Nodes.Add(TheTag);
                    thisNode1.Name = TheTag;
                }

                for (int j = 0; j < thisSession.BeforeActions.Count; j++)
                {
                    UniExpAction thisAction = thisSession.BeforeActions[j];
                    TheTag = "BeforeAction" + Mark + thisAction.ID + Mark + thisAction.Name;
                    TreeNode thisNode1 = thisNode.Nodes.Add(TheTag);
                    thisNode1.Name = TheTag;
                }

                for (int j = 0; j < thisSession.AfterActions.Count; j++)
                {
                    UniExpAction thisAction = thisSession.AfterActions[j];
                    TheTag = "AfterAction" + Mark + thisAction.ID + Mark + thisAction.Name;
                    TreeNode thisNode1 = thisNode.Nodes.Add(TheTag);
                    thisNode1.Name = TheTag;
                }


                for (int j = 0; j < thisSession.Conditions.Count; j++)
                {
                    UniExpCondition thisEC = thisSession.Conditions[j];
                    // Condition text also shows the trial count. Example: ID '2', Name 'B:p' and
                    // TrialNum 5 give 'Condition_2_B:p_Trials:5'.
                    TheTag = "Condition" + Mark + thisEC.ID + Mark + thisEC.Name + Mark + "Trials:" + thisEC.TrialNum.ToString();
                    TreeNode thisNode1 = thisNode.Nodes.Add(TheTag);
                    thisNode1.Name = TheTag;
                    for (int k = 0; k < thisEC.Actions.Count; k++)
                    {
                        UniExpAction thisAction = thisEC.Actions[k];
                        TheTag = "Action" + Mark + thisAction.ID + Mark + thisAction.Name;
                        TreeNode thisNode2 = thisNode1.Nodes.Add(TheTag);
                        thisNode2.Name = TheTag;
                    }
                }
            }
        }

        public void GenerateTreeViewWithTrials(TreeView TargetTreeView)
        {
            // Builds the same root and session nodes, but only the session's main actions appear
            // directly under each session. Each condition is expanded into its trials instead, and
            // each trial lists the session's before-actions, then the condition's actions, then
            // the session's after-actions.
            String TheTag;
            char Mark = '_';

            TargetTreeView.Nodes.Clear();

            TreeNode ExpNode = TargetTreeView.Nodes.Add(this.Name);

            ExpNode.Name = this.Name;
            for (int i = 0; i < Sessions.Count; i++)
            {
                UniExpSession thisSession = Sessions[i];
                TheTag = "Session" + Mark + thisSession.ID + Mark + thisSession.Name;
                TreeNode thisNode = ExpNode.Nodes.Add(TheTag);
                thisNode.Name = TheTag;
                for (int j = 0; j < thisSession.Actions.Count; j++)
                {
                    UniExpAction thisAction = thisSession.Actions[j];
                    TheTag = "Action" + Mark + thisAction.ID + Mark + thisAction.Name;
                    TreeNode thisNode1 = thisNode.Nodes.Add(TheTag);
                    thisNode1.Name = TheTag;
                }

                for (int j = 0; j < thisSession.Conditions.Count; j++)
                {
                    UniExpCondition thisEC = thisSession.Conditions[j];
                    TheTag = "Condition" + Mark + thisEC.ID + Mark + thisEC.Name + Mark + "Trials:" + thisEC.TrialNum.ToString();
                    TreeNode thisNode1 = thisNode.Nodes.Add(TheTag);
                    thisNode1.Name = TheTag;
                    // Adds one node per trial, numbered from 1, and a TrialNum of 0 or less gives
                    // none. Example: TrialNum 2 for condition '3' gives 'Trial_3_1' and
                    // 'Trial_3_2', each with the same action children.
                    for (int k = 0; k < thisEC.TrialNum; k++)
                    {
                        TheTag = "Trial" + Mark + thisEC.ID + Mark + (k + 1).ToString();
                        // Trial nodes get only text. Their Name stays unset, unlike every other
                        // node built here.
                        TreeNode thisNode2 = thisNode1.Nodes.Add(TheTag);
                        for (int l = 0; l < thisSession.BeforeActions.Count; l++)
                        {
                            UniExpAction thisAction = thisSession.BeforeActions[l];
                            TheTag = "BeforeAction" + Mark + thisAction.ID + Mark + thisAction.Name;
                            TreeNode thisNode3 = thisNode2.Nodes.Add(TheTag);
                            thisNode3.Name = TheTag;
                        }
                        for (int l = 0; l < thisEC.Actions.Count; l++)
                        {
                            UniExpAction thisAction = thisEC.Actions[l];
                            TheTag = "Action" + Mark + thisAction.ID + Mark + thisAction.Name;
                            TreeNode thisNode3 = thisNode2.Nodes.Add(TheTag);
                            thisNode3.Name = TheTag;
                        }
                        for (int l = 0; l < thisSession.AfterActions.Count; l++)
                        {
                            UniExpAction thisAction = thisSession.AfterActions[l];
                            TheTag = "AfterAction" + Mark + thisAction.ID + Mark + thisAction.Name;
                            TreeNode thisNode3 = thisNode2.Nodes.Add(TheTag);
                            thisNode3.Name = TheTag;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// 生成实验流程数据
        /// </summary>
        public void GenerateExpFromSettings()
        {
            //清除原有的实验流程数据，弹窗确认
            UniExpSession thisSession;
            // Replaces all sessions with a fixed sequence of four and fills the last one with
            // conditions derived from IVSettings. It also rebuilds SettingText as a summary of the
            // IVs. Nothing changes until the user confirms.
            UniExpAction thisAction;
            String SplitMark = ".";
            // The dialog offers only Yes and No. Only No stops here; otherwise the existing
            // sessions are discarded.
            var Confirmed = MessageBox.Show("重新生成实验流程将清空已有流程，请确认是否继续。", "警告", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (Confirmed == DialogResult.No)
            {
                return;
            }
            // SettingText is rebuilt from IVSettings as 'name:levels' entries joined by ';', with
            // levels joined by ',' and a label chosen by IfBetweenSubjects appended. Example: A
            // between with x,y and B within with p,q give 'A:x,y(组间);B:p,q(组内)'.
            SettingText = "";
            for (int j = 0; j < IVSettings.Count; j++)
            {
                UniExpIVSetting IVSetting = IVSettings[j];
                if (IVSetting.IfBetweenSubjects)
                {
                    SettingText = SettingText + IVSetting.IV_Name + ":" + String.Join(",", IVSetting.IV_Levels) + "(组间)";
                }
                else
                {
                    SettingText = SettingText + IVSetting.IV_Name + ":" + String.Join(",", IVSetting.IV_Levels) + "(组内)";
                }
                if (j != IVSettings.Count - 1) SettingText = SettingText + ";";
            }
            // All sessions are dropped before the four fixed ones are built.
            Sessions.Clear();

            //设置Session的ID，Action的ID
            int Session_ID = 1, Action_ID = 1;
            //生成实验介绍会话
            thisSession = new UniExpSession();
            // Session IDs run from 1 to 4 in creation order, and action IDs take the form
            // '<session>.<n>'. The first session's only action is '1.1'. It has a PlayVideo
            // command and waits for a button response.
            thisSession.ID = Session_ID.ToString();
            thisSession.Name = "实验介绍";
            thisSession.Performer = "主试";
            thisAction = new UniExpAction();
            thisAction.ID = Session_ID.ToString() + SplitMark + Action_ID.ToString();
            thisAction.Name = "实验介绍";
            thisAction.Description = "介绍实验的基本内容和步骤，理解实验过程可能存在的风险以及本实验关于参与自愿性、隐私及知识产权的约定。如确定参与实验，请签署知情同意书。";
            thisAction.Command = "PlayVideo#Source:ExpIntrod.mp4;Loop:Yes";
            thisAction.Performer = "参试者";
            thisAction.ResponseType = "Button:完成,取消";
            thisAction.ResponseTips = "如果你已经理解，请点击“完成”按钮；如果你决定放弃，请点击“取消”按钮。";
            thisAction.WaitForExit = true;
            thisSession.Actions.Add(thisAction);
            Sessions.Add(thisSession);

            //生成培训会话
            Session_ID++;
            thisSession = new UniExpSession();
            thisSession.ID = Session_ID.ToString();
            thisSession.Name = "参试者培训";
            thisSession.Performer = "主试";
            thisAction = new UniExpAction();
            // The second session's action ID uses a literal 1, which gives '2.1'. Action_ID is
            // still 1 at this point as well.
            thisAction.ID = Session_ID.ToString() + SplitMark + "1";
            thisAction.Name = "实验培训";
            thisAction.Description = "详细介绍实验实验平台、操作要点和任务内容及要求，根据主试的要求完成正式实验前的练习。";
            thisAction.Command = "PlayVideo#Source:Training.mp4;Loop:Yes";
            thisAction.Performer = "参试者";
            thisAction.ResponseType = "Button:完成";
            thisAction.ResponseTips = "如果你已经理解，请点击“完成”按钮并开始练习。";
            thisAction.WaitForExit = true;
            thisSession.Actions.Add(thisAction);
            Sessions.Add(thisSession);

            //生成实验前准备会话
            Session_ID++;
            // The third session is created with no actions.
            thisSession = new UniExpSession();
            thisSession.ID = Session_ID.ToString();
            thisSession.Name = "实验前准备";
            thisSession.Performer = "主试";
            Sessions.Add(thisSession);

            //生成正式实验会话
            Session_ID++;
            thisSession = new UniExpSession();
            thisSession.ID = Session_ID.ToString();
            thisSession.Name = "正式实验";
            thisSession.Performer = "参试者";

            // The fourth session gets two actions. Action_ID is still 1 here, so they become '4.1'
            // and '4.2'.
            thisAction = new UniExpAction();
            thisAction.ID = Session_ID.ToString() + SplitMark + Action_ID.ToString();
            thisAction.Name = "设置仿真器";
            thisAction.Command = "Setup#Fault:LOCA";
            thisAction.Performer = "仿真器";
            thisSession.Actions.Add(thisAction);
            Action_ID++;

            thisAction = new UniExpAction();
            thisAction.ID = Session_ID.ToString() + SplitMark + Action_ID.ToString();
            thisAction.Name = "启动各程序";
            thisAction.Command = "Start";
            thisAction.Performer = "";
            thisSession.Actions.Add(thisAction);
            Sessions.Add(thisSession);

            // Condition IDs restart at 1 on each regeneration. thisSession still refers to the
            // fourth session, so the generated conditions are added there.
            Condition_ID = 1;
            // The recursion starts at variable 0. With no IVSettings it adds no condition.
            GenerateExpConditions(thisSession, 0, "");
        }
        /// <summary>
        /// 递归生成实验条件
        /// </summary>
        /// <param name="TargetSession"></param>
        /// <param name="IV_ID"></param>
        /// <param name="PreNames"></param>
        public void GenerateExpConditions(UniExpSession TargetSession, int IV_ID, String PreNames) 
        {
            // Without independent variables nothing is generated, and WithinSubjectsConditionNum
            // keeps its previous value.
            if (IVSettings.Count == 0)
            {
                return;
            }
            // An empty PreNames marks a call where no within-subjects level has been chosen yet.
            // The within-subjects count is taken there as the product of their level counts.
            if (String.IsNullOrEmpty(PreNames))
            {
                // This also runs again on each call reached through skipped between-subjects
                // variables, because those calls still pass an empty PreNames. The product is the
                // same every time.
                WithinSubjectsConditionNum = 1;
                foreach (UniExpIVSetting IVSetting in IVSettings)
                {
                    if (!IVSetting.IfBetweenSubjects) WithinSubjectsConditionNum = WithinSubjectsConditionNum * IVSetting.IV_Levels.Length;
                }
            }
            //如果当前处理的自变量是个组间变量，那递归到下一个自变量。
            if (IVSettings[IV_ID].IfBetweenSubjects && IV_ID != IVSettings.Count - 1)
            {
                // A between-subjects variable that is not last adds nothing to the name and
                // creates no condition; the recursion moves on with the same PreNames. Conditions
                // therefore cross only the within-subjects levels.
                GenerateExpConditions(TargetSession, IV_ID + 1, PreNames);
                return;
            }
            //对于组内变量，生成一个条件
            if (!IVSettings[IV_ID].IfBetweenSubjects)
            {
                //如果是最后一个实验变量，则循环创建对应的条件
                if(IV_ID == IVSettings.Count - 1)
                {
                    // When the last variable is within-subjects, one condition is created per
                    // level, named by the accumulated name plus this level. Example: A between
                    // {x,y}, B within {p,q} and C within {r,s,t} give six conditions, from
                    // 'B:p;C:r' to 'B:q;C:t', with IDs 1 to 6.
                    for (int i = 0; i < IVSettings[IV_ID].IV_Levels.Length; i++)
                    {
                        UniExpCondition thisCondition = new UniExpCondition();
                        thisCondition.ID = Condition_ID.ToString();
                        if (String.IsNullOrEmpty(PreNames))
                        {
                            thisCondition.Name = IVSettings[IV_ID].IV_Name + ":" + IVSettings[IV_ID].IV_Levels[i];
                        }
                        else
                        {
                            thisCondition.Name = PreNames + ";" + IVSettings[IV_ID].IV_Name + ":" + IVSettings[IV_ID].IV_Levels[i];
                        }
                        // The condition's Settings are filled from its own name, which has the
                        // same 'name:level;name:level' form that SaveExperiment uses for settings.
                        MyTools.GetPairs(thisCondition.Settings, thisCondition.Name);
                        thisCondition.Description = "";
                        // Every generated condition gets TrialNumPerCondition trials and an empty
                        // description.
                        thisCondition.TrialNum = TrialNumPerCondition;
                        TargetSession.Conditions.Add(thisCondition);
                        Condition_ID++;
                    }
                    return;
                }
                //如果不是最后一个实验变量，则对每一个当前变量的水平，递归到下一个实验变量
                for (int i = 0; i < IVSettings[IV_ID].IV_Levels.Length; i++)
                {
                    // A within-subjects variable that is not last extends the name with each of
                    // its levels in turn and recurses, so later variables vary fastest. Example: B
                    // {p,q} before C {r,s} yields 'B:p;C:r', 'B:p;C:s', 'B:q;C:r', 'B:q;C:s'.
                    String LevelNames;
                    if (String.IsNullOrEmpty(PreNames))
                    {
                        LevelNames = IVSettings[IV_ID].IV_Name + ":" + IVSettings[IV_ID].IV_Levels[i];
                    }
                    else
                    {
                        LevelNames = PreNames + ";" + IVSettings[IV_ID].IV_Name + ":" + IVSettings[IV_ID].IV_Levels[i];
                    }
                    GenerateExpConditions(TargetSession, IV_ID + 1, LevelNames);
                }
                return;
            }
            //对于组间变量，已经递归到了组间变量的最后一个和其他处理并列的情况，生成一个条件。
            {
                // Reached only when the last variable is between-subjects, and it makes one
                // condition with the name built so far. Example: B within {p,q} followed by A
                // between gives 'B:p' and 'B:q'. If every variable is between-subjects, PreNames
                // is empty and a single condition with an empty name results.
                UniExpCondition thisCondition = new UniExpCondition();
                thisCondition.ID = Condition_ID.ToString();
                thisCondition.Name = PreNames;
                MyTools.GetPairs(thisCondition.Settings, thisCondition.Name);
                thisCondition.Description = "";
                thisCondition.TrialNum = TrialNumPerCondition;
                TargetSession.Conditions.Add(thisCondition);
                Condition_ID++;
                return;
            }
        }
    }
}
