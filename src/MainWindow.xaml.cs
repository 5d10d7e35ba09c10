/*
 * Sends a one-shot alarm or shows a settings window, depending on the command line and the stored
 * settings. The window starts hidden; without a "-config" argument, SendAlarm reads config.json
 * and, if both groupId and senderName are non-empty, sends one GET request, reports the outcome
 * and exits. Otherwise the window is shown, pre-filled with any stored values. OK writes both text
 * boxes back to the file and exits; Cancel exits without saving.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IDE_Buddy_WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// One client shared across the process.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Resolved against the working directory at launch, not the executable's folder.
        /// </summary>
        private readonly string jsonPath = Environment.CurrentDirectory + "\\config.json";

        public MainWindow()
        {
            InitializeComponent();
            // Hidden until CallGui decides to show it.
            Hide();
            bool hasConfigParam = false;

            // The first argument is the executable path, so a length above 1 means at least one
            // real argument.
            if (Environment.GetCommandLineArgs().Length > 1)
            {
                foreach (String c in Environment.GetCommandLineArgs())
                {
                    // Case-insensitive, so "-CONFIG" also opens the settings window.
                    if (c.Equals("-config", StringComparison.InvariantCultureIgnoreCase))
                    {
                        hasConfigParam = true;
                    }
                }
            }

            if (hasConfigParam)
            {
                CallGui();
            }
            else
            {
                Start();
            }

        }

        private void Start()
        {
            SendAlarm();
        }

        /// <summary>
        /// Writes a template with both values empty; such a file fails CheckIfSet, so the next
        /// start opens the window.
        /// </summary>
        private void CreateJson()
        {
            StreamWriter streamWriter = new StreamWriter(jsonPath);
            JObject json = new JObject(
                    new JProperty("groupId", ""),
                    new JProperty("senderName", "")
                    );
            streamWriter.Write(json);
            streamWriter.Close();
        }

        private async void SendAlarm()
        {
            if (File.Exists(jsonPath)) 
            {
                StreamReader reader = new StreamReader(jsonPath);
                JObject json = JObject.Parse(reader.ReadToEnd());
                reader.Close();
                // Value<string> yields null for a missing key, which CheckIfSet treats the same as
                // empty.
                string groupId = json.Value<string>("groupId");
                string senderName = json.Value<string>("senderName");

                if (CheckIfSet(groupId, senderName))
                {
                    // Both values are escaped so spaces or '&' in a name cannot split the query
                    // string. Result blocks until the request finishes, before the message box
                    // appears; an unreachable server or an error status is reported as a failure.
                    bool sent;
                    try
                    {
                        sent = client.GetAsync("https://notify.example/sendNewAlarm?groupId=" + Uri.EscapeDataString(groupId) + "&sender=" + Uri.EscapeDataString(senderName)).Result.IsSuccessStatusCode;
                    }
                    catch (AggregateException)
                    {
                        sent = false;
                    }

                    MessageBox.Show(sent ? "Erledigt!" : "Alarm konnte nicht gesendet werden!", "ICE Buddy");

                    // Runs only after the user closes the blocking message box.
                    App.Current.Shutdown();
                }
                else
                {
                    // Pre-fills whatever was stored, so a half-filled file can be completed.
                    tbDisplayName.Text = senderName;
                    tbGroupId.Text = groupId;
                    CallGui();
                }

            }
            else
            {
                CallGui();
            }
        }

        private void CallGui()
        {
            Show();
        }

        /// <summary>
        /// True only when the file exists and both values are non-null and non-empty.
        /// </summary>
        private bool CheckIfSet(string groupId, string senderName)
        {
            if (File.Exists(jsonPath)) 
            {
                if (string.IsNullOrEmpty(senderName) || string.IsNullOrEmpty(groupId))
                {
                    return false;
                }
                return true;
            }
            return false;
           
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Overwrites any existing file with the current text box contents.
            StreamWriter streamWriter = new StreamWriter(jsonPath);
            JObject json = new JObject(
                    new JProperty("groupId", tbGroupId.Text),
                    new JProperty("senderName", tbDisplayName.Text)
                    );
            streamWriter.Write(json);
            streamWriter.Close();

            MessageBox.Show("Konfiguration gespeichert! Alarm ist nun scharf!");
            // The app exits here; the alarm is sent on the next start without "-config".
            App.Current.Shutdown();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Leaves the file unchanged.
            App.Current.Shutdown();
        }
    }
}
