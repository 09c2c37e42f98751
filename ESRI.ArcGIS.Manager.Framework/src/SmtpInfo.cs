/*
 * Holds the mail server settings of a web application's configuration and moves them between three
 * forms: the configuration section (LoadFromConfig), a JSON string or dictionary from the page
 * (the constructors), and JSON back to the page (ToJSON). The parameterless constructor sets the
 * defaults that the other constructors start from, so any value not supplied stays empty, with
 * port 25. TestConnection checks the current Server and Port by opening a socket and reading one
 * reply line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Configuration;
using System.Net.Sockets;
using System.Web;
using System.Web.Script.Serialization;

namespace ESRI.ArcGIS.Manager.Framework
{
    /// <summary>
    /// The mail server the security web application sends its password mails through
    /// (system.net/mailSettings/smtp); travels to the page as JSON with the keys Server, Port,
    /// FromAddress, UserName and Password.
    /// </summary>
    [Serializable]
    public class SmtpInfo : IConfigInitializable
    {
        /// <summary>
        /// Used both as the wait on the connect and as the read timeout on the greeting, so one
        /// test can take up to about 20 seconds.
        /// </summary>
        private const int TimeoutMilliseconds = 10000;

        public SmtpInfo()
        {
            Server = string.Empty;
            Port = 25;
            FromAddress = string.Empty;
            UserName = string.Empty;
            Password = string.Empty;
        }

        /// <summary>
        /// The JSON must be an object; an array or a plain value casts to null and leaves every
        /// default in place.
        /// </summary>
        public SmtpInfo(string json)
            : this(new JavaScriptSerializer().DeserializeObject(json) as Dictionary<string, object>)
        {
        }

        /// <summary>
        /// A missing key keeps its default.
        /// </summary>
        public SmtpInfo(Dictionary<string, object> dict)
            : this()
        {
            if (dict == null)
                return;
            object value;
            if (dict.TryGetValue("Server", out value) && value != null)
                Server = value.ToString();
            // A blank port keeps 25, while "587" and 587 both become 587 through Convert.ToInt32.
            if (dict.TryGetValue("Port", out value) && value != null && value.ToString().Length > 0)
                Port = Convert.ToInt32(value);
            if (dict.TryGetValue("FromAddress", out value) && value != null)
                FromAddress = value.ToString();
            if (dict.TryGetValue("UserName", out value) && value != null)
                UserName = value.ToString();
            if (dict.TryGetValue("Password", out value) && value != null)
                Password = value.ToString();
        }

        public string Server { get; set; }

        public int Port { get; set; }

        public string FromAddress { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public void LoadFromConfig(System.Configuration.Configuration config)
        {
            // Only an SmtpSection found at system.net/mailSettings/smtp replaces the values; with
            // no config or no such section the current values stay.
            SmtpSection smtp = config == null ? null : config.GetSection("system.net/mailSettings/smtp") as SmtpSection;
            if (smtp == null)
                return;
            FromAddress = smtp.From ?? string.Empty;
            Server = smtp.Network.Host ?? string.Empty;
            // The port is taken as the section reports it, without the blank check of the
            // dictionary path.
            Port = smtp.Network.Port;
            UserName = smtp.Network.UserName ?? string.Empty;
            Password = smtp.Network.Password ?? string.Empty;
        }

        public string ToJSON()
        {
            // Serializes the public properties, so the JSON keys are the property names, Password
            // included.
            return new JavaScriptSerializer().Serialize(this);
        }

        /// <summary>
        /// Connects to the mail server and reads its greeting; the message tells how it went, and
        /// a failure's message starts with the Manager's "Error" text.
        /// </summary>
        public string TestConnection()
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    // BeginConnect with a wait handle puts a time limit on the connect, which a
                    // plain Connect call would not have.
                    IAsyncResult connecting = client.BeginConnect(Server, Port, null, null);
                    if (!connecting.AsyncWaitHandle.WaitOne(TimeoutMilliseconds))
                        throw new TimeoutException(string.Format("No answer from {0}:{1}.", Server, Port));
                    // EndConnect raises any connect error, such as a refused connection or an
                    // unknown host, so the catch below reports it.
                    client.EndConnect(connecting);
                    client.ReceiveTimeout = TimeoutMilliseconds;
                    string greeting = new StreamReader(client.GetStream()).ReadLine() ?? string.Empty;
                    // A ready SMTP server greets with code 220; any other first line, or no line
                    // at all (read as ""), counts as a failure.
                    if (!greeting.StartsWith("220"))
                        throw new IOException(string.Format("{0}:{1} is not ready for mail: {2}", Server, Port, greeting));
                    return greeting;
                }
            }
            catch (Exception ex)
            {
                // Falls back to the literal "Error" when the resource is missing, so a failure
                // always reads that text, then ": " and the exception message.
                string error = HttpContext.GetGlobalResourceObject("ManagerResources", "Error") as string ?? "Error";
                return error + ": " + ex.Message;
            }
        }
    }
}
