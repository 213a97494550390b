using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Windows;
using System.Reflection;
using Schleifchenturnier.Wpf.Localization;

namespace Schleifchenturnier.Wpf
{
    public partial class InfoWindow : Window
    {
        private const string DonationUrl = "https://www.paypal.com/donate/?hosted_button_id=YOUR_BUTTON_ID";

        public InfoWindow()
        {
            InitializeComponent();
            DataContext = this;
        }

        public string VersionText
        {
            get
            {
                var version = Assembly.GetExecutingAssembly().GetName().Version;
                if (version == null)
                {
                    return LocalizationService.Translate("Version unbekannt");
                }

                return LocalizationService.Format("Version {0}", $"{version.Major}.{version.Minor}.{version.Build}");
            }
        }

        public string ApplicationName => "Schleifchenturnier";

        /// <summary>
        /// The year comes from the local clock on each read.
        /// </summary>
        public string CopyrightText => $"© {System.DateTime.Now.Year} Beispielentwicklung GmbH";

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            HelpNavigation.ShowTopic(this, "Willkommen.md");
        }

        private void FeedbackButton_Click(object sender, RoutedEventArgs e)
        {
            // Owner keeps the feedback dialog centered over and above this window; its
            // DialogResult is not used here.
            var window = new FeedbackWindow
            {
                Owner = this
            };

            window.ShowDialog();
        }

        private void DonateButton_Click(object sender, RoutedEventArgs e)
        {
            // A blank value, one starting with "HIER_" or one still holding the shipped
            // "YOUR_BUTTON_ID" placeholder counts as not configured, and an info message appears
            // instead of a browser.
            if (string.IsNullOrWhiteSpace(DonationUrl) ||
                DonationUrl.StartsWith("HIER_", System.StringComparison.OrdinalIgnoreCase) ||
                DonationUrl.Contains("YOUR_BUTTON_ID", System.StringComparison.OrdinalIgnoreCase))
            {
                MessageWindow.ShowInfo(
                    this,
                    LocalizationService.Translate("Unterstützung"),
                    LocalizationService.Translate("Der PayPal-Link wurde noch nicht konfiguriert."));

                return;
            }

            OpenExternalLink(DonationUrl);
        }

        private static void OpenExternalLink(string target)
        {
            // UseShellExecute lets the operating system open the target with its default handler,
            // for example a URL in the default browser; on .NET Core it defaults to false.
            Process.Start(new ProcessStartInfo
            {
                FileName = target,
                UseShellExecute = true
            });
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog without setting DialogResult.
            Close();
        }
    }
}
