/*
 * A WPF window that plays MP3 files through a Windows Media Player COM object and repeatedly
 * switches the sound on and off for random lengths of time. timer_VolOnOff picks each on or off
 * period from the range sliders, and timer_RampVol fades the volume toward the new state in steps
 * of 10. timer_Playing keeps the position slider in step with playback. Choosing a folder scans it
 * recursively and lists its MP3s by relative path; selecting an entry loads that song, and
 * double-clicking it also plays it. Sliders, folder and current song are stored in a per-user
 * registry key and restored on load.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using WMPLib;
using Microsoft.Win32;
using System.ComponentModel;

namespace DoIGotDaBeat
{
    public partial class MainWindow : Window
    {
        private PersistWindowState m_windowState;
        private WindowsMediaPlayer m_MediaPlayer = new WindowsMediaPlayer();
        private DispatcherTimer timer_Playing = new DispatcherTimer();
        private DispatcherTimer timer_VolOnOff = new DispatcherTimer();
        private DispatcherTimer timer_RampVol = new DispatcherTimer();
        private Random m_Random = new Random();

        public MainWindow()
        {
            InitializeComponent();
            border_TapBeat.Visibility = Visibility.Collapsed;
            // Window placement goes to PersistWindowState under its own registry subkey, below the
            // key that GetSetting and the settings writers use.
            m_windowState = new PersistWindowState(this, "Software\\ElviRix\\Do I Got Da Beat\\WindowState");
        }

        private void mainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            timer_Playing.Tick += timer_Playing_Tick;
            timer_Playing.Interval = TimeSpan.FromSeconds(0.25);
            timer_Playing.Start();
            // No interval is set here because timer_VolOnOff_Tick gives the timer a fresh random
            // interval each time it restarts it.
            timer_VolOnOff.Tick += timer_VolOnOff_Tick;
            timer_RampVol.Tick += timer_RampVol_Tick;
            timer_RampVol.Interval = TimeSpan.FromSeconds(0.1);
            m_MediaPlayer.PlayStateChange += MediaPlayerStateChange;

            // upper values first: a lower value is never held back by an upper value still to be read
            slider_VolumeOn.UpperValue = double.Parse(GetSetting("Volume On Maximum", "20"));
            // Defaults are in seconds: sound on for 10–20 s, off for 2–5 s. Stored values are
            // whole-number strings written by the MouseMove handlers.
            slider_VolumeOn.LowerValue = double.Parse(GetSetting("Volume On Minimum", "10"));
            slider_VolumeOff.UpperValue = double.Parse(GetSetting("Volume Off Maximum", "5"));
            slider_VolumeOff.LowerValue = double.Parse(GetSetting("Volume Off Minimum", "2"));
            // Setting Text raises textBox_Folder_TextChanged, which fills the song list and
            // reselects the last song.
            textBox_Folder.Text = GetSetting("Music Folder", "");
        }

        private string GetSetting(string strName, string strDefault)
        {
            // Registry.GetValue returns null when the key is absent, and 'as string' also turns a
            // non-string value into null, so either case falls back to the default.
            return Registry.GetValue("HKEY_CURRENT_USER\\Software\\ElviRix\\Do I Got Da Beat", strName, strDefault) as string ?? strDefault;
        }

        private void mainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Stopping on close halts playback and the on/off cycle.
            button_Stop_Click(null, null);
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //let the user drag the window by grabbing anywhere on the window
            if (e.ChangedButton == MouseButton.Left)
                if (e.ClickCount == 2)
                    AdjustWindowSize();
                else
                    Application.Current.MainWindow.DragMove();
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            //resize the window by the edge that the thumb lies on, never below a size of zero
            Thumb thumb = (Thumb)sender;
            if (thumb.HorizontalAlignment == HorizontalAlignment.Left)
            {
                // The clamp stops the left edge from passing the right edge: Width 300 and a drag
                // of 350 give nChange 300, so Left moves 300 and Width becomes 0.
                double nChange = Math.Min(e.HorizontalChange, Width);
                Left += nChange;
                Width -= nChange;
            }
            else if (thumb.HorizontalAlignment == HorizontalAlignment.Right)
                Width = Math.Max(Width + e.HorizontalChange, 0);

            if (thumb.VerticalAlignment == VerticalAlignment.Top)
            {
                double nChange = Math.Min(e.VerticalChange, Height);
                Top += nChange;
                Height -= nChange;
            }
            else if (thumb.VerticalAlignment == VerticalAlignment.Bottom)
                Height = Math.Max(Height + e.VerticalChange, 0);
        }

        private void button_Information_Click(object sender, RoutedEventArgs e)
        {
            new AboutWindow() { Owner = this }.ShowDialog();
        }

        private void button_Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void button_Maximize_Click(object sender, RoutedEventArgs e)
        {
            AdjustWindowSize();
        }

        private void button_Close_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void AdjustWindowSize()
        {
            if (WindowState == WindowState.Maximized)
                WindowState = WindowState.Normal;
            else
                WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// The volume is forced to 0 before the direct tick call, so the tick always takes the
        /// turn-on branch and fades in from silence. At 10 per 0.1 s tick, that takes about a
        /// second.
        /// </summary>
        private void button_Play_Click(object sender, RoutedEventArgs e)
        {
            timer_VolOnOff.Stop();
            label_VolumeStatus.Content = "";
            m_MediaPlayer.settings.volume = 0;
            m_MediaPlayer.settings.mute = false;
            m_MediaPlayer.controls.play();
            timer_VolOnOff_Tick(null, null);
        }

        private void button_Pause_Click(object sender, RoutedEventArgs e)
        {
            timer_VolOnOff.Stop();
            label_VolumeStatus.Content = "";
            m_MediaPlayer.controls.pause();
        }

        private void button_Stop_Click(object sender, RoutedEventArgs e)
        {
            timer_VolOnOff.Stop();
            label_VolumeStatus.Content = "";
            m_MediaPlayer.controls.stop();
        }

        private void button_TapBeat_Click(object sender, RoutedEventArgs e)
        {
        }

        private void timer_Playing_Tick(object sender, EventArgs e)
        {
            // The position is clamped to the slider's range, because LoadSong sets Maximum from
            // the media duration.
            double nCurPos = m_MediaPlayer.controls.currentPosition;
            if (nCurPos < Slider_CurrentTime.Minimum)
                nCurPos = Slider_CurrentTime.Minimum;
            if (nCurPos > Slider_CurrentTime.Maximum)
                nCurPos = Slider_CurrentTime.Maximum;
            // While the thumb is dragged, the timer leaves Value alone so the thumb is not pulled
            // back under the mouse.
            if (!IsDragging)
                Slider_CurrentTime.Value = nCurPos;
        }

        private void MediaPlayerStateChange(int nNewState)
        {
            switch ((WMPPlayState)nNewState)
            {
                // Only end of media is handled; Stop clears the volume timer and status label.
                case WMPPlayState.wmppsMediaEnded:
                    button_Stop_Click(null, null);
                    break;
            }
        }

        /// <summary>
        /// WasPlaying records the state at drag start so that releasing the thumb resumes only a
        /// song that was playing.
        /// </summary>
        bool WasPlaying = false;
        private void Slider_CurrentTime_DragStarted(object sender, DragStartedEventArgs e)
        {
            IsDragging = true;
            WasPlaying = m_MediaPlayer.playState == WMPPlayState.wmppsPlaying;
            button_Pause_Click(null, null);
        }

        public bool IsDragging { get; protected set; }
        private void Slider_CurrentTime_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            IsDragging = false;
            // Seeking happens once, on release, not on every move of the thumb.
            m_MediaPlayer.controls.currentPosition = Slider_CurrentTime.Value;
            if (WasPlaying)
                button_Play_Click(null, null);
        }

        private void Slider_CurrentTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The values come from the slider, not the event args, which lets LoadSong call this
            // with nulls.
            double nElapsed = Slider_CurrentTime.Value;
            double nRemaining = Slider_CurrentTime.Maximum - nElapsed;
            label_ElapsedTime.Content = Seconds2String(nElapsed);
            label_RemainingTime.Content = "-" + Seconds2String(nRemaining);
        }

        private string Seconds2String(double nSecs)
        {
            // The fraction is dropped and the sign removed. For example, 125.7 becomes 125, the
            // loop subtracts 60 twice, and the result is "02:05". Minutes past 99 simply get more
            // digits.
            nSecs = Math.Abs((int)nSecs);
            int nMins = 0;
            while (nSecs >= 60.0)
            {
                nSecs -= 60.0;
                ++nMins;
            }
            return nMins.ToString("00") + ":" + nSecs.ToString("00");
        }

        private void slider_VolumeOn_MouseMove(object sender, MouseEventArgs e)
        {
            // Any mouse movement over the slider truncates both thumbs to whole seconds and writes
            // them to the registry, even when nothing was dragged.
            slider_VolumeOn.LowerValue = (int)slider_VolumeOn.LowerValue;
            slider_VolumeOn.UpperValue = (int)slider_VolumeOn.UpperValue;
            Registry.SetValue("HKEY_CURRENT_USER\\Software\\ElviRix\\Do I Got Da Beat", "Volume On Minimum", slider_VolumeOn.LowerValue.ToString("0"));
            Registry.SetValue("HKEY_CURRENT_USER\\Software\\ElviRix\\Do I Got Da Beat", "Volume On Maximum", slider_VolumeOn.UpperValue.ToString("0"));
        }

        private void slider_VolumeOff_MouseMove(object sender, MouseEventArgs e)
        {
            slider_VolumeOff.LowerValue = (int)slider_VolumeOff.LowerValue;
            slider_VolumeOff.UpperValue = (int)slider_VolumeOff.UpperValue;
            Registry.SetValue("HKEY_CURRENT_USER\\Software\\ElviRix\\Do I Got Da Beat", "Volume Off Minimum", slider_VolumeOff.LowerValue.ToString("0"));
            Registry.SetValue("HKEY_CURRENT_USER\\Software\\ElviRix\\Do I Got Da Beat", "Volume Off Maximum", slider_VolumeOff.UpperValue.ToString("0"));
        }

        private void timer_VolOnOff_Tick(object sender, EventArgs e)
        {
            // The timer is stopped so the new interval below starts counting from now.
            timer_VolOnOff.Stop();
            double nRand = 1.0;
            // The direction follows the current volume: any audible level counts as on.
            if (m_MediaPlayer.settings.volume > 0)
            {   // Volume on!  turn it off
                RampVolUp = false;
                // Times are picked in tenths of a second. For an off range of 2–5, Next(20, 51)
                // yields 20..50, which gives 2.0–5.0 s.
                nRand = m_Random.Next((int)slider_VolumeOff.LowerValue * 10, (int)slider_VolumeOff.UpperValue * 10 + 1) / 10.0;
                label_VolumeStatus.Content = "Sound off for " + nRand.ToString("0.0") + " seconds";
            }
            else
            {   // Volume off.  Turn it on
                RampVolUp = true;
                nRand = m_Random.Next((int)slider_VolumeOn.LowerValue * 10, (int)slider_VolumeOn.UpperValue * 10 + 1) / 10.0;
                // Early in the song, before the position reaches the lower on-time, the sound
                // stays on for the full upper value. For example, at position 3 s with range
                // 10–20, it stays on for 20 s.
                if (m_MediaPlayer.controls.currentPosition < slider_VolumeOn.LowerValue)
                    nRand = slider_VolumeOn.UpperValue;
                label_VolumeStatus.Content = "Sound on for " + nRand.ToString("0.0") + " seconds";
            }
            timer_VolOnOff.Interval = TimeSpan.FromSeconds(nRand);
            timer_VolOnOff.Start();
            // The ramp timer stops itself on reaching 0 or 100, so it is restarted at every
            // switch.
            timer_RampVol.Start();
        }

        /// <summary>
        /// RampVolUp is set by timer_VolOnOff_Tick and read by timer_RampVol_Tick to choose the
        /// fade direction.
        /// </summary>
        bool RampVolUp = false;
        private void timer_RampVol_Tick(object sender, EventArgs e)
        {
            if ((m_MediaPlayer.settings.volume == 100 && RampVolUp) || (m_MediaPlayer.settings.volume == 0 && !RampVolUp))
            {
                timer_RampVol.Stop();
                return;
            }

            int nVol = m_MediaPlayer.settings.volume;
            if (RampVolUp)
                nVol = nVol + 10;
            else
                nVol = nVol - 10;

            // Clamps to the player's 0–100 range; for example, 95 + 10 becomes 100.
            nVol = nVol > 100 ? 100 : nVol;
            nVol = nVol < 0 ? 0 : nVol;
            m_MediaPlayer.settings.volume = nVol;
        }

        private void listBox_Music_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadSong(listBox_Music.SelectedItem as string, false);
        }

        private void listBox_Music_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            LoadSong(listBox_Music.SelectedItem as string, true);
        }

        private void LoadSong(string strSongName, bool bAutoPlay)
        {
            // SelectedItem is null when the list is cleared or emptied.
            if (strSongName == null)
                return;

            // Song names are relative paths, possibly with subfolders, so joining them to the
            // folder rebuilds the full path.
            string strFullSongPath = textBox_Folder.Text + "\\" + strSongName;
            if (!File.Exists(strFullSongPath))
                return;

            Registry.SetValue("HKEY_CURRENT_USER\\Software\\ElviRix\\Do I Got Da Beat", "Current Song", strSongName);
            // A media object is created for the file so its duration can size the position slider
            // before the player's URL is set.
            IWMPMedia media = m_MediaPlayer.newMedia(strFullSongPath);
            Slider_CurrentTime.Minimum = 0;
            Slider_CurrentTime.Maximum = media.duration;
            Slider_CurrentTime.Value = 0;
            Slider_CurrentTime_ValueChanged(null, null);
            m_MediaPlayer.URL = strFullSongPath;
            m_MediaPlayer.controls.currentPosition = 0;
            // Setting URL can start playback by itself, so a load without autoplay calls Stop.
            if (bAutoPlay)
                button_Play_Click(null, null);
            else
                button_Stop_Click(null, null);
        }

        private void button_Folder_Click(object sender, RoutedEventArgs e)
        {
            var fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.Description = "Select the music folder";
            string folderPath = textBox_Folder.Text;
            if (Directory.Exists(folderPath))
                fbd.SelectedPath = folderPath;
            if (fbd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            
            // Assigning the text raises TextChanged, which saves the folder and rescans it.
            textBox_Folder.Text = fbd.SelectedPath;
        }

        private void textBox_Folder_TextChanged(object sender, TextChangedEventArgs e)
        {
            string strFolderPath = textBox_Folder.Text;
            // A partly typed path is ignored until it names an existing directory, so only valid
            // folders are saved and scanned.
            if (!Directory.Exists(strFolderPath))
                return;

            Registry.SetValue("HKEY_CURRENT_USER\\Software\\ElviRix\\Do I Got Da Beat", "Music Folder", strFolderPath);

            listBox_Music.Items.Clear();
            List<string> files = GetMp3Files(strFolderPath);
            foreach (string f in files)
            {
                // The prefix is removed with or without a trailing backslash. For folder
                // "D:\Tunes\" and file "D:\Tunes\Rock\a.mp3", the trimmed length 8 plus 1 leaves
                // "Rock\a.mp3".
                string shortFile = f.Substring(strFolderPath.TrimEnd('\\').Length + 1);
                listBox_Music.Items.Add(shortFile);
            }

            string strCurrentSong = Registry.GetValue("HKEY_CURRENT_USER\\Software\\ElviRix\\Do I Got Da Beat", "Current Song", "") as string ?? "";
            if (!File.Exists(textBox_Folder.Text + "\\" + strCurrentSong))
                return;

            // Selecting the item raises SelectionChanged, which loads the song without playing it.
            listBox_Music.SelectedItem = strCurrentSong;
            listBox_Music.ScrollIntoView(listBox_Music.SelectedItem);
        }

        private static List<string> GetMp3Files(string strFolderPath)
        {
            //the folder's MP3 files, then those of each subfolder in turn, skipping folders that the user may not read
            List<string> files = new List<string>();
            // Each recursive call has its own catch, so a denied subfolder loses only its own
            // files, and files already gathered here are kept.
            try
            {
                files.AddRange(Directory.GetFiles(strFolderPath, "*.mp3"));
                foreach (string strSubFolder in Directory.GetDirectories(strFolderPath))
                    files.AddRange(GetMp3Files(strSubFolder));
            }
            catch (UnauthorizedAccessException)
            {
            }
            return files;
        }
    }
}
