/*
 * Shows a modal Windows Forms error box with a single OK button, returning once the user closes
 * it.
 */
using System.Windows.Forms;

namespace UrlSchemaLauncher
{
    public static class MessageBox
    {
        public static void ShowError(string title, string message)
        {
            System.Windows.Forms.MessageBox.Show(message, title,
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
