using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Dalrodex.DocumentCapture.Dynamics.Nav.Tests
{
    /// <summary>
    /// File types written into HKEY_CLASSES_ROOT under extensions of the test's own, opened by
    /// /bin/cp, which copies the file to "opened" in the test's folder
    /// </summary>
    public class ShellNewTests : IDisposable
    {
        private readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ddt-" + Guid.NewGuid().ToString("N"));

        public ShellNewTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            foreach (string key in Registry.ClassesRoot.GetSubKeyNames().Where(k => k.Contains(id)))
            {
                Registry.ClassesRoot.DeleteSubKeyTree(key);
            }
            Directory.Delete(folder, true);
        }

        private string Opened
        {
            get { return Path.Combine(folder, "opened"); }
        }

        /// <summary>
        /// Registers the type "ddt{name}{id}" and sets a value of its ShellNew key, under the extension
        /// or under its ProgId; returns the extension
        /// </summary>
        private string Register(string name, bool underProgId, string valueName, object value)
        {
            string extension = "ddt" + name + id, progId = "Ddt" + name + id + ".Document";
            using (RegistryKey extensionKey = Registry.ClassesRoot.CreateSubKey("." + extension))
            using (RegistryKey progIdKey = Registry.ClassesRoot.CreateSubKey(progId))
            using (RegistryKey command = progIdKey.CreateSubKey("shell\\open\\command"))
            using (RegistryKey shellNew = extensionKey.CreateSubKey(underProgId ? progId + "\\ShellNew" : "ShellNew"))
            {
                extensionKey.SetValue("", progId);
                progIdKey.SetValue("", "Test " + name);
                command.SetValue("", "/bin/cp \"%1\" \"" + Opened + "\"");
                shellNew.SetValue(valueName, value);
            }
            return extension;
        }

        private static string CreateNew(string type, string filename, string documentNo)
        {
            return "<Command Name=\"CreateNew\"><type>" + type + "</type><filename>" + filename + "</filename><documentNo>" + documentNo + "</documentNo><waitForExit>1</waitForExit></Command>";
        }

        [Fact]
        public void NewFileMenuListsTheShellNewTypesAndSendsTheChosenOne()
        {
            string extension = Register("menu", false, "NullFile", "");
            using (Pane pane = new Pane())
            {
                pane.Send(MessageTests.SetInfo);
                Pane.Raise(pane.NewFile, "OnClick", EventArgs.Empty);
                ContextMenuStrip menu = Pane.Field<ContextMenuStrip>(pane.AddIn, "newMenuStrip");
                Assert.True(menu.Visible);

                menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Test menu").PerformClick();

                Assert.Equal(new[] { "NewFile" }, pane.Commands());
                Assert.Equal(extension, (string)pane.Events[0].Element("Type"));
                Assert.Equal("Test menu", (string)pane.Events[0].Element("Description"));
            }
        }

        [Fact]
        public void CreateNewMakesTheFileOpensItAndSendsFileClosedOnce()
        {
            string extension = Register("data", false, "Data", new byte[] { 1, 2, 3 });
            string filename = Path.Combine(folder, "doc");
            using (Pane pane = new Pane())
            {
                pane.Send(CreateNew(extension, filename, "D100"));

                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(filename + "." + extension));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Opened));
                Assert.Equal(new[] { "FileClosed" }, pane.Commands());
                Assert.Equal("D100", (string)pane.Events[0].Element("DocumentNo"));

                File.Delete(filename + "." + extension);
                pane.Send(CreateNew(extension, filename, "D101"));
                Assert.False(File.Exists(filename + "." + extension));
                Assert.Single(pane.Events);
            }
        }

        [Fact]
        public void NullFileAndFileNameUnderTheProgIdGiveAnEmptyFileAndATemplateCopy()
        {
            string template = Path.Combine(folder, "template.txt");
            File.WriteAllText(template, "template");
            string empty = Register("null", false, "NullFile", "");
            string copied = Register("template", true, "FileName", template);
            using (Pane pane = new Pane())
            {
                pane.Send(CreateNew(empty, Path.Combine(folder, "a"), "D1"), CreateNew(copied, Path.Combine(folder, "b"), "D2"));

                Assert.Equal(0, new FileInfo(Path.Combine(folder, "a." + empty)).Length);
                Assert.Equal("template", File.ReadAllText(Path.Combine(folder, "b." + copied)));
                Assert.Equal(new[] { "FileClosed", "FileClosed" }, pane.Commands());
            }
        }

        [Fact]
        public void OpenFileStartsTheRegisteredProgramAndSendsFileClosed()
        {
            string extension = Register("open", false, "NullFile", "");
            string file = Path.Combine(folder, "report." + extension);
            File.WriteAllText(file, "report");
            using (Pane pane = new Pane())
            {
                pane.Send("<Command Name=\"OpenFile\"><filename>" + file + "</filename><documentNo>D7</documentNo><waitForExit>true</waitForExit></Command>");

                Assert.Equal("report", File.ReadAllText(Opened));
                Assert.Equal(new[] { "FileClosed" }, pane.Commands());
                Assert.Equal("D7", (string)pane.Events[0].Element("DocumentNo"));
            }
        }

        [Fact]
        public void OpenFileOfAnUnregisteredTypeShowsAMessageAndSendsNothing()
        {
            string file = Path.Combine(folder, "unknown.ddtnone" + id);
            File.WriteAllText(file, "x");
            bool shown = false;
            using (Pane pane = new Pane())
            {
                Pane.OnNextDialog(dialog =>
                {
                    shown = true;
                    dialog.Close();
                });
                pane.Send("<Command Name=\"OpenFile\"><filename>" + file + "</filename><waitForExit>true</waitForExit></Command>");

                Assert.True(shown);
                Assert.Empty(pane.Events);
            }
        }
    }
}
