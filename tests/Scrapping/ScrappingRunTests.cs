using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>008's scraping calls: DSDM.Updater for DSDM, the expense-bill cycle, and the engine through DSAPI.</summary>
    [Collection("ScrappingAgent")]
    public class ScrappingRunTests
    {
        /// <summary>
        /// This plain status call is repeated to follow the cycle.
        /// </summary>
        const string Status = "{\"Method\"*\"ExpenseBillStatus\"}";
        readonly ScrappingAgent agent;

        public ScrappingRunTests(ScrappingAgent agent) => this.agent = agent;

        /// <summary>
        /// This is the reply shape for a call that answers with a single value.
        /// </summary>
        static string Answer(string value) => "{\"resultCode\":\"0000\",\"resultMsg\":\"" + value + "\"}";

        [Fact]
        public void RunScrappingProcessStartsTheUpdaterWithTheRequest()
        {
            // The finally kills the updater so it cannot outlive this test and disturb later ones
            // in the collection.
            try
            {
                // Url mixes %-encoding with '*' for the port's ':', and the updater gets it fully
                // decoded.
                Assert.Equal(ScrappingAgent.Ok, agent.Post("{\"Method\"*\"RunScrappingProcess\",\"Params\"*{\"Gubun\"*\"S\",\"TokenID\"*\"tok1\",\"Url\"*\"http%3a%2f%2f127.0.0.1*8080%2f\",\"hashKey\"*\"hk1\","
                    + "\"ScrappingList\"*[{\"scrap_no\"*\"1\",\"grouping_id\"*\"g1\",\"company_code\"*\"c1\",\"login_id\"*\"id*1\",\"login_password\"*\"" + ScrappingAgent.Scrapping("pw*1") + "\"}]}}"));
                // The updater's arguments are the request JSON, then the token, the URL and
                // hashKey.
                string[] args = agent.WaitForChild("DSDM.Updater.exe");
                JObject request = JObject.Parse(args[0]);
                Assert.Equal("S", (string)request["Gubun"]);
                Assert.Equal(ScrappingAgent.Scrapping("pw*1"), (string)request["ScrappingList"][0]["login_password"]); // DSDM decrypts it
                // A '*' inside login_id reaches the updater unchanged.
                Assert.Equal("id*1", (string)request["ScrappingList"][0]["login_id"]);
                Assert.Equal("g1", (string)request["ScrappingList"][0]["grouping_id"]);
                Assert.Equal(new[] { "tok1", "http://127.0.0.1:8080/", "hk1" }, args.Skip(1));
                Assert.Equal(Answer("true"), agent.Post("{\"Method\"*\"CheckScrappingProcess\"}"));
            }
            finally
            {
                agent.KillChildren();
            }
            // Under load the killed updater takes more than a moment to end.
            string answer = null;
            // This polls for up to 100 × 100 ms = 10 s for the check to turn false.
            for (int i = 0; i < 100 && (answer = agent.Post("{\"Method\"*\"CheckScrappingProcess\"}")) != Answer("false"); i++) System.Threading.Thread.Sleep(100);
            Assert.Equal(Answer("false"), answer);
        }

        [Fact]
        public void ExpenseBillCycleCountsDownAndReports()
        {
            try
            {
                Assert.Equal(ScrappingAgent.Ok, agent.Post("{\"Method\"*\"RunExpenseBill\",\"Params\"*{\"TokenID\"*\"tok1\",\"Url\"*\"http%3a%2f%2f127.0.0.1%3a8080%2f\",\"hashKey\"*\"hk1\","
                    + "\"ScrappingList\"*[{\"scrap_no\"*\"1\",\"grouping_id\"*\"g1\",\"company_code\"*\"c1\"},{\"scrap_no\"*\"2\",\"grouping_id\"*\"g1\",\"company_code\"*\"c1\"}]}}"));
                JObject request = JObject.Parse(agent.WaitForChild("DSDM.Updater.exe")[0]);
                Assert.Equal("EB", (string)request["Gubun"]);
                Assert.Equal(2, request["ScrappingList"].Count());

                // DSDM's callback form: single quotes, '*' for ':' also inside the result.
                foreach (string scrapNo in new[] { "1", "2" })
                {
                    // The status stays False before each result and turns True only once both
                    // items have reported.
                    Assert.Equal(Answer("False"), agent.Post(Status));
                    // Params is a JSON string nested inside the single-quoted request.
                    Assert.Equal(ScrappingAgent.Ok, agent.Post("{'MainMethod'*'CallMinionAgent', 'AgentName' * 'QuamevelScrapping', 'Method' * 'SetEBResult', 'Params' * '{\"scrap_no\"*\""
                        + scrapNo + "\",\"error_yn\"*\"N\",\"scrap_count\"*\"1\",\"data\"*[{\"time\"*\"12*30\"}]}'}"));
                }
                Assert.Equal(Answer("True"), agent.Post(Status));

                JObject result = JObject.Parse(agent.Post("{\"Method\"*\"GetEBResult\"}"));
                Assert.Equal("True", (string)result["resultMsg"]);
                // dataList holds each result as a JSON string, in the order the results were set.
                Assert.Equal(new[] { "1", "2" }, result["dataList"].Select(d => (string)JObject.Parse((string)d)["scrap_no"]));
                // The '*' inside the result's data comes back as ':'.
                Assert.Equal("12:30", (string)JObject.Parse((string)result["dataList"][0])["data"][0]["time"]);
                // Reading the results resets the status to False.
                Assert.Equal(Answer("False"), agent.Post(Status));
            }
            finally
            {
                agent.KillChildren();
            }
        }

        [Fact]
        public void RunScrappingLibraryAnswersOneTablePerItem()
        {
            // The second item has its start after its end and no login. It comes back as an error
            // table without failing the whole call.
            string reply = agent.Post("{\"Method\"*\"RunScrappingLibrary\",\"Params\"*{\"ScrappingList\"*["
                + "{\"cb_code\"*\"003\",\"deal_type\"*\"11\",\"login_id\"*\"id1\",\"login_password\"*\"" + ScrappingAgent.Scrapping("pw1") + "\",\"usb_pin_no\"*\"\",\"cb_no\"*\"123\",\"start_date\"*\"20261201\",\"end_date\"*\"20261203\"},"
                + "{\"cb_code\"*\"004\",\"deal_type\"*\"21\",\"usb_pin_no\"*\"\",\"start_date\"*\"20261205\",\"end_date\"*\"20261201\"}]}}");
            // resultMsg is a URL-encoded JSON array with one table per item, in request order.
            JArray tables = JArray.Parse(ScrappingAgentTests.Decode(reply, "resultMsg"));
            Assert.Equal(2, tables.Count);
            // A three-day range gives one row per day, with both ends included.
            Assert.Equal(new[] { "20261201", "20261202", "20261203" }, tables[0].Select(row => (string)row["deal_date"]));
            Assert.Equal("123", (string)tables[0][0]["cb_no"]);
            Assert.StartsWith("[ESE1002]", (string)tables[1][0]["System Exception"]);
        }
    }
}
