/* Stand-in for Mono.Android's Java.IO (the host, not rebuilt): File as a path on this machine. */
using System.IO;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public File(File parent, string child)
            : this(System.IO.Path.Combine(parent.AbsolutePath, child))
        {
        }

        public File(string parent, string child)
            : this(System.IO.Path.Combine(parent, child))
        {
        }

        public string AbsolutePath { get; }

        public string Path => AbsolutePath;

        public string Name => System.IO.Path.GetFileName(AbsolutePath);

        public bool Exists()
        {
            return System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);
        }

        /// <summary>
        /// A directory is left in place and gives false in this stub, unlike Java's File.delete,
        /// which also removes an empty directory.
        /// </summary>
        public bool Delete()
        {
            if (System.IO.File.Exists(AbsolutePath))
            {
                System.IO.File.Delete(AbsolutePath);
                return true;
            }

            return false;
        }

        public override string ToString()
        {
            return AbsolutePath;
        }
    }
}
