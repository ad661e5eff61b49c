using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Dapper;
using MySql.Data.MySqlClient;
using Npgsql;
using QuestionImporter.WelriVelQuestion;

// The tests share the working directory, the console and the test databases
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace QuestionImporter.Tests
{
    // The database questionimporter_test that tests/run makes, laid anew from stubs/, and the program run against it
    public class StandInDatabase
    {
        public const string BaseUrl = "http://confluence.test";

        private readonly string serverType;

        private readonly string connectionString;

        public StandInDatabase(string serverType)
        {
            this.serverType = serverType;
            // Npgsql and MySQL use different connection-string keywords.
            connectionString = serverType == "[PGSQL]"
                ? "Host=localhost;Database=questionimporter_test;Username=confluence;Password=confluence"
                : "Server=localhost;Database=questionimporter_test;Uid=confluence;Pwd=confluence";
        }

        // Drops the tables of the stand-in schema and makes them anew, with the rows of data.sql unless told not to
        public StandInDatabase Load(bool withData = true)
        {
            var schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, serverType == "[PGSQL]" ? "postgresql.sql" : "mysql.sql"));
            var tables = Regex.Matches(schema, @"CREATE TABLE (\S+)").Select(x => x.Groups[1].Value);
            // Every table named after CREATE TABLE is dropped first in the same batch, so each
            // Load starts from empty tables whatever an earlier test left.
            Execute("DROP TABLE IF EXISTS " + string.Join(", ", tables) + ";\n" + schema);
            if (withData)
            {
                Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.sql")));
            }
            return this;
        }

        // Runs the program as a user does, with a Confluence.config for this database and any further connection options
        public string Run(string connectionOptions = "")
        {
            // Config lines are "key;#value". The first line holds the server kind and connection
            // string; the second holds the base URL with a trailing slash.
            return RunProgram(NewDirectory(), serverType + ";#" + connectionString + connectionOptions + "\nConfluence base URL;#" + BaseUrl + "/\n");
        }

        public static string NewDirectory()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        // Program.Main in the given working directory with the given Confluence.config; returns what it printed
        public static string RunProgram(string directory, string config)
        {
            File.WriteAllText(Path.Combine(directory, "Confluence.config"), config);
            var output = new StringWriter();
            var console = Console.Out;
            var workingDirectory = Directory.GetCurrentDirectory();
            Console.SetOut(output);
            // Empty input makes any console read return at once instead of waiting.
            Console.SetIn(new StringReader(""));
            Directory.SetCurrentDirectory(directory);
            // Output and working directory are restored even when the program throws, so later
            // tests run from the usual place.
            try
            {
                // Runs the program's entry point in this process with no arguments.
                typeof(Importer).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Console.SetOut(console);
                Directory.SetCurrentDirectory(workingDirectory);
            }
            return output.ToString();
        }

        public void Execute(string sql)
        {
            using (var connection = Connect())
            {
                connection.Execute(ForServer(sql));
            }
        }

        public List<T> Query<T>(string sql)
        {
            using (var connection = Connect())
            {
                return connection.Query<T>(ForServer(sql)).AsList();
            }
        }

        public AO_144497_POSTS Post(long sourceId)
        {
            // Single throws unless exactly one post has this SOURCE_ID.
            return Query<AO_144497_POSTS>("SELECT * FROM \"AO_144497_POSTS\" WHERE \"SOURCE_ID\" = " + sourceId).Single();
        }

        // The SQL is written for PostgreSQL; as SystemRepository does, the quotes go on MySQL
        private string ForServer(string sql)
        {
            return serverType == "[PGSQL]" ? sql : sql.Replace("\"", "");
        }

        private IDbConnection Connect()
        {
            return serverType == "[PGSQL]" ? new NpgsqlConnection(connectionString) : new MySqlConnection(connectionString);
        }
    }
}
