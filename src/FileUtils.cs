/*
 * Extracts a zip archive with SharpZipLib into a target directory and reports percentage progress
 * through a callback. A first pass over ZipFile only counts the entries, so that each entry in the
 * second, streaming pass through ZipInputStream can be turned into a percentage. Each entry path
 * is resolved to a full path and checked against the target directory before anything is written.
 * An entry that falls outside it aborts the whole extraction with an IOException.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

class FileUtils
{
    //-- Constants -------------------------

    private const char _PATH_SEPARATOR_IN_ZIP = '/';
    private const char _SYSTEM_PATH_SEPARATOR = '\\';

    public FileUtils()
    {
    }

    //-- Unzip -----------------------------

    static byte[] data = new byte[2048];

    /*
    * Extended Unzip method for unpacking in target directory with progress callback
    */
    public static void Unzip(String path, String decomPath, ILogger logger, ProgressHandler progressDelegate)
    {
        int nFileCount = 0;

        // count zip entries
        ZipFile zipFile = new ZipFile(path);
        foreach (ZipEntry entry in zipFile)
        {
            ++nFileCount;
        }
        zipFile.Close();

        // An empty decomPath extracts relative to the current directory instead of a target
        // folder.
        bool needToExtract = decomPath.Length > 0;
        if (needToExtract)
        {
            // Example: "out\maps" becomes "out/maps/", so entry names can be appended directly.
            decomPath = decomPath.Replace(_SYSTEM_PATH_SEPARATOR, _PATH_SEPARATOR_IN_ZIP);
            if (decomPath[decomPath.Length - 1] != _PATH_SEPARATOR_IN_ZIP)
            {
                decomPath += _PATH_SEPARATOR_IN_ZIP;
            }
            Directory.CreateDirectory(decomPath);
        }
        
        if(progressDelegate != null)
            progressDelegate(0);

        string baseFullPath = Path.GetFullPath(needToExtract ? decomPath : ".");
        // The trailing separator keeps a sibling such as "out/maps2" from passing the prefix check
        // for "out/maps".
        if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            baseFullPath += Path.DirectorySeparatorChar;
        }

        int currentFileId = 0;

        Stream streamZipPack = File.OpenRead(path);
        
        ZipInputStream zipStream = new ZipInputStream(streamZipPack);
        ZipEntry theEntry;
        string file = string.Empty;
        while ((theEntry = zipStream.GetNextEntry()) != null)
        {
            file = theEntry.Name;
            
            ++currentFileId;
            if(progressDelegate != null)
            {
                // Example: with 4 entries the callback gets 25, 50, 75 and 100 after the initial
                // 0.
                int percent = (int)(((float)currentFileId / nFileCount) * 100);
                if (percent > 100) percent = 100;
                progressDelegate(percent);
            }
            
            if (needToExtract)
            {
                file = decomPath + file;
            }

            // Entry names that resolve above the target, such as ones with "..", are rejected
            // before any directory or file is created; both streams are closed before the throw.
            if (!IsInsideFolder(file, baseFullPath))
            {
                zipStream.Close();
                streamZipPack.Close();
                throw new IOException("Zip entry is outside of the target directory: " + theEntry.Name);
            }

            String directoryName = Path.GetDirectoryName(file);
            String fileName = Path.GetFileName(file);

            // create directory
            if (directoryName.Length > 0 && Directory.Exists(directoryName) == false)
            {
                Directory.CreateDirectory(directoryName);
                if (logger != null)
                    logger.Send("Create " + directoryName);
            }
            // Directory entries have an empty file name, so only their folder is created.
            if (fileName != String.Empty)
            {
                // An existing file is replaced, not appended to.
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                FileStream streamWriter = File.Create(file);
                Array.Clear(data, 0, data.Length);
                while (true)
                {
                    // Read returns 0 at the end of the current entry, which ends the copy.
                    int nSize = zipStream.Read(data, 0, data.Length);
                    if (nSize > 0)
                        streamWriter.Write(data, 0, nSize);
                    else
                        break;
                }
                streamWriter.Close();
            }
        }

        zipStream.Close();
        streamZipPack.Close();
    }

    private static bool IsInsideFolder(string filePath, string baseFullPath)
    {
        // Both sides are full paths, so this is an ordinal prefix match and a difference only in
        // case counts as outside.
        string fullPath = Path.GetFullPath(filePath);
        return fullPath.StartsWith(baseFullPath, StringComparison.Ordinal);
    }
}
