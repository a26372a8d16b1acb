// Stand-in for Outlook as a drag source. Outlook can't run here: this class only hands over the
// drag data that Outlook gives for mail items and attachments, made from (name, bytes) pairs.
// Only the tests compile it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows.Forms;

namespace Dalrodex.DocumentCapture.Dynamics.Nav.Stubs
{
    /// <summary>
    /// The drag data of Outlook items: their names in FileGroupDescriptor and FileGroupDescriptorW,
    /// and their contents as an IStream for each lindex of FileContents
    /// </summary>
    public class OutlookDragSource : DataObject, System.Runtime.InteropServices.ComTypes.IDataObject
    {
        /// <summary>
        /// The contents of the items, by index
        /// </summary>
        private readonly List<byte[]> contents = new List<byte[]>();

        /// <summary>
        /// Creates the drag data of the items
        /// </summary>
        /// <param name="items">The name and the contents of each item</param>
        public OutlookDragSource(params KeyValuePair<string, byte[]>[] items)
        {
            List<string> names = new List<string>();
            foreach (KeyValuePair<string, byte[]> item in items)
            {
                names.Add(item.Key);
                contents.Add(item.Value);
            }
            SetData("FileGroupDescriptor", CreateDescriptor(names, 332, Encoding.Default));
            SetData("FileGroupDescriptorW", CreateDescriptor(names, 592, Encoding.Unicode));
        }

        /// <summary>
        /// Writes a FILEGROUPDESCRIPTOR: the count, then a descriptor with the name at offset 72 for each item
        /// </summary>
        private static MemoryStream CreateDescriptor(List<string> names, int descriptorSize, Encoding encoding)
        {
            MemoryStream stream = new MemoryStream();
            stream.Write(BitConverter.GetBytes(names.Count), 0, 4);
            foreach (string name in names)
            {
                byte[] descriptor = new byte[descriptorSize];
                encoding.GetBytes(name, 0, name.Length, descriptor, 72);
                stream.Write(descriptor, 0, descriptor.Length);
            }
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Hands the contents of the item at lindex as an IStream, for the FileContents format only
        /// </summary>
        void System.Runtime.InteropServices.ComTypes.IDataObject.GetData(ref FORMATETC format, out STGMEDIUM medium)
        {
            if (format.cfFormat != (short)DataFormats.GetFormat("FileContents").Id || (format.tymed & TYMED.TYMED_ISTREAM) == 0)
            {
                throw new COMException("DV_E_FORMATETC", unchecked((int)0x80040064));
            }
            medium = new STGMEDIUM
                         {
                             tymed = TYMED.TYMED_ISTREAM,
                             unionmember = Marshal.GetComInterfaceForObject(new ContentStream(contents[format.lindex]), typeof(IStream))
                         };
        }

        void System.Runtime.InteropServices.ComTypes.IDataObject.GetDataHere(ref FORMATETC format, ref STGMEDIUM medium) { throw new NotImplementedException(); }
        int System.Runtime.InteropServices.ComTypes.IDataObject.QueryGetData(ref FORMATETC format) { throw new NotImplementedException(); }
        int System.Runtime.InteropServices.ComTypes.IDataObject.GetCanonicalFormatEtc(ref FORMATETC formatIn, out FORMATETC formatOut) { throw new NotImplementedException(); }
        void System.Runtime.InteropServices.ComTypes.IDataObject.SetData(ref FORMATETC formatIn, ref STGMEDIUM medium, bool release) { throw new NotImplementedException(); }
        IEnumFORMATETC System.Runtime.InteropServices.ComTypes.IDataObject.EnumFormatEtc(DATADIR direction) { throw new NotImplementedException(); }
        int System.Runtime.InteropServices.ComTypes.IDataObject.DAdvise(ref FORMATETC pFormatetc, ADVF advf, IAdviseSink adviseSink, out int connection) { throw new NotImplementedException(); }
        void System.Runtime.InteropServices.ComTypes.IDataObject.DUnadvise(int connection) { throw new NotImplementedException(); }
        int System.Runtime.InteropServices.ComTypes.IDataObject.EnumDAdvise(out IEnumSTATDATA enumAdvise) { throw new NotImplementedException(); }

        /// <summary>
        /// The contents of one item as an IStream that can be read to its end
        /// </summary>
        private class ContentStream : IStream
        {
            /// <summary>
            /// The contents, read from their start
            /// </summary>
            private readonly MemoryStream contents;

            /// <summary>
            /// Creates a stream over the contents of an item
            /// </summary>
            public ContentStream(byte[] contents)
            {
                this.contents = new MemoryStream(contents);
            }

            /// <summary>
            /// Reads up to cb bytes and writes the count read at pcbRead
            /// </summary>
            public void Read(byte[] pv, int cb, IntPtr pcbRead)
            {
                int read = contents.Read(pv, 0, cb);
                if (pcbRead != IntPtr.Zero) Marshal.WriteInt32(pcbRead, read);
            }

            public void Write(byte[] pv, int cb, IntPtr pcbWritten) { throw new NotImplementedException(); }
            public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) { throw new NotImplementedException(); }
            public void SetSize(long libNewSize) { throw new NotImplementedException(); }
            public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotImplementedException(); }
            public void Commit(int grfCommitFlags) { throw new NotImplementedException(); }
            public void Revert() { throw new NotImplementedException(); }
            public void LockRegion(long libOffset, long cb, int dwLockType) { throw new NotImplementedException(); }
            public void UnlockRegion(long libOffset, long cb, int dwLockType) { throw new NotImplementedException(); }
            public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag) { throw new NotImplementedException(); }
            public void Clone(out IStream ppstm) { throw new NotImplementedException(); }
        }
    }
}
