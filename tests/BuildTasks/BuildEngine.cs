/*
 * Records what MSBuild tasks log during a test. Errors go to Errors, while messages, warnings and
 * custom events all go to Messages, so a test can read either list after Execute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Build.Framework;

namespace Tests.BuildTasks
{
    /// <summary>
    /// The least an MSBuild host gives a task: somewhere to log.
    /// </summary>
    class BuildEngine : IBuildEngine
    {
        public List<string> Messages = new List<string>();
        public List<string> Errors = new List<string>();

        public bool ContinueOnError { get { return false; } }
        public int LineNumberOfTaskNode { get { return 0; } }
        public int ColumnNumberOfTaskNode { get { return 0; } }
        public string ProjectFileOfTaskNode { get { return "test.proj"; } }

        /// <summary>
        /// A task that tries to build another project throws here, which fails the test rather than
        /// going on without the build.
        /// </summary>
        public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs) { throw new NotSupportedException(); }
        public void LogCustomEvent(CustomBuildEventArgs e) { Messages.Add(e.Message); }
        public void LogErrorEvent(BuildErrorEventArgs e) { Errors.Add(e.Message); }
        public void LogMessageEvent(BuildMessageEventArgs e) { Messages.Add(e.Message); }
        /// <summary>
        /// Warnings are kept with messages, so Errors holds only logged errors.
        /// </summary>
        public void LogWarningEvent(BuildWarningEventArgs e) { Messages.Add(e.Message); }
    }
}
