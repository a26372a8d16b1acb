using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Dalrodex.DocumentCapture.Dynamics.Nav.Tests
{
    public class DocumentListTests
    {
        public const string Setup = "<Command Name=\"SetDocListSetup\"><actions><action><code>OPEN</code><text>Open</text><image>dropfiles</image></action><action><code>[SEPARATOR]</code></action><action><code>DELETE</code><text>Delete</text></action></actions>"
            + "<columns><column><code>name</code><text>Name</text><width>0</width></column><column><code>date</code><text>Date</text><width>80</width></column></columns></Command>";

        public const string Content = "<Command Name=\"SetDocListContent\"><documents><document><_isgroup>true</_isgroup><_group>G1</_group><name>Invoices</name></document>"
            + "<document><_no>D001</_no><_filetype>pdf</_filetype><_group>G1</_group><name>invoice.pdf</name><date>2026-12-01</date></document>"
            + "<document><_no>D002</_no><_filetype>txt</_filetype><_group>G1</_group><name>notes.txt</name></document></documents></Command>";

        private static Pane Loaded()
        {
            Pane pane = new Pane();
            pane.Send(Setup);
            pane.Send(Content);
            return pane;
        }

        private static ContextMenuStrip Menu(Pane pane)
        {
            return Pane.Field<ContextMenuStrip>(pane.List, "contextMenuStrip");
        }

        [Fact]
        public void SetDocListSetupBuildsColumnsAndActionMenu()
        {
            using (Pane pane = Loaded())
            {
                Assert.Equal(new[] { "Name", "Date" }, pane.List.Columns.Cast<ColumnHeader>().Select(c => c.Text));
                Assert.Equal(80, pane.List.Columns[1].Width);
                Assert.Equal(pane.List.Width - 80, pane.List.Columns[0].Width);

                ToolStripItemCollection items = Menu(pane).Items;
                Assert.Equal("Open", items[0].Text);
                Assert.NotNull(items[0].Image);
                Assert.IsType<ToolStripSeparator>(items[1]);
                Assert.Equal("Delete", items[2].Text);
                Assert.Null(items[2].Image);
            }
        }

        [Fact]
        public void SetDocListContentFillsGroupsWithIconsPerFileType()
        {
            using (Pane pane = Loaded())
            {
                ListViewItem item = pane.List.Items["D001"];
                Assert.Equal(2, pane.List.Items.Count);
                Assert.Equal("Invoices", item.Group.Header);
                Assert.Same(item.Group, pane.List.Items["D002"].Group);
                Assert.Equal(new[] { "invoice.pdf", "2026-12-01" }, item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
                Assert.Equal("pdf", item.ImageKey);
                Assert.True(pane.List.SmallImageList.Images.ContainsKey("pdf"));
                Assert.True(pane.List.SmallImageList.Images.ContainsKey("txt"));
            }
        }

        [Fact]
        public void IdenticalSetupAndContentKeepTheListAndAChangedSetupReloadsIt()
        {
            using (Pane pane = Loaded())
            {
                ListViewItem item = pane.List.Items["D001"];

                pane.Send(Setup, Content, "<Command Name=\"GetVersion\"/>");

                Assert.Same(item, pane.List.Items["D001"]);

                pane.Send(Setup.Replace("<width>80</width>", "<width>90</width>"), Content);
                Assert.Equal(2, pane.List.Items.Count);
            }
        }

        [Fact]
        public void DoubleClickSendsTheDocumentNo()
        {
            using (Pane pane = Loaded())
            {
                pane.List.Items["D002"].Selected = true;
                Pane.Raise(pane.List, "OnDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0));

                Assert.Equal(new[] { "DoubleClick" }, pane.Commands());
                Assert.Equal("D002", (string)pane.Events[0].Element("DocumentNo"));
            }
        }

        [Fact]
        public void RightClickOrAppsKeyOpensTheMenuAndAnActionSendsItsCode()
        {
            using (Pane pane = Loaded())
            {
                ListViewItem item = pane.List.Items["D001"];
                Pane.Raise(pane.List, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 5, item.Bounds.Top + 2, 0));
                Pane.Raise(pane.List, "OnMouseClick", new MouseEventArgs(MouseButtons.Right, 1, 5, item.Bounds.Top + 2, 0));
                Assert.True(Menu(pane).Visible);
                Menu(pane).Close();

                Pane.Raise(pane.List, "OnPreviewKeyDown", new PreviewKeyDownEventArgs(Keys.Apps));
                Assert.True(Menu(pane).Visible);
                Menu(pane).Items[0].PerformClick();

                Assert.Equal(new[] { "ContextActionClicked" }, pane.Commands());
                Assert.Equal("OPEN", (string)pane.Events[0].Element("Name"));
                Assert.Equal("D001", (string)pane.Events[0].Element("DocumentNo"));
            }
        }

        [Fact]
        public void MenuSwitchesBetweenListAndDetailsView()
        {
            using (Pane pane = Loaded())
            {
                ToolStripItemCollection items = Menu(pane).Items;
                Assert.Equal(new[] { "List", "Details" }, items.Cast<ToolStripItem>().Skip(3).Select(i => i.Text));

                items[3].PerformClick();
                Assert.Equal(View.List, pane.List.View);
                items[4].PerformClick();
                Assert.Equal(View.Details, pane.List.View);
            }
        }
    }
}
