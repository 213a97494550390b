/*
 * Describes one selectable UI language by culture name, native display name and text direction.
 */
namespace Schleifchenturnier.Wpf.Localization;

public sealed record LanguageInfo(string CultureName, string NativeName, bool IsRightToLeft = false);
