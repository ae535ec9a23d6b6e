/*
 * Holds the data of an experiment. A session holds its own actions, the BeforeActions and
 * AfterActions sent around every trial, and its conditions. A condition holds its trial count, its
 * actions and one start and end time per trial. An action holds the command and routing fields
 * that ProcessActions turns into a message, and derives its type from the command prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UniExpProcess
{
    public class UniExpActionStatus
    {
        /// <summary>
        /// Compared with the ID passed to SetActionFinished; statuses with the same ID are marked
        /// together.
        /// </summary>
        public string ID = "";
        public bool IfFinished=false;
    }

    public class UniExpSession
    {
        public string ID = "";
        public string Name = "";
        public int Mark = -1;
        public string Description = "";
        public string Performer = "";

        //common setting
        public string SettingText = "";
        public Dictionary<string, string> Settings = new Dictionary<string, string>();

        //Actions
        public List<UniExpAction> Actions = new List<UniExpAction>();
        /// <summary>
        /// Sent at the start of every trial of every condition in the session, while AfterActions
        /// are sent at its end.
        /// </summary>
        public List<UniExpAction> BeforeActions = new List<UniExpAction>();
        public List<UniExpAction> AfterActions = new List<UniExpAction>();

        //Number of seconds that the participant has to finish this session
        public int TimeLimit=0;
        public List<UniExpCondition> Conditions = new List<UniExpCondition>();
        public double SessionElapsedTime=0;
        public double TrialElapsedTime = 0;
        
        public bool Started=false;
        public bool Ended=false;
        public DateTime StartTime = new DateTime();
        public DateTime EndTime = new DateTime();
    }

    public class UniExpCondition
    {
        public string ID = "";
        public string Name = "";
        public int Mark = -1;
        public string Description = "";

        public int TimeLimitPerTrial=0;

        public string SettingText = "";
        public Dictionary<string, string> Settings = new Dictionary<string, string>();

        /// <summary>
        /// Defaults to one trial; 0 or less makes the condition run no trials.
        /// </summary>
        public int TrialNum = 1;
        public List<UniExpAction> Actions = new List<UniExpAction>();
        /// <summary>
        /// One entry per trial, read by 0-based trial index when the trial is logged.
        /// </summary>
        public List<DateTime> StartTimes = new List<DateTime>();
        public List<DateTime> EndTimes = new List<DateTime>();
    }

    public class UniExpAction
    {
        /// <summary>
        /// Command prefixes GetActionType accepts as a type; any other prefix is reported as
        /// SimpleCommand.
        /// </summary>
        public List<string> Types = new List<string>{ "SetTimePressure", 
                "SetCountdown", 
                "DisplayTextMessage",
                "DisplayAuditoryMessage", 
                "ShowPicture", 
                "PlayAudio", 
                "PlayVideo",
                "RunProgram",
                "LaunchQuestionnaire"};

        public string ID = "";
        public string Name = "";
        public int Mark = -1;
        public string Type = "";
        public string Description = "";
        public string Command = "";
        public string Performer = "";	//client

        //post action test
        public string PredecessorActionIDs="";	//The action that must be finished before start this action
        /// <summary>
        /// Entry 0 is sent as StartCondition, and later non-empty entries are sent as
        /// OrStartCondition_i alternatives.
        /// </summary>
        public List<string> ListStartConditionText = new List<string>();
        public List<string> ListEndConditionText = new List<string>();
        public string StartSettingText="";
        public string EndSettingText="";

        /// <summary>
        /// When true, ProcessActions registers this action's ID and the run waits for its finish
        /// report.
        /// </summary>
        public bool WaitForExit = false;
        public string ResponseType=""; //Key, Mouse
        public string ResponseTips="";

        public DateTime StartTime = new DateTime();
        public DateTime EndTime = new DateTime();
        

        /// <summary>
        /// Overwrites Type and returns it: "PlayAudio#x" gives PlayAudio, while "Beep" or "Other#x"
        /// gives SimpleCommand. Only the text before the first # is compared, with case-sensitive
        /// matching.
        /// </summary>
        public string GetActionType()
        {
            if (Command.Contains("#"))
            {
                Type = Command.Substring(0, Command.IndexOf("#"));
                if (!Types.Contains(Type))
                {
                    Type = "SimpleCommand";
                }
            }
            else
            {
                Type = "SimpleCommand";
            }
            
            return Type;
        }
    }

    /// <summary>
    /// An independent variable: its name, its levels, and whether it varies between or within
    /// participants.
    /// </summary>
    public class UniExpIVSetting
    {
        public string IV_Name = "";
        public string[] IV_Levels = new string[0];
        public bool IfBetweenSubjects = false;
    }
}
