using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace Dalrodex.DocumentCapture.Dynamics.Nav.Tests
{
    public class FileTransferTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ddt-" + Guid.NewGuid().ToString("N"));

        public FileTransferTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string NewFile(string name, string text)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        private static string CopyFile(string name, string from, string to, string categoryCode)
        {
            return "<Command Name=\"" + name + "\"><fromFilename>" + from + "</fromFilename><toFilename>" + to + "</toFilename><categoryCode>" + categoryCode + "</categoryCode></Command>";
        }

        private static void Drop(Pane pane, params string[] files)
        {
            pane.Drop(new DataObject(DataFormats.FileDrop, files));
        }

        [Fact]
        public void DroppedFilesAreReportedWithTheCategoryCodeAndCleanedNamesMoved()
        {
            string plain = NewFile("plain.pdf", "plain");
            string special = NewFile("R&D 'x'.docx", "special");
            using (Pane pane = new Pane())
            {
                pane.Send(MessageTests.SetInfo, CopyFile("CopyFile", plain, Path.Combine(folder, "c.pdf"), "CAT1"));

                Drop(pane, plain, special);

                Assert.Equal(new[] { "CopyFileStarting", "CopyFileStarting", "FileCopyCompleted" }, pane.Commands());
                XElement first = pane.Events[0], second = pane.Events[1];
                Assert.Equal(new[] { plain, "plain", "pdf", "0", "2", "CAT1", "Copy" }, first.Elements().Skip(1).Select(e => e.Value));
                Assert.Equal(new[] { "RD x", "docx", "1", "2", "CAT1", "Move" }, second.Elements().Skip(2).Select(e => e.Value));
                Assert.Equal("special", File.ReadAllText((string)second.Element("FullFilename")));
                Assert.Equal(Path.GetFullPath(Path.GetTempPath()), Path.GetFullPath(Path.GetDirectoryName((string)second.Element("FullFilename")) + "/"));

                File.Delete((string)second.Element("FullFilename"));

                pane.Events.Clear();
                Drop(pane, plain);
                Assert.Equal("", (string)pane.Events[0].Element("CategoryCode"));
            }
        }

        [Fact]
        public void BrowseReportsTheChosenFilesAndClearsTheCategoryCode()
        {
            string chosen = NewFile("chosen.txt", "chosen");
            using (Pane pane = new Pane())
            {
                pane.Send(MessageTests.SetInfo, CopyFile("CopyFile", chosen, Path.Combine(folder, "c.txt"), "CAT2"));

                // Mono's file dialog opens in the folder it used last, and hangs on closing while
                // it makes thumbnails of the images there: it opens in the test's folder instead.
                typeof(Form).Assembly.GetType("System.Windows.Forms.MWFConfig").GetMethod("SetValue").Invoke(null, new object[] { "FileDialog", "LastFolder", folder });
                Pane.OnNextDialog(dialog =>
                {
                    // The second ComboBox of the dialog is the file name.
                    dialog.Controls.OfType<ComboBox>().Where(c => c.GetType() == typeof(ComboBox)).ElementAt(1).Text = chosen;
                    dialog.Controls.OfType<Button>().Single(b => b.Text == "Open").PerformClick();
                });
                Pane.Raise(pane.Browse, "OnClick", EventArgs.Empty);

                Assert.Equal(new[] { "CopyFileStarting", "FileCopyCompleted" }, pane.Commands());
                Assert.Equal(new[] { chosen, "chosen", "txt", "0", "1", "CAT2", "Copy" }, pane.Events[0].Elements().Skip(1).Select(e => e.Value));

                pane.Events.Clear();
                Pane.OnNextDialog(dialog => dialog.Controls.OfType<Button>().Single(b => b.Text == "Cancel").PerformClick());
                Pane.Raise(pane.Browse, "OnClick", EventArgs.Empty);
                Drop(pane, chosen);

                Assert.Equal(new[] { "FileCopyCompleted", "CopyFileStarting", "FileCopyCompleted" }, pane.Commands());
                Assert.Equal("", (string)pane.Events[1].Element("CategoryCode"));
            }
        }

        [Fact]
        public void CopyFileMakesTheFolderSkipsAnImmediateRepeatAndMoveFileRemovesOnlyACopiedSource()
        {
            string source = NewFile("source.txt", "source");
            string target = Path.Combine(folder, "new", "sub", "target.txt");
            using (Pane pane = new Pane())
            {
                pane.Send(CopyFile("CopyFile", source, target, "A"));
                Assert.Equal("source", File.ReadAllText(target));

                File.Delete(target);
                pane.Send(CopyFile("CopyFile", source, target, "B"));
                Assert.False(File.Exists(target));
                pane.Send(CopyFile("MoveFile", source, target, "B"));
                Assert.True(File.Exists(source));

                string moved = Path.Combine(folder, "moved.txt");
                pane.Send(CopyFile("MoveFile", source, moved, "C"));
                Assert.Equal("source", File.ReadAllText(moved));
                Assert.False(File.Exists(source));
            }
        }
    }
}
