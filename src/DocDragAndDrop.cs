using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using Dalrodex.DocumentCapture.Dynamics.Nav.ShellNew;
using System.IO;

namespace Dalrodex.DocumentCapture.Dynamics.Nav
{
    /// <summary>
    /// Panel for dropping, browsing and creating documents on the host page. Every user action is
    /// reported through ControlAddInEvent with index 1, and host commands arrive through Value and
    /// are run by ProcessNAVMessage.
    /// </summary>
    public class DocDragAndDrop
    {
        /// <summary>
        /// The DocumentList UserControl
        /// </summary>
        private DocumentList dl;

        /// <summary>
        /// The Label on top with drop files caption
        /// </summary>
        private Label dropCaption;

        /// <summary>
        /// The Helper class for handling file extensions and icons
        /// </summary>
        private Helper shellNew;

        /// <summary>
        /// The LinkLabel 'Browse'
        /// </summary>
        private LinkLabel browse;

        /// <summary>
        /// The LinkLabel 'New File'
        /// </summary>
        private LinkLabel newFile;

        /// <summary>
        /// The Menustrip shown when clicking 'New File'
        /// </summary>
        private ContextMenuStrip newMenuStrip;

        /// <summary>
        /// The Current CategoryCode for the document the drag-operation has been issued on
        /// </summary>
        private string currCategoryCode = string.Empty;

        /// <summary>
        /// The Panel containing the LinkLabels
        /// </summary>
        private Panel rightPanel;

        /// <summary>
        ///  Stack of Filenames that has been made new 
        /// </summary>
        private static List<string> filesCreated = new List<string>();

        /// <summary>
        /// The current value of the control.
        /// </summary>
        private string currentValue = string.Empty;

        /// <summary>
        /// Flag to indicate, if the drag-operation is from Outlook
        /// </summary>
        private bool isOutlookDrag = false;

        /// <summary>
        /// The Eventhandler called on eventtriggering for NAV - AddInEvent
        /// </summary>
        /// <param name="index">If more than 1 AddInControl is used on a page, this index is used to index which control triggered the event</param>
        /// <param name="data">The XML data send to NAV</param>
        public delegate void NAVControlAddInEventHandler(int index, string data);

        /// <summary>
        /// The event triggered on each occuring event in the control in order to send data to NAV
        /// </summary>
        public event NAVControlAddInEventHandler ControlAddInEvent;

        /// <summary>
        /// The hardcoded height of the pane
        /// </summary>
        public int Height = 220;

        /// <summary>
        /// A list of commands processed in Value.
        /// </summary>
        private List<string> prevCommands = new List<string>();

        /// <summary>
        /// Value of the previous CopyFile operation's source file
        /// </summary>
        private string prevFromFilename = string.Empty;

        /// <summary>
        /// Value of the previous CopyFile operation's destination file
        /// </summary>
        private string prevToFilename = string.Empty;

        /// <summary>
        /// The Value of the Control. This is a XElement command from NAV
        /// </summary>
        public string Value
        {
            get
            {
                return currentValue;
            }
            set
            {
                if ((value != null) &&
                    (!string.IsNullOrEmpty(value)) &&
                    (value != currentValue))
                {   // Check for previous commands to avoid infinite loop between .Net and NAV
                    // A command string is processed at most once for the life of the control. A
                    // repeat is dropped even if other commands came in between, and prevCommands
                    // is never trimmed.
                    if (prevCommands.Contains(value)) return; 
                    prevCommands.Add(value);

                    // Set the current value
                    currentValue = value;

                    // Process the message
                    ProcessNAVMessage();
                }
            }
        }

        #region Create Control
        /// <summary>
        /// Creates the DragAndDrop Control 
        /// </summary>
        /// <returns></returns>
        public Control CreateControl()
        {
            Panel panel = new Panel();
            Panel topPanel = new Panel { Dock = DockStyle.Top, Height = 32 };

            // AllowDrop stays false until a SetInfo command arrives, so drops are refused before
            // the host has sent its captions.
            dropCaption = new Label
                              {
                                  TextAlign = ContentAlignment.MiddleLeft,
                                  ImageAlign = ContentAlignment.MiddleLeft,
                                  Font = new Font("Segoe UI", 9F),
                                  Height = 32,
                                  Dock = DockStyle.Fill,
                                  Width = 150,
                                  AllowDrop = false
                              };
            dropCaption.DragEnter += dropCaption_DragEnter;
            dropCaption.DragDrop += dropCaption_DragDrop;
            topPanel.Controls.Add(dropCaption);

            // RightPanel
            rightPanel = new Panel
                             {
                                 Padding = new Padding(10, 8, 0, 8),
                                 Dock = DockStyle.Right,
                                 Height = 32,
                                 Width = 100
                             };

            // Browse
            browse = new LinkLabel
                         {
                             Dock = DockStyle.Right,
                             TextAlign = ContentAlignment.MiddleRight,
                             LinkColor = Color.FromArgb(0, 102, 204),
                             Font = new Font("Segoe UI", 9F),
                             LinkBehavior = LinkBehavior.HoverUnderline,
                             AutoSize = true
                         };
            browse.Click += browse_Click;
            rightPanel.Controls.Add(browse);

            newFile = new LinkLabel
                          {
                              AutoSize = true,
                              Dock = DockStyle.Right,
                              LinkColor = Color.FromArgb(0, 102, 204),
                              Font = new Font("Segoe UI", 9F),
                              LinkBehavior = LinkBehavior.HoverUnderline,
                              TextAlign = ContentAlignment.MiddleRight
                          };
            newFile.Click += newFile_Click;
            rightPanel.Controls.Add(newFile);

            newMenuStrip = new ContextMenuStrip();
            shellNew = new Helper();
            // InitializeList must run before ShellNewList is read. CreateNew searches the same
            // list when the host sends a CreateNew command.
            shellNew.InitializeList();

            foreach (RegKey rk in shellNew.ShellNewList)
            {
                try
                {
                    var tsi = newMenuStrip.Items.Add(rk.Description);
                    tsi.Tag = rk;
                    tsi.Click += tsi_Click; 
                    tsi.Image = shellNew.GetIcon(rk.GetExtension()).ToBitmap();
                }
                catch (Exception)
                {
                }
            }

            topPanel.Controls.Add(rightPanel);
            panel.Controls.Add(topPanel);

            dl = new DocumentList();
            dl.ContextMenuClicked += dl_ContextMenuClicked;
            dl.DoubleClick += dl_DoubleClick;

            // dlPanel is added after topPanel, so its Fill docking is laid out first and covers
            // the header area too. The 35-pixel top padding keeps the list below the 32-pixel
            // header.
            var dlPanel = new Panel
                              {
                                  Padding = new Padding(0, 35, 0, 0), 
                                  Location = new Point(0, 138), 
                                  BorderStyle = BorderStyle.None, 
                                  Dock = DockStyle.Fill
                              };
            dlPanel.Controls.Add(dl);
            panel.Controls.Add(dlPanel);

            // Height is read only here, so changing the field after CreateControl does not resize
            // the panel.
            panel.MinimumSize = new Size(75, Height);
            panel.Padding = new Padding(3);
            panel.Dock = DockStyle.Fill;
            return panel;
        }
        #endregion

        #region Controladdin Events
        /// <summary>
        /// Invokes an AddInEvent for NAV Double Click on Document List Item Event
        /// </summary>
        /// <param name="documentNo">The Document RecId of the item double clicked</param>
        private void dl_DoubleClick(string documentNo)
        {
            // documentNo is the Name of the selected list item, which LoadDocuments set from the
            // document's _no value.
            AddInEventHelper ec = new AddInEventHelper("DoubleClick");
            ec.SetParameter("DocumentNo", documentNo);
            ControlAddInEvent(1, ec.GetData());
        }

        /// <summary>
        /// Invokes an AddInEvent for NAV Context Menu Item Click for Document List Item Event
        /// </summary>
        /// <param name="eventName">The Code of the context menu item clicked</param>
        /// <param name="documentNo">The Documnent RecId of the Document list item the context event came from</param>
        private void dl_ContextMenuClicked(string eventName, string documentNo)
        {
            AddInEventHelper ec = new AddInEventHelper("ContextActionClicked");
            ec.SetParameter("Name", eventName);
            ec.SetParameter("DocumentNo", documentNo);
            ControlAddInEvent(1, ec.GetData());
        }

        /// <summary>
        /// Checks what the type the DragEnter instance
        /// </summary>
        /// <param name="sender">Not userd</param>
        /// <param name="e">Has information about the object instance</param>
        void dropCaption_DragEnter(object sender, DragEventArgs e)
        {
            // The flag is reset on every DragEnter, and DragDrop relies on the value left by the
            // most recent one. Any other data format leaves Effect at None, so no drop follows.
            isOutlookDrag = false;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.All;
            else if (e.Data.GetDataPresent("FileGroupDescriptor"))
            {
                isOutlookDrag = true;
                e.Effect = DragDropEffects.All;
            } 
        }

        /// <summary>
        /// Checks what the type of drop is and invokes an AddInEvent for NAV CopyFile
        /// </summary>
        /// <param name="sender">Not userd</param>
        /// <param name="e">Has information about the object instance</param>
        void dropCaption_DragDrop(object sender, DragEventArgs e)
        {
            // This kind of drag carries file names and contents rather than paths on disk, so each
            // file is first written to the temp folder.
            if (isOutlookDrag)
            {
                OutlookDataObject dataObject = new OutlookDataObject(e.Data);

                //Get the names
                string[] filenames = (string[])dataObject.GetData("FileGroupDescriptorW");

                //Get the file streams
                MemoryStream[] filestreams = (MemoryStream[])dataObject.GetData("FileContents");

                //Save file in users temp directory
                for (int i = 0; i < filenames.Length; i++)
                {
                    // Only the file name part is kept after removing & < > " '. File.Create
                    // overwrites an earlier temp file with the same name.
                    string filepath = Path.GetTempPath() + '\\' + Path.GetFileName(RemoveIlligalXMLChars(filenames[i]));
                    string extension = Path.GetExtension(filepath).TrimStart(new char[] { '.' });

                    //Get the stream associated with the file
                    MemoryStream filestream = filestreams[i];

                    using (FileStream outputStream = File.Create(filepath))
                    {
                        filestream.WriteTo(outputStream);
                    }

                    AddInEventHelper ec = new AddInEventHelper("CopyFileStarting");
                    ec.SetParameter("FullFilename", filepath);
                    ec.SetParameter("Filename", Path.GetFileNameWithoutExtension(filepath));
                    ec.SetParameter("Extension", extension);
                    ec.SetParameter("FileIndex", i.ToString());
                    ec.SetParameter("NumberOfFiles", filenames.Length.ToString());
                    ec.SetParameter("CategoryCode", currCategoryCode);
                    ec.SetParameter("Action", "Copy");

                    // The handler runs synchronously, so the host has to take the file during this
                    // call because it is deleted right after.
                    ControlAddInEvent(1, ec.GetData());

                    try
                    {
                        // A failed delete leaves the file in the temp folder without any message.
                        File.Delete(filepath);
                    }
                    catch { }
                }


            }
            else
            {
                string[] filenames = (string[])e.Data.GetData(DataFormats.FileDrop);

                for (int i = 0; i < filenames.Length; i++)
                {
                    string fullFilename = filenames[i];
                    string shortfullfilename = RemoveIlligalXMLChars(fullFilename);
                    string extension = Path.GetExtension(shortfullfilename).TrimStart(new char[] { '.' });

                    // If cleaning changed the path, the file is copied to the temp folder under
                    // the cleaned name and reported with Action Move. An unchanged path is
                    // reported as it is, with Action Copy. For example C:\Docs\R&D.pdf is sent as
                    // RD.pdf in the temp folder.
                    if (shortfullfilename != fullFilename)
                    {
                        shortfullfilename = Path.GetTempPath() + "\\" + Path.GetFileName(shortfullfilename);

                        // CopyFile opens the target with FileMode.CreateNew, which throws if the
                        // file exists, so an older temp copy is removed first. If that fails, the
                        // remaining files and FileCopyCompleted are skipped.
                        if (File.Exists(shortfullfilename))
                        {
                            try
                            {
                                File.Delete(shortfullfilename);
                            }
                            catch
                            {
                                MessageBox.Show("Unable to delete " + shortfullfilename);
                                return;
                            }
                        }
                        CopyFile(fullFilename, shortfullfilename);
                    }

                    AddInEventHelper ec =
                        new AddInEventHelper("CopyFileStarting");
                    ec.SetParameter("FullFilename", shortfullfilename);
                    ec.SetParameter("Filename", Path.GetFileNameWithoutExtension(shortfullfilename));
                    ec.SetParameter("Extension", extension);
                    // FileIndex is zero-based: three dropped files give FileIndex 0, 1 and 2, each
                    // with NumberOfFiles 3.
                    ec.SetParameter("FileIndex", i.ToString());
                    ec.SetParameter("NumberOfFiles", filenames.Length.ToString());
                    ec.SetParameter("CategoryCode", currCategoryCode);
                    ec.SetParameter("Action", (shortfullfilename == fullFilename ? "Copy" : "Move"));

                    ControlAddInEvent(1, ec.GetData());
                }
            }
            // Sent once after all files. The category code from the last CopyFile or MoveFile
            // command applies only to this one drop.
            ControlAddInEvent(1, new AddInEventHelper("FileCopyCompleted").GetData());
            currCategoryCode = string.Empty;
        }
        #endregion

        #region MenuStrip Events
        /// <summary>
        /// Handles clicking on the ContextMenu replacement
        /// </summary>
        /// <param name="sender">The ToolstripItem which has been clicked</param>
        /// <param name="e">Clickevent arg. not used.</param>
        private void tsi_Click(object sender, EventArgs e)
        {
            var tsi = (ToolStripItem)sender;
            // Tag was set to the RegKey when the menu was built in CreateControl.
            var regKey = (RegKey)tsi.Tag;

            AddInEventHelper ec = new AddInEventHelper("NewFile");
            ec.SetParameter("Type", regKey.GetExtension());
            ec.SetParameter("Description", regKey.Description);
            ControlAddInEvent(1, ec.GetData());
        }

        /// <summary>
        /// Called on clicking new file link label and acvtivates the menustrip showing the new files context menu
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Mouse ClickEvent Arg. Not used.</param>
        private void newFile_Click(object sender, EventArgs e)
        {
            newMenuStrip.Show(newFile, 0, newFile.Bottom);
        }

        /// <summary>
        /// Called when Browse is clicked in the DragAndDrop control. 
        /// Opens a browse dialog, and sends a messages to NAV with the files selected
        /// </summary>
        /// <param name="sender">Not Used</param>
        /// <param name="e">EventArgs. Not Used</param>
        private void browse_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Multiselect = true;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                for (int i = 0; i < ofd.FileNames.Length; i++)
                {
                    string fullFilename = ofd.FileNames[i];
                    string shortfullfilename = RemoveIlligalXMLChars(fullFilename);
                    string extension = Path.GetExtension(shortfullfilename).TrimStart(new char[] { '.' });

                    // Same cleaning and temp-copy rule as for dropped files.
                    if (shortfullfilename != fullFilename)
                    {
                        shortfullfilename = Path.GetTempPath() + "\\" + Path.GetFileName(shortfullfilename);

                        if (File.Exists(shortfullfilename))
                        {
                            try
                            {
                                File.Delete(shortfullfilename);
                            }
                            catch
                            {
                                MessageBox.Show("Unable to delete " + shortfullfilename);
                                return;
                            }
                        }
                        CopyFile(fullFilename, shortfullfilename);
                    }

                    AddInEventHelper ec =
                        new AddInEventHelper("CopyFileStarting");
                    ec.SetParameter("FullFilename", shortfullfilename);
                    ec.SetParameter("Filename", Path.GetFileNameWithoutExtension(shortfullfilename));
                    ec.SetParameter("Extension", extension);
                    ec.SetParameter("FileIndex", i.ToString());
                    ec.SetParameter("NumberOfFiles", ofd.FileNames.Length.ToString());
                    ec.SetParameter("CategoryCode", currCategoryCode);
                    ec.SetParameter("Action", (shortfullfilename == fullFilename ? "Copy" : "Move"));

                    ControlAddInEvent(1, ec.GetData());
                }
            }
            // Sent even when the dialog is cancelled. As after a drop, the category code is
            // cleared.
            ControlAddInEvent(1, new AddInEventHelper("FileCopyCompleted").GetData());
            currCategoryCode = string.Empty;
        }
        #endregion

        #region Navcommands

        /// <summary>
        /// Converts the XML command and starts the commands called
        /// </summary>
        private void ProcessNAVMessage()
        {
            // Commands run in the order they appear in the message, and unknown names are ignored.
            NAVSource ns = new NAVSource(Value);
            foreach (NAVCommand nc in ns.Commands)
            {
                switch (nc.Name)
                {
                    case "SetInfo":
                        dropCaption.AllowDrop = true;
                        dropCaption.Image = Resource1.dropfiles;
                        // The leading spaces leave room for the left-aligned drop image in front
                        // of the caption.
                        dropCaption.Text = "          " + nc.GetParamString("dropFilesCaption");
                        browse.Text = nc.GetParamString("browseCaption");
                        newFile.Text = nc.GetParamString("newFileCaption");
                        // The extra 10 pixels match rightPanel's left padding. For example, link
                        // widths of 50 and 60 give a width of 120.
                        rightPanel.Width = browse.Width + newFile.Width + 10;
                        break;
                    case "SetDocListSetup":
                        dl.ConfigureList(nc);
                        break;
                    case "SetDocListContent":
                        dl.LoadDocuments(nc);
                        break;
                    case "CreateNew":
                        CreateNew(nc.GetParamString("type"), nc.GetParamString("filename")
                            , nc.GetParamString("documentNo"), nc.GetParamBool("waitForExit"));
                        break;
                    case "CopyFile":
                        CopyFile(nc.GetParamString("fromFilename"),
                                 nc.GetParamString("toFilename"));
                        // The category code is kept and sent with the CopyFileStarting events of
                        // the next drop.
                        currCategoryCode = nc.GetParamString("categoryCode");
                        break;

                    case "MoveFile":
                        string fromFilename = nc.GetParamString("fromFilename");
                        bool copied = CopyFile(fromFilename,
                                 nc.GetParamString("toFilename"));
                        currCategoryCode = nc.GetParamString("categoryCode");
                        try
                        {
                            // The source is deleted only after this command copied it. A failed
                            // delete is ignored and the source stays in place.
                            if (copied) File.Delete(fromFilename);
                        }
                        catch { }
                        break;

                    case "OpenFile":
                        OpenFile(nc.GetParamString("filename")
                            , nc.GetParamString("documentNo")
                            , nc.GetParamBool("waitForExit"));
                        break;

                    case "GetVersion":
                        // GetVersion replies with the bare version string, not with an
                        // AddInEventHelper XML message.
                        ControlAddInEvent(1,
                            System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()
                        );
                        break;
                }
            }
        }

        #endregion

        #region Scripting

        /// <summary>
        /// Creates a new file from the docTemplate, puts it on the file system and notifies NAV the it has done so
        /// </summary>
        /// <param name="docType">The Document Template Extension</param>
        /// <param name="filename">The Filename for the new file without extension</param>
        /// <param name="documentNo">The DocumentNo. When a file is closed (when using waitForExit) this is provided back to NAV</param>
        /// <param name="waitForExit">When set to 1: Pane waits for the application opened to close. When 2: NAV waits for the app to close</param>
        private void CreateNew(string docType, string filename, string documentNo, Boolean waitForExit)
        {
            foreach (RegKey rk in shellNew.ShellNewList)
            {
                if (rk.GetExtension() == docType)
                {
                    // filesCreated is static, so a filename created once is never created again by
                    // any instance in the process. It is added before creation, so a failed
                    // attempt also blocks later tries.
                    if (filesCreated.Contains(filename))
                    {
                        // Avoids NAV from opening the same file everytime the AddIn calls Navcommands.
                        break;
                    }
                    filesCreated.Add(filename);
                    try
                    {
                        shellNew.CreateNew(rk, filename, waitForExit);

                        // FileClosed is sent only after shellNew.CreateNew has returned.
                        if (waitForExit)
                        {
                            AddInEventHelper ec = new AddInEventHelper("FileClosed");
                            ec.SetParameter("DocumentNo", documentNo);
                            ControlAddInEvent(1, ec.GetData());
                        }

                        // Stops at the first matching template that succeeds. After an exception
                        // the loop goes on to any later entry with the same extension.
                        break;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Handles scripting: Opens a file with an identified application. Called due to NAV Command OpenFile
        /// </summary>
        /// <param name="filename">The filename of the file to be opened</param>
        /// <param name="documentNo">The DocumentNo. When a file is closed (when using waitForExit) this is provided back to NAV</param>
        /// <param name="waitForExit">When set to 1: Pane waits for the application opened to close. When 2: NAV waits for the app to close</param>
        private void OpenFile(string filename, string documentNo, Boolean waitForExit)
        {
            try
            {
                Helper.OpenFileInApp(filename, waitForExit);
                // FileClosed is sent only after OpenFileInApp has returned.
                if (waitForExit)
                {
                    AddInEventHelper ec = new AddInEventHelper("FileClosed");
                    ec.SetParameter("DocumentNo", documentNo);
                    ControlAddInEvent(1, ec.GetData());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region Private helpers
        /// <summary>
        /// Handles copying of a file from one place to another. Prevents multiple copies of same file. Due to bug in NAV causing double commands
        /// </summary>
        /// <param name="fromFilename">Source filename</param>
        /// <param name="toFilename">Destination file name</param>
        /// <returns>True when the file was copied, false when the copy was skipped or the folder could not be made</returns>
        private bool CopyFile(string fromFilename, string toFilename)
        {
            // Check if we are trying to move same file repeatedly. This is always on second attempt and can ruin the moving of the file.
            // This should never be the case although NAV "bug"
            if (prevFromFilename == fromFilename && prevToFilename == toFilename)
                return false;

            // The copy is skipped when source and target equal those of the last completed copy. A
            // missing target directory is created first, and a failure there ends the copy with a
            // message.
            string outputDir = Path.GetDirectoryName(toFilename);
            try
            {
                if (!Directory.Exists(outputDir)) Directory.CreateDirectory(outputDir);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
            // FileMode.CreateNew throws if the target already exists, so callers remove old
            // copies first.
            new FileCopier(fromFilename, toFilename).Copy();

            // Recorded only after a complete copy, so a failed copy is not treated as a repeat on
            // the next call.
            prevFromFilename = fromFilename;
            prevToFilename = toFilename;
            return true;
        }
        #endregion

        /// <summary>
        /// Removes illigal xml characters from a file path/name
        /// </summary>
        /// <param name="text">The string to be cleaned</param>
        /// <returns>The cleaned string</returns>
        private string RemoveIlligalXMLChars(string text)
        {
            string s = string.Empty;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];

                // Removes only & < > " ' so that "R&D <v2>.docx" becomes "RD v2.docx".
                if (!"&<>\"'".Contains(c.ToString()))
                    s += c.ToString();
            }
            return s;
        }

    }
}
