/*
 * Collects a feedback kind, subject, description and an opt-in for technical details, checks them
 * against a 4096-byte payload limit and submits them through PayloadAirlockFeedbackService. Each
 * change handler builds a fresh FeedbackRequest through CurrentRequest and passes it to
 * UpdateValidation. UpdateValidation shows the measured size and the first failing rule. It
 * enables Send only when no rule fails and no send is running. Send_Click sets the shared
 * _isSending flag while it awaits the service. On success it closes with DialogResult true; on a
 * FeedbackSendException it shows the message and makes the form usable again.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Schleifchenturnier.Wpf.Services;
using Schleifchenturnier.Wpf.Localization;

namespace Schleifchenturnier.Wpf
{
    public partial class FeedbackWindow : Window
    {
        /// <summary>
        /// Upper bound for the size GetPayloadSize reports; a larger request turns the size label
        /// red and blocks sending.
        /// </summary>
        private const int MaxPayloadBytes = 4096;

        /// <summary>
        /// True while SendAsync is awaited; UpdateValidation reads it so that edits made during a
        /// send cannot re-enable the Send button.
        /// </summary>
        private bool _isSending;

        public FeedbackWindow()
        {
            InitializeComponent();
            // The change handlers skip work before the window is loaded, so this call sets the
            // initial state: an empty form shows its size and the missing-subject message, with
            // Send disabled.
            UpdateValidation();
            // Focus is deferred to Loaded because the text box cannot take keyboard focus before
            // the window is shown.
            Loaded += (_, _) => SubjectTextBox.Focus();
        }

        /// <summary>
        /// Combo index 1 gives FeatureRequest and 2 gives GeneralFeedback; 0, -1 (nothing selected)
        /// or any other index falls back to BugReport. An indeterminate (null) checkbox counts as
        /// no technical info, because only exactly true is accepted. Each read builds a new request
        /// from the current control contents.
        /// </summary>
        private FeedbackRequest CurrentRequest => new FeedbackRequest(
            TypeCombo.SelectedIndex switch
            {
                1 => FeedbackKind.FeatureRequest,
                2 => FeedbackKind.GeneralFeedback,
                _ => FeedbackKind.BugReport
            },
            SubjectTextBox.Text,
            DescriptionTextBox.Text,
            TechnicalInfoCheckBox.IsChecked == true);

        private void Checkbox_Changed(object sender, RoutedEventArgs e)
        {
            // Change events can fire while InitializeComponent applies initial values, before all
            // named controls are assigned; the IsLoaded guard skips those calls.
            if (IsLoaded)
            {
                UpdateValidation();
            }
        }

        private void TextInput_Changed(object sender, TextChangedEventArgs e)
        {
            if (IsLoaded)
            {
                UpdateValidation();
            }
        }

        private void Selection_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded)
            {
                UpdateValidation();
            }
        }

        /// <summary>
        /// Rules are checked in a fixed order (subject, description, size) and only the first
        /// failure is shown. For example, an empty subject with a 5000-byte payload shows only the
        /// subject message, although the size line still turns red.
        /// </summary>
        private void UpdateValidation()
        {
            FeedbackRequest request = CurrentRequest;
            int size = PayloadAirlockFeedbackService.GetPayloadSize(request);
            PayloadSizeText.Text = LocalizationService.Format("Payload: {0} / {1} Bytes", size, MaxPayloadBytes);
            PayloadSizeText.Foreground = size > MaxPayloadBytes
                ? Brushes.Firebrick
                : (Brush)FindResource("FeedbackMutedBrush");

            string? validationMessage = null;
            if (string.IsNullOrWhiteSpace(request.Subject))
            {
                validationMessage = LocalizationService.Translate("Bitte geben Sie einen Betreff ein.");
            }
            else if (string.IsNullOrWhiteSpace(request.Description))
            {
                validationMessage = LocalizationService.Translate("Bitte geben Sie eine Beschreibung ein.");
            }
            else if (size > MaxPayloadBytes)
            {
                validationMessage = LocalizationService.Format(
                    "Das Feedback ist mit {0} Bytes zu groß. Zulässig sind maximal {1} Bytes.",
                    size,
                    MaxPayloadBytes);
            }

            ValidationText.Text = validationMessage ?? string.Empty;
            ValidationText.Visibility = validationMessage is null ? Visibility.Collapsed : Visibility.Visible;
            // Even a valid form keeps Send disabled while a send is in flight.
            SendButton.IsEnabled = !_isSending && validationMessage is null;
        }

        private async void Send_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons are disabled before the await, so a second click or a Cancel cannot
            // interrupt a running send.
            _isSending = true;
            SendButton.IsEnabled = false;
            CancelButton.IsEnabled = false;
            SendStatusText.Text = LocalizationService.Translate("Das Feedback wird an Payload Airlock übertragen ...");

            // SendAsync reports every failure by throwing FeedbackSendException.
            string? errorMessage = null;
            try
            {
                await PayloadAirlockFeedbackService.SendAsync(CurrentRequest);
            }
            catch (FeedbackSendException exception)
            {
                errorMessage = exception.Message;
            }

            // A true result goes back to the ShowDialog caller, and the return skips the reset
            // below.
            if (errorMessage is null)
            {
                DialogResult = true;
                Close();
                return;
            }

            // The flag is cleared before UpdateValidation so that Send can be re-enabled if the
            // form is still valid; the error text stays visible until the next attempt.
            _isSending = false;
            CancelButton.IsEnabled = true;
            SendStatusText.Text = errorMessage;
            UpdateValidation();
        }

        /// <summary>
        /// Closes without setting DialogResult, so ShowDialog returns false.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
