/*
 * Holds one build event as a command line and a description. Both start as empty strings, so
 * neither is null after construction.
 */
using System;
using System.Xml.Serialization;
using LitJson;

namespace ProjectGenerator.Independent
{
    [Serializable]
    public class ProjectBuildEvent
    {
        public ProjectBuildEvent()
        {
            this.Command = String.Empty;
            this.Description = String.Empty;
        }
       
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
    }
}
