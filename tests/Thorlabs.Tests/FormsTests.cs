/*
 * Checks two Windows Forms helpers: FormManager.ShowDialog must return the result a modal form
 * closes with, and InvokeToUI must run a call from a worker thread on the form's UI thread.
 */
using System.Windows.Forms;
using Thorlabs.MotionControl.Tools.Common;
using Xunit;

namespace Thorlabs.Tests;

// Windows Forms under Mono: run with xvfb-run -a dotnet test
public class FormsTests
{
    [Fact]
    public void FormManager_ShowDialog_GivesBackTheResultTheFormClosesWith()
    {
        using var form = new Form();
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        // The tick runs inside the dialog's message loop; setting DialogResult closes the modal
        // form, and stopping the timer first keeps it from firing again.
        timer.Tick += (s, e) => { timer.Stop(); form.DialogResult = DialogResult.Retry; };
        timer.Start();
        Assert.Equal(DialogResult.Retry, FormManager.ShowDialog(form));
    }

    [Fact]
    public void InvokeToUI_FromAWorkerThread_RunsOnTheUIThread()
    {
        using var form = new Form();
        int worker = 0, ranOn = 0;
        form.Shown += (s, e) => Task.Run(() =>
        {
            worker = Thread.CurrentThread.ManagedThreadId;
            form.InvokeToUI(() => ranOn = Thread.CurrentThread.ManagedThreadId);
            form.BeginInvoke((Action)form.Close);
        });
        // Application.Run makes this test thread the UI thread, so ranOn must equal its id once
        // the form closes.
        Application.Run(form);
        Assert.Equal(Thread.CurrentThread.ManagedThreadId, ranOn);
        Assert.NotEqual(worker, ranOn);
    }
}
