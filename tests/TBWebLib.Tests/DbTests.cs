/*
 * Integration tests for TBLib's SQL helpers and TBWebLib's permission checks, logbook and page
 * edit info. They run against two TdsServer instances started once per process on free loopback
 * ports: Server, with the tables from tbweblib.sql, and EmptyServer, with none. Each server uses
 * its own temporary SQLite file. All tests share Server's database, so rows one test inserts stay
 * for the others, and each test keeps to its own ids, user ids or data ids. Query runs plain SQL
 * through TBDBSQL for setup and for reading results back. ErrLog lets a test check only the
 * error-log text written since the test began.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Infrastructure;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SqlServerStub;
using TBLib;
using Xunit;

namespace TBWebLib.Tests
{
    public class DbTests
    {
        // the SQL Server stand-in with TBWebLib's tables, and one with no tables at all
        private static readonly TdsServer Server = Start(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "tbweblib.sql")));
        private static readonly TdsServer EmptyServer = Start("");
        /// <summary>
        /// Each test instance gets its own string, but all of them point at the one shared Server.
        /// </summary>
        private readonly string db = ConnectionString(Server.Port);

        private static TdsServer Start(string sql)
        {
            // GetTempFileName creates an empty file, which SQLite opens as an empty database.
            TdsServer server = new TdsServer(Path.GetTempFileName());
            server.RunScript(sql);
            // Port 0 takes a free port, which is then read back from server.Port.
            server.Start(0);
            return server;
        }

        private static string ConnectionString(int port)
        {
            // Encrypt=False, because TdsServer offers no TLS. The short timeout keeps failing
            // connects quick, and PermissionCheckDatabaseFaultIsLoggedAndThrown shortens it
            // further by replacing "=5".
            return "Server=127.0.0.1," + port + ";Database=tbweblib;User ID=sa;Password=stub;Encrypt=False;Connect Timeout=5";
        }

        private static ClaimsPrincipal User(string id, string name, string role = "Clerk")
        {
            return new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, id),
                new Claim(ClaimTypes.Name, name), new Claim(ClaimTypes.Role, role) }, "test"));
        }

        private static PageContext Signed(ClaimsPrincipal user)
        {
            return new PageContext { HttpContext = new DefaultHttpContext { User = user } };
        }

        // Query: the rows, their values joined by | and the rows by ;
        private string Query(string sql)
        {
            string result = "";
            using (TBDBSQL dbSQL = new TBDBSQL(db))
            {
                dbSQL.WriteSQLLog = false;
                SqlDataReader dr = dbSQL.GetDataReader(sql);
                while (dr.Read())
                {
                    object[] values = new object[dr.FieldCount];
                    dr.GetValues(values);
                    // Two rows (a, 1) and (b, 2) give "a|1;b|2"; a NULL value joins as an empty
                    // string.
                    result += (result.Length > 0 ? ";" : "") + string.Join("|", values);
                }
            }
            return result;
        }

        private static string ErrLog()
        {
            string file = Path.Combine(AppContext.BaseDirectory, "logs", "err" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            // The log file is named for today's date, under logs beside the test binaries; a
            // missing file counts as empty.
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        private static IAuthorizationService Authorization(string connectionString)
        {
            ServiceCollection services = new ServiceCollection();
            services.AddLogging();
            services.AddAuthorization();
            // The handler under test gets the connection string only from this configuration
            // entry.
            services.AddSingleton<IConfiguration>(PageTests.Config(("ConnectionStrings:DefaultConnection", connectionString)));
            services.AddSingleton<IAuthorizationHandler, AspNetUserAuthorizationCrudHandler>();
            return services.BuildServiceProvider().GetRequiredService<IAuthorizationService>();
        }

        [Fact]
        public async Task PermissionCheckByOperationColumn()
        {
            OperationAuthorizationRequirement[] operations = { Operations.Create, Operations.Read, Operations.Update,
                Operations.Delete, Operations.Cancel, Operations.Export };
            string[] columns = { "iscreate", "isread", "isupdate", "isdelete", "iscancel", "isexport" };
            for (int i = 0; i < 6; i++)
            {
                // User u0 to u5 each gets one items row with exactly one operation column set; u2,
                // for example, has only isupdate.
                Query("insert into userpermission (id, dataid, userid, " + columns[i] + ") values ('p" + i + "', 'items', 'u" + i + "', 1)");
            }

            IAuthorizationService auth = Authorization(db);
            AspNetUserAuthorization items = new AspNetUserAuthorization { DataID = "items" };
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    // Only the diagonal passes: u2 succeeds for Update alone and is denied the
                    // other five operations.
                    Assert.Equal(i == j, (await auth.AuthorizeAsync(User("u" + i, "N"), items, operations[j])).Succeeded);
                }
            }
            AspNetUserAuthorization orders = new AspNetUserAuthorization { DataID = "orders" };
            // u1 has no row for orders, so it is denied; the Admin role passes even though no
            // permission rows exist for it.
            Assert.False((await auth.AuthorizeAsync(User("u1", "N"), orders, Operations.Read)).Succeeded);
            Assert.True((await auth.AuthorizeAsync(User("boss", "B", "Admin"), orders, Operations.Delete)).Succeeded);
        }

        [Fact]
        public async Task PermissionCheckDatabaseFaultIsLoggedAndThrown()
        {
            int logged = ErrLog().Length;
            // Nothing listens on loopback port 1, so connecting fails within the 1-second timeout.
            IAuthorizationService auth = Authorization(ConnectionString(1).Replace("=5", "=1"));
            await Assert.ThrowsAsync<SqlException>(() => auth.AuthorizeAsync(User("u1", "N"),
                new AspNetUserAuthorization { DataID = "items" }, Operations.Read));
            // Substring(logged) limits the check to text appended during this test.
            Assert.Contains("HandleRequirementAsync()-->", ErrLog().Substring(logged));
        }

        [Fact]
        public async Task UserLogbookWritesOneRow()
        {
            LogData data = new LogData { DataID = "stock", WorkType = "update", DataKey = 7, DataCode = "S1",
                UserID = "u9", UserName = "Ann", Remark = "moved" };
            UserLogbook.PrepareLogBook(db, db);
            await UserLogbook.AddLogAsync(data);
            // A null entry must write nothing, and so must logging after PrepareLogBook(null,
            // null): the assert below expects exactly one stock row.
            await UserLogbook.AddLogAsync(null);
            UserLogbook.PrepareLogBook(null, null);
            await UserLogbook.AddLogAsync(data);
            Assert.Equal("stock|update|7|S1|u9|Ann|moved", Query("select * from Userlogbook where DataID = 'stock'"));

            int logged = ErrLog().Length;
            // EmptyServer has no Userlogbook table, so the insert fails. The failure must be
            // logged rather than thrown, or the await would fail the test.
            UserLogbook.PrepareLogBook(ConnectionString(EmptyServer.Port), null);
            await UserLogbook.AddLogAsync(data);
            Assert.Contains("UserLogbook::AddLogAsync()-->", ErrLog().Substring(logged));
        }

        [Fact]
        public async Task PageActivityLogs()
        {
            UserLogbook.PrepareLogBook(db, db);
            PageTests.ItemsPage page = new PageTests.ItemsPage(PageTests.Config()) { PageContext = Signed(User("u7", "Bob")) };
            await page.AddCreateLog(new string('x', 60), "new");
            await page.AddUpdateLog("A2", 5);
            await page.AddDeleteLog("A2", 5);
            await page.AddCancelLog("A2", 5);
            await page.AddLog("A2", 5, "print");
            // The 60-character code is stored cut to 50. A create entry gets DataKey -1, and
            // entries given no remark read back empty.
            Assert.Equal("items|create|-1|" + new string('x', 50) + "|u7|Bob|new;items|update|5|A2|u7|Bob|;"
                + "items|delete|5|A2|u7|Bob|;items|cancel|5|A2|u7|Bob|;items|print|5|A2|u7|Bob|",
                Query("select * from Userlogbook where UserId = 'u7'"));
        }

        private class EditPage : BasePageModelEx
        {
            /// <summary>
            /// A page model for the edititems table, built with no authorization service.
            /// </summary>
            public EditPage(IConfiguration configuration) : base("edititems", configuration, null) { }
        }

        [Fact]
        public async Task RecordEditInfoSavedAndRead()
        {
            Query("create table edititems (code nvarchar(20), lasteditor nvarchar(256), lasteditdate datetime, iscancel int, isprotect int)");
            EditPage page = new EditPage(PageTests.Config(("ConnectionStrings:DBConnection", db))) { PageContext = Signed(User("u8", "Cy")) };
            // The Cancel and Protect(false) flags reach the inserted row through AddSaveBasicData,
            // which the IsCancel and IsProtect asserts below confirm.
            page.Cancel();
            page.Protect(false);
            using (TBDBSQL dbSQL = new TBDBSQL(page.DBConnectionString))
            {
                dbSQL.WriteSQLLog = false;
                foreach (string code in new[] { "E1", "E2" })
                {
                    dbSQL.BeginTransaction();
                    TBMakeSQL m = new TBMakeSQL("edititems");
                    m.Add("code", code, TBDBType.nvarchar);
                    page.AddSaveBasicData(ref m);
                    Assert.Equal(1, await m.ExecuteInsertAsync(dbSQL.SQLDBConnection, dbSQL.SQLDBTransaction));
                    // E1 is committed and E2 rolled back, so the table must hold exactly one row,
                    // which the second dr.Read() checks.
                    if (code == "E1") dbSQL.Commit(); else dbSQL.Rollback();
                }
                // Clear resets the page's fields, so the asserts below prove the values were read
                // back from the row.
                page.Clear();
                SqlDataReader dr = dbSQL.GetDataReader("select * from edititems");
                Assert.True(dr.Read());
                page.SetBasicInfo(ref dr);
                Assert.False(dr.Read());
            }
            Assert.Equal("Cy", page.LastEditor);
            Assert.True(page.IsCancel);
            Assert.False(page.IsProtect);
            Assert.Matches(@"^\d\d-\d\d-\d{4} \d\d:\d\d:\d\d$", page.LastEditDate);
            // The edit date must lie within five minutes of local now, because the stored time is
            // the server's local time.
            Assert.True(Math.Abs((DateTime.ParseExact(page.LastEditDate, "dd-MM-yyyy HH:mm:ss", null) - DateTime.Now).TotalMinutes) < 5);
        }
    }//DbTests
}
