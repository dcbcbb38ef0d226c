// Stand-in for the Perforce client library (P4API, P4API.Exceptions): the record sets that a
// Perforce command returns, a new pending changelist, and the client's exception.
using System;
using System.Collections;
using System.Collections.Generic;

namespace P4API
{
    /// <summary>
    /// One record of a command's output: its named fields.
    /// </summary>
    public class P4Record
    {
        internal readonly Dictionary<String, String> Fields = new Dictionary<String, String>();
    }

    /// <summary>
    /// The error messages of a command.
    /// </summary>
    public class P4ErrorList : List<String>
    {
        public int Length
        {
            get { return Count; }
        }
    }

    /// <summary>
    /// What a command returns: its records, and its errors rather than an exception.
    /// </summary>
    public class P4RecordSet : IEnumerable<P4Record>
    {
        internal readonly List<P4Record> Records = new List<P4Record>();

        public P4ErrorList Errors { get; private set; }

        public P4RecordSet()
        {
            Errors = new P4ErrorList();
        }

        public IEnumerator<P4Record> GetEnumerator()
        {
            return Records.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class P4PendingChangelist
    {
        public int Number { get; internal set; }
    }
}

namespace P4API.Exceptions
{
    /// <summary>
    /// Thrown when the client cannot reach its server or the server refuses a request.
    /// </summary>
    public class P4APIExceptions : Exception
    {
        public P4APIExceptions(String message)
            : base(message)
        {
        }
    }
}
