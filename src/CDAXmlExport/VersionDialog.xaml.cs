/*
 * Shows the short application title and the executing assembly's version, and closes on OK.
 */
using System.Reflection;
using System.Windows;

namespace CDAXmlExport
{
    /// <summary>
    /// VersionDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class VersionDialog : Window
    {
        public VersionDialog()
        {
            InitializeComponent();
            this.textBlockTitle.Text = Properties.Resources.appTitleShort;
            // The version prints as four dot-separated numbers: major.minor.build.revision.
            this.textBlockVersion.Text = "バージョン " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
