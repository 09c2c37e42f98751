using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The tests share the process's site folder setting and event log.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebPostInstall.Tests
{
    /// <summary>
    /// A run folder with copies of the seed site (site.xml, websites.xml) and of the instance
    /// folder, set as the program's site folder and event log.
    /// </summary>
    public class TestSite
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "wpi-" + Guid.NewGuid().ToString("N"));

        public TestSite()
        {
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "site", "site.xml")))
                repo = Path.GetDirectoryName(repo.TrimEnd(Path.DirectorySeparatorChar));
            Copy(Path.Combine(repo, "site"), Path.Combine(Root, "site"));
            Copy(Path.Combine(repo, "instance"), Path.Combine(Root, "instance"));
            Environment.SetEnvironmentVariable("GIS_SITE_DIR", Path.Combine(Root, "site"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Root, "eventlog"));
        }

        public string Instance(string file)
        {
            return Path.Combine(Root, "instance", file);
        }

        public string[] EventLogMessages()
        {
            return new EventLog("Application").Entries.Cast<EventLogEntry>().Select(e => e.Message).ToArray();
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from).Where(d => Path.GetFileName(d) != "bin"))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        /// <summary>
        /// Runs the program with these arguments.
        /// </summary>
        public static void Run(params string[] args)
        {
            typeof(WPISilentConfig).Assembly.GetType("WebPostInstall.Program")
                .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { args });
        }

        /// <summary>
        /// Runs the program with these arguments and, once its wizard is open, drives the wizard;
        /// closes it if still open after.
        /// </summary>
        public static void RunWizard(Action<frmMain> drive, params string[] args)
        {
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                frmMain form = Application.OpenForms.OfType<frmMain>().FirstOrDefault();
                if (form == null)
                    return;
                timer.Stop();
                drive(form);
                if (!form.IsDisposed)
                    form.Close();
            };
            timer.Start();
            try
            {
                Run(args);
            }
            finally
            {
                timer.Dispose();
            }
        }

        /// <summary>
        /// Runs the action; each message box it shows is closed at once, and its caption and text
        /// are returned.
        /// </summary>
        public static List<string> MessageBoxes(Action action)
        {
            List<string> shown = new List<string>();
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    shown.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                    box.Close();
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
            return shown;
        }
    }
}
