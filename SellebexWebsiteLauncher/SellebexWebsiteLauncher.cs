/*
 * Opens a fixed web address with the system's default handler, and if launching throws, shows the
 * exception message in an error dialog instead.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

internal static class SellebexWebsiteLauncher
{
    [STAThread]
    private static void Main()
    {
        try
        {
            var startInfo = new ProcessStartInfo();
            startInfo.FileName = "https://store.example/";
            // Shell execution lets the OS pick the registered browser; without it the address
            // would be run as an executable and fail.
            startInfo.UseShellExecute = true;
            Process.Start(startInfo);
        }
        catch (Exception ex)
        {
            // The program shows no window, so this dialog is its only failure feedback.
            MessageBox.Show(
                "تعذر فتح موقع إنشاء الحساب:\n" + ex.Message,
                "Sample Co",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error
            );
        }
    }
}
