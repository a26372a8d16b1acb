using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace Dalrodex.DocumentCapture.Dynamics.Nav
{
    /// <summary>
    /// ListView drawn by its own handlers, with menu actions and columns defined by the host's XML.
    /// Item Tag values are used for hover tracking and are reset by several handlers, so no data
    /// may be kept there.
    /// </summary>
    public class DocumentList : ListView
    {
        /// <summary>
        /// ContextMenuStrip Control used for replacement of ContextMenu
        /// </summary>
        private ContextMenuStrip contextMenuStrip;

        /// <summary>
        /// Keeps track on configuration
        /// </summary>
        private string oldConfigurationXml = string.Empty;

        /// <summary>
        /// Keeps track on docuemnts
        /// </summary>
        private string oldDocumentsXml = string.Empty;

        /// <summary>
        /// Delegate when clicking an item in contextmenu replacement
        /// </summary>
        /// <param name="eventName">The event item\</param>
        /// <param name="documentNo">The Document recid in the event</param>
        public delegate void ContextMenuClickedEventHandler(string eventName, string documentNo);
        public event ContextMenuClickedEventHandler ContextMenuClicked;

        /// <summary>
        /// Delegate on doubleclicking a document in the list
        /// </summary>
        /// <param name="documentNo">The Document recid in the event</param>
        public delegate void DoubleClickEventHandler(string documentNo);
        /// <summary>
        /// Hides Control.DoubleClick with an event that passes the document number. BuildList
        /// subscribes to base.DoubleClick to raise it.
        /// </summary>
        public new event DoubleClickEventHandler DoubleClick;

        /// <summary>
        /// Creates a new instance and call buildList impl.
        /// </summary>
        public DocumentList()
        {
            BuildList();
        }

        /// <summary>
        /// Create a listview from scratch, sets properties for easy context menu, drawing and eventhandling
        /// </summary>
        public void BuildList()
        {
            Dock = DockStyle.Fill;
            View = View.Details;
            base.FullRowSelect = true;
            base.HideSelection = true;
            base.MultiSelect = false;
            base.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            base.BorderStyle = BorderStyle.None;
            base.SmallImageList = new ImageList();
            base.ContextMenu = new ContextMenu();

            //This perfectly hides the buggy, default sorting menu.
            base.OwnerDraw = true;

            //On resize change the column width
            this.Resize += listView_Resize;
            this.PreviewKeyDown += listView_PreviewKeyDown;
            base.DoubleClick += listView_DoubleClick;
            this.MouseClick += listView_MouseClick;

            this.DrawItem += listView_DrawItem;
            this.DrawSubItem += listView_DrawSubItem;
            this.DrawColumnHeader += listView_DrawColumnHeader;
            this.MouseUp += listView_MouseUp;
            this.MouseMove += listView_MouseMove;
            this.ColumnWidthChanged += listView_ColumnWidthChanged;
            this.Invalidated += listView_Invalidated;
        }

        /// <summary>
        /// Configures the list to display the right columns and stuff
        /// </summary>
        /// <param name="command">A xmldata with the configurations given</param>
        public void ConfigureList(NAVCommand command)
        {
            //Prevent multiple executions of setdoclist setup
            if (command.Data == oldConfigurationXml) return;
            // Identical setup data is ignored, so a repeated SetDocListSetup keeps the current
            // columns and menu.
            oldConfigurationXml = command.Data;

            //Clean up default listview column layout
            this.Clear();
            // Clear removes both items and columns, so the next document data is loaded even when
            // it is unchanged. The menu is made here, and the right-click and Apps-key handlers
            // show none before the first ConfigureList.
            oldDocumentsXml = string.Empty;
            contextMenuStrip?.Dispose();
            contextMenuStrip = new ContextMenuStrip();

            // Set contextmenu
            foreach (XmlNode an in command._paramNode.SelectNodes("actions/action"))
            {
                string code = XmlHelper.GetNodeStringValue(an, "code");
                string text = XmlHelper.GetNodeStringValue(an, "text");
                string img = XmlHelper.GetNodeStringValue(an, "image");
                // A code of [SEPARATOR] gives a separator line. Any other code becomes the event
                // name that tsi_Click sends.
                if (code != "[SEPARATOR]")
                {
                    var tsi = new ToolStripMenuItem(text) { Tag = code };
                    tsi.Click += tsi_Click;
                    if (!string.IsNullOrEmpty(img))
                    {
                        try
                        {
                            // An unknown image name gives no image, and errors here are swallowed.
                            tsi.Image = (Image)Resource1.ResourceManager.GetObject(img);
                        }
                        catch { }
                    }
                    contextMenuStrip.Items.Add(tsi);
                }
                else
                {
                    contextMenuStrip.Items.Add(new ToolStripSeparator());
                }
            }
            // After the host's actions, List and Details switch the view.
            contextMenuStrip.Items.Add("List", null, menuItemList_Click);
            contextMenuStrip.Items.Add("Details", null, menuItemDetails_Click);

            // Set up columns
            foreach (XmlNode cn in command._paramNode.SelectNodes("columns/column"))
            {
                string code = XmlHelper.GetNodeStringValue(cn, "code");
                string text = XmlHelper.GetNodeStringValue(cn, "text");
                int width = XmlHelper.GetNodeIntValue(cn, "width");
                // code is both the column key and its Tag, and LoadDocuments reads each document's
                // child node named by that Tag. A width of 0 keeps the default width.
                ColumnHeader tb = Columns.Add(code, text);
                tb.Tag = code;
                if (width != 0) tb.Width = width;
            }

            // The first column takes the width the other columns leave over.
            ResizeColumns();
        }

        /// <summary>
        /// Loads documents in the list view
        /// </summary>
        /// <param name="command">The XmlCommand</param>
        public void LoadDocuments(NAVCommand command)
        {
            //Prevent multiple executions of setdoclist setdateports
            if (command.Data == oldDocumentsXml) return;
            // Identical document data is ignored, so a repeated SetDocListContent keeps the
            // current items.
            oldDocumentsXml = command.Data;

            //Empty the list before setting new stuff
            Items.Clear();

            int docCount = 0;

            //Load into documentlist
            foreach (XmlNode dn in command._paramNode.SelectNodes("documents/document"))
            {
                docCount++;

                string no = XmlHelper.GetNodeStringValue(dn, "_no");
                string fileType = XmlHelper.GetNodeStringValue(dn, "_filetype");
                string bold = XmlHelper.GetNodeStringValue(dn, "_bold");
                string indent = XmlHelper.GetNodeStringValue(dn, "_indentation");
                string group = XmlHelper.GetNodeStringValue(dn, "_group");
                bool isGroup = XmlHelper.GetNodeBoolValue(dn, "_isgroup");

                // Icons are cached under the file type key, so each type is looked up once.
                if (!SmallImageList.Images.ContainsKey(fileType))
                    SmallImageList.Images.Add(fileType, ShellNew.ExtractFileInfo.GetIconWithoutFile(fileType, true).ToBitmap());

                // Group entries must come before their documents in the XML, because an item looks
                // up its group by key when it is built. Entries with an empty _no are skipped.
                if (isGroup)
                {
                    Groups.Add(group, XmlHelper.GetNodeStringValue(dn, "name"));
                }
                else if (!string.IsNullOrEmpty(no))
                {
                    //Creates each item
                    var lvi = new ListViewItem();

                    //Load each column of the document
                    for (int i = 0; i < Columns.Count; i++)
                    {
                        // Get Column and value for this column
                        var lvc = Columns[i];
                        string column = XmlHelper.GetNodeStringValue(dn, (string)lvc.Tag);

                        //Set Filename as main item text and ImageKey
                        if (i == 0)
                        {
                            // Name holds the document number that DoubleClick and
                            // ContextMenuClicked report.
                            lvi.Name = no;
                            lvi.Text = column;
                            lvi.ImageKey = fileType;
                            lvi.Group = Groups[group];
                        }
                        //Add value as subitem in the rest of the columns
                        else
                        {
                            var lvsi = new ListViewItem.ListViewSubItem
                                           {
                                               Name = no,
                                               Text = column
                                           };
                            lvi.SubItems.Add(lvsi);
                        }
                    }
                    Items.Add(lvi);
                }
            }
        }

        #region Custom Contextmenu

        /// <summary>
        /// Handles keyboard shortcuts for ease of use.
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Keyboard eventarg. </param>
        private void listView_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            //Return if nothing is selected in list
            if (SelectedItems.Count == 0) return;

            // The Apps key opens the menu at the middle of the selected row. Bounds (0, 20, 300,
            // 17) give (150, 28), since Math.Round rounds 8.5 to the even 8.
            if (e.KeyCode == Keys.Apps)
            {
                Rectangle rec = SelectedItems[0].Bounds;
                var p = new Point(rec.Left + (int)Math.Round(rec.Width / 2f)
                    , rec.Top + (int)Math.Round(rec.Height / 2f));
                contextMenuStrip?.Show(this, p);
            }
        }

        /// <summary>
        /// Handles clicking on the ContextMenu replacement
        /// </summary>
        /// <param name="sender">The ToolstripItem which has been clicked</param>
        /// <param name="e">Clickevent arg. not used.</param>
        private void tsi_Click(object sender, EventArgs e)
        {
            var tsi = (ToolStripItem)sender;
            // Nothing is sent when no row is selected.
            if (ContextMenuClicked != null && SelectedItems.Count > 0)
                this.ContextMenuClicked(tsi.Tag.ToString(), SelectedItems[0].Name);
        }

        /// <summary>
        /// Right click on Listview item for context menu
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">MouseClickEvent Arg</param>
        private void listView_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
                contextMenuStrip?.Show((Control)sender, e.Location);
        }

        /// <summary>
        /// DoubleClick on Document
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">DoubleClick Event Arg</param>
        private void listView_DoubleClick(object sender, EventArgs e)
        {
            if (this.DoubleClick == null) return;
            if ((this.SelectedItems != null) && (this.SelectedItems.Count > 0))
                this.DoubleClick(this.SelectedItems[0].Name);
        }

        #endregion

        #region Resizing column width

        /// <summary>
        /// Called when listview is resized
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">EventArg, not used</param>
        private void listView_Resize(object sender, EventArgs e)
        {
            ResizeColumns();
        }

        /// <summary>
        /// Resizes columns on grab and on resize of the list
        /// </summary>
        private void ResizeColumns()
        {
            if (this.Columns.Count == 0) return;

            //Let the first column fill the width left by the other columns
            int tbWidth = 0;
            for (int i = 1; i < Columns.Count; i++) tbWidth += Columns[i].Width;
            // For example, a list 400 wide with other columns of 100 and 80 gives the first column
            // 220.
            Columns[0].Width = this.Width - tbWidth;
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Draws the listviewitem onto the listview
        /// Sets the background color and draws the icon
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">EventArg, which item to paint and in what graphics</param>
        private void listView_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            if ((e.State & ListViewItemStates.Selected) != 0)
            {
                using (Brush b = new SolidBrush(Color.FromArgb(205, 230, 247)))
                {
                    e.Graphics.FillRectangle(b, e.Bounds);
                }
            }
            else
                e.DrawBackground();

            var fileTypeImg = SmallImageList.Images[e.Item.ImageKey];
            if (fileTypeImg != null)
            {
                // Centres the icon vertically at a fixed x of 4, inside the first column.
                int top = e.Bounds.Top + ((e.Bounds.Height - fileTypeImg.Height) / 2);
                e.Graphics.DrawImageUnscaled(fileTypeImg, 4, top);
                // The image list hands out a new copy on each read.
                fileTypeImg.Dispose();
            }
            // In Details view DrawSubItem draws the text of every column, including the first.
            if (View != View.Details)
                e.DrawText();
        }

        /// <summary>
        /// Draws the ListViewItem subditems. Handles textalign and offset for the columns.
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">EventArg. Which header,item and graphics</param>
        private void listView_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            using (var sf = new StringFormat())
            {
                switch (e.Header.TextAlign)
                {
                    case HorizontalAlignment.Center:
                        sf.Alignment = StringAlignment.Center;
                        break;
                    case HorizontalAlignment.Right:
                        sf.Alignment = StringAlignment.Far;
                        break;
                }

                //First column have to skip the icon, so the text begins after the icon
                Rectangle rec;
                // 22 pixels clear the icon drawn at x 4 with the default 16-pixel ImageList size.
                if (e.ColumnIndex == 0)
                    rec = new Rectangle(e.Bounds.X + 22, e.Bounds.Y + 1, e.Bounds.Width - 22, e.Bounds.Height - 1);
                else
                    rec = new Rectangle(e.Bounds.X, e.Bounds.Y + 1, e.Bounds.Width, e.Bounds.Height - 1);
                e.Graphics.DrawString(e.SubItem.Text, this.Font, Brushes.Black, rec, sf);
            }
        }

        /// <summary>
        /// Draws the column headers, default header columns. Set text and textalign.
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">EventArg. What color, which ColumnHeader</param>
        private void listView_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            using (var sf = new StringFormat())
            {
                // Set the format flags based on how the text is aligned
                switch (e.Header.TextAlign)
                {
                    case HorizontalAlignment.Center:
                        sf.Alignment = StringAlignment.Center;
                        break;
                    case HorizontalAlignment.Right:
                        sf.Alignment = StringAlignment.Far;
                        break;
                }

                // Draw the standard header background and draw custom lines for header borders
                e.DrawBackground();
                var s = new SolidBrush(Color.FromArgb(213, 213, 213));
                var p = new Pen(s);
                // The lines run to x 5000 so they span the whole header whatever the column
                // widths.
                e.Graphics.DrawLine(p, e.Bounds.X, 0, 5000, 0);
                e.Graphics.DrawLine(p, 0, e.Bounds.Height - 1, 5000, e.Bounds.Height - 1);
                p.Dispose();
                s.Dispose();

                e.Graphics.DrawString(e.Header.Text, e.Font, Brushes.Black, e.Bounds.X, 3);
            }
        }


        /// <summary>
        /// Handles the menu items in the custom menuitem for changing between list and detail view
        /// </summary>
        /// <param name="sender">Not Used</param>
        /// <param name="e">EventArg. not Used</param>
        private void menuItemList_Click(object sender, EventArgs e)
        {
            View = View.List;
            Invalidate();
        }

        private void menuItemDetails_Click(object sender, EventArgs e)
        {
            View = View.Details;
            foreach (ListViewItem lvi in Items)
            {
                // Clearing the Tags lets hover invalidation start over in the new view.
                lvi.Tag = null;
            }
        }

        /// <summary>
        /// Handles and selects the items on mousclick
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">EventArgs from Mouseup</param>
        private void listView_MouseUp(object sender, MouseEventArgs e)
        {
            // x is fixed at 5, so a click selects a row by its vertical position alone, wherever
            // along the row it lands.
            ListViewItem lvi = GetItemAt(5, e.Y);
            if (lvi != null)
            {
                lvi.Selected = true;
                lvi.Focused = true;
            }

        }

        /// <summary>
        /// Called when the mouseclicks moves to change the visual indication of moving over an item
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void listView_MouseMove(object sender, MouseEventArgs e)
        {
            ListViewItem lvi = GetItemAt(e.X, e.Y);
            if (lvi != null && lvi.Tag == null)
            {
                // Invalidate raises Invalidated, which clears every Tag, so the Tag is set
                // afterwards. The row is then not invalidated again until another invalidation
                // clears it.
                Invalidate(lvi.Bounds);
                lvi.Tag = "tagged";
            }
        }

        /// <summary>
        /// Called, when the items is redrawn. Removes the Tag
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void listView_Invalidated(object sender, InvalidateEventArgs e)
        {
            foreach (ListViewItem lvi in Items)
            {
                if (lvi == null) return;
                lvi.Tag = null;
            }
        }

        /// <summary>
        /// Redraws the list view when a column width changes
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void listView_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            Invalidate();
        }

        #endregion
    }
}
