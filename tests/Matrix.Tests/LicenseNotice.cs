using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Text;
using Matrix.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Matrix.Tests
{
    /// <summary>
    /// Waits for the evaluation notice and clicks its Continue button once it is enabled, as a
    /// user would. The notice is shown once per process, so tests pass it at their start.
    /// </summary>
    public static class LicenseNotice
    {
        private static readonly object sync = new object();
        private static bool passed;

        /// <summary>
        /// True once the helper has clicked Continue on a shown notice.
        /// </summary>
        public static bool Clicked { get; private set; }

        /// <summary>
        /// Goes through the notice before a test's own work: the first stream start of the
        /// process shows it.
        /// </summary>
        public static void Pass()
        {
            lock (sync)
            {
                if (passed)
                    return;
                new Thread(Click) { IsBackground = true }.Start();
                byte[] header = Encoding.UTF8.GetBytes(new Matrix.Xmpp.Client.Stream().StartTag());
                new XmppStreamParser().Write(header, 0, header.Length);
                passed = true;
            }
        }

        private static void Click()
        {
            DateTime until = DateTime.Now.AddSeconds(60);
            while (DateTime.Now < until)
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    Button next = form.Controls.OfType<Button>().OrderBy(b => b.TabIndex).FirstOrDefault();
                    if (next != null && next.Enabled)
                    {
                        Clicked = true;
                        form.BeginInvoke((Action)next.PerformClick);
                        return;
                    }
                }
                Thread.Sleep(200);
            }
        }
    }
}
