// Stand-in for the Windows Runtime's storage API (Windows.Storage), not available off Windows:
// folders and files are real ones under System.IO; local settings are kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage.Streams;
using IOPath = System.IO.Path;
using TextUnicodeEncoding = System.Text.UnicodeEncoding;

namespace Windows.Foundation.Collections
{
    public interface IPropertySet : IDictionary<string, object>
    {
    }

    public sealed class PropertySet : Dictionary<string, object>, IPropertySet
    {
    }
}

namespace Windows.Storage
{
    public enum CreationCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists, OpenIfExists }

    public interface IStorageItem
    {
        string Path { get; }
    }

    public interface IStorageFile : IStorageItem
    {
    }

    public sealed class StorageFile : IStorageFile
    {
        internal StorageFile(string _path)
        {
            Path = _path;
        }

        public string Path { get; }
    }

    public sealed class StorageFolder : IStorageItem
    {
        internal StorageFolder(string _path)
        {
            Path = _path.TrimEnd('/', '\\');
        }

        public string Path { get; }

        /// <summary>
        /// The file at a path relative to this folder; a missing file, or a rooted path, fails
        /// with FileNotFoundException.
        /// </summary>
        public IAsyncOperation<StorageFile> GetFileAsync(string _name)
        {
            string path = Combine(_name);
            return AsyncInfo.Run(token => File.Exists(path) && !IOPath.IsPathRooted(_name.Replace('\\', '/'))
                ? Task.FromResult(new StorageFile(path))
                : Task.FromException<StorageFile>(new FileNotFoundException("The system cannot find the file specified.", path)));
        }

        public IAsyncOperation<StorageFile> CreateFileAsync(string _desiredName, CreationCollisionOption _option)
        {
            return AsyncInfo.Run(token => Task.Run(() =>
            {
                Directory.CreateDirectory(Path);
                string path = Combine(_desiredName);
                if (File.Exists(path))
                {
                    switch (_option)
                    {
                    case CreationCollisionOption.FailIfExists:
                        throw new IOException("Cannot create a file when that file already exists.");
                    case CreationCollisionOption.OpenIfExists:
                        return new StorageFile(path);
                    case CreationCollisionOption.GenerateUniqueName:
                        string stem = IOPath.GetFileNameWithoutExtension(path);
                        string extension = IOPath.GetExtension(path);
                        for (int n = 2; File.Exists(path); n++)
                        {
                            path = Combine(String.Format("{0} ({1}){2}", stem, n, extension));
                        }
                        break;
                    }
                }
                File.WriteAllBytes(path, new byte[0]);
                return new StorageFile(path);
            }));
        }

        internal string Combine(string _relativePath)
        {
            return IOPath.Combine(Path, _relativePath.Replace('\\', '/'));
        }

        /// <summary>
        /// The file of this folder that an ms-appx:/// or a relative URI names.
        /// </summary>
        internal string PathOf(Uri _location)
        {
            return Combine(_location.IsAbsoluteUri ? _location.AbsolutePath.TrimStart('/') : _location.OriginalString);
        }
    }

    public static class FileIO
    {
        public static IAsyncOperation<string> ReadTextAsync(IStorageFile _file)
        {
            return AsyncInfo.Run(token => File.ReadAllTextAsync(_file.Path));
        }

        public static IAsyncAction WriteTextAsync(IStorageFile _file, string _contents, Streams.UnicodeEncoding _encoding)
        {
            Encoding encoding = _encoding == Streams.UnicodeEncoding.Utf8 ? new UTF8Encoding(true)
                : new TextUnicodeEncoding(_encoding == Streams.UnicodeEncoding.Utf16BE, true);
            return AsyncInfo.Run(token => File.WriteAllTextAsync(_file.Path, _contents, encoding));
        }
    }

    public sealed class ApplicationDataContainer
    {
        /// <summary>
        /// Values accepts any object and is kept only in memory, so settings are lost when the
        /// process exits; on Windows local settings persist across launches and only Windows
        /// Runtime value types can be stored.
        /// </summary>
        public IPropertySet Values { get; } = new PropertySet();
    }

    /// <summary>
    /// The app's data: LocalFolder is a real folder in the user's local application data.
    /// </summary>
    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        /// <summary>
        /// The folder is the same fixed path for every program that uses this stub, whereas on
        /// Windows each installed package gets its own local folder.
        /// </summary>
        public StorageFolder LocalFolder { get; } = new StorageFolder(IOPath.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "WinMetroRunner", "LocalState"));

        public ApplicationDataContainer LocalSettings { get; } = new ApplicationDataContainer();
    }
}

namespace Windows.Storage.Streams
{
    public enum UnicodeEncoding { Utf8, Utf16LE, Utf16BE }

    public interface IBuffer
    {
        uint Length { get; }
    }

    internal sealed class Buffer : IBuffer
    {
        public Buffer(byte[] _bytes)
        {
            Bytes = _bytes;
        }

        public byte[] Bytes { get; }

        public uint Length
        {
            get { return (uint)Bytes.Length; }
        }
    }

    public sealed class RandomAccessStreamReference
    {
        private RandomAccessStreamReference(IStorageFile _file)
        {
            File = _file;
        }

        internal IStorageFile File { get; }

        public static RandomAccessStreamReference CreateFromFile(IStorageFile _file)
        {
            return new RandomAccessStreamReference(_file);
        }
    }
}

namespace Windows.Storage.Provider
{
    public enum FileUpdateStatus { Incomplete, Complete, UserInputNeeded, CurrentlyUnavailable, Failed, CompleteAndRenamed }
}
