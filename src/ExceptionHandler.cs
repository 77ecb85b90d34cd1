/*
 * Shows an exception to the user in a modal error box, with a generic text when the exception or
 * its best message is null.
 */
using System;
using System.Windows;

namespace BrutalLegendModManager
{
    static class ExceptionHandler
    {
        public static void HandleException(Exception ex)
        {
            var message = ex != null ? ExceptionHelpers.BestMessage(ex) : null;
            if (message == null) { message = "Unknown error."; }
            MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
