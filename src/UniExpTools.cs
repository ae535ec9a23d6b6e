using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace UniExpTools
{
    /// <summary>
    /// Shared helpers: "Name:Value;Name:Value" pairs, global variables and interface language.
    /// </summary>
    public class UniExpTools
    {
        /// <summary>
        /// Splits the text at ';' and each piece at its first ':', so values may hold ':'. Pairs
        /// are added or overwritten; the dictionary is not cleared.
        /// </summary>
        public void GetPairs(Dictionary<string, string> Pairs, string Text)
        {
            if (String.IsNullOrEmpty(Text))
                return;
            foreach (string Piece in Text.Split(';'))
            {
                int index = Piece.IndexOf(':');
                if (index < 0)
                    continue;
                Pairs[Piece.Substring(0, index).Trim()] = Piece.Substring(index + 1).Trim();
            }
        }

        // The pairs after "SetVariable#", or the whole text when it has no such command.
        public void GetVariables(Dictionary<string, string> Variables, string Text)
        {
            GetPairs(Variables, TextAfter(Text, "SetVariable#"));
        }

        public void RemoveVariables(Dictionary<string, string> Variables, string Text)
        {
            foreach (string Name in NamesToChange(Variables, TextAfter(Text, "RemoveVariable#")))
                Variables.Remove(Name);
        }

        public void ResetVariables(Dictionary<string, string> Variables, string Text)
        {
            foreach (string Name in NamesToChange(Variables, TextAfter(Text, "ResetVariable#")))
                Variables[Name] = "";
        }

        /// <summary>
        /// "ALL" gives every variable, "FROM:Name" gives Name and every variable after it in the
        /// dictionary's order, and a ';' list gives the listed names that are there.
        /// </summary>
        List<string> NamesToChange(Dictionary<string, string> Variables, string Text)
        {
            Text = Text.Trim();
            List<string> Names = Variables.Keys.ToList();
            if (Text == "ALL")
                return Names;
            if (Text.StartsWith("FROM:"))
            {
                int index = Names.IndexOf(Text.Substring("FROM:".Length).Trim());
                return index < 0 ? new List<string>() : Names.GetRange(index, Names.Count - index);
            }
            return Text.Split(';').Select(Name => Name.Trim()).Where(Variables.ContainsKey).ToList();
        }

        static string TextAfter(string Text, string Command)
        {
            int index = Text.IndexOf(Command);
            return index < 0 ? Text : Text.Substring(index + Command.Length);
        }

        // Each "$Name$" of a defined variable becomes its value; other references stay as written.
        public void SubstituteVar(Dictionary<string, string> Variables, ref string Text)
        {
            foreach (KeyValuePair<string, string> Pair in Variables)
                Text = Text.Replace("$" + Pair.Key + "$", Pair.Value);
        }

        public void MergeDictionary(Dictionary<string, string> Target, Dictionary<string, string> Source)
        {
            foreach (KeyValuePair<string, string> Pair in Source)
                Target[Pair.Key] = Pair.Value;
        }

        public string DictionaryToPairText(Dictionary<string, string> Pairs)
        {
            return String.Join(";", Pairs.Select(Pair => Pair.Key + ":" + Pair.Value));
        }

        /// <summary>
        /// Sets the UI culture and applies that culture's resources of FormType to the form and to
        /// every control inside it, found by its name.
        /// </summary>
        public void SetLanguage(Form TargetForm, Type FormType, string CultureName)
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(CultureName);
            ComponentResourceManager Resources = new ComponentResourceManager(FormType);
            Resources.ApplyResources(TargetForm, "$this");
            ApplyToControls(Resources, TargetForm.Controls);
        }

        void ApplyToControls(ComponentResourceManager Resources, Control.ControlCollection Controls)
        {
            foreach (Control TheControl in Controls)
            {
                Resources.ApplyResources(TheControl, TheControl.Name);
                ApplyToControls(Resources, TheControl.Controls);
            }
        }
    }
}
