using System.Reflection;
using System.Windows;

namespace DoIGotDaBeat
{
    public partial class AboutWindow : Window
    {
        // The OK button is the cancel button, which closes the dialog on a click, Enter or Esc
        public AboutWindow()
        {
            InitializeComponent();
            // Taken from the running assembly, so the text follows each build's version.
            label_Version.Content = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
