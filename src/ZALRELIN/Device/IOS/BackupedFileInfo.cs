/*
 * Carries one backed-up file's ID, name, output file name and IFileInfo together. All four are set
 * by the constructor and are exposed only through read-only properties, so an instance never
 * changes after it is built.
 */
namespace ZALRELIN.Device.IOS
{
    class BackupedFileInfo
    {
        private string fileID;

        private string fileName;

        private string outFileName;

        private IFileInfo fileInfo;

        /// <summary>
        /// Stores the arguments as given, with no null or empty checks.
        /// </summary>
        public BackupedFileInfo(string fileID, string fileName, string outFileName, IFileInfo fileInfo)
        {
            this.fileID = fileID;
            this.fileName = fileName;
            this.outFileName = outFileName;
            this.fileInfo = fileInfo;
        }

        public string FileId
        {
            get
            {
                return fileID;
            }
        }

        public string FileName
        {
            get
            {
                return fileName;
            }
        }

        public string OutFileName
        {
            get
            {
                return outFileName;
            }
        }

        public IFileInfo FileInfo
        {
            get
            {
                return fileInfo;
            }
        }
    }
}
