/*
 * Runs the master side of an experiment from a Windows form. On load it registers with the
 * network, hands its display and logging callbacks to the process object, reads the experiment
 * file and builds the procedure tree. Button handlers start, pause, stop and step through
 * sessions, broadcasting bracketed text commands through SendMessage. Messages from the network
 * pass through ContentProcessing, which updates the shared GlobalVariables dictionary, marks
 * actions finished, or forwards text to ShowStatus and WriteLog. ShowStatus parses "started" lines
 * to highlight the matching session or action node. Each callback given to the network and process
 * objects first re-invokes itself on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using UniExpCommon;
using UniExpTools;
using System.IO;
using System.Text;
using System.Globalization;

namespace UniExpProcess
{
    public partial class ProcessChartForm : Form
    {
        /// <summary>
        /// Network client. Its DisplayMsg and ContentProcessing callbacks are wired in Load, and
        /// the Start/Pause and Stop buttons start, pause and stop it.
        /// </summary>
        public UniExpNetwork netw = new UniExpNetwork();
        /// <summary>
        /// Holds the current session, condition and trial. Load gives it this form's Experiment,
        /// GlobalVariables, network and callbacks, so both sides work on the same objects.
        /// </summary>
        public UniExpProcess proc = new UniExpProcess();
        public UniExpTools.UniExpTools MyTools = new UniExpTools.UniExpTools();
        /// <summary>
        /// Filled by ReadExperiment in Load. The same instance is assigned to proc.Experiment, so
        /// elapsed-time changes made through proc are visible here.
        /// </summary>
        public UniExpExperiment Experiment = new UniExpExperiment();

        /// <summary>
        /// The same dictionary object is handed to proc in Load. Incoming SetVariable,
        /// RemoveVariable and ResetVariable messages change it, and so does choosing a participant.
        /// </summary>
        public Dictionary<string, string> GlobalVariables = new Dictionary<string, string>();
        /// <summary>
        /// Merged from the current condition and the participant's between-subjects settings, then
        /// shown in the conditions grid. Nothing in this form clears it, so keys from earlier
        /// merges stay.
        /// </summary>
        public Dictionary<string, string> ConditionSettings = new Dictionary<string, string>();
        /// <summary>
        /// Replaced by the chosen participant's dictionary in GetAndShowExpConditions. Its pairs
        /// are broadcast together with the ParticipantID each time the experiment starts or
        /// resumes.
        /// </summary>
        Dictionary<string, string> BetweenSubjectsSettings = new Dictionary<string, string>();

        /// <summary>
        /// Identifies this master in the registration and removal messages and in every log line
        /// written here.
        /// </summary>
        public string ClientName = "Master_1";
        /// <summary>
        /// Announced when registering. ContentProcessing drops messages that lack this text, but
        /// only after the variable commands have already been handled.
        /// </summary>
        public string InterestedData = "FOR_MASTER";
        /// <summary>
        /// Uses a colon before six fractional digits, e.g. "2013-12-29 21:11:37:061238".
        /// </summary>
        public string DateTimeFormat = "yyyy-MM-dd HH:mm:ss:ffffff";

        /// <summary>
        /// Must be set before the form loads. Load disposes the form when it is null or empty, and
        /// it must contain ".exp.xml".
        /// </summary>
        public string ExpFileName;
        /// <summary>
        /// Directory part of ExpFileName including the trailing backslash.
        /// </summary>
        public string ExpFilePath;
        /// <summary>
        /// ExpFileName with ".exp.xml" and everything after it cut off. The directory is kept, so
        /// the derived log files land beside the experiment file.
        /// </summary>
        public string ExpName;

        /// <summary>
        /// True on the first load, which starts the network and registers. A later load only
        /// resumes the network.
        /// </summary>
        public bool IfToInit = true;
        /// <summary>
        /// Used by the session start and end handlers. The Start/Pause handler declares a local of
        /// the same name, which hides this field.
        /// </summary>
        public string LogTxt = "";
        /// <summary>
        /// Set in Load. WriteLog appends every message to this file, so it has to be set before any
        /// log line is written.
        /// </summary>
        public string LogFileName; // 实验结果与分析的文件应该在实验时就定好名称，而不能在实验结束后才命名

        /// <summary>
        /// Gates the elapsed-time timer in the Start/Pause, Stop and Tick handlers.
        /// </summary>
        private bool IfToSendTime;
        /// <summary>
        /// Chooses whether the Start/Pause button starts (or resumes) the experiment or pauses it.
        /// </summary>
        public bool IfStarted = false;
        public bool IfWithTransceiver = false;

        /// <summary>
        /// Either "zh-CN" or "En". It selects the resource language and the button captions, and
        /// clicking the description label toggles it.
        /// </summary>
        string WindowsCultureName = "zh-CN";

        public ProcessChartForm()
        {
            InitializeComponent();
            // SetLanguage applies resources to controls that InitializeComponent has just created,
            // so this call has to come after it.
            MyTools.SetLanguage(this, typeof(ProcessChartForm), WindowsCultureName); // 必须放成员变量初始化后 InitializeComponent();之后
            treeview_ExpProcedure.HideSelection = false; // 保持树状类别始终选中高亮状态
        }

        // 外部线程修改界面的代码 增加以下这段 InvokeRequired
        public delegate void DisplayMsgDel(String MsgTxt);

        /// <summary>
        /// Shows a message box on the UI thread. Calls from other threads are passed through
        /// Invoke, which blocks until the box is handled.
        /// </summary>
        public void DisplayMsg(String MsgTxt)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DisplayMsgDel(DisplayMsg), MsgTxt);
            }
            else
                MessageBox.Show(MsgTxt);
        }

        public delegate void ContentProcessingDel(String ContentTxt);

        /// <summary>
        /// Checks are made in a fixed order. The three variable commands come first, each ending
        /// the call; then the InterestedData filter applies; then action completion; then the
        /// display prefixes. Matching uses Contains, so a prefix can appear anywhere in the text.
        /// </summary>
        public void ContentProcessing(String ContentTxt)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ContentProcessingDel(ContentProcessing), ContentTxt);
            }
            else
            {
                // Any message whose text contains "SetVariable" is treated as a set command and
                // goes no further, even if it also carries a display prefix.
                if (ContentTxt.Contains("SetVariable"))
                {
                    MyTools.GetVariables(GlobalVariables, ContentTxt);
                    ShowGlobalVariables();
                    return;
                }

                if (ContentTxt.Contains("RemoveVariable"))
                {
                    MyTools.RemoveVariables(GlobalVariables, ContentTxt);
                    ShowGlobalVariables();
                    return;
                }

                if (ContentTxt.Contains("ResetVariable"))
                {
                    MyTools.ResetVariables(GlobalVariables, ContentTxt);
                    ShowGlobalVariables();
                    return;
                }

                if (!ContentTxt.Contains(InterestedData))
                    return;

                string PrefixStr;
                PrefixStr = "ActionID:";
                // Completion does not return, so a message can both finish an action and be shown
                // or logged. Example: "...finished...ActionID:241_1;ActionName:X" yields "241_1",
                // taken up to the first ';' after the prefix.
                if (ContentTxt.Contains("finished") && ContentTxt.Contains(PrefixStr))
                {
                    String actionID;
                    actionID = ContentTxt.Substring(ContentTxt.IndexOf(PrefixStr) + PrefixStr.Length);
                    // Needs a ';' after the ID; otherwise IndexOf returns -1 and Substring throws.
                    actionID = actionID.Substring(0, actionID.IndexOf(";"));
                    proc.SetActionFinished(actionID);
                }

                // Checked before "WriteLog#" because "ShowStatusAndWriteLog#" contains that
                // shorter prefix and would otherwise only be logged. It does not contain
                // "ShowStatus#".
                PrefixStr = "ShowStatusAndWriteLog#";
                if (ContentTxt.Contains(PrefixStr))
                {
                    // The text after the prefix, up to the end of the message, is both listed and
                    // logged.
                    ShowStatus(ContentTxt.Substring(ContentTxt.IndexOf(PrefixStr) + PrefixStr.Length));
                    WriteLog(ContentTxt.Substring(ContentTxt.IndexOf(PrefixStr) + PrefixStr.Length));
                    return;
                }

                PrefixStr = "ShowStatus#";
                if (ContentTxt.Contains(PrefixStr))
                {
                    ShowStatus(ContentTxt.Substring(ContentTxt.IndexOf(PrefixStr) + PrefixStr.Length));
                    return;
                }

                PrefixStr = "WriteLog#";
                if (ContentTxt.Contains(PrefixStr))
                {
                    WriteLog(ContentTxt.Substring(ContentTxt.IndexOf(PrefixStr) + PrefixStr.Length));
                    return;
                }
            } //  else...
        }  // void ContentProcessing

        //2014-4-15  适当的代码规范，减少代码冗余。
        //输出text文件时的问题并不大，重复写没什么问题，在并发量不是非常大的前提下还是有字节的缓冲，不会明显地影响到效率。
        public delegate void WriteLogDel(string LogTxt);

        /// <summary>
        /// Appends every line to LogFileName, opening and closing the file each time. A line that
        /// starts with "&lt;Type&gt;" is also written, without the tag, to ExpName.Type.txt.
        /// Example: "&lt;TrialTime&gt;2\t5" adds "2\t5" to "demo.TrialTime.txt".
        /// </summary>
        public void WriteLog(string LogTxt)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new WriteLogDel(WriteLog), LogTxt);
                return;
            }

            // Opens in append mode with UTF-8, so earlier runs' lines are kept.
            StreamWriter LogFile = new StreamWriter(LogFileName, true, Encoding.UTF8);
            LogFile.WriteLine(LogTxt);
            LogFile.Flush();
            LogFile.Close();

            // Only lines beginning exactly with '<' are split into their own files.
            if (LogTxt.Contains("<") && LogTxt.IndexOf("<") == 0)  // 不是所有以"<"开头日志信息就是关于ActionTime/TrialtTime；比如"<Note>受试行为信息冲突了。"
            {
                // Text between the leading '<' and the first '>', e.g. "ActionTime" from
                // "<ActionTime>...".
                string LogTypeName = LogTxt.Substring(1, LogTxt.IndexOf(">") - 1);
                // A type name with characters not allowed in file names is logged only to the main
                // file.
                if (LogTypeName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                    return;
                string LogTxtFileName = ExpName + "." + LogTypeName + ".txt"; //  "exp.ActionTime.log",  "exp.SessionTime.log",   "exp.TrialTime.log"
                string ContentTxt = LogTxt.Substring(LogTxt.IndexOf(">") + 1);
                // An "Init:" line is a header. It is written only when the typed file does not yet
                // exist, so repeated loads do not repeat the column row.
                if (ContentTxt.Contains("Init:") && ContentTxt.IndexOf("Init:") == 0)
                {
                    if (File.Exists(LogTxtFileName))
                        return;
                    ContentTxt = ContentTxt.Substring(ContentTxt.IndexOf("Init:") + "Init:".Length);
                }

                LogFile = new StreamWriter(LogTxtFileName, true, Encoding.UTF8);
                LogFile.WriteLine(ContentTxt);
                LogFile.Flush();
                LogFile.Close();
            }
        }

        public delegate void ShowStatusDel(string StatusTxt); // 用delegate这里需要定义一个方法，而且两个对象不可用同一回调方法
        /// <summary>
        /// Adds the line to the status list. Lines containing "started" are also parsed so the
        /// matching session or action node in the tree is selected.
        /// </summary>
        public void ShowStatus(string StatusTxt)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ShowStatusDel(ShowStatus), StatusTxt);
                return;
            }

            listBox_Status.Items.Add(StatusTxt);

            string PrefixStr = "started";
            if (StatusTxt.Contains(PrefixStr))
            {
                // Traces the session example: tmp1 is "Session 3148(t1) is ", SessionID "3148",
                // SessionName "t1", and the node searched is "Session_3148_t1". This matches the
                // line that btn_StartSession_Click writes.
                if (StatusTxt.Contains("Session ") && !StatusTxt.Contains(" Action "))
                {
                    // ...... Session 3148(t1) is started for Participant #123
                    string tmp1;
                    tmp1 = StatusTxt.Substring(StatusTxt.IndexOf("Session "), StatusTxt.IndexOf(PrefixStr) - StatusTxt.IndexOf("Session "));
                    string SessionID = tmp1.Substring("Session ".Length, tmp1.IndexOf("(") - "Session ".Length);
                    string SessionName = tmp1.Substring(tmp1.IndexOf("(") + 1, tmp1.IndexOf(")") - tmp1.IndexOf("(") - 1);
                    RefreshTreeView("Session_" + SessionID + "_" + SessionName);
                }

                // GetPairs splits the text after "started action: " into name/value pairs. An
                // ActionLocation other than "Self" names the node Location_ID_Name; otherwise it
                // is "Action_" + ID + "_" + Name, searched under the current trial's node.
                if (StatusTxt.Contains("ActionID:") && StatusTxt.Contains("ActionName:"))
                {
                    // ...... started action: ActionID:241_1;ActionName:DisplayStimuli1  Action 3(5198) of Trial 129(129) of Condition 2(2) of Session 3(2) finished at 2013-12-29 21:11:37:061238 at Master_1
                    string AttributeStr;
                    AttributeStr = StatusTxt.Substring(StatusTxt.IndexOf("started action: ") + "started action: ".Length);
                    Dictionary<string, string> AttributePairs = new Dictionary<string, string>();
                    MyTools.GetPairs(AttributePairs, AttributeStr);
                    if (AttributePairs.ContainsKey("ActionID") && AttributePairs.ContainsKey("ActionName"))
                        if (AttributePairs.ContainsKey("ActionLocation") && AttributePairs["ActionLocation"] != "Self")
                            //对于其它被试的动作 显示到左端树形图中
                            RefreshTreeView(proc.CurrentTrial, AttributePairs["ActionLocation"] + "_" + AttributePairs["ActionID"] + "_" + AttributePairs["ActionName"]);
                        else
                            RefreshTreeView(proc.CurrentTrial, "Action_" + AttributePairs["ActionID"] + "_" + AttributePairs["ActionName"]);
                }
            }
        } // void ShowStatus

        // 外部线程修改界面的代码 增加以下这段 InvokeRequired
        public delegate void UpdateConditionDel();
        /// <summary>
        /// Runs on the UI thread. It titles the group with the current condition ID, merges that
        /// condition's settings into ConditionSettings and rebinds the grid to a fresh list.
        /// </summary>
        public void UpdateCondition()
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new UpdateConditionDel(UpdateCondition));
                }
                else
                {
                    // With no current condition, the title and the grid keep what they showed
                    // before.
                    if (proc.CurrentCondition == null)
                        return;

                    groupBox_ExpCond.Text = "实验条件：" + proc.CurrentCondition.ID;
                    MyTools.MergeDictionary(ConditionSettings, proc.CurrentCondition.Settings);
                    dataGridView_ExpCond.DataSource = ConditionSettings.ToList(); // 因为dictionary类型没有binding功能，需要使用list类型
                }
            }

        // 外部线程修改界面的代码 增加以下这段 InvokeRequired
        public delegate void SendMessageDel(String MsgTxt);

        /// <summary>
        /// Forwards to the network on the UI thread and does nothing when netw is null.
        /// </summary>
        public void SendMessage(String MsgTxt)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SendMessageDel(SendMessage), MsgTxt);
            }
            else
            {
                if (netw != null)
                    netw.SendMessage(MsgTxt);
            }
        }

        private void navigation_treeview_AfterSelect(object sender, TreeViewEventArgs e)
        {
        }

        /// <summary>
        /// Toggles on IfStarted. Start or resume starts the network, broadcasts the Start event,
        /// clears variables that came from ExpConditionSetting, re-sends the experiment settings
        /// and participant variables, logs, and enables the session buttons. Pause reverses the
        /// network state and disables the session buttons.
        /// </summary>
        private void btn_Start_Pause_Click(object sender, EventArgs e)
        {
            string LogTxt;
            if (!IfStarted) // 实验开始
            {
                IfStarted = true;
                netw.Start();

                SendMessage("[MASTER_EVENT][]Start");   // 最前面不能有任何字符
                SendMessage("[FOR_ALL][]RemoveVariable#FROM:ExpConditionSetting"); // 清除在SettingText中出现的过的变量
                if (!String.IsNullOrEmpty(Experiment.SettingText))  // 将实验配置信息发送到数据库
                {
                    string settings = Experiment.SettingText;
                    // Substitution works on a local copy, so Experiment.SettingText keeps its
                    // placeholders for the next start. It uses the current GlobalVariables values.
                    MyTools.SubstituteVar(GlobalVariables, ref settings);
                    SendMessage("[FOR_ALL][]SetVariable#" + settings);
                }

                // Example payload: "ParticipantID:P1;" followed by the between-subjects pairs as
                // text.
                SendMessage("[FOR_ALL][]SetVariable#ParticipantID:" + Experiment.ParticipantID + ";" + MyTools.DictionaryToPairText(BetweenSubjectsSettings)); // 防止有两个以上的master存在反复设置
                Experiment.ExpDateTime = DateTime.Now;

                // Start and resume are told apart by the button text, which reads "继续实验" or
                // "Continue Exp" only after a pause. Here && binds tighter than ||. Only the first
                // start resets the elapsed time and shows the first session.
                if (WindowsCultureName == "zh-CN" && btn_Start_Pause.Text != "继续实验" ||
                    WindowsCultureName == "En" && btn_Start_Pause.Text != "Continue Exp")
                {
                    LogTxt = Experiment.ExpDateTime.ToString(DateTimeFormat) + " at " + ClientName + "\tExperiment " +
                             Experiment.Name + " is started for Participant #" + comboBox_ParticipantID.Text + ":" +
                             txt_ParticipantName.Text;
                    proc.Experiment.ExpElapsedTime = 0;
                    // Moves proc to the first session and shows its ID and name for the operator.
                    ShowNextSession();
                }
                else
                    LogTxt = Experiment.ExpDateTime.ToString(DateTimeFormat) + " at " + ClientName + "\tExperiment " +
                             Experiment.Name + " is resumed for Participant #" + comboBox_ParticipantID.Text + ":" +
                             txt_ParticipantName.Text;
                // Listed and written to the main log. The line contains "started", "resumed" or
                // "paused" with the participant's ID and name.
                ShowStatus(LogTxt);
                WriteLog(LogTxt);

                if (WindowsCultureName == "zh-CN")
                    btn_Start_Pause.Text = "暂停实验";
                else
                    btn_Start_Pause.Text = "Pause Exp";

                // The timer runs only when time sending is on, which is why Tick checks the flag
                // again.
                if (IfToSendTime)
                {
                    timer_Exp.Enabled = true;
                    timer_Exp.Start();
                }

                btn_StartSession.Enabled = true;
                btn_EndSession.Enabled = true;
            }
            else  // 实验暂停
            {
                IfStarted = false;
                netw.Pause();
                SendMessage("[MASTER_EVENT][]Pause");

                Experiment.ExpDateTime = DateTime.Now;
                LogTxt = Experiment.ExpDateTime.ToString(DateTimeFormat) + " at " + ClientName + "\tExperiment " +
                         Experiment.Name + " is paused for Participant #" + comboBox_ParticipantID.Text + ":" +
                         txt_ParticipantName.Text;
                ShowStatus(LogTxt);
                WriteLog(LogTxt);

                if (WindowsCultureName == "zh-CN")
                    btn_Start_Pause.Text = "继续实验";
                else
                    btn_Start_Pause.Text = "Continue Exp";

                btn_StartSession.Enabled = false;
                btn_EndSession.Enabled = false;
            }
        }

        /// <summary>
        /// Clears the variables, broadcasts a reset and the Stop event, and unregisters this master
        /// by name and interest. These messages are sent while the network is still running; only
        /// then is it stopped and the form disposed.
        /// </summary>
        private void btn_Stop_Click(object sender, EventArgs e)
        {
            GlobalVariables.Clear();  // 为下次使用清空参数
            SendMessage("[FOR_ALL][]ResetVariable#ALL");

            SendMessage("[MASTER_EVENT][]Stop");
            string MsgRegTxt = "RemoveClient#Name:" + ClientName + ";InterestedData:" + InterestedData;
            SendMessage(MsgRegTxt);

            IfStarted = false;
            netw.Stop();

            if (IfToSendTime)
            {
                timer_Exp.Stop();
                timer_Exp.Enabled = false;
            }

            btn_StartSession.Enabled = false;
            btn_EndSession.Enabled = false;
            Dispose();
        }

        /// <summary>
        /// Stamps the session start and sends an instrument mark when Mark is zero or more. It logs
        /// a line in the form ShowStatus parses to highlight the session node, flags the session as
        /// running, then has proc process it from index 0.
        /// </summary>
        private void btn_StartSession_Click(object sender, EventArgs e)
        {
            proc.CurrentSession.StartTime = DateTime.Now;
            if (proc.CurrentSession.Mark >= 0) // 有些session不需要，有些session需要
                SendMessage("[MASTER_EVENT][Instrument]SetMark#Mark:" + proc.CurrentSession.Mark);

            LogTxt = proc.CurrentSession.StartTime.ToString(DateTimeFormat) + " at " + ClientName + "\tSession " +
                    proc.CurrentSession.ID + "(" + proc.CurrentSession.Name + ") is started for Participant #" + Experiment.ParticipantID;

            ShowStatus(LogTxt);
            WriteLog(LogTxt);

            proc.CurrentSession.Started = true;
            proc.CurrentSession.Ended = false;
            proc.ProcessSession(0);
        }

        /// <summary>
        /// Mirrors session start with an end time and a "finished" line, then advances to the next
        /// session. When no session is left, ShowNextSession disables both session buttons.
        /// </summary>
        private void btn_EndSession_Click(object sender, EventArgs e)
        {
            proc.CurrentSession.EndTime = DateTime.Now;
            if (proc.CurrentSession.Mark >= 0) // 有些session不需要，有些session需要
                SendMessage("[MASTER_EVENT][Instrument]SetMark#Mark:" + proc.CurrentSession.Mark);

            LogTxt = proc.CurrentSession.EndTime.ToString(DateTimeFormat) + " at " + ClientName + "\tSession " +
                     proc.CurrentSession.ID + "(" + proc.CurrentSession.Name + ") is finished for Participant #" +
                     Experiment.ParticipantID;
            ShowStatus(LogTxt);
            WriteLog(LogTxt);

            proc.CurrentSession.Ended = true;
            proc.CurrentSession.Started = false;
            ShowNextSession();
        }

        /// <summary>
        /// Wires the network and its callbacks, then starts and registers it or resumes it. It
        /// gives proc the shared objects, reads the experiment and builds the tree, derives the
        /// file and log names, binds the participant list and writes the column headers. Without a
        /// file name the form disposes itself.
        /// </summary>
        private void ProcessChartForm_Load(object sender, EventArgs e)
        {
            netw.LocalClientName = ClientName;
            netw.LocalPort = netw.Config.MasterPort; // 配置文件要在LocalClientName之后

            netw.DisplayMsg = new UniExpNetwork.ExternalMsgDisplay(DisplayMsg);
            // The callbacks are assigned before netw.Start, so messages arriving right after
            // registration already reach this form.
            netw.ContentProcessing = new UniExpNetwork.ExternalContentProcessing(ContentProcessing);

            if (IfToInit)
            {
                IfToInit = false;
                netw.Start();
                // 进入需要注册的客户群
                SendMessage("NewClient#Type:Master;Name:" + ClientName + ";IP:" + netw.LocalIP.ToString() + ";Port:" + netw.Config.MasterPort + ";InterestedData:" + InterestedData);
            }
            else // Pause and Continue Experiment
                netw.Resume();

            // proc gets references, not copies, so the experiment and variables stay shared with
            // this form.
            proc.Experiment = Experiment;
            proc.GlobalVariables = GlobalVariables;
            proc.ShowStatus = new UniExpProcess.ExternalShowStatus(ShowStatus);
            proc.WriteLog = new UniExpProcess.ExternalWriteLog(WriteLog);
            proc.UpdateCondition = new UniExpProcess.ExternalUpdateCondition(UpdateCondition);
            proc.netw = netw;

            if (!String.IsNullOrEmpty(ExpFileName))
            {
                // If reading fails, the title and tree are left unchanged, but the paths and log
                // name below are still derived.
                if (Experiment.ReadExperiment(ExpFileName))
                {
                    Text = Experiment.Name + ": " + ExpFileName;
                    label_ExpDescription.Text = Experiment.Description;

                    SuspendLayout();
                    Experiment.GenerateTreeViewWithTrials(treeview_ExpProcedure); // 增添顯示過程類【试次过多會耗時過長】
                    ResumeLayout();
                    treeview_ExpProcedure.ExpandAll();
                }

                ExpFilePath = ExpFileName;
                // Example: "C:\exp\demo.exp.xml" gives ExpFilePath "C:\exp\", ExpName
                // "C:\exp\demo" and LogFileName "C:\exp\demo.log".
                ExpFilePath =
                    ExpFilePath.Substring(0, ExpFilePath.LastIndexOf('\\') + 1); // 用于RefreshConfig图片和日志文件路径
                ExpName = ExpFileName;
                ExpName = ExpName.Substring(0, ExpName.IndexOf(".exp.xml"));

                LogFileName = ExpName + ".log"; // 默认日志文件名称
            }
            else
            {
                Dispose();
                return;
            }

            // Binding selects the first ID. Clearing the text afterwards leaves no participant
            // chosen until the operator picks one.
            comboBox_ParticipantID.DataSource =
                Experiment.Participants.IDs;
            comboBox_ParticipantID.Text = "";

            // The header line also goes to the main log, because WriteLog writes every line there
            // before splitting off the typed file.
            WriteLog(
                "<ActionTime>Init:DateTime" + "\t" + "ParticipantID" + "\t" + "SessionID" + "\t" + "ConditionID" + "\t" +
                "TrialID" + "\t" + "ActionID" + "\t" + "StartTime" + "\t" + "EndTime" + "\t" + "SpentTime");
            WriteLog("<TrialTime>Init:DateTime" + "\t" + "ParticipantID" + "\t" + "SessionID" + "\t" + "ConditionID" +
                     "\t" + "TrialID" + "\t" + "StartTime" + "\t" + "EndTime" + "\t" + "SpentTime");
        }

        /// <summary>
        /// Advances proc and shows the new session. At the end of the sequence it disables the
        /// session buttons instead.
        /// </summary>
        public void ShowNextSession()
        {
            if (proc.MoveToNextSession())
            {
                label_SessionID.Text = proc.CurrentSession.ID.ToString();
                label_SessionName.Text = proc.CurrentSession.Name;
            }
            else
            {
                btn_StartSession.Enabled = false;
                btn_EndSession.Enabled = false;
            }
        }

        /// <summary>
        /// Finds the participant whose ID equals the combo text. Within-subjects and then
        /// between-subjects settings are merged into GlobalVariables, and the between-subjects
        /// pairs also go into the condition grid. An ExpSequence such as "2,1,3" becomes the array
        /// {"2","1","3"}. With no match, nothing changes.
        /// </summary>
        public void GetAndShowExpConditions()
        {
            if (Experiment.Participants.ParticipantTextList.Count <= 1) // 只包含第0空行的条件
                return;
            for (int n = 0; n < Experiment.Participants.ParticipantList.Count; n++)
            {
                if (comboBox_ParticipantID.Text == Experiment.Participants.ParticipantList[n].ParticipantID)
                // 被试List里会加入一空行，防止读取到最后一行
                {
                    MyTools.MergeDictionary(GlobalVariables,
                        Experiment.Participants.ParticipantList[n].WithinSubjectsSettings);
                    BetweenSubjectsSettings = Experiment.Participants.ParticipantList[n].BetweenSubjectsSettings;
                    MyTools.MergeDictionary(GlobalVariables, BetweenSubjectsSettings);
                    GlobalVariables["ExpConditionSetting"] = ""; // 覆盖condition的设置，这里可能有隐患

                    MyTools.MergeDictionary(ConditionSettings,
                        Experiment.Participants.ParticipantList[n].BetweenSubjectsSettings);

                    dataGridView_ExpCond.DataSource =
                        ConditionSettings.ToList(); // 因为dictionary类型没有binding功能，需要使用list类型

                    if (!String.IsNullOrEmpty(Experiment.Participants.ParticipantList[n].ExpSequence))
                        Experiment.ParticipantExpSequence = Experiment.Participants.ParticipantList[n].ExpSequence.Split(',');
                    break;
                }
            }
        }

        /// <summary>
        /// Returns early on an empty dictionary, leaving the grid's current binding in place.
        /// Otherwise it rebinds to a fresh list of pairs.
        /// </summary>
        public void ShowGlobalVariables()
        {
            if (GlobalVariables.Count == 0)
                return;
            dataGridView_Vars.DataSource = GlobalVariables.ToList();
        }


        /// <summary>
        /// Searches depth-first from the first root node for a node whose text equals the name,
        /// selecting the first match.
        /// </summary>
        public void RefreshTreeView(string NodeNametoHighlight)
        {
            for (int n = 0; n < treeview_ExpProcedure.Nodes.Count; n++)
                if (RefreshTreeNode(treeview_ExpProcedure.Nodes[0], NodeNametoHighlight) != null)
                {
                    break;
                }
        }


        /// <summary>
        /// Follows the tree path level by level: "Session_ID_Name", then
        /// "Condition_ID_Name_Trials:N", then "Trial_ConditionID_Trial", e.g. "Trial_2_129". It
        /// searches for the leaf name only under the matched trial, and stops as soon as any level
        /// is missing.
        /// </summary>
        public void RefreshTreeView(int TrialNum, string NodeNametoHighlight)
        {
            char sep = '_';
            if (treeview_ExpProcedure.Nodes.Count == 0) // 退出程序时到了到了这里Nodes已经清空
                return;
            string node_name;
            TreeNode SesNode;
            node_name = "Session" + sep + proc.CurrentSession.ID + sep + proc.CurrentSession.Name;
            SesNode = RefreshTreeNode(treeview_ExpProcedure.Nodes[0], node_name);
            if (SesNode == null)
                return;
            // Without a current condition, the leaf is searched directly under the session node.
            if (proc.CurrentCondition == null) // End Session
            {
                RefreshTreeNode(SesNode, NodeNametoHighlight);
                return;
            }

            node_name = "Condition" + sep + proc.CurrentCondition.ID + sep + proc.CurrentCondition.Name + sep +
                        "Trials:" + proc.CurrentCondition.TrialNum;
            TreeNode CondNode;
            CondNode = RefreshTreeNode(SesNode, node_name);
            if (CondNode == null)
                return;

            node_name = "Trial" + sep + proc.CurrentCondition.ID + sep + proc.CurrentTrial;
            TreeNode TrialNode;
            TrialNode = RefreshTreeNode(CondNode, node_name);
            if (TrialNode == null)
                return;
            RefreshTreeNode(TrialNode, NodeNametoHighlight);
        }

        /// <summary>
        /// Pre-order depth-first search that selects and returns the first node whose text matches,
        /// or returns null. Selecting a node raises AfterSelect.
        /// </summary>
        public TreeNode RefreshTreeNode(TreeNode Node, string NodeNametoHighlight)
        {
            if (Node.Text == NodeNametoHighlight)
            {
                treeview_ExpProcedure.SelectedNode = Node;
                return Node;
            }
            else
                for (int m = 0; m < Node.Nodes.Count; m++)
                {
                    TreeNode n;
                    n = RefreshTreeNode(Node.Nodes[m], NodeNametoHighlight);
                    if (n != null)
                        return n;
                }
            return null;
        }

        /// <summary>
        /// The tree uses OwnerDrawText, so this handler paints each label. A node whose state is
        /// exactly Selected gets a dark blue fill with white text shifted one pixel right; every
        /// other state falls back to default drawing.
        /// </summary>
        private void treeview_ExpProcedure_DrawNode(object sender, DrawTreeNodeEventArgs e) // 仿效节点背景加深颜色
        {
            if (e.State == TreeNodeStates.Selected)
            {
                e.Graphics.FillRectangle(Brushes.DarkBlue, e.Node.Bounds);
                TextRenderer.DrawText(e.Graphics, e.Node.Text, e.Node.TreeView.Font,
                    new Rectangle(e.Node.Bounds.Left + 1, e.Node.Bounds.Top, e.Node.Bounds.Width, e.Node.Bounds.Height),
                    Color.White);
            }
            else
                e.DrawDefault = true;

            // The width and height are reduced by one because DrawRectangle covers one pixel more
            // than the given size, which keeps the dotted outline inside the node bounds.
            if ((e.State & TreeNodeStates.Focused) != 0)
                using (Pen focusPen = new Pen(Color.Black))
                {
                    focusPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    Rectangle focusBounds = e.Node.Bounds;
                    focusBounds.Size = new Size(focusBounds.Width - 1, focusBounds.Height - 1);
                    e.Graphics.DrawRectangle(focusPen, focusBounds);
                }
        }

        /// <summary>
        /// Puts the full text of the selected status line in the tooltip, so long lines cut off by
        /// the list's width can still be read.
        /// </summary>
        private void listBox_Status_SelectedIndexChanged(object sender, EventArgs e) // 会导致status的flicker性质【解决不了】
        {
            if (listBox_Status.SelectedIndices.Count > 0)
            {
                toolTip_Status.Active = true;
                toolTip_Status.SetToolTip(listBox_Status,
                    listBox_Status.Items[listBox_Status.SelectedIndex].ToString());
            }
            else
                toolTip_Status.Active = false;
        }

        private void ProcessChartForm_FormClosing(object sender, FormClosingEventArgs e) // 不能用timer_Exp.Dispose(); ，再次开启时有问题，且stop时会有异常
        {
            timer_Exp.Enabled = false;
        }


        /// <summary>
        /// Each tick adds Interval/1000 whole seconds; with the designer's 10000 ms that is 10, so
        /// after three ticks ExpElapsedTime is 30. Session time grows only while the session is not
        /// ended, and trial time only while the session has conditions.
        /// </summary>
        private void timer_Exp_Tick(object sender, EventArgs e)
        {
            if (IfToSendTime == false)
                return;

            proc.Experiment.ExpElapsedTime += timer_Exp.Interval / 1000;   //这样误差积累大些 
            SendMessage("[FOR_ALL][]SetVariable#ExpElapsedTime:" + proc.Experiment.ExpElapsedTime);

            if (proc.CurrentSession.Ended == false)
            {
                proc.CurrentSession.SessionElapsedTime += timer_Exp.Interval / 1000;
                SendMessage("[FOR_ALL][]SetVariable#SessionElapsedTime:" + proc.CurrentSession.SessionElapsedTime);
            }

            if (proc.CurrentSession.Conditions.Count != 0)
            {
                proc.CurrentSession.TrialElapsedTime += timer_Exp.Interval / 1000;
                SendMessage("[FOR_ALL][]SetVariable#TrialElapsedTime:" + proc.CurrentSession.TrialElapsedTime);
            }
        }

        private void comboBox_ParticipantID_Validated(object sender, EventArgs e)
        {
            // Stored first so the settings lookup and later start messages use this ID.
            Experiment.ParticipantID = comboBox_ParticipantID.Text; // 以方便随后的事件调用时知道参与者的名称
            GetAndShowExpConditions();
        }

        private void label_Description_Click(object sender, EventArgs e)
        {
            // Each click switches from the current language to the other one.
            if (WindowsCultureName == "zh-CN")
                WindowsCultureName = "En";
            else
                WindowsCultureName = "zh-CN";

            // Re-applying resources resets the captions, so the title and description, which come
            // from the experiment rather than the resources, are set again afterwards.
            MyTools.SetLanguage(this, typeof(ProcessChartForm), WindowsCultureName);
            Text = Experiment.Name + ": " + ExpFileName;
            label_ExpDescription.Text = Experiment.Description;
        }


    }
} // namespace
