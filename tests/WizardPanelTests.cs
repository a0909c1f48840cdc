/*
 * Checks that option values pass through the first wizard panel of each exporter and come back
 * unchanged: SetExportParams loads options into the panel and GetExportParams reads a new options
 * object out of it. The last test shows that a panel judged valid also stores its options, so a
 * panel built later with no options given loads them again, password included.
 */
using System.IO;
using Talnelio.Common.EcmDocuShareExporter;
using Talnelio.Host;
using Xunit;

namespace Talnelio.Tests
{
    public class WizardPanelTests
    {
        [Fact]
        public void OptionsSetOnThePanelComeBackFromIt()
        {
            var options = Program.ReadOptions(Path.Combine(DbExportTests.Root, "host", "db-options.xml"), "TimeZoneInfoId=Europe/Berlin", "MaxNosOfVersions=3");
            options.ExportWikiPageAsAspx = true;
            options.ExportedWikiPageLibraryList = LibraryType.PageLibrary;
            // The first panel returned for these options is the one under test; the options are
            // then loaded into it explicitly.
            var panel = (WizardPanelCustomOptions)new EcmDocuShareDBExporter().GetCustomOptionsPanels(options)[0];
            panel.SetExportParams(options);
            var back = (CustomOptions)panel.GetExportParams();
            Assert.Equal(LibraryType.PageLibrary, back.ExportedWikiPageLibraryList);
            // Schema and server come from the options file rather than the overrides, so the panel
            // must also return values the test never touched.
            Assert.Equal("dsadmin", back.DBSchema);
            Assert.Equal("localhost", back.DBServerInstance);
            Assert.Equal(3, back.MaxNosOfVersions);
            Assert.Equal(options.ExportVersions, back.ExportVersions);
        }

        [Fact]
        public void UtcComesBackFromThePanelAsAZone()
        {
            var options = Program.ReadOptions(Path.Combine(DbExportTests.Root, "host", "gateway-options.xml"));
            var panel = (WizardPanelCustomOptions)new EcmDocuShareExporter().GetCustomOptionsPanels(options)[0];
            panel.SetExportParams(options);
            // The time zone set in the gateway options file must come back as the zone id UTC.
            Assert.Equal("UTC", ((CustomOptions)panel.GetExportParams()).TimeZoneInfoId);
        }

        [Fact]
        public void AValidPanelSavesItsOptionsAndANewPanelLoadsThem()
        {
            Talnelio.Common.EcmExporter.MessageBoxes.MessageBoxManager.Instance.Silent = true;
            // Register runs before any panel is built; the options saved by IsValid are what the
            // later panel reads back.
            DSServerMap.ClientInstallation.Register();
            var exporter = new EcmDocuShareExporter();
            var options = Program.ReadOptions(Path.Combine(DbExportTests.Root, "host", "gateway-options.xml"), "UserName=bob", "MaxNosOfVersions=2");
            var panel = exporter.GetCustomOptionsPanels(options)[0];
            panel.SetExportParams(options);
            Assert.True(panel.IsValid());

            // Passing null asks for a panel with no options supplied; its values must match those
            // the valid panel saved, including the password taken from the options file.
            var loaded = (CustomOptions)exporter.GetCustomOptionsPanels(null)[0].GetExportParams();
            Assert.Equal("bob", loaded.UserName);
            Assert.Equal("secret", loaded.Password);
            Assert.Equal(2, loaded.MaxNosOfVersions);
        }
    }
}
