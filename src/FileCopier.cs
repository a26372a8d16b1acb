/*
 * Copies one file to another in 1 MB blocks, raising a progress event after each block and a
 * completion event once both streams are closed. Callers give the two paths to the constructor and
 * then call Copy. A progress handler can stop the copy by setting its ref flag.
 */
using System.IO;

namespace Dalrodex.DocumentCapture.Dynamics.Nav
{
    public delegate void Completedelegate();

    public delegate void ProgressChangeDelegate(double Percentage, ref bool Cancel);

    class FileCopier
    {
        #region Events

        public event ProgressChangeDelegate OnProgressChanged;
        public event Completedelegate OnComplete;

        #endregion

        #region Properties

        /// <summary>
        /// The path of the source file
        /// </summary>
        public string SourceFilePath { get; set; }
        /// <summary>
        /// The path of the destination file
        /// </summary>
        public string DestFilePath { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new FileCopier class
        /// </summary>
        /// <param name="Source">The path of the source file</param>
        /// <param name="Dest">The path of the destination file</param>
        public FileCopier(string Source, string Dest)
        {
            this.SourceFilePath = Source;
            this.DestFilePath = Dest;
            // Empty handlers let Copy raise both events without a null check when nobody
            // subscribes.
            this.OnProgressChanged += delegate { };
            this.OnComplete += delegate { };
        }

        #endregion

        public void Copy()
        {
            byte[] buffer = new byte[1024 * 1024]; // 1MB buffer
            bool cancelFlag = false;

            using (FileStream source = new FileStream(SourceFilePath, FileMode.Open, FileAccess.Read))
            {
                long fileLength = source.Length;
                // CreateNew makes this open throw if the destination already exists, so an
                // existing file is never overwritten.
                using (FileStream dest = new FileStream(DestFilePath, FileMode.CreateNew, FileAccess.Write))
                {
                    long totalBytes = 0;
                    int currentBlockSize = 0;

                    while ((currentBlockSize = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        totalBytes += currentBlockSize;
                        // For a 2.5 MB file the three blocks report 40, 80 and 100. An empty
                        // source never enters the loop, so nothing is divided by zero.
                        double percentage = totalBytes * 100.0 / fileLength;

                        dest.Write(buffer, 0, currentBlockSize);

                        // Reset before each call so only this block's answer decides the stop; a
                        // stopped copy leaves the partial file.
                        cancelFlag = false;
                        OnProgressChanged(percentage, ref cancelFlag);

                        if (cancelFlag == true)
                        {
                            break;
                        }
                    }
                }
            }

            OnComplete();
        }
    }
}
