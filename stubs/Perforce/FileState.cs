// Stand-in for the Perforce client library (RSG.SourceControl.Perforce, .Util): what the server
// knows of files (fstat), where local files map in the depot (where), changelists, and reading a
// record's fields.
using System;
using System.Collections.Generic;
using System.Linq;
using P4API;
using P4API.Exceptions;

namespace RSG.SourceControl.Perforce
{
    public class FileState
    {
        public String DepotFilename { get; private set; }
        public String ClientFilename { get; private set; }
        public FileAction HeadAction { get; private set; }
        public int HeadRevision { get; private set; }
        public int HaveRevision { get; private set; }
        public FileAction OpenAction { get; private set; }
        /// <summary>
        /// The changelist the file is opened in; 0 is the default changelist.
        /// </summary>
        public uint Changelist { get; private set; }

        /// <summary>
        /// The state of each file, given by its local or depot path, that the depot holds or the
        /// client has opened; other files are left out, as fstat leaves them out.
        /// </summary>
        public static FileState[] Create(P4 p4, String[] files)
        {
            Server server = p4.LoadServer();
            List<FileState> states = new List<FileState>();
            foreach (String depot in files.Select(p4.ToDepot).Where(d => d != null))
            {
                DepotFile head;
                server.Files.TryGetValue(depot, out head);
                OpenedFile opened = server.Opened.FirstOrDefault(o => o.Depot == depot && o.Client == p4.Client);
                if (head == null && opened == null)
                {
                    continue;
                }
                states.Add(new FileState
                {
                    DepotFilename = depot,
                    ClientFilename = p4.ToLocal(depot),
                    HeadAction = head == null ? FileAction.None : head.HeadAction,
                    HeadRevision = head == null ? 0 : head.HeadRevision,
                    HaveRevision = head == null ? 0 : server.HaveRevision(p4.Client, head),
                    OpenAction = opened == null ? FileAction.None : opened.Action,
                    Changelist = opened == null ? 0u : (uint)opened.Change,
                });
            }
            return states.ToArray();
        }
    }

    public class FileMapping
    {
        /// <summary>
        /// Whether the file is in the client's view, that is below its root.
        /// </summary>
        public bool Mapped { get; private set; }
        public String DepotFilename { get; private set; }

        public static FileMapping[] Create(P4 p4, String[] localFiles)
        {
            p4.LoadServer();
            return localFiles.Select(f => new FileMapping { DepotFilename = p4.ToDepot(f), Mapped = p4.ToDepot(f) != null }).ToArray();
        }
    }

    public class Changelist
    {
        public int Number { get; private set; }
        public ChangelistState Status { get; private set; }

        /// <summary>
        /// Opens an existing changelist; 0 is the client's default changelist.
        /// </summary>
        public Changelist(P4 p4, int number)
        {
            Number = number;
            Status = ChangelistState.Pending;
            if (number == 0)
            {
                return;
            }
            PendingChange change = p4.LoadServer().Changes.FirstOrDefault(c => c.Number == number);
            if (change == null)
            {
                throw new P4APIExceptions(String.Format("Change {0} unknown.", number));
            }
            Status = change.Status;
        }
    }
}

namespace RSG.SourceControl.Perforce.Util
{
    public static class RecordParser
    {
        /// <summary>
        /// The value of the record's field; null when the record has no such field.
        /// </summary>
        public static String GetStringField(P4Record record, String fieldName)
        {
            String value;
            return record.Fields.TryGetValue(fieldName, out value) ? value : null;
        }
    }
}
