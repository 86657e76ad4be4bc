using System;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using StandInServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrivoTia.Tests
{
    /// <summary>
    /// Each test gets a fresh database made from schema.sql; the stand-in servers run once for the
    /// whole run, on free ports that are written into the app settings.
    /// </summary>
    public abstract class StoreTest : IDisposable
    {
        protected static readonly Servers Services = StartServices();

        // An explicit static constructor makes the servers start with the first test, not only when a test reads Services.
        static StoreTest() { }

        protected readonly string DbPath = Path.Combine(Path.GetTempPath(), "brivotia-" + Guid.NewGuid().ToString("N") + ".db");

        private static Servers StartServices()
        {
            int http = Servers.FreePort(), smtp = Servers.FreePort();
            var servers = new Servers(http, smtp, "shop", "secret");
            servers.Start();
            var url = "http://127.0.0.1:" + http + "/";
            Configure(c =>
            {
                c.AppSettings.Settings["PrilevoPurchaseURLService"].Value = url + "purchase";
                c.AppSettings.Settings["PrilevoDiscountsURLService"].Value = url + "discount";
                c.AppSettings.Settings["BigShotTokenURLService"].Value = url + "token?";
                c.AppSettings.Settings["BigShotCreateOrderURLService"].Value = url + "order?";
                c.AppSettings.Settings["SmtpPort"].Value = smtp.ToString();
            });
            return servers;
        }

        protected static void Configure(Action<Configuration> change)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            change(config);
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
            ConfigurationManager.RefreshSection("connectionStrings");
        }

        protected StoreTest()
        {
            Exec(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Model", "schema.sql")));
            Configure(c => c.ConnectionStrings.ConnectionStrings["PELNEVOCartEntities"].ConnectionString = "Data Source=" + DbPath);
        }

        /// <summary>Runs SQL on the test database; values go in as @p0, @p1, ...</summary>
        protected void Exec(string sql, params object[] args) => Run(sql, args, c => c.ExecuteNonQuery());

        protected object Scalar(string sql, params object[] args) => Run(sql, args, c => c.ExecuteScalar());

        private T Run<T>(string sql, object[] args, Func<SQLiteCommand, T> execute)
        {
            using (var connection = new SQLiteConnection("Data Source=" + DbPath))
            using (var command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                for (int i = 0; i < args.Length; i++) command.Parameters.AddWithValue("@p" + i, args[i]);
                return execute(command);
            }
        }

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();
            File.Delete(DbPath);
        }
    }
}
