/*
 * Takes an image path from the first command-line argument, decodes the file into a bitmap, runs
 * Windows OCR with an engine chosen from the user's profile languages, and prints the recognized
 * text. Each WinRT async call is wrapped by the polling helper, and Main blocks on the final
 * task's Result.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Linq;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Media.Ocr;
using Windows.Storage;
using Windows.Storage.Streams;
using System.IO;

        class OCRWorker
        {
            [STAThread]
            private static void Main(string[] args)
            {
                // With no arguments the program exits without printing anything.
                if (args.Length == 0) return;
                
                // Blocking on Result means a failure anywhere in the chain surfaces here as an
                // AggregateException.
                var outtext = LoadImageAndOcr(args[0]).Result;

                Console.WriteLine(outtext);
            }

            /// <summary>
            /// A new engine is created on every call, and its language follows the user profile, so
            /// results depend on the machine's settings.
            /// </summary>
            private static async Task<OcrResult> detect(SoftwareBitmap bitmap)
            {
                // initialize OcrEngine.
                var engine = OcrEngine.TryCreateFromUserProfileLanguages();
                // TryCreateFromUserProfileLanguages returns null when no profile language is
                // supported for recognition.
                if (engine == null) throw new InvalidOperationException("No OCR language available");
                return await MyWaitUtil<OcrResult>.GetResultWithWaiting(engine.RecognizeAsync(bitmap));
            }

            private async static Task<string> LoadImageAndOcr(string path)
            {
                SoftwareBitmap bitmap;
                // GetFileFromPathAsync needs an absolute path, so a relative argument is resolved
                // against the current directory first.
                var file = await MyWaitUtil<StorageFile>.GetResultWithWaiting(StorageFile.GetFileFromPathAsync(Path.GetFullPath(path)));
                using (IRandomAccessStream stream = await MyWaitUtil<IRandomAccessStream>.GetResultWithWaiting(file.OpenAsync(FileAccessMode.Read)))
                {
                    // Create the decoder from the stream
                    var decoder = await MyWaitUtil<BitmapDecoder>.GetResultWithWaiting(BitmapDecoder.CreateAsync(stream));
                    // The bitmap is decoded while the stream is still open; only the
                    // SoftwareBitmap is kept once the using block disposes the stream.
                    bitmap = await MyWaitUtil<SoftwareBitmap>.GetResultWithWaiting(decoder.GetSoftwareBitmapAsync());
                }
                // OCR
                var result = await detect(bitmap);
                // Only the combined text is returned; line and word positions in the result are
                // dropped.
                return result.Text;
            }

        }

        /// <summary>
        /// IAsyncOperation&lt;T&gt;の完了をポーリングで待つ
        /// </summary>
        public static class MyWaitUtil<T>
        {

            public async static Task<T> GetResultWithWaiting(Windows.Foundation.IAsyncOperation<T> task)
            {
                // Polls the status every millisecond instead of awaiting the operation directly.
                // Completed, Error or Canceled leave the loop; GetResults then throws the error.
                while (task.Status != Windows.Foundation.AsyncStatus.Completed)
                {
                    if (task.Status == Windows.Foundation.AsyncStatus.Error ||
                        task.Status == Windows.Foundation.AsyncStatus.Canceled)
                    {
                        Console.WriteLine("Error or Canceled");
                        break;
                    }
                    // The real wait follows the system timer resolution, so it is often longer
                    // than one millisecond.
                    await Task.Delay(1);
                }
                T result = task.GetResults();

                return result;
            }

        }
