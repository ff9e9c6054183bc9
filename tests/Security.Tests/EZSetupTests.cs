/*
 * Runs the built installer under mono as a separate process and checks its two uses. With no
 * argument it unpacks the setup program into the fixed install folder and launches it; with a
 * folder argument it writes a gzip copy beside every file in that folder. The tests use the real
 * file system, so the install test removes its folder both before and after it runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EZCrypto;
using Xunit;

namespace Security.Tests
{
    public class EZSetupTests
    {
        private static readonly string Installer = Path.Combine(TestPlatform.BuildFolder("EZSetup"), "EZSetup.exe");
        private const string InstallFolder = "/ZenroLia.NET/EZGina";

        // Starts the installer as a user does, from the root folder, and waits for its end.
        private static void Start(string argument)
        {
            TestPlatform.Run("mono", "\"" + Installer + "\" " + argument, "/");
        }

        [Fact]
        public void InstallUnpacksTheSetupProgramAndStartsIt()
        {
            // Cleared first so that files left from an earlier run cannot satisfy the checks
            // below.
            if (Directory.Exists(InstallFolder))
                Directory.Delete(InstallFolder, true);
            Start("");

            string built = TestPlatform.BuildFolder("EvvoFen");
            foreach (string file in new[] { "EvvoFen.exe", "Utilities.dll", "EZGina.dll", "System.Resources.Extensions.dll" })
                Assert.Equal(File.ReadAllBytes(Path.Combine(built, file)), File.ReadAllBytes(Path.Combine(InstallFolder, file)));
            Assert.True(File.Exists(Path.Combine(InstallFolder, "EZGina7.dll")));
            Assert.Empty(Directory.GetFiles(InstallFolder, "*.zip"));

            // The setup program started from there waits at its key dialog.
            Process setup = null;
            // Polls up to 50 times, sleeping 100 ms after each miss, so the launched program has
            // about five seconds to appear.
            for (int i = 0; i < 50 && setup == null; i++, System.Threading.Thread.Sleep(100))
                setup = Process.GetProcesses().FirstOrDefault(p => CommandLine(p).Contains(InstallFolder + "/EvvoFen.exe"));
            Assert.NotNull(setup);
            // Killed and its folder removed so that later runs start without it.
            setup.Kill();
            Directory.Delete(InstallFolder, true);
        }

        private static string CommandLine(Process process)
        {
            try
            {
                // Linux lists each process's arguments there, separated by NUL characters;
                // Contains still finds a path inside one argument.
                return File.ReadAllText("/proc/" + process.Id + "/cmdline");
            }
            catch (Exception)
            {
                // A process that ends or refuses access between listing and reading gives an empty
                // string instead of failing the search.
                return "";
            }
        }

        [Fact]
        public void PackWritesAZipBesideEveryFileOfTheFolder()
        {
            string folder = TestPlatform.NewFolder("pack");
            File.WriteAllText(Path.Combine(folder, "a.txt"), "first file");
            File.WriteAllBytes(Path.Combine(folder, "b.bin"), new byte[] { 0, 1, 2, 255 });
            Start("\"" + folder + "\"");

            // Sorted so the result does not depend on listing order; exactly these four names show
            // that nothing else was written.
            Assert.Equal(new[] { "a.txt", "a.txt.zip", "b.bin", "b.bin.zip" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
            Assert.True(EZCryptoAPI.GZipDecompressFile(Path.Combine(folder, "b.bin.zip"), Path.Combine(folder, "b.out")));
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, File.ReadAllBytes(Path.Combine(folder, "b.out")));

            // The same format in memory: each result reads from its start, and the source stays open.
            MemoryStream compressed = EZCryptoAPI.GZipCompressFileToMemory(Path.Combine(folder, "a.txt"));
            Assert.Equal("first file", new StreamReader(EZCryptoAPI.GZipDecompressMemoryToMemory(compressed)).ReadToEnd());
            // Seek returns the new position, 0, and would throw on a disposed stream.
            Assert.Equal(0, compressed.Seek(0, SeekOrigin.Begin));

            // An argument that is no folder just ends it.
            Start("\"" + Path.Combine(folder, "missing") + "\"");
            // Five files are the original four plus b.out, so the second run added nothing.
            Assert.Equal(5, Directory.GetFiles(folder).Length);
        }
    }
}
