/*
 * Runs the importer from start to finish against a test PostgreSQL or MySQL database through
 * StandInDatabase, then checks what it printed and the rows it left in the AO_144497 tables.
 * StartTests covers the startup output, an empty Confluence.config and the CLOB parameter on its
 * own. ImportedTwice loads data.sql, runs the program, edits a title and one post's counters, and
 * runs it again. ImportTests share that one fixture, so their assertions read the state after both
 * runs and must not change the data. OtherImportTests each load a database of their own, because
 * they alter the data or switch the server.
 */
using System.IO;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
using QuestionImporter.Oracle;
using QuestionImporter.WelriVelQuestion;
using Xunit;

namespace QuestionImporter.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_ShowsTheDatabaseWithItsPasswordHidden()
        {
            // Without data.sql the tables are empty, which gives 0 questions; the extra option is
            // appended to the connection string so the test can see it kept after the masked
            // password.
            var output = new StandInDatabase("[PGSQL]").Load(withData: false).Run(";Application Name={QuestionImporter}");

            Assert.Contains("Database type:\n[PGSQL]\nConfluence database:\n", output);
            // The echoed connection string is expected in lower-cased form, with the password
            // replaced by five asterisks.
            Assert.Contains("password=*****;application name={QuestionImporter}", output);
            Assert.DoesNotContain("password=confluence", output);
            Assert.Contains("Confluence questions: 0", output);
            Assert.Contains("Imported successfully.", output);
        }

        [Fact]
        public void EmptyConfig_IsReportedAndTheErrorWrittenToErrorTxt()
        {
            // A fresh temporary directory; RunProgram still writes a Confluence.config there, but
            // with empty content.
            var directory = StandInDatabase.NewDirectory();

            var output = StandInDatabase.RunProgram(directory, "");

            Assert.Contains("No config file found.", output);
            Assert.DoesNotContain("Imported successfully.", output);
            // error.txt is looked for in that directory because RunProgram makes it the current
            // directory while the program runs.
            Assert.True(File.Exists(Path.Combine(directory, "error.txt")));
        }

        [Fact]
        public void OracleClobParameter_AddsItsTextAsAClobUnderTheGivenName()
        {
            // A bare command with no connection is enough, as AddParameter only adds to its
            // Parameters collection.
            var command = new OracleCommand();

            new OracleClobParameter("body").AddParameter(command, "BODY");

            var parameter = Assert.Single(command.Parameters.Cast<OracleParameter>());
            // The name, the CLOB type and the text go through unchanged; a null text would become
            // DBNull.Value instead.
            Assert.Equal(("BODY", OracleDbType.Clob, (object)"body"), (parameter.ParameterName, parameter.OracleDbType, parameter.Value));
        }
    }

    // data.sql imported into PostgreSQL; then a question is edited in Confluence, another one is viewed,
    // favoured and scored in WelriVel, and the import runs again
    public class ImportedTwice
    {
        /// <summary>
        /// The data is loaded when the fixture is built, and xUnit builds it once for all tests of
        /// ImportTests.
        /// </summary>
        public readonly StandInDatabase Database = new StandInDatabase("[PGSQL]").Load();

        public readonly string FirstRun;

        public readonly string SecondRun;

        public ImportedTwice()
        {
            FirstRun = Database.Run();
            // Between the runs, the Confluence title of question 10 changes and so do the score,
            // view and favourite counts of the post from source 11, so the second run must update
            // existing posts.
            Database.Execute("UPDATE CONTENT SET TITLE = 'How to build fast?' WHERE CONTENTID = 10;"
                + "UPDATE \"AO_144497_POSTS\" SET \"SCORE\" = 5, \"VIEW_COUNT\" = 7, \"FAVORITE_COUNT\" = 3 WHERE \"SOURCE_ID\" = 11");
            SecondRun = Database.Run();
        }
    }

    public class ImportTests : IClassFixture<ImportedTwice>
    {
        private readonly ImportedTwice import;

        private readonly StandInDatabase database;

        public ImportTests(ImportedTwice import)
        {
            this.import = import;
            database = import.Database;
        }

        [Fact]
        public void Questions_BecomePostsThatTheNextRunUpdates()
        {
            Assert.Contains("Confluence questions: 2", import.FirstRun);
            Assert.Contains("Imported successfully.", import.SecondRun);
            // Post finds a post by the id of its Confluence source row, not by its own ID.
            var question = database.Post(10);
            // ANSWER_COUNT 2 matches the two answers, 20 and 21, expected under this question.
            Assert.Equal((1, "How to build fast?", "Alice Admin", "Bob Builder", "k-alice", "DEV", 2, "<build>"),
                (question.POST_TYPE_ID, question.TITLE, question.OWNER_DISPLAY_NAME, question.LAST_EDITOR_DISPLAY_NAME,
                 question.OWNER_USER_ID, question.SPACE_KEY, question.ANSWER_COUNT, question.TAGS));
            var other = database.Post(11);
            // Counters set directly in the posts table survive the second run.
            Assert.Equal((5, 7, 3), (other.SCORE, other.VIEW_COUNT, other.FAVORITE_COUNT));
        }

        [Fact]
        public void SpacesAndTopics_AreAddedOncePerSpaceAndLinkedToTheirQuestions()
        {
            Assert.Equal(new[] { "DEV", "OPS" }, database.Query<string>("SELECT \"SPACE_KEY\" FROM \"AO_144497_POST_SPACES\" ORDER BY 1"));
            var tags = database.Query<AO_144497_TAGS>("SELECT * FROM \"AO_144497_TAGS\" ORDER BY \"SPACE_KEY\"");
            // Each space gets its own row for the label build, so one label used in two spaces
            // gives two tags, each with count 1.
            Assert.Equal(new[] { "DEV build Questions about building 1", "OPS build Questions about building 1" },
                tags.Select(x => $"{x.SPACE_KEY} {x.TAG_NAME} {x.DESCRIPTION} {x.TAG_COUNT}"));
            var links = database.Query<AO_144497_POST_TAGS>("SELECT * FROM \"AO_144497_POST_TAGS\" ORDER BY \"TAG_ID\"");
            // Pairing links ordered by TAG_ID with tags ordered by SPACE_KEY relies on the DEV tag
            // having the lower ID.
            Assert.Equal(new[] { (database.Post(10).ID, tags[0].ID), (database.Post(11).ID, tags[1].ID) },
                links.Select(x => (x.POST_ID, x.TAG_ID.Value)));
        }

        [Fact]
        public void Answers_HangUnderTheirQuestionAndOnesWithoutAQuestionAreSkipped()
        {
            var answers = database.Query<AO_144497_POSTS>("SELECT * FROM \"AO_144497_POSTS\" WHERE \"POST_TYPE_ID\" = 2 ORDER BY \"SOURCE_ID\"");

            // Exactly two answers are expected, both under question 10; an answer whose question
            // is missing leaves no row.
            Assert.Equal(new[] { (20L, database.Post(10).ID, "<p>Run make</p>"), (21L, database.Post(10).ID, "<p>Run ninja</p>") },
                answers.Select(x => (x.SOURCE_ID, x.PARENT_ID, x.BODY)));
        }

        [Fact]
        public void Comments_GoOnTheirParentPostOnce()
        {
            // Assert.Single also shows that the second run did not add the comment again.
            var comment = Assert.Single(database.Query<AO_144497_COMMENTS>("SELECT * FROM \"AO_144497_COMMENTS\""));

            Assert.Equal((database.Post(10).ID, "Thanks", "<p>Thanks</p>", "k-bob", "Bob Builder", 30L),
                (comment.POST_ID, comment.TEXT, comment.HTML_TEXT, comment.USER_ID, comment.USER_DISPLAY_NAME, comment.SOURCE_ID));
        }

        [Fact]
        public void AcceptedAnswer_IsSetOnItsQuestion()
        {
            // ACCEPTED_ANSWER_ID holds the post ID of answer 20, not its source id.
            Assert.Equal(database.Post(20).ID, database.Post(10).ACCEPTED_ANSWER_ID);
        }

        [Fact]
        public void Votes_AreAddedOnceAndScoreTheirPosts()
        {
            // After two runs there are still three votes, one per post and user.
            var votes = database.Query<AO_144497_VOTES>("SELECT * FROM \"AO_144497_VOTES\" ORDER BY \"POST_ID\", \"USER_ID\"");

            Assert.Equal(new[] { (database.Post(20).ID, "k-alice", 1), (database.Post(20).ID, "k-bob", 1), (database.Post(21).ID, "k-bob", 2) },
                votes.Select(x => (x.POST_ID.Value, x.USER_ID, x.VOTE_TYPE_ID)));
            // The scores follow from the votes: two type-1 votes on answer 20 give 2, and one
            // type-2 vote on answer 21 gives -1.
            Assert.Equal((2, -1), (database.Post(20).SCORE, database.Post(21).SCORE));
        }

        [Fact]
        public void Bodies_GetConfluenceLinksAndImagesAsWebAddresses()
        {
            var question = database.Post(10);
            // BaseUrl has no trailing slash, but Run writes it into the config with one, so these
            // addresses show the slash is not doubled.
            var url = StandInDatabase.BaseUrl;

            // A page link, a blog post link with its date path, a file attachment and an image
            // attachment of page 10 each become an absolute address under the base URL.
            Assert.Equal("<p>See <a href=\"" + url + "/pages/viewpage.action?pageId=50\" title=\"Install Guide\">Install Guide</a>, "
                + "<a href=\"" + url + "/display/DEV/2024/01/05/News\" title=\"News\">News</a> and "
                + "<a href=\"" + url + "/download/attachments/10/log.txt\" title=\"log.txt\">log.txt</a></p>"
                + "<img height=\"200\" width=\"300\" src=\"" + url + "/download/attachments/10/shot.png\">", question.BODY);
            // BODY_TEXT keeps only the text of the links; the image adds nothing.
            Assert.Equal("See Install Guide, News and log.txt", question.BODY_TEXT);
        }
    }

    public class OtherImportTests
    {
        [Fact]
        public void WithoutTopics_TheImportStillImportsTheAnswers()
        {
            var database = new StandInDatabase("[PGSQL]").Load();
            // Deleting every label leaves the questions without topics.
            database.Execute("DELETE FROM CONTENT_LABEL");

            Assert.Contains("Imported successfully.", database.Run());
            // TAGS is then the empty string, not null.
            Assert.Equal("", database.Post(10).TAGS);
            Assert.Equal(database.Post(10).ID, database.Post(20).PARENT_ID);
        }

        [Fact]
        public void MySql_ImportsEveryStep()
        {
            // The same data on MySQL, where ForServer strips the double quotes from the SQL below.
            var database = new StandInDatabase("[MYSQL]").Load();

            Assert.Contains("Imported successfully.", database.Run());
            var question = database.Post(10);
            Assert.Equal(("How to build?", "<build>", database.Post(20).ID), (question.TITLE, question.TAGS, question.ACCEPTED_ANSWER_ID));
            Assert.Contains("pageId=50", question.BODY);
            Assert.Equal(question.ID, database.Post(21).PARENT_ID);
            Assert.Equal((2, -1), (database.Post(20).SCORE, database.Post(21).SCORE));
            Assert.Equal(new[] { 1, 1 }, database.Query<int>("SELECT \"TAG_COUNT\" FROM \"AO_144497_TAGS\""));
            Assert.Equal(2, database.Query<int>("SELECT COUNT(*) FROM \"AO_144497_POST_SPACES\"").Single());
            Assert.Equal(question.ID, database.Query<long>("SELECT \"POST_ID\" FROM \"AO_144497_COMMENTS\"").Single());
        }
    }
}
