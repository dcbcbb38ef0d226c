/*
 * Shared writing helpers for exporters: a subclass opens _document in Export, then emits lines
 * through WriteLine, each prefixed with the current tab indent. Indentation is a stack of absolute
 * tab counts, not increments; Push sets a level and Pop restores the one below.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace ProjectGenerator.Exporters
{
    /// <summary>
    /// Base class for project file exporters.
    /// </summary>
    public abstract class BaseFileExporter
    {
        public abstract Boolean Export(String filePath);

        protected BaseFileExporter(String filePath)
        {
            _filePath = filePath;
            // The base level 0 stays on the stack so a Pop after any Push can Peek; one Pop too
            // many throws from Stack.Peek.
            this.PushTableture(0);
        }

        protected static String SubstPathWithEnvironment(String path)
        {
            // Only $(ProjectDir) is stripped; e.g. "$(ProjectDir)src/a.c" becomes "src/a.c".
            path = path.Replace("$(ProjectDir)", String.Empty);
            return path;
        }

        protected void WriteLine(String line)
        {
            // Lines written while no document is open are dropped.
            if (null != this._document)
            {
                this._document.WriteLine(this._tableture + line);
            }
        }

        protected void WriteLineEnvSubst(IDictionary<String, String> env, String line)
        {
            this.WriteLine(SubstPathWithEnvironment(line));
        }

        protected void PushTableture(Int32 numTabs)
        {
            this._tabletureStack.Push(numTabs);
            this.SetTableture(numTabs);
        }

        protected void PopTableture()
        {
            this._tabletureStack.Pop();
            this.SetTableture(this._tabletureStack.Peek());
        }

        protected void SetTableture(Int32 numTabs)
        {
            this._tableture = String.Empty;
            for (Int32 i = 0; i < numTabs; i++)
            {
                this._tableture += "\t";
            }
        }

        protected String GetFilePath()
        {
            return this._filePath;
        }

        protected StreamWriter _document;

        private String _filePath;

        private Stack<Int32> _tabletureStack = new Stack<Int32>();
        private String _tableture = "";
    }

} // ProjectGenerator.Exporters namespace
