/*
 * Checks MainWindowViewModel's folder list and Settings XML serialization. FolderAdd refuses a
 * path already in the list whatever its case, and each entry's Status is recomputed as folders are
 * added or deleted, with IsFolderList tracking whether the list has entries. Settings are written
 * with Status ignored through attribute overrides and read back with a plain serializer.
 */
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using TSVerification;
using Xunit;

namespace Program.Tests
{
    public class TSVerificationTests
    {
        [Fact]
        public void FolderAdd_RefusesDuplicateIgnoringCaseAndMarksNestingBothWays()
        {
            var vm = new MainWindowViewModel();
            Assert.False(vm.IsFolderList);

            Assert.True(vm.FolderAdd(@"C:\Data\Sub"));
            // Same path in lower case is refused as a duplicate.
            Assert.False(vm.FolderAdd(@"c:\data\sub"));
            Assert.True(vm.FolderAdd(@"C:\Data"));
            Assert.True(vm.FolderAdd(@"C:\Data2"));
            Assert.True(vm.FolderAdd(@"C:\Data\Sub\Deep"));

            Assert.True(vm.IsFolderList);
            // In insertion order: Sub is 1 once its parent Data arrives later, Data and Data2 are
            // 0, since a shared name prefix does not make Data2 nested, and Deep is 1 under Sub.
            Assert.Equal(new[] { 1, 0, 0, 1 }, new[] { vm.FolderList[0].Status, vm.FolderList[1].Status, vm.FolderList[2].Status, vm.FolderList[3].Status });
        }

        [Fact]
        public void FolderDeleteCommand_RecomputesStatusesAndClearsIsFolderList()
        {
            var vm = new MainWindowViewModel();
            vm.FolderAdd(@"C:\Data");
            vm.FolderAdd(@"C:\Data\Sub");
            vm.FolderAdd(@"C:\Data\Sub\Deep");

            // Deleting C:\Data makes Sub top-level (0), while Deep stays 1 under Sub.
            vm.FolderDeleteCommand.Execute(vm.FolderList[0]);
            Assert.Equal(0, vm.FolderList[0].Status);
            Assert.Equal(1, vm.FolderList[1].Status);

            vm.FolderDeleteCommand.Execute(vm.FolderList[0]);
            Assert.Equal(0, vm.FolderList[0].Status);
            Assert.True(vm.IsFolderList);

            vm.FolderDeleteCommand.Execute(vm.FolderList[0]);
            // Removing the last folder clears IsFolderList.
            Assert.False(vm.IsFolderList);
        }

        [Fact]
        public void Settings_RoundTripThroughXmlSerializerWithoutStatus()
        {
            var overrides = new XmlAttributeOverrides();
            // Status is ignored only for writing; the reader below uses no overrides.
            overrides.Add(typeof(FolderListClass), "Status", new XmlAttributes { XmlIgnore = true });
            var written = new Settings
            {
                strCSVFolder = "/reports",
                iMaxNumberFolderList = 5,
                VerificationFolders = new ArrayList { new FolderListClass { Name = @"C:\Data", Status = 1 } }
            };
            var text = new StringWriter();
            new XmlSerializer(typeof(Settings), overrides).Serialize(text, written);

            var read = (Settings)new XmlSerializer(typeof(Settings)).Deserialize(new StringReader(text.ToString()));

            Assert.DoesNotContain("Status", text.ToString());
            Assert.Equal("/reports", read.strCSVFolder);
            Assert.Equal(5, read.iMaxNumberFolderList);
            // iMaxNumberVerificationFiles was never set, so 36000 is the value the test expects
            // Settings to give it by default.
            Assert.Equal(36000, read.iMaxNumberVerificationFiles);
            Assert.Equal(@"C:\Data", ((FolderListClass)Assert.Single(read.VerificationFolders)).Name);
        }
    }
}
