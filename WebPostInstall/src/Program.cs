/*
 * Entry point that picks a mode from the first argument. "/lang" sets the UI culture and opens the
 * GUI. "/?" shows usage. "/s" runs a silent configuration. "/gui" opens the GUI with an optional
 * instance name and port. Any other first argument shows usage. Silent mode validates or creates
 * the account, calls WPISilentConfig.Configure and writes the result to the Windows event log
 * instead of showing a window. Every exception is caught and logged rather than shown.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using WebPostInstall.Properties;

namespace WebPostInstall
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(String[] args)
        {
            // Make a variable to hold our ServerObjectManager
            String serverMachine = Environment.MachineName;
            // Defaults used by the GUI and by any optional silent arguments that are omitted.
            String instanceName = "ArcGIS";
            String instancePort = "80"; //default http port.
            String computerName = "";
            String userName = "";
            String userPass = "";
            String domainName = "";
            String instanceVirtualDir = null;
            Boolean bCreateUser = false;  //Default is to not create a user.

            try
            {
                int argCount = args.Length;
                bool bLanguageArg = false;
                if (argCount > 0)
                {
                    // "/lang" is recognised only as the first argument, and it ends argument
                    // handling. "/lang 1033 /s ..." therefore opens the GUI.
                    if ((args[0].ToLower().Equals("/lang")) || (args[0].ToLower().Equals("-lang")) || (args[0].ToLower().Equals("lang")))
                    {
                        bLanguageArg = true;
                        int lang = 0;
                        // The number is taken as a culture LCID. Text that does not parse leaves
                        // the culture unchanged. A number that is not a known culture throws and
                        // is logged.
                        if (argCount >= 2 && (int.TryParse(args[1], out lang)) && (System.Threading.Thread.CurrentThread.CurrentUICulture.LCID != lang))
                        {
                            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(lang);
                        }
                    }
                }

                if (argCount > 0 && !bLanguageArg)
                {
                    // Lower-casing makes "/S", "/s" and "-s" equivalent.
                    String arg0 = args[0].ToLower();

                    if (arg0 == "/?" || arg0 == "?" || arg0 == "-?")
                    {
                        DisplayUsage();
                        return;
                    }
                    if (arg0 == "/s" || arg0 == "s" || arg0 == "-s")    //silent install - create a WPISilentConfig
                    {
                        // The switch plus six required fields: instance, computer, user, password,
                        // domain and the create flag.
                        if (argCount < 7)
                        {
                            DisplayUsage();
                            return;
                        }
                        instanceName = args[1];
                        computerName = args[2];
                        userName = args[3];
                        userPass = args[4];
                        domainName = args[5];
                        // "y", "/y" or "-y" creates the account. Any other value validates an
                        // existing one.
                        if (args[6].ToLower() == "y" || args[6].ToLower() == "/y" || args[6].ToLower() == "-y")
                        {
                            bCreateUser = true;
                        }
                        // Optional trailing arguments, read by position: port, web server machine,
                        // virtual directory.
                        if (args.Length >= 8)
                        {
                            instancePort = args[7];
                        }
                        if (args.Length >= 9)
                        {
                            serverMachine = args[8];
                        }
                        if (args.Length >= 10)
                        {
                            instanceVirtualDir = args[9];
                        }


                        WebUser user = new WebUser();
                        user.Domain = domainName;
                        user.User = userName;
                        user.Password = userPass;
                        if (!bCreateUser)
                        {
                            // Validation checks against the web server machine, while AddUser
                            // below creates the account on computerName.
                            if (!Util.ValidateUser(user, serverMachine))
                            {
                                // Log Fail Message
                                WriteEventLog(String.Format(Resources.WebPostInstallCouldNotValidateUser, userName));
                                return;
                            }
                        }
                        else
                        {
                            if (!Util.AddUser(user, computerName))
                            {
                                WriteEventLog(String.Format(Resources.WebPostInstallCoundNotCreateUser, userName));
                                return;
                            }
                        }
                        // The port is both set on the object and passed to Configure, which
                        // reapplies it when it is not empty.
                        WPISilentConfig silentConfig = new WPISilentConfig();
                        silentConfig.Port = instancePort;
                        if (!String.IsNullOrEmpty(instanceVirtualDir))
                        {
                            // Set only when a non-empty tenth argument was given, and always
                            // before Configure runs.
                            Util.RemoteWebSiteDirectory = instanceVirtualDir;
                        }
                        if (silentConfig.Configure(serverMachine, instanceName, computerName, userName, userPass, domainName, instancePort))
                        {
                            // Log Success Message
                            WriteEventLog(String.Format(Resources.WebPostInstallCompletedSuccessfullyCreatingInstance, instanceName, computerName));
                        }
                        else
                        {
                            // Log Fail Message
                            WriteEventLog(String.Format(Resources.WebPostInstallFailedCreatingInstance, instanceName, computerName));
                        }
                        // Silent mode never reaches the GUI, whatever the outcome.
                        return;
                    }
                    // Optional instance name and port. Later arguments are ignored.
                    if (arg0 == "/gui" || arg0 == "gui" || arg0 == "-gui")
                    {
                        if (args.Length >= 2)
                        {
                            instanceName = args[1];
                        }
                        if (args.Length >= 3)
                        {
                            instancePort = args[2]; //default http port.
                        }
                    }
                    else
                    {
                        DisplayUsage();
                        return;
                    }
                }

                // Looks like the user either passed in /lang, /gui, or no arguments.  Process the GUI

                Application.SetCompatibleTextRenderingDefault(false);
                // Blocks until the main form closes.
                Application.Run(new frmMain(instanceName, instancePort));
            }
            catch (Exception e)
            {
                // Log it as an error, and exit
                WriteEventLog(e.Message);
            }
        }

        /// <summary>
        /// Creates the event source under the log name from resources when the source is missing,
        /// then writes the message as an entry.
        /// </summary>
        private static void WriteEventLog(String message)
        {
            String eventSource = Resources.ArcGISServerWPI;
            if (!EventLog.SourceExists(eventSource))
            {
                EventLog.CreateEventSource(eventSource, Resources.Application);
            }

            EventLog wpiLog = new EventLog();
            wpiLog.Source = eventSource;

            wpiLog.WriteEntry(message);
        }

        /// <summary>
        /// Builds the usage text from eighteen resource lines, using tabs to indent them, and shows
        /// it in a message box instead of on a console.
        /// </summary>
        private static void DisplayUsage()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(Resources.DisplayUsageLine1 + "\n\n");
            sb.Append(Resources.DisplayUsageLine2 + "\n\n");
            sb.Append(Resources.DisplayUsageLine3 + "\n\n");
            sb.Append("\t" + Resources.DisplayUsageLine4 + "\n");
            sb.Append("\t\t " + Resources.DisplayUsageLine5 + "\n");
            sb.Append("\t\t\t " + Resources.DisplayUsageLine6 + "\n");
            sb.Append("\t\t\t " + Resources.DisplayUsageLine7 + "\n");
            sb.Append("\t\t\t " + Resources.DisplayUsageLine8 + "\n");
            sb.Append("\t\t\t " + Resources.DisplayUsageLine9 + "\n");
            sb.Append("\t\t\t " + Resources.DisplayUsageLine10 + "\n");
            sb.Append("\t\t\t " + Resources.DisplayUsageLine11 + "\n");
            sb.Append("\t\t\t " + Resources.DisplayUsageLine12 + "\n");
            sb.Append("\t\t\t " + Resources.DisplayUsageLine13 + "\n\n");
            sb.Append("\t\t " + Resources.DisplayUsageLine14 + "\n");
            sb.Append("\t\t " + Resources.DisplayUsageLine15 + "\n");
            sb.Append("\t\t\t" + Resources.DisplayUsageLine16 + "\n");
            sb.Append("\t\t\t" + Resources.DisplayUsageLine17 + "\n");
            sb.Append("\t\t " + Resources.DisplayUsageLine18 + "\n");
            MessageBox.Show(null, sb.ToString(), Resources.WebPostInstallUsage, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
