/*
 * Enumerates the platforms the generator knows and attaches each platform's text through
 * attributes. MakeFile gives the name used in makefile text, and MakefilePlatformSuffix gives a
 * suffix string. Most members also carry one category attribute: PlatformAttribute, SCEPlatform,
 * XboxPlatform or Win32Platform. IOS, Android, OSX, All and Linux have no category attribute, and
 * Invalid has no attributes at all.
 */
using System;

namespace ProjectGenerator
{
    /// <summary>
    /// Relevant enums/interfaces for usage
    /// </summary>
    #region Enum
    public enum Platform
    {
        /// <summary>
        /// For Ps3 the MakeFile name and the suffix differ, PS3 against Psn, as they do for Xbox360
        /// and Win64; for every other member the two strings match.
        /// </summary>
        [MakeFile("PS3")]
        [MakefilePlatformSuffix("Psn")]
        [PlatformAttribute()]
        Ps3,

        [MakeFile("ORBIS")]
        [MakefilePlatformSuffix("Orbis")]
        [SCEPlatform()]
        Orbis,

        [MakeFile("Xbox 360")]
        [MakefilePlatformSuffix("Xenon")]
        [XboxPlatform()]
        Xbox360,

        [MakeFile("Durango")]
        [MakefilePlatformSuffix("Durango")]
        [XboxPlatform()]
        Durango,

        [MakeFile("Win32")]
        [MakefilePlatformSuffix("Win32")]
        [Win32Platform()]
        Win32,

        [MakeFile("x86")]
        [MakefilePlatformSuffix("x86")]
        [Win32Platform()]
        x86,

        [MakeFile("AnyCPU")]
        [MakefilePlatformSuffix("AnyCPU")]
        [Win32Platform()]
        AnyCPU,

        [MakeFile("x64")]
        [MakefilePlatformSuffix("x64")]
        [Win32Platform()]
        x64,

        /// <summary>
        /// Win64 shares the MakeFile name "x64" with the x64 member above it. Only the suffix,
        /// Win64 against x64, tells the two apart.
        /// </summary>
        [MakeFile("x64")]
        [MakefilePlatformSuffix("Win64")]
        [Win32Platform()]
        Win64,

        [MakeFile("IOS")]
        [MakefilePlatformSuffix("IOS")]
        IOS,

        [MakeFile("Android")]
        [MakefilePlatformSuffix("Android")]
        Android,

        [MakeFile("OSX")]
        [MakefilePlatformSuffix("OSX")]
        OSX,

        [MakeFile("All")]
        [MakefilePlatformSuffix("All")]
        All,

        /// <summary>
        /// Vulkan and DX12 carry Win32Platform, the same category attribute as Win32, x86, AnyCPU,
        /// x64, Win64 and Gaming_Desktop_x64.
        /// </summary>
        [MakeFile("Vulkan")]
        [MakefilePlatformSuffix("Vulkan")]
        [Win32Platform()]
        Vulkan,

        [MakeFile("DX12")]
        [MakefilePlatformSuffix("DX12")]
        [Win32Platform()]
        DX12,

        [MakeFile("Linux")]
        [MakefilePlatformSuffix("Linux")]
        Linux,

        [MakeFile("Yeti")]
        [MakefilePlatformSuffix("Yeti")]
        [PlatformAttribute()]
        Yeti,

        [MakeFile("GGP")]
        [MakefilePlatformSuffix("GGP")]
        [PlatformAttribute()]
        GGP,

		[MakeFile("NX64")]
		[MakefilePlatformSuffix("NX64")]
		[PlatformAttribute()]
        NX64,

        [MakeFile("NVN")]
        [MakefilePlatformSuffix("NVN")]
        [PlatformAttribute()]
        NVN,

        [MakeFile("Neo")]
        [MakefilePlatformSuffix("Neo")]
        [PlatformAttribute()]
        Neo,

        [MakeFile("Scorpio")]
        [MakefilePlatformSuffix("Scorpio")]
        [XboxPlatform()]
        Scorpio,

        [MakeFile("Prospero")]
        [MakefilePlatformSuffix("Prospero")]
        [SCEPlatform()]
        Prospero,

        /// <summary>
        /// The identifiers use underscores where the strings use dots, because C# names cannot
        /// contain dots. Gaming_Desktop_x64 is therefore written as "Gaming.Desktop.x64" in both
        /// attributes.
        /// </summary>
        [MakeFile("Gaming.Desktop.x64")]
        [MakefilePlatformSuffix("Gaming.Desktop.x64")]
        [Win32Platform()]
        Gaming_Desktop_x64,

        [MakeFile("Gaming.Xbox.Scarlett.x64")]
        [MakefilePlatformSuffix("Gaming.Xbox.Scarlett.x64")]
        [XboxPlatform()]
        Gaming_Xbox_Scarlett_x64,

        [MakeFile("Gaming.Xbox.XboxOne.x64")]
        [MakefilePlatformSuffix("Gaming.Xbox.XboxOne.x64")]
        [XboxPlatform()]
        Gaming_Xbox_XboxOne_x64,

        /// <summary>
        /// Max carries a MakeFile name, a suffix and PlatformAttribute like the members above it;
        /// only Invalid follows it.
        /// </summary>
        [MakeFile("Max")]
        [MakefilePlatformSuffix("Max")]
        [PlatformAttribute()]
        Max,

        //Used to invalidate value.
        Invalid
    }
    #endregion
}
