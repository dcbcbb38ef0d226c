/*
 * Holds one custom build command as four plain text settings. None has a default, so each starts
 * null until a caller or serializer sets it.
 */
using System;

namespace ProjectGenerator.Independent
{
    [Serializable]
    public class CustomCommand
    {
        #region Properties
        public String Command
        {
            get;
            set;
        }
        public String Description
        {
            get;
            set;
        }
        public String Outputs
        {
            get;
            set;
        }
        public String Dependencies
        {
            get;
            set;
        }
        #endregion
    }
}
