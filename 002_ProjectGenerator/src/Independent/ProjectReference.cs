/*
 * Holds a reference path and a flag saying whether the referenced item is copied locally.
 */
using System;

namespace ProjectGenerator.Independent
{
    [Serializable]
    public class ProjectReference
    {
        #region Properties
        public String Path
        {
            get;
            set;
        }

        public Boolean CopyLocal
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Path starts empty and CopyLocal starts true, so a reference copies locally unless it is
        /// turned off.
        /// </summary>
        public ProjectReference()
        {
            this.Path = String.Empty;
            this.CopyLocal = true;
        }
        #endregion // Constructor
    }
}
