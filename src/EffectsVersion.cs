using System;

namespace Effects {
    /// <summary>
    /// Version check.
    /// </summary>
    public static class EffectsVersion {
        /// <summary>
        /// The version string of the designed version of the project.
        /// </summary>
        public const string VersionString = "0.17.3";
        /// <summary>
        /// The version string of the compiled DLL.
        /// </summary>
        public const string DLLVersionString = "0.0.0";

        /// <summary>
        /// The version of this compiled DLL.
        /// </summary>
        public static readonly Version Version = new Version(VersionString);
    }
}
