using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>008's certificate calls: drives, NPKI files, the engine's list and password check, the upload.</summary>
    [Collection("ScrappingAgent")]
    public class ScrappingCertTests
    {
        readonly ScrappingAgent agent;

        public ScrappingCertTests(ScrappingAgent agent) => this.agent = agent;

        [Fact]
        public void GetDriveListHasTheSystemDrive()
        {
            // Drive names come back as bare letters, without ':'.
            Assert.Contains("C", JObject.Parse(agent.Post("{\"Method\"*\"GetDriveList\"}"))["driveList"].Values<string>());
        }

        [Fact]
        public void GetCertFileInfoReadsTheDrivesCertificates()
        {
            JToken[] list = JObject.Parse(agent.Post("{\"Method\"*\"GetCertFileInfo\",\"Params\"*{\"driveName\"*\"C\"}}"))["certFileList"].ToArray();
            // Names come back URL-encoded. Sorting them means the order the folders are read in
            // does not matter.
            Assert.Equal(new[] { "kim()0002", "홍길동()0001" }, list.Select(c => HttpUtility.UrlDecode((string)c["certName"])).OrderBy(n => n));
            JToken hong = list.First(c => (string)c["certFolderName"] == "hong");
            // expiredDate2 is NotAfter as yyyyMMdd, while the upload below sends it as yyyy-MM-dd.
            Assert.Equal(new X509Certificate2(agent.CertFile("hong")).NotAfter.ToString("yyyyMMdd"), (string)hong["expiredDate2"]);
            Assert.Equal(agent.CertFile("hong"), HttpUtility.UrlDecode((string)hong["certPath"]));
        }

        [Fact]
        public void GetCertListListsThroughTheEngine()
        {
            JObject reply = JObject.Parse(agent.Post("{\"Method\"*\"GetCertList\",\"Params\"*{\"driveName\"*\"C\"}}"));
            // This method answers "True" with a capital, and the tests compare the exact text.
            Assert.Equal("True", (string)reply["resultMsg"]);
            JToken hong = reply["certFileList"].First(c => (string)c["certName"] == "홍길동()0001");
            Assert.Equal("yessign", (string)hong["ca"]);
            Assert.Equal(new X509Certificate2(agent.CertFile("hong")).SerialNumber, (string)hong["certSerialNumber"]);
        }

        /// <summary>
        /// The key opens with "pa*ss1" and not with "pa:ss1". A '*' in the password is kept as it
        /// is, unlike the '*' in certPath, which stands for ':'.
        /// </summary>
        [Theory]
        [InlineData("pa*ss1", "0000")]
        [InlineData("pa:ss1", "EIE5")]
        public void CheckCertFilePasswordOpensTheKey(string password, string code)
        {
            Assert.Equal(code, (string)JObject.Parse(CheckPassword("hong", password))["resultCode"]);
        }

        [Fact]
        public void CheckCertFilePasswordWithoutItsModuleStartsAutoInstall()
        {
            // kim()0002 has no key the engine can open: "security module missing", and AutoInstall 71 installs MagicLine.
            string installed = Path.Combine(TestUtil.BinFolder, "installed.txt");
            int before = ScrappingAgentTests.Count(installed, "NTSMagicLineMBXSetup.exe");
            Assert.Equal("E005", (string)JObject.Parse(CheckPassword("kim", "x"))["resultCode"]);
            // This is the same 30 s poll as the I6 test, because installing starts after the
            // reply.
            for (int i = 0; i < 300 && ScrappingAgentTests.Count(installed, "NTSMagicLineMBXSetup.exe") == before; i++) System.Threading.Thread.Sleep(100);
            Assert.True(ScrappingAgentTests.Count(installed, "NTSMagicLineMBXSetup.exe") > before);
        }

        string CheckPassword(string folder, string password) =>
            agent.Post("{\"Method\"*\"CheckCertFilePassword\",\"Params\"*{\"certPath\"*\"C*/NPKI/yessign/USER/" + folder + "/signCert.der\",\"certFilePassword\"*\"" + password + "\"}}");

        [Fact]
        public void RegisterCertFileUploadsBothFiles()
        {
            // CompanyNo names the received files, so each test uses its own number to keep them
            // apart.
            Assert.Equal(ScrappingAgent.Ok, Register("cno1", agent.ServerUrl + "api/certfile/upload/"));
            string received = Path.Combine(agent.Server.DataFolder, "received");
            Assert.Equal(File.ReadAllBytes(agent.CertFile("hong")), File.ReadAllBytes(Path.Combine(received, "certfile_cno1_signCert.der")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(agent.CertFile("hong")), "signPri.key")), File.ReadAllBytes(Path.Combine(received, "certfile_cno1_signPri.key")));
            // The server writes the request's headers and form fields beside the key file, one per
            // line.
            string[] fields = File.ReadAllLines(Path.Combine(received, "certfile_cno1_signPri.key.txt"));
            // tokenID is sent as the Bearer token.
            Assert.Contains("Authorization: Bearer tok1", fields);
            Assert.Contains("company_code=c1", fields);
            Assert.Contains("certification_password=pa*ss1", fields);
            Assert.Contains("cert_expire_date=" + new X509Certificate2(agent.CertFile("hong")).NotAfter.ToString("yyyy-MM-dd"), fields);
        }

        [Fact]
        public void RegisterCertFileFailsWhenTheServerRefuses()
        {
            // An address the server refuses gives E003 instead of Ok.
            Assert.Equal("E003", (string)JObject.Parse(Register("cno2", agent.ServerUrl + "api/unknown/"))["resultCode"]);
        }

        /// <summary>
        /// certPath is URL-encoded, while the URL has its ':' swapped for '*'. The upload
        /// succeeding shows the agent reads both forms.
        /// </summary>
        string Register(string companyNo, string url) =>
            agent.Post("{\"Method\"*\"RegisterCertFile\",\"Params\"*{\"CompanyCode\"*\"c1\",\"CompanyNo\"*\"" + companyNo + "\",\"certFilePassword\"*\"pa*ss1\",\"UserID\"*\"u1\",\"certPath\"*\""
                + HttpUtility.UrlEncode(agent.CertFile("hong")) + "\",\"scrappingApiURL\"*\"" + url.Replace(":", "*") + "\",\"hashKey\"*\"hk1\",\"tokenID\"*\"tok1\"}}");
    }
}
