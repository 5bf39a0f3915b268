// Stand-in for XNA 4.0 Microsoft.Xna.Framework.Storage (the Xbox 360 storage devices, which MonoGame
// does not have): one device whose containers are folders under the save-data root. The root is
// the SAVE_DATA_ROOT environment variable, or "Main" under the user's local application-data folder.
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        static readonly StorageDevice device = new StorageDevice();

        StorageDevice()
        {
        }

        internal static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("SAVE_DATA_ROOT");
                if (string.IsNullOrEmpty(root))
                {
                    root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Main");
                }
                return root;
            }
        }

        public bool IsConnected
        {
            // This stub always reports the device as connected; in XNA, IsConnected becomes false
            // when the storage device is removed.
            get { return true; }
        }

        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            // The player argument is ignored here; in XNA it chooses which player the device
            // selector is shown for.
            return new CompletedResult(device, callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedResult)result).Value;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return new CompletedResult(new StorageContainer(displayName), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((CompletedResult)result).Value;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        readonly string path;

        internal StorageContainer(string displayName)
        {
            path = Path.Combine(StorageDevice.Root, displayName);
            Directory.CreateDirectory(path);
        }

        public bool IsDisposed { get; private set; }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(path, file));
        }

        public Stream OpenFile(string file, FileMode fileMode)
        {
            return File.Open(Path.Combine(path, file), fileMode);
        }

        public Stream OpenFile(string file, FileMode fileMode, FileAccess fileAccess)
        {
            return File.Open(Path.Combine(path, file), fileMode, fileAccess);
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Path.Combine(path, file));
        }

        public void DeleteFile(string file)
        {
            File.Delete(Path.Combine(path, file));
        }

        public string[] GetFileNames(string searchPattern)
        {
            string[] names = Directory.GetFiles(path, searchPattern);
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = Path.GetFileName(names[i]);
            }
            return names;
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
