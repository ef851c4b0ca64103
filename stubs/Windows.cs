// Stands in for the Windows Runtime members that OCRWorker calls, which exist only on Windows.
// Each operation runs on the thread pool; tesseract does the recognition.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace System.Runtime.InteropServices.WindowsRuntime
{
}

namespace Windows.Foundation
{
    public enum AsyncStatus
    {
        Started,
        Completed,
        Canceled,
        Error
    }

    public interface IAsyncOperation<T>
    {
        AsyncStatus Status { get; }
        T GetResults();
    }

    internal class TaskOperation<T> : IAsyncOperation<T>
    {
        private readonly Task<T> task;

        public TaskOperation(Func<T> work)
        {
            task = Task.Run(work);
        }

        public AsyncStatus Status
        {
            get
            {
                if (!task.IsCompleted) return AsyncStatus.Started;
                return task.IsFaulted ? AsyncStatus.Error : task.IsCanceled ? AsyncStatus.Canceled : AsyncStatus.Completed;
            }
        }

        /// <summary>
        /// Blocks until the task finishes, and on failure throws an AggregateException; the Windows
        /// Runtime method instead raises an error when called before the operation has completed.
        /// </summary>
        public T GetResults()
        {
            return task.Result;
        }
    }
}

namespace Windows.Storage
{
    public enum FileAccessMode
    {
        Read
    }

    public class StorageFile
    {
        private string path;

        public static IAsyncOperation<StorageFile> GetFileFromPathAsync(string path)
        {
            return new TaskOperation<StorageFile>(() =>
            {
                if (!File.Exists(path)) throw new FileNotFoundException(path);
                return new StorageFile { path = path };
            });
        }

        public IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode mode)
        {
            return new TaskOperation<IRandomAccessStream>(() => new FileRandomAccessStream(path));
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IRandomAccessStream : IDisposable
    {
    }

    internal class FileRandomAccessStream : FileStream, IRandomAccessStream
    {
        public FileRandomAccessStream(string path) : base(path, FileMode.Open, FileAccess.Read)
        {
        }
    }
}

namespace Windows.Graphics.Imaging
{
    // Holds the image file's bytes as read.
    public class SoftwareBitmap
    {
        internal byte[] Data;
    }

    public class BitmapDecoder
    {
        private Stream stream;

        public static IAsyncOperation<BitmapDecoder> CreateAsync(IRandomAccessStream stream)
        {
            // Accepts any stream without reading it, whereas Windows decodes the header here and
            // fails on data that is not a supported image.
            return new TaskOperation<BitmapDecoder>(() => new BitmapDecoder { stream = (Stream)stream });
        }

        // Reads the stream, so it fails once the stream is disposed.
        public IAsyncOperation<SoftwareBitmap> GetSoftwareBitmapAsync()
        {
            return new TaskOperation<SoftwareBitmap>(() =>
            {
                var data = new MemoryStream();
                stream.CopyTo(data);
                return new SoftwareBitmap { Data = data.ToArray() };
            });
        }
    }
}

namespace Windows.Media.Ocr
{
    public class OcrResult
    {
        public string Text;
    }

    public class OcrEngine
    {
        // tesseract reads with its installed language, English.
        public static OcrEngine TryCreateFromUserProfileLanguages()
        {
            // Always gives an engine, whereas Windows returns null when none of the user profile
            // languages can be recognized.
            return new OcrEngine();
        }

        public IAsyncOperation<OcrResult> RecognizeAsync(SoftwareBitmap bitmap)
        {
            return new TaskOperation<OcrResult>(() =>
            {
                var start = new ProcessStartInfo("tesseract", "stdin stdout")
                {
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                using (var process = Process.Start(start))
                {
                    var text = process.StandardOutput.ReadToEndAsync();
                    var errors = process.StandardError.ReadToEndAsync();
                    process.StandardInput.BaseStream.Write(bitmap.Data);
                    process.StandardInput.Close();
                    process.WaitForExit();
                    if (process.ExitCode != 0) throw new InvalidOperationException(errors.Result);
                    return new OcrResult { Text = text.Result.Trim() };
                }
            });
        }
    }
}
