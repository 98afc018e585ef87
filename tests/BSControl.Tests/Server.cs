/*
 * Gives tests direct access to the user server at Ui.BioStar and to the kiosk SQL Server database,
 * outside the program under test. Each call logs in anew through Client, so no session is shared
 * between calls. Table is the reset step tests run first: it deletes every server user and refills
 * the 바이오인증 table from the rows given, and User and AddUser then read or seed users for single
 * checks.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BSControl.Tests
{
    /// <summary>Reads and changes the BioStar stand-in's users, and the kiosk table, from outside the program.</summary>
    internal static class Server
    {
        /// <summary>
        /// Posts the login, then copies the bs-session-id response header into the client's default
        /// headers so later requests on it are authenticated. A login response without that header
        /// throws.
        /// </summary>
        private static HttpClient Client()
        {
            var client = new HttpClient();
            var login = client.PostAsync("https://" + Ui.BioStar + "/api/login", new StringContent("{\"User\":{\"login_id\":\"admin\",\"password\":\"admin123\"}}", Encoding.UTF8, "application/json")).Result;
            client.DefaultRequestHeaders.Add("bs-session-id", login.Headers.GetValues("bs-session-id").First());
            return client;
        }

        public static JObject User(string id)
        {
            // Scans all users by user_id and returns null when none matches, which tests use to
            // prove a deletion.
            return Users().FirstOrDefault(u => (string)u["user_id"] == id);
        }

        private static JObject[] Users()
        {
            // DateParseHandling.None keeps expiry_datetime as the server's raw text, so tests can
            // compare exact strings such as "2030-12-31T23:59:59.00Z" instead of a reformatted
            // DateTime.
            var users = JsonConvert.DeserializeObject<JObject>(Client().GetStringAsync("https://" + Ui.BioStar + "/api/users").Result, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            return users["UserCollection"]["rows"].Cast<JObject>().ToArray();
        }

        public static void AddUser(string id, string name, string phone)
        {
            // Waits for the request to finish but does not check its status.
            Client().PostAsync("https://" + Ui.BioStar + "/api/users", new StringContent(new JObject { ["User"] = new JObject { ["user_id"] = id, ["name"] = name, ["phone"] = phone } }.ToString(), Encoding.UTF8, "application/json")).Wait();
        }

        public static MssqlCon Db()
        {
            var db = new MssqlCon();
            db.setDB("127.0.0.1", "kiosk", "sa", "sa", "1433", 5);
            return db;
        }

        /// <summary>Removes the server's users, empties 바이오인증 and adds the rows given as (id, phone, 인증구분).</summary>
        public static MssqlCon Table(params (int id, string phone, string kind)[] rows)
        {
            foreach (var user in Users())
            {
                // One delete request per user, each on a freshly logged-in client.
                Client().DeleteAsync("https://" + Ui.BioStar + "/api/users?id=" + user["user_id"] + "&group_id=1").Wait();
            }
            var db = Db();
            db.executeQuery("DELETE FROM 바이오인증", true);
            foreach (var row in rows)
            {
                // Every row gets shop code '0001', matching Ui.Settings and the shop used by
                // KioskTests.Start.
                db.executeQuery(string.Format("INSERT INTO 바이오인증(매장코드, 아이디, 회원휴대폰번호, 인증구분) VALUES('0001', {0}, '{1}', '{2}')", row.id, row.phone, row.kind), true);
            }
            return db;
        }
    }
}
