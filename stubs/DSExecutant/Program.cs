// Stand-in for the scraping engine's DSExecutant.exe (not the product's code). DSAPI starts it as
// DSExecutant.exe "Y"|"N" after putting the request on its IPC object (ipc://DSAPI/SCRPDataRUN).
// It reads the 19-item request, keeps ScrapingRun true while it works and leaves a DataTable:
// - deal_type "00", the certificate check: Rows[0][0] is "TRUE" when the private key of the
//   certificate named "<name>/<yyyyMMdd>" on the drive ([9], e.g. "C:") opens with the password
//   ([8]) and matches it; "[EIE5]..." for a wrong password; "[EIE8]..." when there is no such
//   certificate or its key is in a form this engine can't open (no security module for it);
// - any other deal_type, a scraping run: a table named after the deal_type, one row per day from
//   start_date to end_date (yyyyMMdd) for the institution, account and business number asked.
// It scrapes no real site: the institutions' sites can't be reached here.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using DSAPI;
using Melralia.BizOn.Scraping;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace DSExecutant
{
    static class Program
    {
        static void Main(string[] args)
        {
            ChannelServices.RegisterChannel(new IpcClientChannel(), false);
            clsDSAPI api = new clsDSAPI();
            api.isScrapingRun = true;
            object[] input = api.getData();
            api.ResultData = Text(input, 10) == "00" ? CheckCert(input) : Scrape(input);
            api.isScrapingRun = false;
        }

        static string Text(object[] input, int index) => input.Length > index ? Convert.ToString(input[index]) ?? "" : "";

        static DataTable Table(string name, params string[] columns)
        {
            DataTable table = new DataTable(name);
            foreach (string column in columns) table.Columns.Add(column);
            return table;
        }

        static DataTable CheckCert(object[] input)
        {
            DataTable table = Table("CERT", "result");
            string der = Certification.FindCert(Text(input, 9), Text(input, 7));
            string key = der == null ? null : Path.Combine(Path.GetDirectoryName(der), "signPri.key");
            if (key == null || !File.Exists(key))
            {
                table.Rows.Add("[EIE8]인증서를 찾을 수 없습니다.");
                return table;
            }
            try
            {
                AsymmetricKeyParameter privateKey = PrivateKeyFactory.DecryptKey(Text(input, 8).ToCharArray(), EncryptedPrivateKeyInfo.GetInstance(File.ReadAllBytes(key)));
                AsymmetricKeyParameter publicKey = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(der)).GetPublicKey();
                bool match = privateKey is RsaKeyParameters rsa && publicKey is RsaKeyParameters pub && rsa.Modulus.Equals(pub.Modulus);
                table.Rows.Add(match ? "TRUE" : "[EIE5]인증서 비밀번호가 올바르지 않습니다.");
            }
            catch (SecurityUtilityException ex)
            {
                table.Rows.Add("[EIE8]인증서 보안모듈이 없습니다. " + ex.Message);
            }
            catch (Exception)
            {
                table.Rows.Add("[EIE5]인증서 비밀번호가 올바르지 않습니다.");
            }
            return table;
        }

        static DataTable Scrape(object[] input)
        {
            DateTime start, end;
            if (!DateTime.TryParseExact(Text(input, 12), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out start)
                || !DateTime.TryParseExact(Text(input, 13), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out end) || end < start)
            {
                DataTable error = Table("ERROR", "System Exception");
                error.Rows.Add("[ESE1002] 조회기간이 올바르지 않습니다.");
                return error;
            }
            DataTable table = Table(Text(input, 10), "cb_code", "deal_type", "cb_no", "biz_no", "deal_date", "seq");
            for (DateTime day = start; day <= end; day = day.AddDays(1))
                table.Rows.Add(Text(input, 2), Text(input, 10), Text(input, 11), Text(input, 15), day.ToString("yyyyMMdd"), table.Rows.Count + 1);
            return table;
        }
    }
}
