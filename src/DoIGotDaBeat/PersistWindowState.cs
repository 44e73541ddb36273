/*
 * Saves a window's normal bounds and whether it was maximized under a registry key when the window
 * closes, and puts them back once its native window has been created. The constructor only hooks
 * the window's SourceInitialized and Closing events, so it must run before the window is shown, or
 * the saved place is never applied. The two handlers share nothing but the window and the key
 * path.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Microsoft.Win32;

namespace DoIGotDaBeat
{
    // Keeps a window's place, size and maximized state under a key of HKEY_CURRENT_USER
    public class PersistWindowState
    {
        private Window m_Window;
        private string m_strRegistryPath;

        public PersistWindowState(Window window, string strRegistryPath)
        {
            m_Window = window;
            m_strRegistryPath = strRegistryPath;
            m_Window.SourceInitialized += window_SourceInitialized;
            m_Window.Closing += window_Closing;
        }

        private void window_SourceInitialized(object sender, EventArgs e)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(m_strRegistryPath))
            {
                if (key == null)
                    return;

                m_Window.Left = (int)key.GetValue("Left");
                m_Window.Top = (int)key.GetValue("Top");
                m_Window.Width = (int)key.GetValue("Width");
                m_Window.Height = (int)key.GetValue("Height");
                if ((int)key.GetValue("Maximized") != 0)
                    m_Window.WindowState = WindowState.Maximized;
            }
        }

        private void window_Closing(object sender, CancelEventArgs e)
        {
            // RestoreBounds are the normal bounds, also of a maximized or minimized window
            Rect rectBounds = m_Window.RestoreBounds;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(m_strRegistryPath))
            {
                // The casts truncate WPF's device-independent doubles, so a Left of 100.7 is
                // stored as 100.
                key.SetValue("Left", (int)rectBounds.Left);
                key.SetValue("Top", (int)rectBounds.Top);
                key.SetValue("Width", (int)rectBounds.Width);
                key.SetValue("Height", (int)rectBounds.Height);
                // A minimized window is stored as 0 here, so it reopens in its normal state rather
                // than minimized.
                key.SetValue("Maximized", m_Window.WindowState == WindowState.Maximized ? 1 : 0);
            }
        }
    }
}
