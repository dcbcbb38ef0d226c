// Stand-in for the Perforce client library (RSG.SourceControl.Perforce): a connection to the
// server of Server.cs, set up by the settings P4ROOT (the server's folder), P4USER, P4CLIENT and
// P4CLIENTROOT (the workspace root, which maps to //depot/). It runs the commands the program uses:
// add, edit, reopen, revert and changes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using P4API;
using P4API.Exceptions;

namespace RSG.SourceControl.Perforce
{
    public enum FileAction
    {
        None,
        Add,
        Edit,
        Delete,
        Branch,
        Integrate,
    }

    public enum ChangelistState
    {
        Pending,
        Submitted,
    }

    /// <summary>
    /// Whether the client library writes what it does to the console.
    /// </summary>
    public class P4Log
    {
        public bool Enabled { get; set; }
    }

    public class P4 : IDisposable
    {
        private static readonly P4Log s_log = new P4Log();
        private String m_clientRoot;

        public static P4Log Log
        {
            get { return s_log; }
        }

        public String CallingProgram { get; set; }
        public String Port { get; private set; }
        public String User { get; private set; }
        public String Client { get; private set; }
        public bool IsConnected { get; private set; }

        public P4()
        {
            // Port here holds a folder path read from P4ROOT, and Connect only checks that the
            // folder exists, unlike Perforce, where P4PORT names a server address that the client
            // opens a connection to.
            Port = Environment.GetEnvironmentVariable("P4ROOT");
            User = Environment.GetEnvironmentVariable("P4USER") ?? Environment.UserName;
            Client = Environment.GetEnvironmentVariable("P4CLIENT") ?? Environment.MachineName;
        }

        /// <summary>
        /// Fails with P4APIExceptions when no server is set up or the client has no root.
        /// </summary>
        public void Connect()
        {
            if (String.IsNullOrEmpty(Port) || !Directory.Exists(Port))
            {
                throw new P4APIExceptions(String.Format("Connect to server failed; check $P4ROOT ({0}).", Port));
            }
            String root = Environment.GetEnvironmentVariable("P4CLIENTROOT");
            if (String.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                throw new P4APIExceptions(String.Format("Client '{0}' unknown - its root $P4CLIENTROOT ({1}) does not exist.", Client, root));
            }
            m_clientRoot = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            IsConnected = true;
        }

        public void Dispose()
        {
            IsConnected = false;
        }

        internal Server LoadServer()
        {
            if (!IsConnected)
            {
                Connect();
            }
            return Server.Load(Port);
        }

        /// <summary>
        /// The depot path of a depot or local path; null when a local path is outside the client's
        /// root.
        /// </summary>
        internal String ToDepot(String path)
        {
            if (path.StartsWith(Server.DEPOT_PREFIX))
            {
                return path;
            }
            String full = Path.GetFullPath(path.Replace('\\', '/'));
            if (!full.StartsWith(m_clientRoot, StringComparison.Ordinal))
            {
                return null;
            }
            return Server.DEPOT_PREFIX + full.Substring(m_clientRoot.Length).Replace(Path.DirectorySeparatorChar, '/');
        }

        internal String ToLocal(String depot)
        {
            return Path.Combine(m_clientRoot, depot.Substring(Server.DEPOT_PREFIX.Length).Replace('/', Path.DirectorySeparatorChar));
        }

        public P4RecordSet Run(String command, params String[] args)
        {
            return Run(command, false, args);
        }

        /// <summary>
        /// Runs a command; what fails comes back in the result's Errors.
        /// </summary>
        public P4RecordSet Run(String command, bool verbose, params String[] args)
        {
            Server server = LoadServer();
            P4RecordSet result = new P4RecordSet();
            List<String> files = new List<String>();
            String change = null;
            bool unchangedOnly = false;
            Dictionary<String, String> flags = new Dictionary<String, String>();
            for (int i = 0; i < args.Length; ++i)
            {
                if (args[i] == "-a")
                {
                    unchangedOnly = true;
                }
                else if (args[i].StartsWith("-") && i + 1 < args.Length)
                {
                    // Any dash argument other than -a takes the next argument as its value. This
                    // is unlike p4, where switches such as -n take no value; in this stub such a
                    // switch would consume the following file name.
                    flags[args[i]] = args[++i];
                }
                else
                {
                    files.Add(args[i]);
                }
            }
            flags.TryGetValue("-c", out change);
            int changeNumber = 0;
            if (command != "changes" && change != null && change != "default" &&
                (!Int32.TryParse(change, out changeNumber) || !server.Changes.Any(c => c.Number == changeNumber && c.Status == ChangelistState.Pending)))
            {
                result.Errors.Add(String.Format("Change {0} unknown.", change));
                return result;
            }
            switch (command)
            {
                case "add":
                case "edit":
                    foreach (String file in files)
                    {
                        Open(server, result, file, command == "add" ? FileAction.Add : FileAction.Edit, changeNumber);
                    }
                    break;
                case "reopen":
                    foreach (String file in files)
                    {
                        OpenedFile opened = Opened(server, result, file);
                        if (opened != null)
                        {
                            opened.Change = changeNumber;
                        }
                    }
                    break;
                case "revert":
                    foreach (String file in files)
                    {
                        OpenedFile opened = Opened(server, result, file);
                        if (opened != null)
                        {
                            Revert(server, result, opened, unchangedOnly);
                        }
                    }
                    break;
                case "changes":
                    String user, client, status;
                    flags.TryGetValue("-u", out user);
                    flags.TryGetValue("-c", out client);
                    flags.TryGetValue("-s", out status);
                    foreach (PendingChange c in server.Changes.Where(c => (user == null || c.User == user) && (client == null || c.Client == client) &&
                        (status == null || String.Equals(c.Status.ToString(), status, StringComparison.OrdinalIgnoreCase))).OrderByDescending(c => c.Number))
                    {
                        P4Record record = new P4Record();
                        // Each record carries only the change and desc fields, unlike tagged p4
                        // changes output, which also gives user, client, status and time.
                        record.Fields["change"] = c.Number.ToString();
                        record.Fields["desc"] = c.Description;
                        result.Records.Add(record);
                    }
                    break;
                default:
                    result.Errors.Add(String.Format("Unknown command.  Try 'p4 help' for info ({0}).", command));
                    break;
            }
            server.Save();
            return result;
        }

        public P4PendingChangelist CreatePendingChangelist(String description)
        {
            Server server = LoadServer();
            PendingChange change = new PendingChange
            {
                Number = server.NextChange++, User = User, Client = Client, Description = description, Status = ChangelistState.Pending,
            };
            server.Changes.Add(change);
            server.Save();
            return new P4PendingChangelist { Number = change.Number };
        }

        private void Open(Server server, P4RecordSet result, String file, FileAction action, int change)
        {
            String depot = ToDepot(file);
            if (depot == null)
            {
                result.Errors.Add(file + " - file(s) not in client view.");
                return;
            }
            OpenedFile opened = server.Opened.FirstOrDefault(o => o.Depot == depot && o.Client == Client);
            DepotFile head;
            // The test is only whether the depot holds a head revision that is not a delete.
            // Unlike Perforce, the stub does not check whether the client has synced the file, so
            // Edit here accepts a file whose have revision is 0, where p4 edit would report it as
            // not on client.
            bool atHead = server.Files.TryGetValue(depot, out head) && head.HeadAction != FileAction.Delete;
            String local = ToLocal(depot);
            if (opened != null)
            {
                if (opened.Action != action)
                {
                    result.Errors.Add(String.Format("{0} - can't {1} (already opened for {2})", depot, action.ToString().ToLower(), opened.Action.ToString().ToLower()));
                }
                return;
            }
            if (action == FileAction.Add && atHead)
            {
                result.Errors.Add(depot + " - can't add existing file");
                return;
            }
            if (action == FileAction.Edit && !atHead)
            {
                result.Errors.Add(depot + " - file(s) not on client.");
                return;
            }
            if (action == FileAction.Add && !File.Exists(local))
            {
                result.Errors.Add(local + " - file(s) not found.");
                return;
            }
            if (action == FileAction.Edit && File.Exists(local))
            {
                File.SetAttributes(local, File.GetAttributes(local) & ~FileAttributes.ReadOnly);
            }
            opened = new OpenedFile { Depot = depot, Client = Client, User = User, Action = action, Change = change };
            server.Opened.Add(opened);
        }

        private OpenedFile Opened(Server server, P4RecordSet result, String file)
        {
            String depot = ToDepot(file);
            OpenedFile opened = server.Opened.FirstOrDefault(o => o.Depot == depot && o.Client == Client);
            if (opened == null)
            {
                result.Errors.Add(file + " - file(s) not opened on this client.");
            }
            return opened;
        }

        /// <summary>
        /// Reverting an edit puts the head revision back and makes the file read-only; with
        /// unchangedOnly, only edits whose content equals the head revision are reverted.
        /// </summary>
        private void Revert(Server server, P4RecordSet result, OpenedFile opened, bool unchangedOnly)
        {
            String local = ToLocal(opened.Depot);
            String head = server.ContentPath(opened.Depot);
            if (unchangedOnly)
            {
                if (opened.Action != FileAction.Edit || !File.Exists(local) || !File.Exists(head) ||
                    !File.ReadAllBytes(local).SequenceEqual(File.ReadAllBytes(head)))
                {
                    return;
                }
            }
            if (opened.Action == FileAction.Edit && File.Exists(head))
            {
                if (File.Exists(local))
                {
                    File.SetAttributes(local, File.GetAttributes(local) & ~FileAttributes.ReadOnly);
                }
                File.Copy(head, local, true);
                File.SetAttributes(local, File.GetAttributes(local) | FileAttributes.ReadOnly);
            }
            server.Opened.Remove(opened);
        }
    }
}
