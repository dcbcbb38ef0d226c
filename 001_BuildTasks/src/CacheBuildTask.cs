/*
 * Base MSBuild task. WaitForInstance blocks until a machine-wide named mutex is free, then
 * releases it at once; the mutex is keyed by the assembly's Guid attribute and a cleaned name.
 * Execute returns false unless a subclass overrides it.
 */
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace BuildTasks
{
    public class CacheBuildTask : Task
    {
        protected void WaitForInstance(String name)
        {
            var assembly = Assembly.GetExecutingAssembly();
            string appGuid = ((GuidAttribute)assembly.GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0)).Value;
            // The name is lowercased and ':', '\' and '/' are removed, so C:\Src\A becomes csrca.
            string guid = String.Format(@"Global\{{{0}}}_{1}", appGuid, name.ToLower().Replace(":","").Replace(@"\", "").Replace("/",""));
            Mutex mutex = new Mutex(false, guid);
            try
            {
                mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                ;// continue
            }
            mutex.ReleaseMutex();
            mutex.Close();
        }

        public override bool Execute()
        {
            return false;
        }
    }
}
