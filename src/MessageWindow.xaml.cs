/*
 * Shows a modal message box. Show builds the window through the private constructor, which
 * translates the title and message. It then picks the caption, icon glyph and brushes from the
 * message type, and the primary button text and No-button visibility from the button set.
 * DataContext is assigned to the window itself only after all of this, so bindings read the final
 * values. ShowDialog blocks until a button sets DialogResult or the window is closed. Result stays
 * None when no button was pressed, and ShowQuestion reports true only for Yes.
 */
using System.Windows;

namespace Schleifchenturnier.Wpf;

public enum AppMessageType
{
    Information,
    Warning,
    Error,
    Question
}

public enum AppMessageButtons
{
    Ok,
    YesNo
}

/// <summary>
/// None is the default and means the dialog was closed without an answer.
/// </summary>
public enum AppMessageResult
{
    None,
    Ok,
    Yes,
    No
}

public partial class MessageWindow : Window
{
    /// <summary>
    /// These defaults match the Information type and the OK button.
    /// </summary>
    public string IconText { get; private set; } = "i";

    public System.Windows.Media.Brush AccentBrush { get; private set; } =
        System.Windows.Media.Brushes.SteelBlue;

    public System.Windows.Media.Brush IconBackground { get; private set; } =
        System.Windows.Media.Brushes.AliceBlue;

    public string PrimaryButtonText { get; private set; } = "OK";

    public Visibility ShowNoButton { get; private set; } = Visibility.Collapsed;

    private MessageWindow(
        Window? owner,
        string title,
        string message,
        AppMessageType messageType,
        AppMessageButtons buttons)
    {
        InitializeComponent();

        Owner = owner;
        // Only the title and message are translated; the window caption set in ConfigureAppearance
        // is a fixed string.
        MessageTitle = Localization.LocalizationService.Translate(title);
        MessageText = Localization.LocalizationService.Translate(message);

        ConfigureAppearance(messageType);
        ConfigureButtons(buttons);

        DataContext = this;
    }

    public string MessageTitle { get; }

    public string MessageText { get; }

    public AppMessageResult Result { get; private set; }

    /// <summary>
    /// Each type sets the caption, glyph, accent brush and icon background. A value outside the
    /// enum matches no case and keeps the property defaults.
    /// </summary>
    private void ConfigureAppearance(AppMessageType messageType)
    {
        switch (messageType)
        {
            case AppMessageType.Information:
                Title = "Information";
                IconText = "i";
                AccentBrush =
                    new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(23, 74, 126));
                IconBackground =
                    new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(238, 246, 253));
                break;

            case AppMessageType.Warning:
                Title = "Warnung";
                IconText = "!";
                AccentBrush =
                    new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(190, 125, 0));
                IconBackground =
                    new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(255, 248, 224));
                break;

            case AppMessageType.Error:
                Title = "Fehler";
                IconText = "×";
                AccentBrush =
                    new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(174, 41, 41));
                IconBackground =
                    new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(255, 237, 237));
                break;

            case AppMessageType.Question:
                Title = "Frage";
                IconText = "?";
                AccentBrush =
                    new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(42, 112, 62));
                IconBackground =
                    new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(237, 248, 240));
                break;
        }
    }

    private void ConfigureButtons(AppMessageButtons buttons)
    {
        switch (buttons)
        {
            case AppMessageButtons.Ok:
                PrimaryButtonText = "OK";
                ShowNoButton = Visibility.Collapsed;
                break;

            case AppMessageButtons.YesNo:
                PrimaryButtonText = "Ja";
                ShowNoButton = Visibility.Visible;
                break;
        }
    }

    private void OkYesButton_Click(object sender, RoutedEventArgs e)
    {
        // Yes or Ok is chosen by comparing the button text with "Ja", so this string must match
        // the one set in ConfigureButtons.
        Result = PrimaryButtonText == "Ja"
            ? AppMessageResult.Yes
            : AppMessageResult.Ok;

        // Setting DialogResult closes the window opened by ShowDialog.
        DialogResult = true;
    }

    private void NoButton_Click(object sender, RoutedEventArgs e)
    {
        Result = AppMessageResult.No;
        // No also closes the dialog. Result still tells No apart from a close without an answer,
        // which leaves None.
        DialogResult = false;
    }

    public static AppMessageResult Show(
        Window? owner,
        string title,
        string message,
        AppMessageType messageType,
        AppMessageButtons buttons = AppMessageButtons.Ok)
    {
        var window = new MessageWindow(
            owner,
            title,
            message,
            messageType,
            buttons);

        window.ShowDialog();

        // Result is read after ShowDialog returns and is None if the window was closed some other
        // way.
        return window.Result;
    }

    /// <summary>
    /// These wrappers use the OK button and discard the result.
    /// </summary>
    public static void ShowInfo(Window? owner, string title, string message) =>
        Show(owner, title, message, AppMessageType.Information);

    public static void ShowWarning(Window? owner, string title, string message) =>
        Show(owner, title, message, AppMessageType.Warning);

    public static void ShowError(Window? owner, string title, string message) =>
        Show(owner, title, message, AppMessageType.Error);

    /// <summary>
    /// No and None both give false.
    /// </summary>
    public static bool ShowQuestion(Window? owner, string title, string message) =>
        Show(owner, title, message, AppMessageType.Question, AppMessageButtons.YesNo) == AppMessageResult.Yes;
}
