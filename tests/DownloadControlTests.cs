/*
 * Tests DownloadControl with xUnit against two kinds of location. Each test gets fresh temporary
 * folders, one given a UID file and one left empty. The whole class shares one loop-mounted ext2
 * image through a fixture, and the tests treat that image as a fixed drive. Mounting runs external
 * commands, so the tests need root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace DownloadControl.Tests
{
    // A 3 GB ext2 image mounted on a loop device: a drive of known size (needs root), marked as a card.
    public class MountedDrive : IDisposable
    {
        public readonly string Image = Path.GetTempFileName();
        public readonly string Root = NewFolder();

        public MountedDrive()
        {
            Run("truncate", "-s 3G " + Image);
            Run("mkfs.ext2", "-q -F " + Image);
            Run("mount", "-o loop " + Image + " " + Root);
            // This is written after the mount, so the UID file lands inside the ext2 file system
            // and not in the bare folder underneath.
            File.WriteAllText(Path.Combine(Root, "IXTADOR.UID"), "FIXED01\n");
        }

        public void Dispose()
        {
            // The unmount has to come first, because the mount point cannot be deleted while it is
            // still mounted.
            Run("umount", Root);
            Directory.Delete(Root);
            File.Delete(Image);
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }

        static void Run(string command, string arguments)
        {
            Process process = Process.Start(new ProcessStartInfo(command, arguments) { UseShellExecute = false });
            process.WaitForExit();
            // A nonzero exit makes the fixture's constructor throw, so the whole class fails
            // instead of running against a half-built drive.
            Assert.Equal(0, process.ExitCode);
        }
    }

    /// <summary>
    /// xUnit builds a new instance for each test, so control, card and noCard are fresh each time,
    /// while the mounted drive is built once.
    /// </summary>
    public class DownloadControlTests : IClassFixture<MountedDrive>, IDisposable
    {
        readonly DownloadControl control = new DownloadControl();
        readonly MountedDrive mounted;
        readonly string card = MountedDrive.NewFolder();
        readonly string noCard = MountedDrive.NewFolder();

        public DownloadControlTests(MountedDrive mounted)
        {
            this.mounted = mounted;
            File.WriteAllText(Path.Combine(card, "IXTADOR.UID"), "0123ABCD\n");
        }

        public void Dispose()
        {
            Directory.Delete(card, true);
            Directory.Delete(noCard, true);
        }

        [Fact]
        public void SayHelloGreets()
        {
            Assert.Equal("Welcome to ActiveX", control.SayHello());
        }

        [Fact]
        public void GetIxtaDorSDCardTypeClassesADriveBySize()
        {
            // A 3 GB drive is expected to report "4GB", and an unknown path gives an empty string.
            Assert.Equal("4GB", control.GetIxtaDorSDCardType(mounted.Root));
            Assert.Equal("", control.GetIxtaDorSDCardType("/no/such/drive"));
        }

        [Fact]
        public void WriteRightsObjectUnescapesThePathAndWritesUtf8OnlyOntoACard()
        {
            string path = Path.Combine(mounted.Root, "rights object.xml");
            // The escaped path has %20 for the space, so the write succeeds only if the control
            // unescapes it.
            Assert.True(control.WriteRightsObject(Uri.EscapeDataString(path), "<ro>Grüße</ro>"));
            Assert.Equal("<ro>Grüße</ro>", File.ReadAllText(path, Encoding.UTF8));
            // The write fails when the parent folder is missing or the folder has no UID file, and
            // it leaves no file behind.
            Assert.False(control.WriteRightsObject(Path.Combine(mounted.Root, "missing", "ro.xml"), "<ro/>"));
            Assert.False(control.WriteRightsObject(Path.Combine(noCard, "ro.xml"), "<ro/>"));
            Assert.False(File.Exists(Path.Combine(noCard, "ro.xml")));
        }

        [Fact]
        public void GetInterfaceSafetyOptionsAnswersSafeForUntrustedCallerAndData()
        {
            int supported, enabled;
            control.GetInterfaceSafetyOptions(0, out supported, out enabled);
            // 3 combines the untrusted-caller (1) and untrusted-data (2) flags.
            Assert.Equal(3, supported);
            Assert.Equal(3, enabled);
        }

        [Fact]
        public void GetUIDReadsTheCardsUID()
        {
            // The UID file's trailing newline is dropped.
            Assert.Equal("0123ABCD", control.GetUID(card));
            Assert.Equal("", control.GetUID(noCard));
        }

        [Fact]
        public void SetWriteProtectTurnsTheStatusOnAndOff()
        {
            Assert.True(control.SetWriteProtect(card, true));
            Assert.Equal(1, control.GetWriteProtectStatus(card));
            Assert.True(control.SetWriteProtect(card, false));
            Assert.Equal(0, control.GetWriteProtectStatus(card));
            Assert.False(control.SetWriteProtect(noCard, true));
            // -1 marks a folder without a UID file, distinct from 0 for unprotected.
            Assert.Equal(-1, control.GetWriteProtectStatus(noCard));
        }

        [Fact]
        public void GetDeviceIdIsTheMachinesId()
        {
            Assert.Equal(File.ReadAllLines("/etc/machine-id")[0], control.GetDeviceId());
        }

        [Fact]
        public void FindIxtaDorSDCardSkipsACardOnAFixedDrive()
        {
            Assert.Equal("FIXED01", control.GetUID(mounted.Root));
            // The image's UID is readable, yet the search still returns empty.
            Assert.Equal("", control.FindIxtaDorSDCard());
        }
    }
}
