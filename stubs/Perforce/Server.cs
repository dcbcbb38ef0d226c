// Stand-in for a Perforce server: its state kept in a folder of this machine. The folder named by
// the P4ROOT setting holds depot/ (the head revision of every submitted file, under its path below
// //depot/) and server.xml (head revisions and actions, have revisions, opened files and pending
// changelists). A file copied into depot/ with no entry in server.xml is at revision 1, added.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace RSG.SourceControl.Perforce
{
    internal class DepotFile
    {
        public String Depot;
        public int HeadRevision;
        public FileAction HeadAction;
    }

    internal class OpenedFile
    {
        public String Depot;
        public String Client;
        public String User;
        public FileAction Action;
        public int Change;
    }

    internal class PendingChange
    {
        public int Number;
        public String User;
        public String Client;
        public String Description;
        public ChangelistState Status;
    }

    internal class Server
    {
        public const String DEPOT_PREFIX = "//depot/";
        private const String STATE_FILE = "server.xml";

        private readonly String m_root;
        public int NextChange = 1;
        public readonly Dictionary<String, DepotFile> Files = new Dictionary<String, DepotFile>();
        public readonly Dictionary<String, int> Haves = new Dictionary<String, int>();
        public readonly List<OpenedFile> Opened = new List<OpenedFile>();
        public readonly List<PendingChange> Changes = new List<PendingChange>();

        private Server(String root)
        {
            m_root = root;
        }

        /// <summary>
        /// Where the head revision of a depot file is kept.
        /// </summary>
        public String ContentPath(String depot)
        {
            return Path.Combine(m_root, "depot", depot.Substring(DEPOT_PREFIX.Length).Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// The client's have revision of a file: as recorded, else the head revision (a client is
        /// taken as synced to head).
        /// </summary>
        public int HaveRevision(String client, DepotFile file)
        {
            int have;
            // Unlike a real Perforce server, where a file the client has never synced has no have
            // revision, this stub reports the head revision. A file therefore reads as behind head
            // only when a Have entry in server.xml records an older revision.
            return Haves.TryGetValue(client + "|" + file.Depot, out have) ? have : file.HeadRevision;
        }

        public static Server Load(String root)
        {
            Server server = new Server(root);
            String depotDir = Path.Combine(root, "depot");
            if (Directory.Exists(depotDir))
            {
                foreach (String file in Directory.GetFiles(depotDir, "*", SearchOption.AllDirectories))
                {
                    String depot = DEPOT_PREFIX + file.Substring(depotDir.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
                    server.Files[depot] = new DepotFile { Depot = depot, HeadRevision = 1, HeadAction = FileAction.Add };
                }
            }
            String stateFile = Path.Combine(root, STATE_FILE);
            if (!File.Exists(stateFile))
            {
                return server;
            }
            XElement state = XDocument.Load(stateFile).Root;
            server.NextChange = (int?)state.Attribute("nextChange") ?? 1;
            foreach (XElement e in state.Elements("File"))
            {
                String depot = (String)e.Attribute("depot");
                server.Files[depot] = new DepotFile { Depot = depot, HeadRevision = (int)e.Attribute("headRev"), HeadAction = Parse<FileAction>(e, "headAction") };
            }
            foreach (XElement e in state.Elements("Have"))
            {
                server.Haves[(String)e.Attribute("client") + "|" + (String)e.Attribute("depot")] = (int)e.Attribute("rev");
            }
            foreach (XElement e in state.Elements("Open"))
            {
                server.Opened.Add(new OpenedFile
                {
                    Depot = (String)e.Attribute("depot"), Client = (String)e.Attribute("client"), User = (String)e.Attribute("user"),
                    Action = Parse<FileAction>(e, "action"), Change = (int)e.Attribute("change"),
                });
            }
            foreach (XElement e in state.Elements("Change"))
            {
                server.Changes.Add(new PendingChange
                {
                    Number = (int)e.Attribute("number"), User = (String)e.Attribute("user"), Client = (String)e.Attribute("client"),
                    Description = (String)e.Attribute("desc"), Status = Parse<ChangelistState>(e, "status"),
                });
            }
            return server;
        }

        public void Save()
        {
            XElement state = new XElement("Server", new XAttribute("nextChange", NextChange));
            state.Add(Files.Values.Select(f => new XElement("File", new XAttribute("depot", f.Depot),
                new XAttribute("headRev", f.HeadRevision), new XAttribute("headAction", f.HeadAction))));
            state.Add(Haves.Select(h => new XElement("Have", new XAttribute("client", h.Key.Split('|')[0]),
                new XAttribute("depot", h.Key.Split('|')[1]), new XAttribute("rev", h.Value))));
            state.Add(Opened.Select(o => new XElement("Open", new XAttribute("depot", o.Depot), new XAttribute("client", o.Client),
                new XAttribute("user", o.User), new XAttribute("action", o.Action), new XAttribute("change", o.Change))));
            state.Add(Changes.Select(c => new XElement("Change", new XAttribute("number", c.Number), new XAttribute("user", c.User),
                new XAttribute("client", c.Client), new XAttribute("desc", c.Description), new XAttribute("status", c.Status))));
            new XDocument(state).Save(Path.Combine(m_root, STATE_FILE));
        }

        private static T Parse<T>(XElement e, String attribute) where T : struct
        {
            return (T)Enum.Parse(typeof(T), (String)e.Attribute(attribute), true);
        }
    }
}
