using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;

namespace ProjectGenerator.Exporters
{
    /// <summary>
    /// Shared XmlDocument helpers for the MSBuild (vcxproj, csproj, filters and props) exporters.
    /// A Target, Platform or configuration argument puts the MSBuild Condition for that
    /// configuration or platform on the element; Platform.All and null give no condition.
    /// </summary>
    public class MSBuildExporter : ExporterBase
    {
        #region Constants

        public static readonly string MSBUILD_IMPORT = "Import";
        public static readonly string MSBUILD_IMPORTGROUP = "ImportGroup";
        public static readonly string MSBUILD_ITEMDEFINITIONGROUP = "ItemDefinitionGroup";
        public static readonly string MSBUILD_ITEMGROUP = "ItemGroup";
        public static readonly string MSBUILD_PROPERTYGROUP = "PropertyGroup";

        private static readonly string MSBUILD_NAMESPACE = "http://schemas.microsoft.com/developer/msbuild/2003";
        private static readonly string MSBUILD_CONDITION = "Condition";

        #endregion

        /// <summary>
        /// Elements created with keepIfEmpty false that have no content yet, with the node they go
        /// after in their parent (null: first). They are attached once something is put in them.
        /// </summary>
        private static readonly ConditionalWeakTable<XmlElement, Tuple<XmlElement, XmlNode>> pendingElements =
            new ConditionalWeakTable<XmlElement, Tuple<XmlElement, XmlNode>>();

        #region Constructors

        public MSBuildExporter(IUniversalLog log, string mangle, bool unity, bool exportsProjects, bool exportsSolutions)
            : base(log, mangle, unity, exportsProjects, exportsSolutions)
        {
        }

        #endregion

        /// <summary>
        /// Whether the toolset imports Directory.Build.props itself; VS2017 and later do.
        /// </summary>
        protected virtual bool SupportsDirectoryBuildProps
        {
            get { return true; }
            set { }
        }

        #region Xml Creation Methods

        /// <summary>
        /// The xml declaration every MSBuild file starts with.
        /// </summary>
        protected void CreateXmlDeclaration(XmlDocument doc)
        {
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
        }

        /// <summary>
        /// The project file root: &lt;Project DefaultTargets="Build" ToolsVersion="4.0" xmlns=...&gt;.
        /// </summary>
        protected virtual XmlElement CreateXmlRoot(XmlDocument doc)
        {
            XmlElement root = doc.CreateElement("Project");
            doc.AppendChild(root);
            AppendAttributes(doc, root, new Dictionary<string, string>
                {
                    { "DefaultTargets", "Build" },
                    { "ToolsVersion", "4.0" },
                    { "xmlns", MSBUILD_NAMESPACE }
                });
            return root;
        }

        /// <summary>
        /// The root of a .vcxproj.filters file.
        /// </summary>
        protected virtual XmlElement CreateFiltersXmlRoot(XmlDocument doc)
        {
            return CreateBaseXmlRoot(doc);
        }

        /// <summary>
        /// The root of a property sheet: &lt;Project ToolsVersion="4.0" xmlns=...&gt;.
        /// </summary>
        protected XmlElement CreateBaseXmlRoot(XmlDocument doc)
        {
            XmlElement root = doc.CreateElement("Project");
            doc.AppendChild(root);
            AppendAttributes(doc, root, new Dictionary<string, string>
                {
                    { "ToolsVersion", "4.0" },
                    { "xmlns", MSBUILD_NAMESPACE }
                });
            return root;
        }

        #endregion

        #region Static Xml Helpers

        public static void AppendAttribute(XmlDocument doc, XmlElement element, string attributeName, string attributeValue)
        {
            XmlAttribute attribute = doc.CreateAttribute(attributeName);
            attribute.Value = attributeValue;
            element.Attributes.Append(attribute);
            Attach(element);
        }

        public static void AppendAttributes(XmlDocument doc, XmlElement element, Dictionary<string, string> attributes)
        {
            foreach (KeyValuePair<string, string> pair in attributes)
            {
                AppendAttribute(doc, element, pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// An element with the condition of the target (null: none) that is not yet attached.
        /// </summary>
        public static XmlElement CreateElement(XmlDocument doc, string name, Target target)
        {
            return CreateElement(doc, name, Condition(target));
        }

        public static XmlElement CreateElement(XmlDocument doc, string name, Platform platform)
        {
            return CreateElement(doc, name, Condition(platform));
        }

        /// <summary>
        /// Appends child to parent. With keepIfEmpty false an element with neither attributes nor
        /// children is left out.
        /// </summary>
        public static void AppendChild(XmlElement parent, XmlElement child, bool keepIfEmpty)
        {
            if (keepIfEmpty || child.HasAttributes || child.HasChildNodes)
            {
                parent.AppendChild(child);
                Attach(parent);
            }
        }

        /// <summary>
        /// Appends a new element with the condition of the target (null: none). With keepIfEmpty
        /// false the element is only written once it gets an attribute or a child.
        /// </summary>
        public static XmlElement AppendElement(XmlDocument doc, XmlElement parent, string name, Target target, bool keepIfEmpty = true)
        {
            return Append(parent, CreateElement(doc, name, target), keepIfEmpty);
        }

        public static XmlElement AppendElementWithAttribute(XmlDocument doc, XmlElement parent, string name, string attributeName, string attributeValue, Target target = null, bool keepIfEmpty = true)
        {
            XmlElement element = AppendElement(doc, parent, name, null, keepIfEmpty);
            AppendAttribute(doc, element, attributeName, attributeValue);
            AppendCondition(doc, element, Condition(target));
            return element;
        }

        public static XmlElement AppendElementWithAttribute(XmlDocument doc, XmlElement parent, string name, string attributeName, string attributeValue, Platform platform, bool keepIfEmpty = true)
        {
            XmlElement element = AppendElement(doc, parent, name, null, keepIfEmpty);
            AppendAttribute(doc, element, attributeName, attributeValue);
            AppendCondition(doc, element, Condition(platform));
            return element;
        }

        public static XmlElement AppendElementWithAttributes(XmlDocument doc, XmlElement parent, string name, Dictionary<string, string> attributes, Target target = null)
        {
            XmlElement element = AppendElement(doc, parent, name, target);
            AppendAttributes(doc, element, attributes);
            return element;
        }

        /// <summary>
        /// Appends &lt;name&gt;text&lt;/name&gt;; a null text gives an empty element.
        /// </summary>
        public static XmlElement AppendElementWithTextNode(XmlDocument doc, XmlElement parent, string name, string text)
        {
            return AppendElementWithTextNode(doc, parent, name, text, (Target)null);
        }

        public static XmlElement AppendElementWithTextNode(XmlDocument doc, XmlElement parent, KeyValuePair<string, string> nameAndText)
        {
            return AppendElementWithTextNode(doc, parent, nameAndText.Key, nameAndText.Value);
        }

        public static XmlElement AppendElementWithTextNode(XmlDocument doc, XmlElement parent, string name, string text, Target target, bool keepIfEmpty = true)
        {
            return AppendText(doc, AppendElement(doc, parent, name, target, keepIfEmpty), text);
        }

        public static XmlElement AppendElementWithTextNode(XmlDocument doc, XmlElement parent, string name, string text, Platform platform, bool keepIfEmpty = true)
        {
            return AppendText(doc, Append(parent, CreateElement(doc, name, platform), keepIfEmpty), text);
        }

        /// <summary>
        /// The element holds for the named configuration, on every platform.
        /// </summary>
        public static XmlElement AppendElementWithTextNode(XmlDocument doc, XmlElement parent, string name, string text, string configuration)
        {
            return AppendText(doc, Append(parent, CreateElement(doc, name, String.Format("'$(Configuration)'=='{0}'", configuration)), true), text);
        }

        #endregion

        #region Private Helpers

        private static string Condition(Target target)
        {
            return target == null ? null : String.Format("'$(Configuration)|$(Platform)'=='{0}|{1}'", target.Config, PlatformName(target.Platform));
        }

        private static string Condition(Platform platform)
        {
            return platform == Platform.All ? null : String.Format("'$(Platform)'=='{0}'", PlatformName(platform));
        }

        /// <summary>
        /// The platform as the project files name it; the iOS projects declare their
        /// configurations under the Win64 platform.
        /// </summary>
        private static string PlatformName(Platform platform)
        {
            return (platform == Platform.IOS ? Platform.Win64 : platform).EnumToString();
        }

        private static XmlElement CreateElement(XmlDocument doc, string name, string condition)
        {
            XmlElement element = doc.CreateElement(name);
            AppendCondition(doc, element, condition);
            return element;
        }

        private static void AppendCondition(XmlDocument doc, XmlElement element, string condition)
        {
            if (condition != null)
            {
                AppendAttribute(doc, element, MSBUILD_CONDITION, condition);
            }
        }

        private static XmlElement AppendText(XmlDocument doc, XmlElement element, string text)
        {
            if (text != null)
            {
                element.AppendChild(doc.CreateTextNode(text));
                Attach(element);
            }
            return element;
        }

        private static XmlElement Append(XmlElement parent, XmlElement child, bool keepIfEmpty)
        {
            if (keepIfEmpty || child.HasAttributes || child.HasChildNodes)
            {
                parent.AppendChild(child);
                Attach(parent);
            }
            else
            {
                pendingElements.Add(child, Tuple.Create(parent, parent.LastChild));
            }
            return child;
        }

        /// <summary>
        /// Puts a pending element, now that it has content, where it was appended.
        /// </summary>
        private static void Attach(XmlElement element)
        {
            Tuple<XmlElement, XmlNode> place;
            if (pendingElements.TryGetValue(element, out place))
            {
                pendingElements.Remove(element);
                place.Item1.InsertAfter(element, place.Item2);
                Attach(place.Item1);
            }
        }

        #endregion
    }
}
