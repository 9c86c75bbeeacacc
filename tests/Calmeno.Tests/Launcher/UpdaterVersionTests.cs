using System;
using Calmeno.Editor;
using Xunit;

namespace Calmeno.Tests.Launcher
{
    public class UpdaterVersionTests
    {
        /// <summary>
        /// The editor's Updater offers the installer only when the manifest's version is newer than its own:
        /// an older major version with a higher minor one is not an update.
        /// </summary>
        [Fact]
        public void OlderVersionIsNoUpdate()
        {
            Version current = typeof(Updater).Assembly.GetName().Version;

            Assert.False(Updater.Instance.CheckVersion((current.Major - 1) + "." + (current.Minor + 1) + ".0.0"));
        }
    }
}
