using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Schleifchenturnier.Wpf.Updates;

/// <summary>
/// Starts a downloaded and checked update.
/// </summary>
public static class UpdateInstaller
{
    /// <summary>
    /// Starts the checked file through the shell. A declined elevation prompt surfaces as a
    /// Win32Exception and is reported as a cancellation.
    /// </summary>
    public static void StartPreparedUpdate(PreparedUpdate preparedUpdate)
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = preparedUpdate.FilePath,
                UseShellExecute = true
            });
        }
        catch (Win32Exception exception)
        {
            throw new OperationCanceledException(
                "Die Installation des Updates wurde nicht gestartet.",
                exception);
        }
    }
}
