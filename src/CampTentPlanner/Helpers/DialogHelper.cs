using System.Windows;

namespace CampTentPlanner.Helpers
{
    // Centralises MessageBox calls so dialogs are parented to the given owner window.
    public static class DialogHelper
    {
        public static MessageBoxResult Show(
            Window owner,
            string message,
            string caption,
            MessageBoxButton button,
            MessageBoxImage image)
        {
            // Passing the owner keeps the box in front of that window and modal to it.
            return MessageBox.Show(owner, message, caption, button, image);
        }
    }
}
