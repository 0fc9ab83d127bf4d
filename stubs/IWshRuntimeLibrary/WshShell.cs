// Stand-in for the Windows Script Host object model (not the product's code, not Microsoft's):
// WshShellClass.CreateShortcut and IWshShortcut, as 001's IconImageUtil calls them. Save writes a
// shell link (.lnk) in the documented Shell Link Binary File Format: the header, then the
// description, target, working folder, arguments and icon as unicode StringData.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string IconLocation { get; set; }
        string Description { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        /// <summary>Returns a shortcut object for the path; like WSH, only a .lnk path is taken.</summary>
        public object CreateShortcut(string PathLink)
        {
            if (!PathLink.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Shortcut path must end with .lnk", "PathLink");
            return new WshShortcut(PathLink);
        }
    }

    class WshShortcut : IWshShortcut
    {
        static readonly Guid LinkClsid = new Guid("00021401-0000-0000-C000-000000000046");

        public WshShortcut(string fullName) { FullName = fullName; }

        public string FullName { get; }
        public string TargetPath { get; set; } = "";
        public string Arguments { get; set; } = "";
        public string IconLocation { get; set; } = "";
        public string Description { get; set; } = "";
        public string WorkingDirectory { get; set; } = "";

        public void Save()
        {
            // LinkFlags: HasName 0x4, HasRelativePath 0x8, HasWorkingDir 0x10, HasArguments 0x20,
            // HasIconLocation 0x40, IsUnicode 0x80; each string present sets its flag.
            string[] strings = { Description, TargetPath, WorkingDirectory, Arguments, IconLocation };
            uint flags = 0x80;
            for (int i = 0; i < strings.Length; i++)
                if (!string.IsNullOrEmpty(strings[i])) flags |= 0x4u << i;

            var memory = new MemoryStream();
            var writer = new BinaryWriter(memory);
            writer.Write(0x4C);
            writer.Write(LinkClsid.ToByteArray());
            writer.Write(flags);
            writer.Write(0);            // FileAttributes
            writer.Write(new byte[24]); // creation, access and write times
            writer.Write(0);            // FileSize
            writer.Write(0);            // IconIndex
            writer.Write(1);            // ShowCommand: SW_SHOWNORMAL
            writer.Write((short)0);     // HotKey
            writer.Write(new byte[10]); // reserved
            foreach (string text in strings)
            {
                if (string.IsNullOrEmpty(text)) continue;
                writer.Write((ushort)text.Length);
                writer.Write(Encoding.Unicode.GetBytes(text));
            }
            writer.Write(0);            // terminal block
            writer.Flush();
            File.WriteAllBytes(FullName, memory.ToArray());
        }
    }
}
