// Stand-in for the vendor library Downloadfile: the constructor downloads the zip at zipUrl
// (param, when given, is its query string) into <Personal>/Downloads and unpacks it there, into a
// folder of the zip's name when isMultiFile is set; the zip is then removed.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;

namespace Downloadfile
{
    public class DownloadfileHelper
    {
        public string SavedPath { get; }

        public DownloadfileHelper(string zipUrl, string param, bool isMultiFile)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Downloads");
            Directory.CreateDirectory(folder);
            using (WebClient client = new WebClient())
            {
                byte[] data = client.DownloadData(string.IsNullOrEmpty(param) ? zipUrl : zipUrl + (zipUrl.Contains("?") ? "&" : "?") + param);

                string name = FileName(client.ResponseHeaders?["Content-Disposition"]) ?? Path.GetFileName(new Uri(zipUrl).LocalPath);
                if (string.IsNullOrEmpty(name)) name = "download.zip";
                string file = Path.Combine(folder, name);
                File.WriteAllBytes(file, data);
                SavedPath = file;

                {
                    string target = isMultiFile ? Path.Combine(folder, Path.GetFileNameWithoutExtension(name)) : folder;
                    Directory.CreateDirectory(target);
                    using (ZipArchive zip = ZipFile.OpenRead(file))
                    {
                        foreach (ZipArchiveEntry entry in zip.Entries)
                        {
                            string path = Path.GetFullPath(Path.Combine(target, entry.FullName));
                            if (!path.StartsWith(Path.GetFullPath(target))) continue;
                            if (entry.FullName.EndsWith("/")) { Directory.CreateDirectory(path); continue; }
                            Directory.CreateDirectory(Path.GetDirectoryName(path));
                            entry.ExtractToFile(path, true);
                        }
                    }
                    File.Delete(file);
                    SavedPath = target;
                }
            }
        }

        private static string FileName(string contentDisposition)
        {
            if (string.IsNullOrEmpty(contentDisposition)) return null;
            int index = contentDisposition.IndexOf("filename=", StringComparison.OrdinalIgnoreCase);
            return index < 0 ? null : Path.GetFileName(contentDisposition.Substring(index + 9).Trim('"', ' ', ';'));
        }
    }
}
