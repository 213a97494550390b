/*
 * Shows the help window modally over an owner window, starting at the given topic file.
 */
using System.Windows;

namespace Schleifchenturnier.Wpf
{
    public static class HelpNavigation
    {
        public static void ShowTopic(Window owner, string topicFileName)
        {
            new HelpWindow(topicFileName)
            {
                Owner = owner
            }.ShowDialog();
        }
    }
}
