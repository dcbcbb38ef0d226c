/*
 * Compares and locates files, and writes output without touching a target whose content would not
 * change. GetRelativePath and GetNameOnDisk work on path strings and the disk. FileCompare checks
 * bytes with the C runtime memcmp, and FileCompareByLine checks text lines. The two stream types
 * write to a temporary file when the target exists, and on Close copy it over the target only when
 * the bytes differ.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace ProjectGenerator.Utils
{
    public static class FileUtils
    {
        /// <summary>
        /// C runtime byte comparison; zero means the first count bytes of both arrays match.
        /// </summary>
        [DllImport( "msvcrt.dll", CallingConvention = CallingConvention.Cdecl )]
        static extern int memcmp( byte[] b1, byte[] b2, long count );

        /// <summary>
        /// Counts the leading directories both paths share, ignoring case; with none shared, the
        /// absolute path comes back unchanged. It then adds one .. per leftover directory of the
        /// base, or . when none remain, followed by the rest of the absolute path. Example on
        /// Windows: C:\a\b\c.txt against C:\a\d gives ..\b\c.txt, and against C:\a gives .\b\c.txt.
        /// </summary>
        public static string GetRelativePath( string strAbsolutePath, string strRelativeToDir )
        {
            string[] arrRelativeToDirs = strRelativeToDir.Trim( Path.DirectorySeparatorChar ).Split( Path.DirectorySeparatorChar );
            string[] arrAbsoluteDirs = strAbsolutePath.Trim( Path.DirectorySeparatorChar ).Split( Path.DirectorySeparatorChar );

            int iMatchingDirsCount = 0;
            for ( int i = 0; i < Math.Min( arrRelativeToDirs.Length, arrAbsoluteDirs.Length ); i++ )
            {
                if ( !arrRelativeToDirs[i].ToLower().Equals( arrAbsoluteDirs[i].ToLower() ) )
                {
                    break;
                }
                iMatchingDirsCount++;
            }

            if ( iMatchingDirsCount == 0 )
            {
                return strAbsolutePath;
            }

            string strRelativePath = string.Empty;
            for ( int i = iMatchingDirsCount; i < arrRelativeToDirs.Length; i++ )
            {
                if ( i > iMatchingDirsCount )
                {
                    strRelativePath += Path.DirectorySeparatorChar;
                }
                strRelativePath += "..";
            }

            if ( strRelativePath.Length == 0 )
            {
                strRelativePath = ".";
            }

            for ( int i = iMatchingDirsCount; i < arrAbsoluteDirs.Length; i++ )
            {
                if ( i < arrAbsoluteDirs.Length )
                {
                    strRelativePath += Path.DirectorySeparatorChar;
                }
                strRelativePath += arrAbsoluteDirs[i];
            }

            return strRelativePath;
        }

        /// <summary>
        /// Returns the full path spelled as the disk lists it, found by searching the parent
        /// directory for the name. Forward slashes become the platform separator first. A directory
        /// keeps its trailing separator, and one with no parent keeps its given spelling. A path
        /// that does not exist is only made full.
        /// </summary>
        public static string GetNameOnDisk( String path )
        {
            path = path.Replace( '/', Path.DirectorySeparatorChar );
            if ( File.Exists( path ) )
            {
                path = Directory.GetFiles( Path.GetDirectoryName( Path.GetFullPath( path ) ), Path.GetFileName( path ) )[0];
            }
            else if ( Directory.Exists( path ) )
            {
                bool wasEndingSlash = path[path.Length - 1] == Path.DirectorySeparatorChar;
                // Trailing separators are removed so GetDirectoryName yields the parent;
                // wasEndingSlash lets one be put back after the lookup.
                string perfDirOnly = Path.GetFullPath( path ).TrimEnd( '/', '\\' );
                string parentDir = Path.GetDirectoryName( perfDirOnly );

                if ( parentDir != null )
                {
                    path = Directory.GetDirectories( parentDir, Path.GetFileName( perfDirOnly ) )[0];
                    if ( wasEndingSlash )
                    {
                        path += Path.DirectorySeparatorChar;
                    }
                }
            }
            return Path.GetFullPath( path );
        }

        /// <summary>
        /// Different lengths mean different files; otherwise both are read in blocks of up to 65536
        /// bytes and compared with memcmp. Example: a 150000-byte file is read as 65536, 65536 and
        /// 18928 bytes. Both files must exist.
        /// </summary>
        public static bool FileCompare( String fileA, String fileB )
        {
            FileInfo _fileA = new FileInfo( fileA );
            FileInfo _fileB = new FileInfo( fileB );
            if ( _fileA.Length != _fileB.Length )
            {
                return false;
            }

            long BUF_SIZE = 65536;
            byte[] bytesA = new byte[BUF_SIZE];
            byte[] bytesB = new byte[BUF_SIZE];

            int iPos = 0;
            using ( FileStream a = _fileA.OpenRead() )
            using ( FileStream b = _fileB.OpenRead() )
            {
                while ( iPos < _fileA.Length )
                {
                    int iSizeToRead = (int)Math.Min( BUF_SIZE, _fileA.Length - iPos );
                    int iARead = a.Read( bytesA, 0, iSizeToRead );
                    int iBRead = b.Read( bytesB, 0, iSizeToRead );
                    if ( iARead != iBRead )
                    {
                        return false;
                    }
                    if ( memcmp( bytesA, bytesB, iSizeToRead ) != 0 )
                    {
                        return false;
                    }
                    iPos += iSizeToRead;
                }
            }

            return true;
        }

        public static int FileCompareByLine( String fileA, String fileB )
        {
            string[] bLines = File.ReadAllLines( fileB );
            return FileCompareByLine( fileA, bLines );
        }

        /// <summary>
        /// Zero means equal. With equal line counts, the first differing line decides through a
        /// case-sensitive String.Compare. With different counts no line is compared and the result
        /// is A's count minus B's, so 3 lines against 5 gives -2.
        /// </summary>
        public static int FileCompareByLine( String fileA, String[] linesB )
        {
            string[] aLines = File.ReadAllLines( fileA );

            if ( aLines.Length == linesB.Length )
            {
                for ( int i = 0; i < aLines.Length && i < linesB.Length; i++ )
                {
                    int ret = String.Compare( aLines[i], linesB[i], false );
                    if ( ret != 0 )
                    {
                        return ret;
                    }
                }
            }
            return aLines.Length - linesB.Length;
        }

        /// <summary>
        /// Writes the file only when it is new or its lines differ, so an unchanged file keeps its
        /// timestamp.
        /// </summary>
        public static void WriteAllLinesIfDifferent( String path, IEnumerable<String> contents )
        {
            // ReadAllLines drops line endings, so a file that differs only in line endings or a
            // final newline counts as unchanged and is not rewritten.
            if ( !File.Exists( path ) || FileUtils.FileCompareByLine( path, contents.ToArray() ) != 0 )
            {
                File.WriteAllLines( path, contents );
            }
        }
    }

    /// <summary>
    /// Writes directly to a missing target, otherwise to a temporary file that Close merges into
    /// the target. FileWasUpdated is meaningful only after Close.
    /// </summary>
    internal class TemporaryStream : StreamWriter
    {
        private string filename;
        private bool fileWasUpdated;

        public TemporaryStream( string path )
            : base( TestTempName( path ) )
        {
            filename = Path.GetFullPath( path );
        }

        public override void Close()
        {
            // The name is taken before base.Close releases BaseStream; without a stream the target
            // name is used, which skips the merge.
            string tempPath = base.BaseStream != null ? ((FileStream)this.BaseStream).Name : filename;
            base.Close();
            fileWasUpdated = true;
            if ( filename != tempPath )
            {
                if ( !FileUtils.FileCompare( filename, tempPath ) )
                {
                    // The read-only attribute is cleared so File.Copy can overwrite the target.
                    File.SetAttributes( filename, File.GetAttributes( filename ) & ~FileAttributes.ReadOnly );
                    File.Copy( tempPath, filename, true );
                }
                else
                {
                    fileWasUpdated = false;
                }
                File.Delete( tempPath );
            }
        }

        public bool FileWasUpdated()
        {
            return fileWasUpdated;
        }

        /// <summary>
        /// A missing target is written in place; an existing one gets a new empty file from
        /// Path.GetTempFileName.
        /// </summary>
        private static string TestTempName( string path )
        {
            if ( !File.Exists( path ) )
            {
                return path;
            }
            return Path.GetTempFileName();
        }
    }

    /// <summary>
    /// Same scheme over a plain FileStream, except that a temporary file is used only when mode is
    /// Create and the target already exists.
    /// </summary>
    internal class TemporaryFileStream : FileStream
    {
        private string filename;
        private bool fileWasUpdated;

        public TemporaryFileStream( string path, FileMode mode, FileAccess access, FileShare share )
            : base( TestTempName( path, mode ), mode, access, share )
        {
            filename = Path.GetFullPath( path );
        }

        public override void Close()
        {
            base.Close();
            string tempPath = this.Name;
            fileWasUpdated = true;
            if ( filename != tempPath )
            {
                if ( !FileUtils.FileCompare( tempPath, filename ) )
                {
                    File.SetAttributes( filename, File.GetAttributes( filename ) & ~FileAttributes.ReadOnly );
                    File.Copy( tempPath, filename, true );
                }
                else
                {
                    fileWasUpdated = false;
                }
                File.Delete( tempPath );
                // Setting filename to the temporary path makes a later Close see equal names and
                // skip the compare, copy and delete.
                filename = tempPath;
            }
        }

        public bool FileWasUpdated()
        {
            return fileWasUpdated;
        }

        private static string TestTempName( string path, FileMode mode )
        {
            if ( mode != FileMode.Create || !File.Exists( path ) )
            {
                return path;
            }
            return Path.GetTempFileName();
        }
    }
}
