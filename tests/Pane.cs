using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalrodex.DocumentCapture.Dynamics.Nav.Tests
{
    /// <summary>
    /// DocDragAndDrop joined as NavHost joins it: its control shown on a form, its events kept
    /// </summary>
    public sealed class Pane : IDisposable
    {
        public readonly DocDragAndDrop AddIn = new DocDragAndDrop();
        public readonly List<XElement> Events = new List<XElement>();
        public readonly Form Form = new Form();

        public Pane()
        {
            AddIn.ControlAddInEvent += (index, data) =>
            {
                Assert.Equal(1, index);
                Events.Add(data.StartsWith("<") ? XElement.Parse(data) : new XElement("version", data));
            };
            Form.Controls.Add(AddIn.CreateControl());
            Form.Show();
        }

        public DocumentList List { get { return All<DocumentList>().Single(); } }
        public Label DropCaption { get { return All<Label>().Single(l => !(l is LinkLabel)); } }
        public LinkLabel Browse { get { return All<LinkLabel>().First(); } }
        public LinkLabel NewFile { get { return All<LinkLabel>().Last(); } }

        /// <summary>
        /// Sends the commands as one message
        /// </summary>
        public void Send(params string[] commands)
        {
            AddIn.Value = "<Commands>" + string.Concat(commands) + "</Commands>";
        }

        /// <summary>
        /// Drags the data onto the drop label and drops it there
        /// </summary>
        public void Drop(IDataObject data)
        {
            DragEventArgs e = new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
            Raise(DropCaption, "OnDragEnter", e);
            Assert.Equal(DragDropEffects.All, e.Effect);
            Raise(DropCaption, "OnDragDrop", e);
        }

        /// <summary>
        /// The commands of the events, in order
        /// </summary>
        public string[] Commands()
        {
            return Events.Select(e => (string)e.Element("Command") ?? e.Name.LocalName).ToArray();
        }

        public IEnumerable<T> All<T>()
        {
            return All(Form).OfType<T>();
        }

        private static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child)) yield return grandChild;
            }
        }

        /// <summary>
        /// Calls a protected On... method of a control, as a user's action does
        /// </summary>
        public static void Raise(Control control, string method, EventArgs e)
        {
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        /// <summary>
        /// A private field of an object, for the menus that the control keeps to itself
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// Runs action on a timer of this thread, for the dialog or message box that the next call blocks in
        /// </summary>
        public static void OnNextDialog(Action<Form> action)
        {
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (dialog == null) return;
                timer.Dispose();
                action(dialog);
            };
            timer.Start();
        }

        public void Dispose()
        {
            Form.Dispose();
        }
    }
}
