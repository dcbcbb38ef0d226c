namespace ProjectGenerator
{
    /// <summary>
    /// Sony platforms, e.g. Orbis
    /// </summary>
    public class SCEPlatformAttribute : PlatformAttribute
    {
        /// <summary>
        /// Sony platforms use their own sanitizer setting name.
        /// </summary>
        public override string ASANSetting { get; set; } = "AddressSanitizer";
    }
    
}
