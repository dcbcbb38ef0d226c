using System.Collections.Generic;
using System.Linq;
using System.Xml;
using RSG.Base.Logging.Universal;

using ProjectGenerator.Independent;

namespace ProjectGenerator.Exporters
{
    /// <summary>
    /// Shared XmlDocument helpers for Apple exporters; each node is appended in call order.
    /// </summary>
    public class AppleBuildExporter : ExporterBase
    {
        #region Constructors

        public AppleBuildExporter(IUniversalLog log, string mangle, bool unity, bool exportsProjects, bool exportsSolutions)
            : base(log, mangle, unity, exportsProjects, exportsSolutions)
        {
        }

        #endregion
        #region Xml Creation Methods

        /// <summary>
        /// Creates the initial UTF8 marker text for the project document.
        /// </summary>
        /// <param name="doc"></param>
        protected void CreateXmlDeclaration(XmlDocument doc)
        {
            // The marker is added as a comment node, so it must be appended before the root element,
            // and the document is expected to begin with it.
            XmlComment xmltext = doc.CreateComment("// !$*UTF8*$!");
            doc.AppendChild(xmltext);
        }

        /// <summary>
        /// Attaches the 'Project' root under the supplied document and return a reference to it.
        /// </summary>
        /// <param name="doc"></param>
        protected XmlElement CreateXmlRoot(XmlDocument doc)
        {
            // XmlDocument allows only one document element, so calling this twice on the same
            // document throws.
            XmlElement project = doc.CreateElement("Project");
            doc.AppendChild(project);

            // The xmlns value is set as a plain attribute after the element is created, so the
            // element itself stays in no namespace.
            AppendAttributes(doc, project,
                new Dictionary<string, string>()
                {
					{ "DefaultTargets", "Build" }, 
					{ "ToolsVersion", "4.0" }, 
					{ "xmlns", "http://schemas.microsoft.com/developer/msbuild/2003"  } 
                });

            return project;
        }

        /// <summary>
        /// Utility XML function for appending attributes.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="element"></param>
        /// <param name="attributeName"></param>
        /// <param name="attributeValue"></param>
        protected static void AppendAttribute(XmlDocument doc, XmlElement element, string attributeName, string attributeValue)
        {
            XmlAttribute attribute = doc.CreateAttribute(attributeName);
            attribute.Value = attributeValue;
            // Appending an attribute whose name is already present replaces the earlier value
            // instead of adding a duplicate.
            element.Attributes.Append(attribute);
        }

        protected static void AppendAttributes(XmlDocument doc, XmlElement element, Dictionary<string, string> attributes)
        {
            // Attributes are appended in the dictionary's enumeration order.
            foreach (var kvp in attributes)
            {
                AppendAttribute(doc, element, kvp.Key, kvp.Value);
            }
        }

        #endregion
    }
}
