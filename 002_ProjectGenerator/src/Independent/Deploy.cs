/*
 * Extends SettingExtender with deployment settings: a remote root, a deploy type and a file list.
 */
using System;
using System.Collections.Generic;

namespace ProjectGenerator.Independent
{
    [Serializable]
    public class Deploy : SettingExtender
    {
        /// <summary>
        /// Starts each value empty rather than null, so DeployFiles can be appended to at once.
        /// </summary>
        public Deploy()
        {
            RemoteRoot = String.Empty;
            DeployType = String.Empty;
            DeployFiles = new List<String>();
        }

        public String RemoteRoot
        {
            get;
            set;
        }

        public List<String> DeployFiles
        {
            get;
            set;
        }

        public String DeployType
        {
            get;
            set;
        }
    }
}
