using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UniExpProcess
{
    /// <summary>
    /// One participant: ID, the 1-based condition order ("2,1") and the settings of the
    /// between-subjects and within-subjects variables.
    /// </summary>
    public class UniExpParticipant
    {
        public string ParticipantID = "";
        public string ExpSequence = "";
        public Dictionary<string, string> BetweenSubjectsSettings = new Dictionary<string, string>();
        public Dictionary<string, string> WithinSubjectsSettings = new Dictionary<string, string>();
    }

    /// <summary>
    /// The participants file: UTF-8 text, a header line, then one participant a line with the
    /// tab-separated ID, ExpSequence, between-subjects settings and within-subjects settings.
    /// </summary>
    public class UniExpParticipants
    {
        public List<string> ParticipantTextList = new List<string>();
        public List<string> IDs = new List<string>();
        public List<UniExpParticipant> ParticipantList = new List<UniExpParticipant>();

        UniExpTools.UniExpTools MyTools = new UniExpTools.UniExpTools();

        public void ReadParticipants(string FileName)
        {
            ParticipantTextList.Clear();
            IDs.Clear();
            ParticipantList.Clear();
            foreach (string LineText in File.ReadAllLines(FileName, Encoding.UTF8))
            {
                if (LineText.Trim().Length == 0)
                    continue;
                ParticipantTextList.Add(LineText);
                if (ParticipantTextList.Count == 1) // header
                    continue;
                string[] Fields = LineText.Split('\t');
                UniExpParticipant Participant = new UniExpParticipant();
                Participant.ParticipantID = Fields[0].Trim();
                if (Fields.Length > 1)
                    Participant.ExpSequence = Fields[1].Trim();
                if (Fields.Length > 2)
                    MyTools.GetPairs(Participant.BetweenSubjectsSettings, Fields[2]);
                if (Fields.Length > 3)
                    MyTools.GetPairs(Participant.WithinSubjectsSettings, Fields[3]);
                ParticipantList.Add(Participant);
                IDs.Add(Participant.ParticipantID);
            }
        }
    }
}
