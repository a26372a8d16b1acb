using System.Linq;
using Xunit;

namespace Dalrodex.DocumentCapture.Dynamics.Nav.Tests
{
    public class MessageTests
    {
        public const string SetInfo = "<Command Name=\"SetInfo\"><dropFilesCaption>Drop files here</dropFilesCaption><browseCaption>Browse</browseCaption><newFileCaption>New</newFileCaption></Command>";

        [Fact]
        public void SetInfoShowsCaptionsAndImageAndEnablesDropping()
        {
            using (Pane pane = new Pane())
            {
                Assert.False(pane.DropCaption.AllowDrop);

                pane.Send(SetInfo);

                Assert.True(pane.DropCaption.AllowDrop);
                Assert.NotNull(pane.DropCaption.Image);
                Assert.Equal("Drop files here", pane.DropCaption.Text.Trim());
                Assert.Equal("Browse", pane.Browse.Text);
                Assert.Equal("New", pane.NewFile.Text);
            }
        }

        [Fact]
        public void GetVersionAnswersTheAssemblyVersionOnceForARepeatedMessage()
        {
            using (Pane pane = new Pane())
            {
                pane.Send("<Command Name=\"GetVersion\"/>");
                pane.Send("<Command Name=\"GetVersion\"/>");

                Assert.Equal(new[] { typeof(DocDragAndDrop).Assembly.GetName().Version.ToString() }, pane.Events.Select(e => e.Value));
            }
        }

        [Fact]
        public void CommandsOfOneMessageRunInOrderAndUnknownNamesAreIgnored()
        {
            using (Pane pane = new Pane())
            {
                pane.Send(DocumentListTests.Setup, "<Command Name=\"Unknown\"><x>1</x></Command>", DocumentListTests.Content, "<Command Name=\"GetVersion\"/>");

                Assert.Equal("invoice.pdf", pane.List.Items["D001"].Text);
                Assert.Equal(new[] { "version" }, pane.Commands());
            }
        }
    }
}
