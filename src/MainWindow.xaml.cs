using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Microsoft.Win32;

namespace soutez_521
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Play is enabled only while fileOk and timeOk both hold; every handler recomputes the
        /// button state from both flags.
        /// </summary>
        private bool fileOk = false;

        private bool timeOk = true;

        /// <summary>
        /// Only minutes and seconds are used. new DateTime(0) stands for "no time limit".
        /// </summary>
        private DateTime time;

        public MainWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Handles the Click event of the Button control.
        /// It displays OpenFileDialog window where you can select file with game grid and jewel buttons.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = false;
            if (dialog.ShowDialog().Value)
            {
                this.filePath.Text = dialog.FileName;
                using (StreamReader sr = new StreamReader(dialog.OpenFile()))
                {
                    var content = await sr.ReadToEndAsync();

                    // Normalise Windows line endings first, or each line keeps a trailing '\r' and
                    // fails the length and number checks.
                    content = content.Replace("\r\n", "\n");

                    var lines = content.Split('\n');

                    bool ok = true;
                    // The first eight lines are board rows and must each be exactly eight
                    // characters that parse as an int. A file with fewer than eight lines fails.
                    for (int i = 0; i < 8; i++)
                    {
                        if (i >= lines.Length || lines[i].Length != 8 || !int.TryParse(lines[i], out _))
                            ok = false;
                    }

                    // Every later non-empty line is a column queue and must parse as a long. Empty
                    // lines, such as the one after a final newline, are skipped.
                    for (int i = 8; i < lines.Length; i++)
                    {
                        if (lines[i] != string.Empty)
                        {
                            if (!long.TryParse(lines[i], out _))
                                ok = false;
                        }
                    }

                    this.fileOk = ok;

                    if (!ok)
                    {
                        // A rejected file clears the shown path.
                        this.filePath.Text = string.Empty;
                    }

                    this.playButton.IsEnabled = this.fileOk && this.timeOk;
                }
            }
        }

        /// <summary>
        /// Handles the TextChanged event of the timeBox control.
        /// It parses specified time from given string.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
        private void timeBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool ok = true;

            string line = this.timeBox.Text;
            if (line.Count(c => c == ':') != 1)
            {
                ok = false;
            }
            else
            {
                int minutes, seconds;
                var parts = line.Split(':');
                // Both parts must be present and lie in 0–59. For example, "5:30" gives 5 minutes
                // 30 seconds, while "60:00" and ":30" are rejected.
                if (int.TryParse(parts[0], out minutes) && int.TryParse(parts[1], out seconds) && parts[0] != string.Empty && parts[1] != string.Empty && minutes >= 0 && minutes < 60 && seconds >= 0 && seconds < 60)
                {
                    ok = true;
                    if (this.useTime.IsChecked.Value)
                        this.time = new DateTime(2000, 1, 1, 0, minutes, seconds);
                }
                else
                    ok = false;
            }

            // While "no limit" is selected the text is still parsed, but time stays new DateTime(0)
            // and timeOk stays true. Choosing the time option checks the text again.
            if (this.useTime.IsChecked.Value)
            {
                this.timeOk = ok;
                this.playButton.IsEnabled = this.fileOk && this.timeOk;
            }
        }

        /// <summary>
        /// Handles the Checked event of the RadioButton control.
        /// It disables specifying game time.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            this.timeOk = true;
            this.time = new DateTime(0);

            // Checked fires during InitializeComponent for the radio button marked IsChecked in
            // XAML, before playButton has been created.
            if (this.playButton != null)
                this.playButton.IsEnabled = this.fileOk && this.timeOk;
        }

        /// <summary>
        /// Handles the Checked event of the RadioButton_1 control.
        /// It set OK when user select playing with time after timeBox_TextChanged event is called.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void RadioButton_Checked_1(object sender, RoutedEventArgs e)
        {
            // The parsing is repeated because the box may have been edited while this mode was
            // off.
            bool ok = true;

            string line = this.timeBox.Text;
            if (line.Count(c => c == ':') != 1)
            {
                ok = false;
            }
            else
            {
                int minutes, seconds;
                var parts = line.Split(':');
                if (int.TryParse(parts[0], out minutes) && int.TryParse(parts[1], out seconds) && parts[0] != string.Empty && parts[1] != string.Empty && minutes >= 0 && minutes < 60 && seconds >= 0 && seconds < 60)
                {
                    ok = true;
                    this.time = new DateTime(2000, 1, 1, 0, minutes, seconds);
                }
                else
                    ok = false;
            }

            this.timeOk = ok;
            this.playButton.IsEnabled = this.fileOk && this.timeOk;
        }

        /// <summary>
        /// Handles the Click event of the playButton control.
        /// It opens PlayWindow for user where playing can start.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void playButton_Click(object sender, RoutedEventArgs e)
        {
            PlayWindow playWindow = new PlayWindow(this.filePath.Text, this.time);
            // Show the play window before closing this one. Under WPF's default shutdown mode,
            // closing the only open window first would end the application.
            playWindow.Show();
            this.Close();
        }
    }
}
