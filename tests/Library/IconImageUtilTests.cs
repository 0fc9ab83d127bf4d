using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Xunit;
using Zalvinor.Quamevel.Library;

namespace Tests
{
    /// <summary>The icon jobs, against the stand-in web server serving icons from a temporary folder.</summary>
    public class IconImageUtilTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "icon-" + Guid.NewGuid().ToString("N"));
        readonly string previousDirectory = Environment.CurrentDirectory;
        readonly StandInServer.Server server;
        readonly string url;

        public IconImageUtilTests()
        {
            Directory.CreateDirectory(folder);
            // Red for the app's own icon and blue for the common default let a single pixel tell
            // which file was fetched.
            SavePng("images/icon/notepad_default.png", Color.Red);
            SavePng("images/apps/icon64_common_def.png", Color.Blue);
            // Port 0 makes the OS pick a free loopback port. The listener only learns the number
            // and is stopped so the server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            server = new StandInServer.Server(port, Path.Combine(folder, "data"));
            server.Start();
            url = "http://127.0.0.1:" + port;
            // The .ico goes under <drive>:\Melralia\DCloud\icon\<domain>\, relative to the current folder here.
            Environment.CurrentDirectory = folder;
            // Made before any job so the .ico has its parent folder to be written into.
            Directory.CreateDirectory(Path.Combine(ResourcesUtil.GetSystemDriveLabel() + ":", "Melralia", "DCloud", "icon", "test.local"));
        }

        public void Dispose()
        {
            server.Stop();
            // Restored before the delete so later tests never resolve relative paths inside a
            // removed folder.
            Environment.CurrentDirectory = previousDirectory;
            Directory.Delete(folder, true);
        }

        void SavePng(string path, Color color)
        {
            string file = Path.Combine(folder, "data", path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var bitmap = new Bitmap(64, 64))
            {
                using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(color);
                bitmap.Save(file, ImageFormat.Png);
            }
        }

        /// <summary>Runs IconImageCreate; returns the written .ico's image, the list's image and isIconDefault.</summary>
        (Bitmap ico, Image listed, bool isDefault) Create(string app, string overlay)
        {
            // 32x32 is the size the listed image is checked against.
            var images = new ImageList { ImageSize = new Size(32, 32) };
            bool isIconDefault = false;
            IconImageUtil.IconImageCreate(app, overlay, ref images, url, "test.local", false, ref isIconDefault);
            byte[] ico = File.ReadAllBytes(string.Format(@"{0}:\Melralia\DCloud\icon\test.local\{1}.ico", ResourcesUtil.GetSystemDriveLabel(), app));
            // ICONDIR (reserved 0, type 1, one image), then a 48x48 32-bit entry whose PNG starts at 22.
            Assert.Equal(new byte[] { 0, 0, 1, 0, 1, 0, 48, 48 }, ico.Take(8).ToArray());
            // Bytes 14-17 are the entry's image size, which must equal everything after the
            // 22-byte header. Tail bytes left from a longer earlier file would make them differ.
            Assert.Equal(ico.Length - 22, BitConverter.ToInt32(ico, 14));
            Assert.Equal(1, images.Images.Count);
            // The entry's data is a PNG, so it decodes straight from offset 22.
            return (new Bitmap(new MemoryStream(ico, 22, ico.Length - 22)), images.Images[0], isIconDefault);
        }

        [Fact]
        public void IconIsFetchedConvertedWithItsOverlayAndListed()
        {
            // An older, longer icon of the app is replaced whole (the Create helper checks the length).
            File.WriteAllBytes(string.Format(@"{0}:\Melralia\DCloud\icon\test.local\notepad.ico", ResourcesUtil.GetSystemDriveLabel()), new byte[100000]);
            var (ico, listed, isDefault) = Create("notepad", "icon_cloud.png");
            Assert.Equal(new Size(48, 48), ico.Size);
            // Red means images/icon/notepad_default.png was the source; the overlay must leave
            // pixel (10,10) as it was.
            Assert.Equal(Color.Red.ToArgb(), ico.GetPixel(10, 10).ToArgb());
            Assert.Equal(new Size(32, 32), listed.Size);
            Assert.False(isDefault);
        }

        [Fact]
        public void MissingIconFallsBackToTheCommonDefault()
        {
            // There is no unknownapp_default.png, so the blue common default is used and
            // isIconDefault turns true. An empty overlay name adds none.
            var (ico, _, isDefault) = Create("unknownapp", "");
            Assert.Equal(Color.Blue.ToArgb(), ico.GetPixel(10, 10).ToArgb());
            Assert.True(isDefault);
        }

        [Fact]
        public void UnknownOverlayFailsTheJob()
        {
            var images = new ImageList();
            bool isIconDefault = false;
            // xUnit's Throws matches the exact type, so the job must fail with a plain Exception.
            Assert.Throws<Exception>(() => IconImageUtil.IconImageCreate("notepad", "nosuch.png", ref images, url, "test.local", false, ref isIconDefault));
        }

        [Fact]
        public void ShortcutsAreWrittenOnTheDesktopAndAtAGivenPath()
        {
            string lnk = Path.Combine(folder, "app.lnk");
            Assert.True(IconImageUtil.CreateShortCut("/usr/bin/app", lnk, "-x", "/usr/share/app.ico", "앱", folder));
            byte[] bytes = File.ReadAllBytes(lnk);
            // Every .lnk starts with its header size, 0x4C. Its strings are UTF-16, hence
            // Encoding.Unicode.
            Assert.Equal(0x4C, BitConverter.ToInt32(bytes, 0));
            Assert.Contains("/usr/bin/app", Encoding.Unicode.GetString(bytes));
            // A target path not ending in .lnk is refused with false.
            Assert.False(IconImageUtil.CreateShortCut("/usr/bin/app", Path.Combine(folder, "app.txt"), "", "", "", folder));

            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // A headless box may have no desktop folder; made records whether to remove it
            // afterwards.
            bool made = !Directory.Exists(desktop);
            Directory.CreateDirectory(desktop);
            string name = "test-" + Guid.NewGuid().ToString("N");
            // The path as the job writes it; MONO_IOMAP=all maps its backslash.
            string onDesktop = string.Format(@"{0}\{1}.lnk", desktop, name);
            try
            {
                // This overload writes <desktop>\<name>.lnk.
                Assert.True(IconImageUtil.CreateShortCut("http://127.0.0.1/app", "", "", name));
                Assert.True(File.Exists(onDesktop));
            }
            finally
            {
                File.Delete(onDesktop);
                if (made) Directory.Delete(desktop, true);
            }
        }
    }
}
