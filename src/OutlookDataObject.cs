using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows.Forms;

namespace Dalrodex.DocumentCapture.Dynamics.Nav
{
    /// <summary>
    /// Reads the names and the contents of the files dragged from Outlook: mail items and
    /// attachments, which have no path on disk
    /// </summary>
    public class OutlookDataObject
    {
        /// <summary>
        /// The size of a FILEDESCRIPTORW in a FILEGROUPDESCRIPTORW
        /// </summary>
        private const int FileDescriptorSize = 592;

        /// <summary>
        /// The offset of the file name in a FILEDESCRIPTORW
        /// </summary>
        private const int FileNameOffset = 72;

        /// <summary>
        /// The length of the file name in a FILEDESCRIPTORW, in characters
        /// </summary>
        private const int FileNameLength = 260;

        /// <summary>
        /// The data object of the drop
        /// </summary>
        private System.Windows.Forms.IDataObject underlyingDataObject;

        /// <summary>
        /// Creates a new instance for the data object of a drop
        /// </summary>
        /// <param name="underlyingDataObject">The data object of the drop</param>
        public OutlookDataObject(System.Windows.Forms.IDataObject underlyingDataObject)
        {
            this.underlyingDataObject = underlyingDataObject;
        }

        /// <summary>
        /// Gets the data of a format. FileGroupDescriptorW gives the file names and FileContents a
        /// MemoryStream for each file.
        /// </summary>
        /// <param name="format">The name of the format</param>
        /// <returns>The data of the format</returns>
        public object GetData(string format)
        {
            switch (format)
            {
                case "FileGroupDescriptorW":
                    byte[] descriptor = ((MemoryStream)underlyingDataObject.GetData("FileGroupDescriptorW")).ToArray();
                    string[] filenames = new string[BitConverter.ToInt32(descriptor, 0)];
                    for (int i = 0; i < filenames.Length; i++)
                    {
                        filenames[i] = Encoding.Unicode.GetString(descriptor, 4 + i * FileDescriptorSize + FileNameOffset, FileNameLength * 2).Split('\0')[0];
                    }
                    return filenames;

                case "FileContents":
                    MemoryStream[] filestreams = new MemoryStream[((string[])GetData("FileGroupDescriptorW")).Length];
                    for (int i = 0; i < filestreams.Length; i++)
                    {
                        filestreams[i] = GetFileContents(i);
                    }
                    return filestreams;

                default:
                    return underlyingDataObject.GetData(format);
            }
        }

        /// <summary>
        /// Gets the contents of one file, asked of the data object with the file's index
        /// </summary>
        /// <param name="index">The index of the file</param>
        /// <returns>The contents of the file</returns>
        private MemoryStream GetFileContents(int index)
        {
            FORMATETC formatetc = new FORMATETC
                                      {
                                          cfFormat = (short)DataFormats.GetFormat("FileContents").Id,
                                          dwAspect = DVASPECT.DVASPECT_CONTENT,
                                          lindex = index,
                                          tymed = TYMED.TYMED_ISTREAM | TYMED.TYMED_ISTORAGE
                                      };
            STGMEDIUM medium;
            ((System.Runtime.InteropServices.ComTypes.IDataObject)underlyingDataObject).GetData(ref formatetc, out medium);

            MemoryStream filestream = new MemoryStream();
            if (medium.tymed == TYMED.TYMED_ISTREAM)
            {
                IStream stream = (IStream)Marshal.GetObjectForIUnknown(medium.unionmember);
                Marshal.Release(medium.unionmember);

                byte[] buffer = new byte[4096];
                IntPtr bytesRead = Marshal.AllocHGlobal(sizeof(int));
                try
                {
                    do
                    {
                        stream.Read(buffer, buffer.Length, bytesRead);
                        filestream.Write(buffer, 0, Marshal.ReadInt32(bytesRead));
                    }
                    while (Marshal.ReadInt32(bytesRead) > 0);
                }
                finally
                {
                    Marshal.FreeHGlobal(bytesRead);
                }
            }
            else if (medium.tymed == TYMED.TYMED_ISTORAGE)
            {
                // A mail item comes as a storage: it is copied into a compound file in memory, whose
                // bytes are the .msg file.
                IStorage storage = (IStorage)Marshal.GetObjectForIUnknown(medium.unionmember);
                Marshal.Release(medium.unionmember);

                ILockBytes lockBytes = CreateILockBytesOnHGlobal(IntPtr.Zero, true);
                IStorage copy = StgCreateDocfileOnILockBytes(lockBytes, 0x00001012, 0);
                storage.CopyTo(0, null, IntPtr.Zero, copy);
                lockBytes.Flush();
                copy.Commit(0);

                System.Runtime.InteropServices.ComTypes.STATSTG stat;
                lockBytes.Stat(out stat, 1);
                byte[] bytes = new byte[stat.cbSize];
                lockBytes.ReadAt(0, bytes, bytes.Length, IntPtr.Zero);
                filestream.Write(bytes, 0, bytes.Length);

                Marshal.ReleaseComObject(copy);
                Marshal.ReleaseComObject(lockBytes);
                Marshal.ReleaseComObject(storage);
            }
            return filestream;
        }

        #region ole32

        /// <summary>
        /// Creates a byte array object on a global memory handle
        /// </summary>
        [DllImport("ole32.dll", PreserveSig = false)]
        private static extern ILockBytes CreateILockBytesOnHGlobal(IntPtr hGlobal, bool fDeleteOnRelease);

        /// <summary>
        /// Creates a compound file on a byte array object
        /// </summary>
        [DllImport("ole32.dll", PreserveSig = false)]
        private static extern IStorage StgCreateDocfileOnILockBytes(ILockBytes plkbyt, uint grfMode, uint reserved);

        /// <summary>
        /// The byte array under a compound file
        /// </summary>
        [ComImport, Guid("0000000a-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ILockBytes
        {
            void ReadAt(long ulOffset, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] pv, int cb, IntPtr pcbRead);
            void WriteAt(long ulOffset, IntPtr pv, int cb, IntPtr pcbWritten);
            void Flush();
            void SetSize(long cb);
            void LockRegion(long libOffset, long cb, int dwLockType);
            void UnlockRegion(long libOffset, long cb, int dwLockType);
            void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag);
        }

        /// <summary>
        /// A storage of a compound file, up to the members used here
        /// </summary>
        [ComImport, Guid("0000000B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IStorage
        {
            IStream CreateStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, uint grfMode, uint reserved1, uint reserved2);
            IStream OpenStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr reserved1, uint grfMode, uint reserved2);
            IStorage CreateStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, uint grfMode, uint reserved1, uint reserved2);
            IStorage OpenStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IStorage pstgPriority, uint grfMode, IntPtr snbExclude, uint reserved);
            void CopyTo(uint ciidExclude, Guid[] rgiidExclude, IntPtr snbExclude, IStorage pstgDest);
            void MoveElementTo([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IStorage pstgDest, [MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName, uint grfFlags);
            void Commit(uint grfCommitFlags);
        }

        #endregion
    }
}
