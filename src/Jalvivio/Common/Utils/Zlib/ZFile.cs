/*
 * Compresses a file or byte array with ZOutputStream and expands a file or byte array into memory
 * with ZInputStream. The public UnZip overloads open a stream and pass it to the private
 * UnZip(Stream), which disposes it. The compression paths move data through the shared CopyStream
 * helper. ZipFiles and UnZip(Stream) report failures as exception text to the static OnError
 * event; ZipFiles then swallows the exception, while UnZip rethrows it.
 */
namespace Jalvivio.Common.Utils.Zlib {
    using System;
    using System.IO;

    public static class ZFile {
        /// <summary>
        /// UnZip(Stream) treats this return value of Read() as the end of the data.
        /// </summary>
        private const int _stopByte = -1;

        public static event Action<string> OnError;

        /// <param name="from">filename</param>
        public static void ZipFiles(String from, String to) {
            try {
                // Nested usings dispose the input first, then zStream, then the output file, so
                // the compressing stream is closed before the file it writes into.
                using (var fileStream = File.Create(to)) {
                    using (var zStream = new ZOutputStream(fileStream, -1)) {
                        using (var input = File.OpenRead(from)) {
                            CopyStream(input, zStream);
                        }
                    }
                }
            }
            catch (Exception e) {
                // The exception is not rethrown, so a caller learns of a failure only through
                // OnError, and a file already created by File.Create stays behind.
                FireOnErrorEvent(e.ToString());
            }
        }
        static void FireOnErrorEvent(String message){
            // With no subscribers the event is null, and invoking it would throw.
            if(OnError!=null){
                OnError(message);
            }
        }
        /// <summary>
        /// Унарховывает файл
        /// </summary>
        /// <param name="path">Путь к архиву</param>
        /// <returns>Разархивированные данные</returns>
        public static Byte[] UnZip(String path) {
            return UnZip(File.OpenRead(path));
        }
        public static Byte[] UnZip(Byte[] bytes) {
            return UnZip(new MemoryStream(bytes));
        }
        static Byte[] UnZip(Stream fileStream) {
            try {
                using (fileStream) {
                    using (var unStream = new ZInputStream(fileStream)) {
                        // The capacity is a guess of ten times the compressed length, so a
                        // 1000-byte stream reserves 10000 entries. Reading Length requires a
                        // seekable stream, which both public callers supply.
                        var buffer = new System.Collections.Generic.List<Byte>((int)Math.Min(Int32.MaxValue, fileStream.Length * 10));
                        int value;
                        while ((value = unStream.Read()) != _stopByte) {
                            buffer.Add((Byte)value);
                        }

                        return buffer.ToArray();
                    }
                }
            }
            catch (Exception e) {
                FireOnErrorEvent(e.ToString());
                // The error is reported first and then rethrown with its original stack.
                throw;
            }
        }

        public static void UnZip(String from, String to) {
        }
        private static void CopyStream(System.IO.Stream input, System.IO.Stream output) {
            byte[] buffer = new byte[4096];
            int len;
            // Reads in 4096-byte chunks until Read returns 0, then flushes so that buffered output
            // reaches the underlying stream.
            while ((len = input.Read(buffer, 0, 4096)) > 0) {
                output.Write(buffer, 0, len);
            }
            output.Flush();
        }
        /// <summary>
        /// Распаковывает массив байт.
        /// </summary>
        /// <param name="inStream">The in stream.</param>
        /// <returns> Распакованный массив.</returns>
        public static byte[] ZipByteDecompress(byte[] inStream) {
            using (var outStream = new MemoryStream()) {
                using (var outZStream = new ZOutputStream(outStream)) {
                    using (var inputStream = new MemoryStream(inStream)) {
                        CopyStream(inputStream, outZStream);
                        return outStream.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Запаковывает массив.
        /// </summary>
        /// <param name="inStream">Массив для запаковки.</param>
        /// <returns> Запакованный архив.</returns>
        public static byte[] ZipByteCompress(byte[] inStream) {
            using (var outStream = new MemoryStream()) {
                using (var outZStream = new ZOutputStream(outStream, -1)) {
                    outZStream.Write(inStream, 0, inStream.Length);
                    outZStream.Flush();
                }
                // Read the whole buffer once the deflate stream has written its final block.
                return outStream.ToArray();
            }
        }
    }
}
