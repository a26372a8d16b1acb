using System;
using System.Threading;
using System.Windows.Forms;
using Dalrodex.DocumentCapture.Dynamics.Nav;

namespace NavHost
{
    /// <summary>
    /// Plays the NAV client's part for the control add-in: shows its control on a form, prints each
    /// ControlAddInEvent as "index data" and sets Value to each line read from stdin.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Starts the host; it closes when its window is closed or stdin ends
        /// </summary>
        [STAThread]
        public static void Main()
        {
            DocDragAndDrop addIn = new DocDragAndDrop();
            addIn.ControlAddInEvent += (index, data) => Console.WriteLine(index + " " + data);

            Form form = new Form { Text = "NavHost", Width = 640, Height = 320 };
            form.Controls.Add(addIn.CreateControl());

            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string message = line;
                    form.Invoke((MethodInvoker)delegate
                    {
                        try
                        {
                            addIn.Value = message;
                        }
                        catch (Exception ex)
                        {
                            Console.Error.WriteLine(ex.Message);
                        }
                    });
                }
                form.BeginInvoke((MethodInvoker)form.Close);
            }) { IsBackground = true };
            form.Shown += delegate { reader.Start(); };

            Application.Run(form);
        }
    }
}
