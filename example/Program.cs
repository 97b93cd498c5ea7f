using AutoUpdate2;
using System;
using System.Windows.Forms;

namespace Example
{
    /// <summary>
    /// Checks for an update of itself once its window is open: Example.exe http://127.0.0.1:8000/update.xml
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                // Started as the downloaded package: nothing to do.
                return;
            }
            var form = new Form { Text = "AutoUpdate2 example" };
            // Under Mono, Application.MessageLoop is false during Load: check once the loop runs.
            form.Load += (s, e) => form.BeginInvoke(new Action(() =>
                AutoUpdateHelper.StartCheck(new AutoUpdateOptions("AutoUpdate2 example", args[0]))));
            Application.Run(form);
        }
    }
}
