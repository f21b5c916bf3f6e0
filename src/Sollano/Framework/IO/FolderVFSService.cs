using System.IO;

namespace Sollano.Framework.IO
{
    /// <summary>
    /// Serves the files under one root folder.
    /// </summary>
    public class FolderVFSService : IVFSService
    {
        private readonly string _rootFolder;

        public FolderVFSService(string rootFolder)
        {
            _rootFolder = rootFolder;
        }

        /// <summary>
        /// A writable file is created when it is missing; a read-only one must exist.
        /// </summary>
        public Stream GetFile(string fileName, bool writable)
        {
            string path = Path.Combine(_rootFolder, fileName.Replace('\\', Path.DirectorySeparatorChar));
            return writable ? File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite) : File.OpenRead(path);
        }
    }
}
