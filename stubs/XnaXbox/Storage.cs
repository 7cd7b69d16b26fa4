// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Storage, written from the game's calls only.
// The device is always there: selecting it and opening a container complete at once. A container is a
// real folder, <root>/<container name>, whose files are really written and read. The root is the
// XNA_STORAGE_ROOT environment variable if set (tests), else <local application data>/Attraction.
using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using XnaXbox;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        public const string RootVariable = "XNA_STORAGE_ROOT";

        // Never raised: this device is never removed.
        public static event EventHandler<EventArgs> DeviceChanged;

        private StorageDevice() { }

        public bool IsConnected => true;

        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
            => CompletedResult.Complete(new StorageDevice(), callback, state);

        public static StorageDevice EndShowSelector(IAsyncResult result) => (StorageDevice)((CompletedResult)result).Value;

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
            => CompletedResult.Complete(new StorageContainer(Path.Combine(Root(), displayName)), callback, state);

        public StorageContainer EndOpenContainer(IAsyncResult result) => (StorageContainer)((CompletedResult)result).Value;

        private static string Root()
        {
            string root = Environment.GetEnvironmentVariable(RootVariable);
            if (!string.IsNullOrEmpty(root))
                return root;
            string data = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.Create);
            return Path.Combine(string.IsNullOrEmpty(data) ? AppContext.BaseDirectory : data, "Attraction");
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string _folder;

        internal StorageContainer(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
        }

        private string PathOf(string file) => Path.Combine(_folder, file);

        public bool FileExists(string file) => File.Exists(PathOf(file));
        public void DeleteFile(string file) => File.Delete(PathOf(file));
        public Stream CreateFile(string file) => File.Create(PathOf(file));
        public Stream OpenFile(string file, FileMode mode) => File.Open(PathOf(file), mode);

        // Files are written straight to disk: nothing is left to commit.
        public void Dispose() { }
    }
}

namespace XnaXbox
{
    // An operation that finished when it began: signalled handle, callback already run.
    internal sealed class CompletedResult : IAsyncResult
    {
        private CompletedResult(object value, object state)
        {
            Value = value;
            AsyncState = state;
        }

        public object Value { get; }
        public object AsyncState { get; }
        public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
        public bool CompletedSynchronously => true;
        public bool IsCompleted => true;

        public static IAsyncResult Complete(object value, AsyncCallback callback, object state)
        {
            var result = new CompletedResult(value, state);
            callback?.Invoke(result);
            return result;
        }
    }
}
