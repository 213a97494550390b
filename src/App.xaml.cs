using System.Windows;
using Schleifchenturnier.Wpf.Localization;

namespace Schleifchenturnier.Wpf;

/// <summary>
/// Startet das Programm und richtet vor dem Hauptfenster die Sprache ein.
/// </summary>
public partial class App : Application
{
    private void Application_Startup(object sender, StartupEventArgs e)
    {
        LocalizationService.Initialize();
    }
}
