/*
 * Shows a standard message box that closes itself after a timeout. Each Show overload calls Setup
 * to build a hidden owner form and start a Windows Forms timer, then passes that form as owner to
 * MessageBox.Show, which blocks until the box closes. The box's modal loop keeps pumping messages,
 * so the tick runs on the UI thread and disposes the owner, which takes the owned box down with
 * it. HandleResult then reports that case as DialogResult.None. Both objects sit in static fields
 * that every call replaces.
 */
using System.Windows.Forms;

public class AutoCloseMessageBox
{
    /// <summary>
    /// The owner form is never shown; it exists only so that disposing it closes the box.
    /// </summary>
    static Form containerForm = null;
    static System.Windows.Forms.Timer autoCloseTimer = null;

    /// <summary>
    /// uTimeout is in milliseconds; 3000 closes the box about three seconds after it appears if
    /// nobody answers.
    /// </summary>
    public static System.Windows.Forms.DialogResult Show(string text, int uTimeout)
    {
        AutoCloseMessageBox.Setup(uTimeout);
        return AutoCloseMessageBox.HandleResult(
            MessageBox.Show(AutoCloseMessageBox.containerForm, text));
    }

    public static System.Windows.Forms.DialogResult Show(string text, string caption, int uTimeout)
    {
        AutoCloseMessageBox.Setup(uTimeout);
        return AutoCloseMessageBox.HandleResult(
            MessageBox.Show(AutoCloseMessageBox.containerForm, text, caption));
    }

    public static System.Windows.Forms.DialogResult Show(string text, string caption,
        System.Windows.Forms.MessageBoxButtons buttons, int uTimeout)
    {
        AutoCloseMessageBox.Setup(uTimeout);
        return AutoCloseMessageBox.HandleResult(
            MessageBox.Show(AutoCloseMessageBox.containerForm, text, caption, buttons));
    }

    public static System.Windows.Forms.DialogResult Show(string text, string caption,
        System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon, int uTimeout)
    {
        AutoCloseMessageBox.Setup(uTimeout);
        return AutoCloseMessageBox.HandleResult(
            MessageBox.Show(AutoCloseMessageBox.containerForm, text, caption, buttons, icon));
    }

    public static System.Windows.Forms.DialogResult Show(string text, string caption,
        System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon,
        System.Windows.Forms.MessageBoxDefaultButton defButton, int uTimeout)
    {
        AutoCloseMessageBox.Setup(uTimeout);
        return AutoCloseMessageBox.HandleResult(
            MessageBox.Show(AutoCloseMessageBox.containerForm, text, caption, buttons, icon, defButton));
    }

    public static System.Windows.Forms.DialogResult Show(string text, string caption,
        System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon,
        System.Windows.Forms.MessageBoxDefaultButton defButton, System.Windows.Forms.MessageBoxOptions options, int uTimeout)
    {
        AutoCloseMessageBox.Setup(uTimeout);
        return AutoCloseMessageBox.HandleResult(
            MessageBox.Show(AutoCloseMessageBox.containerForm, text, caption, buttons, icon, defButton, options));
    }

    private static void Setup(int timeout)
    {
        // Fresh objects on each call mean each timer gets exactly one Tick handler.
        AutoCloseMessageBox.containerForm = new Form();
        AutoCloseMessageBox.autoCloseTimer = new System.Windows.Forms.Timer();

        // Timer rejects an interval below 1, so a uTimeout of 0 or less throws here before any box
        // appears.
        AutoCloseMessageBox.autoCloseTimer.Interval = timeout;
        AutoCloseMessageBox.autoCloseTimer.Enabled = true;
        AutoCloseMessageBox.autoCloseTimer.Tick += AutoCloseMessageBox.autoCloseTimer_Tick;
    }

    public static System.Windows.Forms.DialogResult HandleResult(System.Windows.Forms.DialogResult res)
    {
        // A disposed owner means the tick ran, so the user gave no answer, whatever
        // MessageBox.Show returned.
        if (AutoCloseMessageBox.containerForm.IsDisposed)
        {
            res = System.Windows.Forms.DialogResult.None;
        }
        // The box is closed, so its timer stops here and cannot tick against the next box's form.
        AutoCloseMessageBox.autoCloseTimer.Dispose();
        return res;
    }

    private static void autoCloseTimer_Tick(object sender, System.EventArgs e)
    {
        // Stopping first keeps the timer from ticking again against the form it is about to
        // dispose.
        AutoCloseMessageBox.autoCloseTimer.Enabled = false;
        AutoCloseMessageBox.containerForm.Dispose();
    }
}
