/*
 * Path and file helpers. They build a relative path case-insensitively, look up the casing a path
 * has on disk, and compare two files byte by byte or line by line. A writer leaves a file
 * untouched, with its write time unchanged, when its lines would stay the same.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;

namespace BuildTasks
{
    static class FileUtils
    {
        /// <summary>
        /// memcmp from the C runtime returns zero when the first count bytes of both buffers match.
        /// </summary>
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int memcmp(byte[] b1, byte[] b2, long count);

        /// <summary>
        /// Splits both paths on separators and counts the leading segments that match
        /// case-insensitively. It then writes one '..' per leftover base segment and appends the
        /// rest of the target. E.g. C:\a\b\c.txt relative to C:\a\d shares two segments and needs
        /// one '..', giving ..\b\c.txt.
        /// </summary>
        public static String GetRelativePath(String strAbsolutePath, String strRelativeToDir)
        {
            var arrRelativeToDirChars = strRelativeToDir.Trim(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);
            var oAbsolutePathChars = strAbsolutePath.Trim(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);

            int nPosition = 0;
            for (int i = 0; i < Math.Min(arrRelativeToDirChars.Length, oAbsolutePathChars.Length); i++)
                if (!arrRelativeToDirChars[i].ToLower().Equals(oAbsolutePathChars[i].ToLower()))
                    break;
                else
                    nPosition++;

            // With no shared first segment, such as a different drive, the absolute path comes
            // back unchanged.
            if (nPosition == 0)
                return strAbsolutePath;

            String strRetVal = String.Empty;
            for (int i = nPosition; i < arrRelativeToDirChars.Length; i++)
            {
                if (i > nPosition)
                    strRetVal += Path.DirectorySeparatorChar;

                strRetVal += "..";
            }

            // When the base is an ancestor of the target no '..' is written, so the result starts
            // with '.', e.g. .\b\c.txt.
            if (strRetVal.Length == 0)
                strRetVal = ".";

            for (int i = nPosition; i < oAbsolutePathChars.Length; i++)
            {
                if (i < oAbsolutePathChars.Length)
                    strRetVal += Path.DirectorySeparatorChar;

                strRetVal += oAbsolutePathChars[i];
            }

            return strRetVal;
        }

        /// <summary>
        /// Searches the parent directory with the name as the pattern, so the entry returned
        /// carries the casing stored on disk. A path that is neither a file nor a directory only
        /// gets its slashes normalized and goes through GetFullPath.
        /// </summary>
        public static string GetNameOnDisk(string path)
        {
            path = path.Replace('/', Path.DirectorySeparatorChar);
            if (File.Exists(path))
            {
                path = Directory.GetFiles(Path.GetDirectoryName(path), Path.GetFileName(path))[0];
            }
            else if (Directory.Exists(path))
            {
                // The trailing separator is trimmed first; otherwise GetFileName would be empty
                // and GetDirectoryName would name the directory itself. The separator is added
                // back afterwards.
                bool hasTerminalSlash = path[path.Length - 1] == Path.DirectorySeparatorChar;
                var trimmed = path.TrimEnd('/', '\\');
                path = Directory.GetDirectories(Path.GetDirectoryName(trimmed), Path.GetFileName(trimmed))[0];
                if (hasTerminalSlash)
                {
                    path = path + Path.DirectorySeparatorChar;
                }
            }
            return Path.GetFullPath(path);
        }

        /// <summary>
        /// Different lengths return false at once. Otherwise both files are read in 64 KiB chunks
        /// and compared with memcmp; a mismatched read count or any differing byte returns false.
        /// </summary>
        public static bool FileCompare(string fileA, string fileB)
        {
            FileInfo fi0 = new FileInfo(fileA);
            FileInfo fi1 = new FileInfo(fileB);

            if (fi0.Length != fi1.Length)
                return false;

            const long cnCompBytes = 65536;

            byte[] buf = new byte[cnCompBytes];
            byte[] buf2 = new byte[cnCompBytes];

            int iPos = 0;

            using (FileStream fs0 = fi0.OpenRead())
            using (FileStream fs1 = fi1.OpenRead())
            {
                while (iPos < fi0.Length)
                {
                    var bytes = (int)Math.Min(cnCompBytes, fi0.Length - iPos);
                    var bytes0 = fs0.Read(buf, 0, (int)bytes);
                    var bytes1 = fs1.Read(buf2, 0, bytes);

                    if (bytes0 != bytes1)
                    {
                        return false;
                    }

                    var bEqual = memcmp(buf, buf2, bytes);

                    if (bEqual != 0)
                    {
                        return false;
                    }

                    iPos += bytes;
                }
            }

            return true;
        }

        public static int FileCompareByLine(string fileA, string fileB)
        {
            var linesB = File.ReadAllLines(fileB);
            return FileCompareByLine(fileA, linesB);
        }

        /// <summary>
        /// Returns 0 only for equal line counts and equal lines. Differing counts return the count
        /// difference without reading the content, e.g. 5 lines against 3 gives 2. Otherwise it
        /// returns the first nonzero case-sensitive string.Compare result.
        /// </summary>
        public static int FileCompareByLine(string fileA, string[] linesB)
        {
            var linesA = File.ReadAllLines(fileA);
            if (linesA.Length == linesB.Length)
            {
                for (int i = 0; i < linesA.Length && i < linesB.Length; ++i)
                {
                    int test = string.Compare(linesA[i], linesB[i], false);
                    if (test != 0)
                        return test;
                }
            }

            return linesA.Length - linesB.Length;
        }

        /// <summary>
        /// The file is written only when it is missing or FileCompareByLine finds a difference.
        /// </summary>
        public static void WriteAllLinesIfDifferent(string path, IEnumerable<string> contents)
        {
            var linesOut = contents.ToArray();
            if (!File.Exists(path) || FileCompareByLine(path, linesOut) != 0)
            {
                File.WriteAllLines(path, contents);
            }
        }
    }
}
