using System.IO;

namespace Sollano.Framework.IO
{
    /// <summary>
    /// The virtual file system: file names are virtual paths, written with backslashes.
    /// </summary>
    public interface IVFSService
    {
        Stream GetFile(string fileName, bool writable);
    }
}
