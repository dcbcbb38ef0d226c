/*
 * Writes the start of an MSBuild-style project XML document. It adds a marker comment node, then a
 * Project root carrying DefaultTargets, ToolsVersion and the MSBuild namespace, and it has helpers
 * that set attributes on any element. Each call appends to the document in call order, so a caller
 * that wants the marker first calls CreateXmlDeclaration before CreateXmlRoot.
 */
using RSG.Base.Logging.Universal;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ProjectGenerator.Exporters
{
    public class AndroidBuildExporter : ExporterBase
    {
        public AndroidBuildExporter(IUniversalLog log, string mangle, bool unity, bool exportsProjects, bool exportsSolutions)
            : base(log, mangle, unity, exportsProjects, exportsSolutions)
        {
        }

        protected void CreateXmlDeclaration(XmlDocument doc)
        {
            // The marker is added as a comment node in front of the root element.
            XmlComment textNode = doc.CreateComment("// !$*UTF8*$!");
            doc.AppendChild(textNode);
        }

        protected XmlElement CreateXmlRoot(XmlDocument doc)
        {
            // Xml root
            XmlElement root = doc.CreateElement("Project");
            // An XmlDocument accepts only one root element, so calling this twice on the same
            // document throws.
            doc.AppendChild(root);
            AppendAttributes(doc, root, new Dictionary<string, string>
								{
									{"DefaultTargets", "Build"},
									{"ToolsVersion", "4.0"},
									{
										"xmlns", "http://schemas.microsoft.com/developer/msbuild/2003"
									}
								});
            return root;
        }
        protected static void AppendAttribute(XmlDocument doc, XmlElement element,
										  string attributeName, string attributeValue)
        {
            XmlAttribute attribute = doc.CreateAttribute(attributeName);
            attribute.Value = attributeValue;
            // If the element already has an attribute of the same name, that attribute is replaced
            // rather than added a second time.
            element.Attributes.Append(attribute);
        }

        protected static void AppendAttributes(XmlDocument doc, XmlElement element,
											   Dictionary<string, string> attributes)
        {
            foreach (System.Collections.Generic.KeyValuePair<string, string> pair in attributes)
            {
                AppendAttribute(doc, element, pair.Key, pair.Value);
            }
        }
    }
}
