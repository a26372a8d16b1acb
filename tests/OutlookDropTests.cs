using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Dalrodex.DocumentCapture.Dynamics.Nav.Stubs;
using Xunit;

namespace Dalrodex.DocumentCapture.Dynamics.Nav.Tests
{
    public class OutlookDropTests
    {
        /// <summary>
        /// Drops the items on the drop label, and gives for each CopyFileStarting the name and the
        /// contents of its file while the event runs
        /// </summary>
        private static List<string> Drop(Pane pane, params KeyValuePair<string, byte[]>[] items)
        {
            List<string> seen = new List<string>();
            pane.AddIn.ControlAddInEvent += delegate
            {
                string file = (string)pane.Events.Last().Element("FullFilename");
                if (file != null) seen.Add(Path.GetFileName(file) + "=" + File.ReadAllText(file));
            };
            pane.Send(MessageTests.SetInfo);
            pane.Drop(new OutlookDragSource(items));
            return seen;
        }

        private static KeyValuePair<string, byte[]> Item(string name, string contents)
        {
            return new KeyValuePair<string, byte[]>(name, Encoding.UTF8.GetBytes(contents));
        }

        [Fact]
        public void EachItemIsWrittenReportedAndDeleted()
        {
            using (Pane pane = new Pane())
            {
                List<string> seen = Drop(pane, Item("Meeting notes.msg", "mail item"), Item("budget.xlsx", "attachment"));

                Assert.Equal(new[] { "Meeting notes.msg=mail item", "budget.xlsx=attachment" }, seen);
                Assert.Equal(new[] { "CopyFileStarting", "CopyFileStarting", "FileCopyCompleted" }, pane.Commands());
                Assert.Equal(new[] { "Meeting notes", "msg", "0", "2", "", "Copy" }, new[] { "Filename", "Extension", "FileIndex", "NumberOfFiles", "CategoryCode", "Action" }.Select(n => (string)pane.Events[0].Element(n)));
                Assert.False(File.Exists((string)pane.Events[1].Element("FullFilename")));
            }
        }

        [Fact]
        public void ANameWithXmlCharactersIsWrittenCleaned()
        {
            using (Pane pane = new Pane())
            {
                Assert.Equal(new[] { "RE QA draft v1 ok.msg=x" }, Drop(pane, Item("RE Q&A <draft> \"v1\" 'ok'.msg", "x")));
            }
        }
    }
}
