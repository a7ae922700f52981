// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Storage: the title folder and one storage device whose containers are real folders.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        internal StorageDevice()
        {
        }

        public bool IsConnected => true;

        // <root>/<titleName>, created if missing; root is LOTUS_STORAGE, else <local application data>/Lotus.
        public StorageContainer OpenContainer(string titleName)
        {
            string root = Environment.GetEnvironmentVariable("LOTUS_STORAGE");
            if (string.IsNullOrEmpty(root))
                root = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lotus");
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
                titleName = titleName.Replace(c, '_');
            string path = System.IO.Path.Combine(root, titleName);
            Directory.CreateDirectory(path);
            return new StorageContainer(path);
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Path = path;
        }

        // The program's folder, where the build puts the game's data files.
        public static string TitleLocation => AppContext.BaseDirectory;

        public string Path { get; }

        public void Dispose()
        {
        }
    }
}
