/*
 * Shared base exporter offering XML helpers to derived exporters: a leading marker comment, a
 * Project root with tools version 4.0, and attribute helpers. The constructor passes the log,
 * mangle, unity and export flags unchanged to ExporterBase.
 */
using System.Collections.Generic;
using System.Linq;
using ProjectGenerator.Independent;
using System.Xml;
using RSG.Base.Logging.Universal;

namespace ProjectGenerator.Exporters
{
    class IOSVSBuildExporter : ExporterBase
    {
        public IOSVSBuildExporter(IUniversalLog log, string mangle, bool unity, bool exportsProjects, bool exportsSolutions)
            : base(log, mangle, unity, exportsProjects, exportsSolutions)
        {
        }

        protected void CreateXmlDeclaration(XmlDocument doc)
        {
            // Adds the "// !$*UTF8*$!" marker as a comment node directly under the document, before
            // the root element, so that it is the first thing written.
            XmlComment textNode = doc.CreateComment("// !$*UTF8*$!");
            doc.AppendChild(textNode);
        }

        /// <summary>
        /// Appends a Project root with ToolsVersion 4.0. Calling CreateXmlDeclaration first keeps
        /// the marker comment ahead of the root. Because a document holds only one root element,
        /// this should be called once per document.
        /// </summary>
        protected XmlElement CreateXmlRoot(XmlDocument doc)
        {
            XmlElement root = doc.CreateElement("Project");
            doc.AppendChild(root);
            AppendAttributes(doc, root,
                new Dictionary<string, string>()
                    {
                        { "DefaultTargets", "Build" }, { "ToolsVersion", "4.0" }, {
                            "xmlns", "http://schemas.microsoft.com/developer/msbuild/2003"
                        }
                    });
            return (root);
        }

        protected static void AppendAttribute(XmlDocument doc, XmlElement element, string attributeName, string attributeValue)
        {
            // The attribute is created by the same document that owns the element, so it can be
            // appended to that element.
            XmlAttribute attribute = doc.CreateAttribute(attributeName);
            attribute.Value = attributeValue;
            element.Attributes.Append(attribute);
        }

        protected static void AppendAttributes(XmlDocument doc, XmlElement element, Dictionary<string, string> attributes)
        {
            // Each pair is added as one attribute in enumeration order. An empty dictionary adds
            // nothing.
            foreach (KeyValuePair<string, string> pair in attributes)
            {
                AppendAttribute(doc, element, pair.Key, pair.Value);
            }
        }
    }
}
