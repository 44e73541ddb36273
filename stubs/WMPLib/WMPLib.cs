// Stand-in for Windows Media Player's COM library (WMPLib), which no package serves.
// It holds only what Do I Got Da Beat calls, and plays for real through NAudio:
// MP3 decoded by Windows' ACM codec, sound out through waveOut.
using System;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsUndefined,
        wmppsStopped,
        wmppsPaused,
        wmppsPlaying,
        /// <summary>
        /// These values run from 0 to 4, so PlayStateChange passes 4 for the end of a song, whereas
        /// the real WMPLib numbers wmppsMediaEnded 8 and has further states in between.
        /// </summary>
        wmppsMediaEnded
    }

    public interface IWMPMedia
    {
        double duration { get; }
    }

    public interface IWMPSettings
    {
        int volume { get; set; }
        bool mute { get; set; }
    }

    public interface IWMPControls
    {
        double currentPosition { get; set; }
        void play();
        void pause();
        void stop();
    }

    public class WindowsMediaPlayer : IWMPSettings, IWMPControls
    {
        private Mp3FileReaderBase m_Reader;
        private SampleChannel m_Channel;
        private WaveOutEvent m_WaveOut;
        private int m_nVolume;
        private bool m_bMute;

        // Raised on the thread that set the URL (NAudio posts the end of playing to its SynchronizationContext)
        public event Action<int> PlayStateChange;

        public WMPPlayState playState { get; private set; }

        public IWMPSettings settings
        {
            get { return this; }
        }

        public IWMPControls controls
        {
            get { return this; }
        }

        public string URL
        {
            // Loading a new song leaves it stopped until play() is called, unlike Windows Media
            // Player, whose autoStart setting is on by default and starts playing as soon as URL
            // is set.
            set
            {
                if (m_WaveOut != null)
                {
                    m_WaveOut.Dispose();
                    m_Reader.Dispose();
                }
                m_Reader = OpenMp3(value);
                m_Channel = new SampleChannel(m_Reader);
                m_WaveOut = new WaveOutEvent();
                m_WaveOut.PlaybackStopped += waveOut_PlaybackStopped;
                m_WaveOut.Init(m_Channel);
                UpdateVolume();
                ChangeState(WMPPlayState.wmppsStopped);
            }
        }

        public IWMPMedia newMedia(string strPath)
        {
            using (Mp3FileReaderBase reader = OpenMp3(strPath))
                return new Media { duration = reader.TotalTime.TotalSeconds };
        }

        public int volume
        {
            get { return m_nVolume; }
            set { m_nVolume = value; UpdateVolume(); }
        }

        public bool mute
        {
            get { return m_bMute; }
            set { m_bMute = value; UpdateVolume(); }
        }

        public double currentPosition
        {
            get { return m_Reader == null ? 0 : m_Reader.CurrentTime.TotalSeconds; }
            set
            {
                if (m_Reader != null)
                    m_Reader.CurrentTime = TimeSpan.FromSeconds(value);
            }
        }

        public void play()
        {
            if (m_WaveOut == null)
                return;
            m_WaveOut.Play();
            ChangeState(WMPPlayState.wmppsPlaying);
        }

        public void pause()
        {
            if (playState != WMPPlayState.wmppsPlaying)
                return;
            m_WaveOut.Pause();
            ChangeState(WMPPlayState.wmppsPaused);
        }

        public void stop()
        {
            if (m_WaveOut == null)
                return;
            ChangeState(WMPPlayState.wmppsStopped);
            m_WaveOut.Stop();
            m_Reader.CurrentTime = TimeSpan.Zero;
        }

        private void waveOut_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            // a stop that was asked for has already left the playing state: only the song's end is left
            if (sender == m_WaveOut && playState == WMPPlayState.wmppsPlaying)
                ChangeState(WMPPlayState.wmppsMediaEnded);
        }

        private void ChangeState(WMPPlayState newState)
        {
            playState = newState;
            PlayStateChange?.Invoke((int)newState);
        }

        private void UpdateVolume()
        {
            if (m_Channel != null)
                m_Channel.Volume = m_bMute ? 0 : m_nVolume / 100f;
        }

        private static Mp3FileReaderBase OpenMp3(string strPath)
        {
            return new Mp3FileReaderBase(strPath, mp3Format => new AcmMp3FrameDecompressor(mp3Format));
        }

        private class Media : IWMPMedia
        {
            public double duration { get; set; }
        }
    }
}
