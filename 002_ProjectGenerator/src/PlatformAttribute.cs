/*
 * Declares attributes that describe a project's target platform and the exporter type behind it,
 * plus a record pairing an exception with a message. Platform attributes override virtual property
 * defaults along an inheritance chain, so each subclass keeps every default it does not override.
 */
using System;

namespace ProjectGenerator
{
    // Attribute which denotes the supported platform of a project
    public class PlatformAttribute : Attribute
    {
        public virtual bool exportsVcxproj { get; set; } = true;
        public virtual bool hasLayoutFolder { get; set; } = false;
        public virtual bool MSPlatform { get; set; } = false;
        public virtual bool deployable { get; set; } = false;
        public virtual bool skipCopyingSymbolsToOutputDirectory { get; set; } = false;
        public virtual string ASANSetting { get; set; } = string.Empty;
    }

    /// <summary>
    /// Win32 platform project
    /// </summary>
    public class Win32PlatformAttribute : PlatformAttribute
    {
        public override bool skipCopyingSymbolsToOutputDirectory { get; set; } = true;

        public override string ASANSetting { get; set; } = "EnableASAN";

        public override bool MSPlatform { get; set; } = true;
    }

    /// <summary>
    /// Durango platform project
    /// </summary>
    public class XboxPlatformAttribute : Win32PlatformAttribute
    {
        /// <summary>
        /// Xbox keeps Win32's ASAN setting and MSPlatform true but sets symbol-copy skipping back
        /// to false, so symbols are copied again.
        /// </summary>
        public override bool skipCopyingSymbolsToOutputDirectory { get; set; } = false;

        public override bool deployable { get; set; } = true;

        public override bool hasLayoutFolder { get; set; } = true;
    }

    public class ExportAttribute : Attribute
    {
        public Type exporter;
        /// <summary>
        /// Stays Platform.Invalid unless set, for example through a named argument where the
        /// attribute is applied.
        /// </summary>
        public Platform targetsPlatform = Platform.Invalid;

        public ExportAttribute(Type exporterType)
        {
            exporter = exporterType;
        }

    }

    class UnityAttribute : Attribute
    {
    }

    // Record for managing exceptions which may occur during the compile phase
    internal class ExceptionInfo
    {
        public Exception exception;
        public string message;
    }
}
