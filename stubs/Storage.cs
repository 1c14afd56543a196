// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Storage, which MonoGame does not have. The one
// storage device is this machine's disk: the user's data folder. A container is a real folder,
// named after its title, in that folder.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        readonly string mRoot;

        internal StorageDevice(string root)
        {
            mRoot = root;
        }

        /// <summary>
        /// False once the device's folder can no longer be reached.
        /// </summary>
        public bool IsConnected
        {
            get { return Directory.Exists(mRoot); }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            if (!IsConnected) throw new IOException("The storage device is disconnected.");

            return new StorageContainer(System.IO.Path.Combine(mRoot, titleName));
        }
    }

    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Directory.CreateDirectory(path);
            Path = path;
        }

        /// <summary>
        /// The container's folder, where the game reads and writes its files.
        /// </summary>
        public string Path { get; private set; }

        public void Dispose()
        {
        }
    }
}
