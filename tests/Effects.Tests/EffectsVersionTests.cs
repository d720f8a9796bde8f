/*
 * Checks that EffectsVersion.Version parses to 0.17.3 and that DLLVersionString equals the first
 * three parts of the assembly's own version.
 */
using System;
using Xunit;

namespace Effects.Tests {
    public class EffectsVersionTests {
        [Fact]
        public void VersionIsParsedAndDllVersionNamesTheAssembly() {
            Assert.Equal(new Version(0, 17, 3), EffectsVersion.Version);
            Assert.Equal(EffectsVersion.DLLVersionString, typeof(EffectsVersion).Assembly.GetName().Version.ToString(3));
        }
    }
}
