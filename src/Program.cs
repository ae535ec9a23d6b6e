/*
 * Runs the process chart window, taking the first command-line argument, if any, as the experiment
 * file name.
 */
using System;
using System.Windows.Forms;

namespace UniExpProcess
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            ProcessChartForm form = new ProcessChartForm();
            form.ExpFileName = args.Length > 0 ? args[0] : "";
            Application.Run(form);
        }
    }
}
