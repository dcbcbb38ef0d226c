/*
 * Creates a throwaway workspace and server folder in the temp directory and runs
 * ProjectGenerator.exe under mono inside that workspace. A test writes files with Write, copies
 * them into the server depot with Submit, runs the program with Run, and then checks the results
 * with Read, Exists and the returned Result. The Environment map holds P4 variables that point at
 * both folders. Dispose deletes the whole temp tree, so call it only after the last Run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Tests.ProjectGenerator
{
    /// <summary>
    /// A temporary Perforce workspace with its server folder, where the built program is started as
    /// the README says (mono with MONO_IOMAP=all), with the Perforce replacement set up.
    /// </summary>
    public class Workspace : IDisposable
    {
        public readonly string Root;
        public readonly string Server;
        /// <summary>
        /// Each Run copies these entries into the child process after MONO_IOMAP is set. A test can
        /// therefore change them between runs, or override MONO_IOMAP.
        /// </summary>
        public readonly Dictionary<string, string> Environment = new Dictionary<string, string>();

        public Workspace()
        {
            // Root and Server share one GUID-named parent, which Dispose deletes as a whole. The
            // "N" format gives 32 hex digits with no dashes.
            string top = Path.Combine(Path.GetTempPath(), "pg_" + Guid.NewGuid().ToString("N"));
            Root = Path.Combine(top, "ws");
            Server = Path.Combine(top, "p4");
            Directory.CreateDirectory(Root);
            Directory.CreateDirectory(Server);
            Environment["P4ROOT"] = Server;
            Environment["P4CLIENTROOT"] = Root;
            Environment["P4USER"] = "tester";
            Environment["P4CLIENT"] = "tester_ws";
            Environment["BROWSER"] = "true";
        }

        public void Dispose()
        {
            // Attributes are reset first so that read-only files cannot make the recursive delete
            // fail.
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(Root), "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }
            Directory.Delete(Path.GetDirectoryName(Root), true);
        }

        public string Full(string relative)
        {
            return Path.Combine(Root, relative);
        }

        public string Write(string relative, string text)
        {
            string path = Full(relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public string Read(string relative)
        {
            return File.ReadAllText(Full(relative));
        }

        public bool Exists(string relative)
        {
            return File.Exists(Full(relative));
        }

        /// <summary>
        /// Puts a file into the depot at head, as if it had been submitted and synced.
        /// </summary>
        public void Submit(string relative)
        {
            // The relative path is mirrored under Server/depot. Submitting the same file again
            // overwrites the earlier head copy.
            string depot = Path.Combine(Server, "depot", relative);
            Directory.CreateDirectory(Path.GetDirectoryName(depot));
            File.Copy(Full(relative), depot, true);
        }

        /// <summary>
        /// Starts the program in the workspace root and waits for it.
        /// </summary>
        public Result Run(params string[] args)
        {
            string bin = Path.GetDirectoryName(new Uri(typeof(Workspace).Assembly.CodeBase).LocalPath);
            // Goes four levels up from the test assembly folder, then into the generator's bin
            // folder. The configuration folder is taken from the test bin's parent; for
            // .../bin/Debug/net48 that parent is Debug.
            string exe = Path.GetFullPath(Path.Combine(bin, "..", "..", "..", "..", "002_ProjectGenerator", "bin",
                new DirectoryInfo(bin).Parent.Name, "net48", "ProjectGenerator.exe"));
            StringBuilder arguments = new StringBuilder("\"" + exe + "\"");
            foreach (string arg in args)
            {
                // Each argument is wrapped in quotes so that arguments containing spaces stay
                // whole.
                arguments.Append(" \"" + arg + "\"");
            }
            ProcessStartInfo start = new ProcessStartInfo("mono", arguments.ToString())
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = Root,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            foreach (var pair in Environment)
            {
                start.EnvironmentVariables[pair.Key] = pair.Value;
            }
            StringBuilder output = new StringBuilder();
            using (Process process = new Process { StartInfo = start })
            {
                // Both streams append to one builder, so lines appear in arrival order. The lock
                // is needed because the two handlers can run on different threads.
                process.OutputDataReceived += (s, e) => { lock (output) { output.AppendLine(e.Data); } };
                process.ErrorDataReceived += (s, e) => { lock (output) { output.AppendLine(e.Data); } };
                process.Start();
                // Closing stdin means any read by the program sees end of input instead of
                // hanging.
                process.StandardInput.Close();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // 240000 ms is four minutes. On timeout the process is killed and the exception
                // names the arguments.
                if (!process.WaitForExit(240000))
                {
                    process.Kill();
                    throw new TimeoutException("ProjectGenerator " + string.Join(" ", args));
                }
                // After the timed wait, the parameterless wait also lets the asynchronous readers
                // finish, so Output is complete.
                process.WaitForExit();
                return new Result { ExitCode = process.ExitCode, Output = output.ToString() };
            }
        }

        public class Result
        {
            public int ExitCode;
            public string Output;

            public override string ToString()
            {
                // For exit code 1 this gives "exit 1:" followed by the captured output.
                return "exit " + ExitCode + ":\n" + Output;
            }
        }
    }
}
