/*
 * Runs one experiment session as a state machine that can be resumed. The session's own actions
 * run once. Then each condition's trials run in order, and each trial sends the session's
 * BeforeActions, the condition's Actions and the session's AfterActions as PerformAction messages.
 * ProcessSession(int) keeps calling the parameterless ProcessSession, which re-enters the
 * condition and trial loops at the saved indices and moves SectionToPerform on by one group per
 * call. When a group holds WaitForExit actions, the run pauses until SetActionFinished has seen
 * every awaited ID and resumes it. Each finished trial is logged with its start and end times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using UniExpCommon;

namespace UniExpProcess
{
    public class UniExpProcess
    {
        //0: Uninitialized;         1: Waiting;         2: Running. 3:norminal stop
        public int ProcessControl = 0;

        /// <summary>
        /// Supplies SubstituteVar and GetVariables, used on setting text and on each action's
        /// assembled message text.
        /// </summary>
        public UniExpTools.UniExpTools MyTools = new UniExpTools.UniExpTools();

        /// <summary>
        /// Must be assigned before any session method is called; its Sessions list and
        /// ParticipantExpSequence decide which session and condition run.
        /// </summary>
        public UniExpExperiment Experiment = null;

        public UniExpSession CurrentSession = null;
        public UniExpCondition CurrentCondition = null;
        /// <summary>
        /// 1-based number of the trial being run, reported as TrialID, as the trial mark and as
        /// TrialNum in action text; iCurrentTrial holds the same trial 0-based.
        /// </summary>
        public int CurrentTrial = 0;
        /// <summary>
        /// Condition and trial indices at which the next ProcessSession call re-enters its loops.
        /// They advance only when a trial or condition is finished, so each call resumes at the
        /// group after the last one sent.
        /// </summary>
        int iCurrentCondition = 0;
        int iCurrentTrial = 0;
        /// <summary>
        /// Index of the condition and trial last announced. -1 forces the next pass to broadcast
        /// ConditionID or TrialID, and equality on re-entry stops the announcement from repeating
        /// for every section.
        /// </summary>
        int iPreviousCondition = -1;
        int iPreviousTrial = -1;


        /// <summary>
        /// Condition and Trial tokens are appended on every pass through the loops, so they repeat
        /// once for each group sent in a trial.
        /// </summary>
        public bool IfTrace = true;
        public string TraceText = "";

        //track action status
        public List<UniExpActionStatus> ActionStatus = new List<UniExpActionStatus>();

        /// <summary>
        /// Format of the time stamp in the report written for ReleaseEvent actions.
        /// </summary>
        public string DateTimeFormat = "yyyy-MM-dd HH:mm:ss:ffffff";
        /// <summary>
        /// When null, every network message is skipped, but the local state still advances.
        /// </summary>
        public UniExpCommon.UniExpNetwork netw = null;

        //<Variable Name, Value>
        public Dictionary<string, string> GlobalVariables = null;

        //To write log 
        public delegate void ExternalWriteLog(string LogTxt);
        /// <summary>
        /// Called without a null check for each trial log entry and each ReleaseEvent report, so it
        /// must be set.
        /// </summary>
        public ExternalWriteLog WriteLog=null;

        //To display status
        public delegate void ExternalShowStatus(string StatusTxt);
        /// <summary>
        /// Called without a null check, but only for ReleaseEvent actions.
        /// </summary>
        public ExternalShowStatus ShowStatus = null;

        //To update condition display
        public delegate void ExternalUpdateCondition();
        /// <summary>
        /// Called without a null check on every pass through the condition loop, so it must be set
        /// before a session runs.
        /// </summary>
        public ExternalUpdateCondition UpdateCondition = null;

        /// <summary>
        /// Index of the next session MoveToNextSession hands out; StartSession neither reads nor
        /// changes it.
        /// </summary>
        int iSession = 0;

        //0: Session/trial start; 1: BeforeActions; 2: Actions; 3: AfterActions
        int SectionToPerform = 0;

        /// <summary>
        /// True once every WaitForExit action of the current group has been reported;
        /// ProcessSession will not advance while this is false and statuses remain.
        /// </summary>
        public bool IfActionsFinished = false;

        //Customized setting
        public void PerformSettings(ref string SettingText)
        {
            // Null or empty setting text does nothing.
            if (!string.IsNullOrEmpty(SettingText))
            {
                // The text is passed by reference, so substitution rewrites the caller's stored
                // SettingText in place before GetVariables reads it and it is broadcast.
                MyTools.SubstituteVar(GlobalVariables, ref SettingText);
                MyTools.GetVariables(GlobalVariables, SettingText);
                if (netw != null)
                {
                    netw.SendMessage("[FOR_ALL][]SetVariable#" + SettingText);
                }
            }

        }

        //preapre the session to start experiment
        public bool StartSession(int SessionIndex)
        {
            // Valid indices run from 0 to Sessions.Count - 1. An index outside that range returns
            // false and leaves CurrentSession unchanged.
            if (SessionIndex < 0 || SessionIndex >= Experiment.Sessions.Count)
            {
                return false;
            }

            CurrentSession = Experiment.Sessions[SessionIndex];
            return true;
        }

        public bool MoveToNextSession()
        {
            // Returns false when there are no sessions or all have been handed out; with 2
            // sessions, three calls return true, true, false, and iSession ends at 2.
            if (Experiment.Sessions == null || Experiment.Sessions.Count <= 0 || iSession == Experiment.Sessions.Count)
            {
                return false;
            }

            CurrentSession = Experiment.Sessions[iSession];
            iSession++;
            return true;
        }

        //Main framework
        public int ProcessSession(int TargetSection)
        {
            // Pass 0 to start CurrentSession from the beginning, or pass the saved section to
            // resume after awaited actions finish.
            CurrentSession.SessionElapsedTime = 0;
            SectionToPerform = TargetSection;
            ActionStatus.Clear();

            // Each inner call sends at most one group and returns 1 to go on. It returns 0 when it
            // must wait for WaitForExit actions or the session has ended, which ends this loop.
            while (ProcessSession() == 1)
            {

            }

            // The return value is 1 whether the session paused or ended.
            return 1;
        }

        //moniter the session run
        public int ProcessSession()
        {
            
            // Pauses while awaited actions are still unreported; SetActionFinished sets
            // IfActionsFinished and calls back in.
            if (!IfActionsFinished && ActionStatus.Count > 0)
            {
                return 0;
            }

            

            //first time --- run session
            if (SectionToPerform == 0)
            {
                if (IfTrace)
                {
                    TraceText += "Session;";
                }
                //go to the first condition

                SectionToPerform = 1;
                // Clearing CurrentCondition makes ProcessActions leave out the condition and trial
                // fields for the session's own actions.
                CurrentCondition = null;
                iCurrentCondition = 0;
                iCurrentTrial = 0;

                iPreviousCondition = -1;
                iPreviousTrial = -1;

                if (netw != null)
                {
                    netw.SendMessage("[FOR_ALL][]ResetVariable#FROM:SessionID");
                }
                
                if (netw != null)
                {
                    netw.SendMessage("[FOR_ALL][]SetVariable#SessionID:" + CurrentSession.ID);
                }
                
                // GlobalVariables must be assigned before a session runs. SessionID, ConditionID
                // and TrialID are written into it here and below, so they are in the dictionary
                // passed to SubstituteVar for later action text.
                GlobalVariables["SessionID"] = CurrentSession.ID;
                // Session settings are applied after SessionID is stored in GlobalVariables, which
                // PerformSettings passes to SubstituteVar.
                PerformSettings(ref CurrentSession.SettingText);

                //first check if there is any actions need to perform
                if (CurrentSession.Actions.Count > 0)
                {

                    IfActionsFinished = false;

                    ActionStatus.Clear();

                    // Session actions run once per session, before any condition; SectionToPerform
                    // is already 1, so the next call starts the first trial.
                    return ProcessActions(CurrentSession.Actions,"Self");
                }
                else
                {
                    // With no session actions, recurse straight into the condition loop.
                    return ProcessSession();
                }

            }

            //iterate all the conditions

            for (int iPerformingCondition = iCurrentCondition; iPerformingCondition < CurrentSession.Conditions.Count; iPerformingCondition++)
            {

                

                if (IfTrace)
                { 
                    TraceText += "Condition:" + iPerformingCondition + ";";
                }
                
                // A participant sequence overrides the order: entry i, converted to a 1-based
                // condition number, picks the condition run at position i. For example, with 3
                // conditions and an entry converting to 2 at position 0, Conditions[1] runs first.
                // A missing entry or a number above the count falls back to Conditions[i].
                if (Experiment.ParticipantExpSequence != null && Experiment.ParticipantExpSequence.Length > iPerformingCondition && 
                    Convert.ToInt32(Experiment.ParticipantExpSequence[iPerformingCondition]) <= CurrentSession.Conditions.Count)
                {
                    CurrentCondition = CurrentSession.Conditions[Convert.ToInt32(Experiment.ParticipantExpSequence[iPerformingCondition])-1];
                }
                else
                {
                    CurrentCondition = CurrentSession.Conditions[iPerformingCondition];
                }
                
                UpdateCondition();
                
                // Condition ID, settings and mark are sent once per condition, not on each
                // re-entry for later sections.
                if (iCurrentCondition != iPreviousCondition)
                {

                    if (netw != null)
                    {
                        netw.SendMessage("[FOR_ALL][]ResetVariable#FROM:ConditionID");
                    }
                    
                    if (netw != null)
                    {
                        netw.SendMessage("[FOR_ALL][]SetVariable#ConditionID:" + CurrentCondition.ID);
                    }

                    GlobalVariables["ConditionID"] = CurrentCondition.ID;

                    // Applied after ConditionID is stored in GlobalVariables.
                    PerformSettings(ref CurrentCondition.SettingText);

                    //to set mark
                    if (CurrentCondition.Mark >= 0 && netw != null)
                    {
                        // Reached only for Mark 0 or above; the default -1 sends no mark.
                        netw.SendMessage("[MASTER_EVENT][Instrument]SetMark#Mark:" + CurrentCondition.Mark);
                    }
                }

                iPreviousCondition = iCurrentCondition;

                
                // A TrialNum of 0 or less runs no trials, so the condition is announced and then
                // passed over.
                for (int iPerfotmingTrial = iCurrentTrial; iPerfotmingTrial < CurrentCondition.TrialNum; iPerfotmingTrial++)
                {
                    if (IfTrace)
                    {
                        TraceText += "Trial:" + iPerfotmingTrial + ";";
                    }
                    // Loop index 0 is reported as trial 1.
                    CurrentTrial = iPerfotmingTrial + 1;
                    // TrialID, and a mark equal to the trial number, go out once per trial.
                    if (iCurrentTrial != iPreviousTrial)
                    {
                        GlobalVariables["TrialID"] = CurrentTrial.ToString();


                        //to set mark
                        if (netw != null)
                        {
                            netw.SendMessage("[FOR_ALL][]SetVariable#TrialID:" + CurrentTrial.ToString());
                            netw.SendMessage("[MASTER_EVENT][Instrument]SetMark#Mark:" + CurrentTrial.ToString());
                        }
                    }

                    iPreviousTrial = iCurrentTrial;


                   


                    //Start session and to run actions
                    if (SectionToPerform == 1)
                    {
                        // The trial's start time is recorded when the BeforeActions section is
                        // reached, even if that group is empty.
                        CurrentSession.TrialElapsedTime = 0;

                        DateTime current_time = new DateTime();
                        current_time = DateTime.Now;
                        CurrentCondition.StartTimes.Add(current_time);

                        SectionToPerform = 2;

                        if (CurrentSession.BeforeActions.Count > 0)
                        {

                            if (IfTrace)
                            {
                                TraceText += "Before;";
                            }
                            IfActionsFinished = false;

                            ActionStatus.Clear();

                            int PerformOutput = ProcessActions(CurrentSession.BeforeActions, "BeforeAction");

                            // The end time is added right after the last non-empty group is sent,
                            // not when its actions finish. Here BeforeActions is that last group.
                            // Across the three sections, each trial gets exactly one end time.
                            if (CurrentCondition.Actions.Count == 0 && CurrentSession.AfterActions.Count == 0)
                            {
                                DateTime endtime = new DateTime();
                                endtime = DateTime.Now;
                                CurrentCondition.EndTimes.Add(endtime);
                            }
                            return PerformOutput;

                        }
                        else
                        {
                            // The group is empty, so recurse and the next section runs in the same
                            // call.
                            return ProcessSession();
                        }
                    }
                    //run condition
                    else if (SectionToPerform == 2)
                    {
                        SectionToPerform = 3;

                        if (CurrentCondition.Actions.Count > 0)
                        {

                            if (IfTrace)
                            {
                                TraceText += "Self;";
                            }
                            IfActionsFinished = false;

                            ActionStatus.Clear();

                            int PerformOutput = ProcessActions(CurrentCondition.Actions, "Self");

                            // Condition actions are the last group when AfterActions is empty.
                            if (CurrentSession.AfterActions.Count == 0)
                            {
                                DateTime endtime = new DateTime();
                                endtime = DateTime.Now;
                                CurrentCondition.EndTimes.Add(endtime);
                            }
                            return PerformOutput;

                        }
                        else
                        {
                            return ProcessSession();
                        }
                    }
                    //run after actions
                    else if (SectionToPerform == 3)
                    {
                        SectionToPerform = 4;

                        if (CurrentSession.AfterActions.Count > 0)
                        {

                            if (IfTrace)
                            {
                                TraceText += "After;";
                            }

                            IfActionsFinished = false;

                            ActionStatus.Clear();

                            int PerformOutput = ProcessActions(CurrentSession.AfterActions, "AfterAction");
                            // AfterActions are always the last group when present, so the end time
                            // is taken here unconditionally.
                            DateTime current_time_1 = new DateTime();
                            current_time_1 = DateTime.Now;
                            CurrentCondition.EndTimes.Add(current_time_1);

                            return PerformOutput;

                        }
                        else
                        {
                            // A trial with no actions in any section gets its end time here.
                            if (CurrentSession.BeforeActions.Count == 0 && CurrentCondition.Actions.Count == 0)
                            {
                                CurrentCondition.EndTimes.Add(DateTime.Now);
                            }
                            return ProcessSession();
                        }
                    }
                    else
                    {
                        //Reset TrialNum displayed at player
                        if (netw != null)
                        {
                            // Section 4: every group of this trial has been sent and any awaited
                            // actions reported, so the trial is closed.
                            netw.SendMessage("[FOR_ALL][]ResetVariable#FROM:TrialNum");
                        }
                        
                        //actions finished , prepare to move on
                     

                        //log it --  trial time
                        string LogEntry = "<TrialTime>" + DateTime.Now.ToString() + "\t" + Experiment.ParticipantID + "\t" + CurrentSession.ID + "\t" + CurrentCondition.ID + "\t" + CurrentTrial + "\t" +
                            CurrentCondition.StartTimes[iPerfotmingTrial] + "\t" + CurrentCondition.EndTimes[iPerfotmingTrial] + "\t" +
                            (CurrentCondition.EndTimes[iPerfotmingTrial] - CurrentCondition.StartTimes[iPerfotmingTrial]).TotalMilliseconds;
                        // Tab-separated fields: log time, participant, session, condition, trial
                        // number, start, end and duration in milliseconds; a start of 10:00:00.000
                        // and an end of 10:00:02.500 give 2500. Entry i of StartTimes and EndTimes
                        // is taken to belong to trial i.
                        WriteLog(LogEntry);

                        //reset
                        SectionToPerform = 1;

                        // The loop's own index advances with this, and SectionToPerform 1 starts
                        // the next trial in this same call.
                        iCurrentTrial++;

                    }
                }

                // The condition is done. Resetting the previous indices to -1 makes the next
                // condition and its first trial announce themselves.
                iPreviousCondition = -1;
                iCurrentCondition++;

                iPreviousTrial = -1;
                iCurrentTrial=0;


                //restore variables
                ActionStatus.Clear();
                //end of performing all trials

            }

            //end of performing all conditions

            IfActionsFinished = false;
            // All conditions are done. With no statuses left, the 0 returned ends the loop in
            // ProcessSession(int), and later calls return 0 again.
            ActionStatus.Clear();

            return 0;
        }

        //To peform actions
        public int ProcessActions(List<UniExpAction> Actions, string Indication)
        {
            // Sends every action in list order without waiting between them; WaitForExit only
            // registers the ID, so ProcessSession pauses after the whole group is sent.
            for (int iAction = 0; iAction < Actions.Count; iAction++)
            {
                UniExpAction act = Actions[iAction];

                //The behavior events shall not be touched by this process
                if (act.Command.Contains("ReleaseEvent#"))
                {
                    // ReleaseEvent actions are not sent as PerformAction. The text after
                    // "Content:" is sent as a message of its own, so a command ending in
                    // "Content:ABC" sends "ABC". They are reported finished at once and never
                    // added to ActionStatus.
                    string TagContent = "Content:";
                    int ContentPos = act.Command.IndexOf(TagContent);

                    if (ContentPos >= 0 && netw != null)
                    {
                        netw.SendMessage(act.Command.Substring(ContentPos + TagContent.Length));
                    }

                    //just to log
                    act.EndTime = System.DateTime.Now;

                    // Without a network the client name is left empty. ShowStatus and WriteLog must
                    // be set.
                    string ReportTxt = act.EndTime.ToString(DateTimeFormat) + " at " + (netw != null ? netw.LocalClientName : "") + "\tSession " + CurrentSession.ID + " Action " + act.ID + "(" + act.Name + ") is finished";
                    ShowStatus(ReportTxt);
                    WriteLog(ReportTxt);
                    continue;
                }

                if (act.WaitForExit)
                {
                    UniExpActionStatus ToAdd = new UniExpActionStatus();
                    ToAdd.ID = act.ID;
                    ToAdd.IfFinished = false;
                    ActionStatus.Add(ToAdd);
                }

                string txt;
                // CurrentCondition is null only for the session's own actions, so the condition,
                // trial and location fields are left out.
                if (CurrentCondition != null)
                {
                    //prepare the text
                    txt =
                        "SessionID:" + CurrentSession.ID +
                        ";ConditionID:" + CurrentCondition.ID +
                        ";TrialNum:" + CurrentTrial +
                        ";ActionLocation:" + Indication +
                        ";ActionID:" + act.ID +
                        ";ActionMark:" + act.Mark +
                        ";ActionName:" + act.Name +
                        ";ActionCommand:" + act.Command;
                }
                else
                {
                    txt =
                        "SessionID:" + CurrentSession.ID +
                        ";ActionID:" + act.ID +
                        ";ActionMark:" + act.Mark +
                        ";ActionName:" + act.Name +
                        ";ActionCommand:" + act.Command;
                }



                if (!string.IsNullOrEmpty(act.Description))
                {
                    txt += ";Description:" + act.Description;
                }

                // Index 0 becomes StartCondition and later entries become OrStartCondition_i,
                // keeping the list index. For ["", "a", "b"] the text gets OrStartCondition_1:a
                // and OrStartCondition_2:b and no StartCondition. End conditions below follow the
                // same rule.
                for (int iStartC = 0; iStartC < act.ListStartConditionText.Count; iStartC++)
                {
                    if (!string.IsNullOrEmpty(act.ListStartConditionText[iStartC]))
                    {
                        if (iStartC == 0)
                        {
                            txt += ";StartCondition:" + act.ListStartConditionText[iStartC];
                        }
                        else
                        {
                            txt += ";OrStartCondition_" + iStartC + ":" + act.ListStartConditionText[iStartC];
                        }
                    }
                }

                for (int iEndC = 0; iEndC < act.ListEndConditionText.Count; iEndC++)
                {
                    if (!string.IsNullOrEmpty(act.ListEndConditionText[iEndC]))
                    {
                        if (iEndC == 0)
                        {
                            txt += ";EndCondition:" + act.ListEndConditionText[iEndC];
                        }
                        else
                        {
                            txt += ";OrEndCondition_" + iEndC + ":" + act.ListEndConditionText[iEndC];
                        }
                    }
                }

                if (!string.IsNullOrEmpty(act.StartSettingText))
                {
                    txt += ";StartSetting:" + act.StartSettingText;
                }

                if (!string.IsNullOrEmpty(act.EndSettingText))
                {
                    txt += ";EndSetting:" + act.EndSettingText;
                }

                if (!string.IsNullOrEmpty(act.ResponseType))
                {
                    txt += ";ResponseType:" + act.ResponseType;
                }

                if (!string.IsNullOrEmpty(act.ResponseTips))
                {
                    txt += ";ResponseTips:" + act.ResponseTips;
                }

                if (act.WaitForExit)
                {
                    txt += ";WaitForExit:Yes";
                }
                else
                {
                    txt += ";WaitForExit:No";
                }

                // Substitution runs on the whole assembled text, after this session's, condition's
                // and trial's IDs are in GlobalVariables.
                MyTools.SubstituteVar(GlobalVariables, ref txt);

                if (netw != null)
                {
                    // The action's Performer names the client in the message header.
                    netw.SendMessage("[MASTER_EVENT][" + act.Performer + "]PerformAction#" + txt);
                }
            }

            // Always 1, so ProcessSession keeps going; any pause comes from the statuses added
            // above.
            return 1;
        }

        //feedback of action status
        public void SetActionFinished(string FinishedID)
        {
            // Ignored when nothing is awaited or the group has already completed, so late or
            // repeated reports change nothing.
            if (ActionStatus.Count == 0||IfActionsFinished)
            {
                return;
            }

            for (int iFinished = 0; iFinished < ActionStatus.Count;iFinished++ )
            {
                // Every status with a matching ID is marked; an unknown ID marks none.
                if (ActionStatus[iFinished].ID == FinishedID)
                {
                    ActionStatus[iFinished].IfFinished = true;
                    
                }
            }

            int iAct = 0;
            for (;iAct<ActionStatus.Count;iAct++)
            {
                if (!ActionStatus[iAct].IfFinished)
                {
                    break;
                }
            }

            // iAct reaches the count only when no status is still unfinished.
            if (iAct == ActionStatus.Count)
            {
                if (IfTrace)
                {
                    TraceText += "Finish:" + FinishedID + ";";
                }
                IfActionsFinished = true;
                // Resumes synchronously from the saved section, so the next group is sent on the
                // thread that reported this finish.
                ProcessSession(SectionToPerform);
            }
            else
            { 
                IfActionsFinished = false;
            }
        }



    }
}
