// Stand-in for the scraping engine's certificate library (not the product's code): GetCertList
// lists the certificates present under <drive>\NPKI\<CA>\USER\<folder>\signCert.der, with the
// X509 details of each. FindCert picks one by "<name>/<expiry>", as DSExecutant gets it.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Melralia.BizOn.Scraping
{
    public static class Certification
    {
        /// <summary>The signCert.der files under the drive's NPKI folder ("C:" → C:\NPKI).</summary>
        public static IEnumerable<string> CertFiles(string drive)
        {
            string npki = Path.Combine(drive + Path.DirectorySeparatorChar, "NPKI");
            if (!Directory.Exists(npki)) yield break;
            foreach (string ca in Directory.GetDirectories(npki))
            {
                string user = Path.Combine(ca, "USER");
                if (!Directory.Exists(user)) continue;
                foreach (string folder in Directory.GetDirectories(user))
                {
                    string der = Path.Combine(folder, "signCert.der");
                    if (File.Exists(der)) yield return der;
                }
            }
        }

        /// <summary>The certificate's common name, as the engine names it.</summary>
        public static string Name(X509Certificate2 cert) => cert.GetNameInfo(X509NameType.SimpleName, false);

        /// <summary>Columns 0-8 and 11 are read by the agent; 9 is the key file, 10 the subject.</summary>
        public static DataTable GetCertList(string drive, string certType, bool withExpired)
        {
            DataTable table = new DataTable("CERT");
            foreach (string column in new[] { "certName", "certFolderName", "NotBefore", "expiredDate", "caName", "ca", "certPolicy", "certInfo", "certPath", "keyPath", "subject", "certSerialNumber" })
                table.Columns.Add(column);
            try
            {
                foreach (string der in CertFiles(drive))
                {
                    X509Certificate2 cert = new X509Certificate2(der);
                    if (!withExpired && cert.NotAfter < DateTime.Now) continue;
                    string folder = Path.GetDirectoryName(der);
                    string policy = "";
                    foreach (X509Extension ext in cert.Extensions)
                        if (ext.Oid.Value == "2.5.29.32") policy = ext.Format(false);
                    table.Rows.Add(Name(cert), Path.GetFileName(folder), cert.NotBefore.ToString("yyyy-MM-dd"), cert.NotAfter.ToString("yyyy-MM-dd"),
                        cert.GetNameInfo(X509NameType.SimpleName, true), Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(folder))),
                        policy, cert.Subject, der, Path.Combine(folder, "signPri.key"), cert.Subject, cert.SerialNumber);
                }
            }
            catch (Exception ex)
            {
                table = new DataTable("ERROR");
                table.Columns.Add("System Exception");
                table.Rows.Add("[ECE1001] 인증서 목록을 읽지 못했습니다. " + ex.Message);
            }
            return table;
        }

        /// <summary>The signCert.der on the drive whose "name/yyyyMMdd of expiry" is the one given, or null.</summary>
        public static string FindCert(string drive, string nameAndExpiry)
        {
            foreach (string der in CertFiles(drive))
            {
                X509Certificate2 cert = new X509Certificate2(der);
                if (Name(cert) + "/" + cert.NotAfter.ToString("yyyyMMdd") == nameAndExpiry) return der;
            }
            return null;
        }
    }
}
