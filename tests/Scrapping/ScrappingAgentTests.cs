using System.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>008's FunctionProxy through the example agent: the plain calls and the error paths.</summary>
    [Collection("ScrappingAgent")]
    public class ScrappingAgentTests
    {
        /// <summary>
        /// The agent is shared with the other classes in the "ScrappingAgent" collection. xUnit
        /// runs that collection's tests one at a time, and they share installed.txt and child
        /// processes.
        /// </summary>
        readonly ScrappingAgent agent;

        public ScrappingAgentTests(ScrappingAgent agent) => this.agent = agent;

        [Theory]
        [InlineData("AgentCheck", "true")]
        [InlineData("Version", "20180712%2300")]
        public void PlainCallsAnswer(string method, string message)
        {
            // This routed form uses MainMethod, AgentName, single quotes and '*' with spaces in
            // place of ':'. It still gets a plain JSON reply.
            Assert.Equal("{\"resultCode\":\"0000\",\"resultMsg\":\"" + message + "\"}", agent.Post("{'MainMethod'*'CallMinionAgent', 'AgentName' * 'QuamevelScrapping', 'Method' * '" + method + "'}"));
        }

        [Theory]
        [InlineData(true, "{\"Params\"*{}}", "E010")]
        [InlineData(true, "{\"Method\"*\"NoSuchMethod\"}", null)]
        [InlineData(false, "{\"value\":\"not AES text\"}", "E001")]
        public void ErrorPaths(bool encrypted, string body, string code)
        {
            // Post uses the encrypted channel and Send passes the body as it is. An unknown method
            // gets an empty reply, not an error code.
            string reply = encrypted ? agent.Post(body) : agent.Send(body);
            if (code == null)
                Assert.Equal("", reply);
            else
                Assert.Equal(code, (string)JObject.Parse(reply)["resultCode"]);
        }

        [Fact]
        public void SetupSecurityModuleStartsAutoInstallWithTheCodes()
        {
            // AutoInstall maps I6 to INIS60.exe, whose stand-in notes its start in installed.txt beside it.
            string installed = System.IO.Path.Combine(TestUtil.BinFolder, "installed.txt");
            int before = Count(installed, "INIS60.exe");
            Assert.Equal(ScrappingAgent.Ok, agent.Post("{\"Method\"*\"SetupSecurityModule\",\"Params\"*{\"param\"*\"I6\"}}"));
            // AutoInstall starts after the Ok reply, so this polls for up to 300 × 100 ms = 30 s.
            // It compares with the earlier count because the file keeps lines from earlier runs.
            for (int i = 0; i < 300 && Count(installed, "INIS60.exe") == before; i++) System.Threading.Thread.Sleep(100);
            Assert.True(Count(installed, "INIS60.exe") > before);
        }

        /// <summary>
        /// A missing file counts as 0, and lines are compared after trimming.
        /// </summary>
        internal static int Count(string file, string line) =>
            System.IO.File.Exists(file) ? System.Array.FindAll(System.IO.File.ReadAllLines(file), l => l.Trim() == line).Length : 0;

        internal static string Decode(string reply, string field) => HttpUtility.UrlDecode((string)JObject.Parse(reply)[field]);
    }
}
