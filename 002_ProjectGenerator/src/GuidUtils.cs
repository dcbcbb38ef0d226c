using System;
using System.IO;

namespace ProjectGenerator
{
    /// <summary>
    /// A small static class for dealing with guids.
    /// </summary>
    public static class GuidUtils
    {
        /// <summary>
        /// The canonical guid text representing a guid we don't know.
        /// </summary>
        public static readonly string UNKNOWN_GUID = "????????-????-????-????-????????????";

        /// <summary>
        /// Returns the whole file contents upper-cased, with trailing CR/LF removed. Leading
        /// whitespace and other trailing whitespace are kept.
        /// </summary>
        public static string ReadFile(string guidFilename)
        {
            StreamReader sr = new StreamReader(guidFilename);
            string guid = sr.ReadToEnd().TrimEnd('\r', '\n').ToUpper();
            sr.Close();
            return guid;
        }
    }
}
