/*
 * Copies Confluence question, answer, comment, tag, space and vote data into the WelriVel
 * AO_144497_* tables using Dapper, against SQL Server, MySQL, PostgreSQL or Oracle depending on
 * ServerType. Every public method goes through Query or Execute; each call opens its own
 * connection through GetConnection, rewrites the SQL text for the chosen server and disposes the
 * connection afterwards. Writes are upserts: a row is first looked up by its source id or key,
 * then inserted or updated, and updates copy over the stored ID and fields such as score. Post-tag
 * links are made only for posts and tags already stored, so posts and tags are written before
 * UpdateWelriVelPostTags runs.
 */
using Oracle.ManagedDataAccess.Client;
using MySql.Data.MySqlClient;
using Npgsql;
using QuestionImporter.Oracle;
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using QuestionImporter.WelriVelQuestion;
using QuestionImporter.ConfluenceQuestion;

namespace QuestionImporter
{
    public class ConfluenceConnection
    {
        public string ServerType { get; set; }

        public string ConnectionString { get; set; }

        public string BaseUrl { get; set; }
    }

    public class SystemRepository
    {
        /// <summary>
        /// Compared case-insensitively in Query, Execute and the Oracle parameter builders, while
        /// GetConnection matches the other server tags exactly.
        /// </summary>
        private const string OracleServerType = "[ORSQL]";

        /// <summary>
        /// Must be set before any query: Query and Execute call Equals on it. GetConnection
        /// recognises "[MSSQL]", "[MYSQL]" and "[PGSQL]" by exact match and opens Oracle for
        /// anything else.
        /// </summary>
        public string ServerType { get; set; }

        public string ConnectionString { get; set; }

        /// <summary>
        /// Source of every SQL text used below; methods pass its strings straight to Query or
        /// Execute.
        /// </summary>
        private QueryCommand Queries = new QueryCommand();

        /// <summary>
        /// Leaves ServerType and ConnectionString null, so both properties must be assigned before
        /// the first call.
        /// </summary>
        public SystemRepository()
        {
        }

        public SystemRepository(string serverType, string connectionString)
        {
            ServerType = serverType;
            ConnectionString = connectionString;
        }

        public List<Content> GetConfluenceQuestions()
        {
            var result = Query<Content>(Queries.GetConfluenceQuestions);

            return result;
        }

        public List<BodyContent> GetConfluenceQuestionsBodies()
        {
            var result = Query<BodyContent>(Queries.GetConfluenceQuestionsBodies);

            return result;
        }

        public List<Content> GetConfluenceAnswers()
        {
            var result = Query<Content>(Queries.GetConfluenceAnswers);

            return result;
        }

        public List<BodyContent> GetConfluenceAnswersBodies()
        {
            var result = Query<BodyContent>(Queries.GetConfluenceAnswersBodies);

            return result;
        }

        public List<Content> GetConfluenceComments()
        {
            var result = Query<Content>(Queries.GetConfluenceComments);

            return result;
        }

        public List<User> GetConfluenceUsers()
        {
            var result = Query<User>(Queries.GetConfluenceUsers);

            return result;
        }

        public List<Space> GetConfluenceSpaces()
        {
            var result = Query<Space>(Queries.GetConfluenceSpaces);

            return result;
        }

        public List<Label> GetConfluenceLabelContents()
        {
            var result = Query<Label>(Queries.GetConfluenceLabelContents);

            return result;
        }

        public AO_144497_POSTS GetWelriVelQuestionBySourceId(decimal sourceId)
        {
            var param = new
            {
                SOURCE_ID = sourceId
            };

            // Returns null when no post has that source id; UpdateWelriVelPost relies on this to
            // choose insert or update.
            var result = Query<AO_144497_POSTS>(Queries.GetWelriVelQuestionBySourceId, param).FirstOrDefault();

            return result;
        }

        /// <summary>
        /// Returns the affected row count from the insert or update.
        /// </summary>
        public int UpdateWelriVelPost(AO_144497_POSTS post)
        {
            var existingPost = GetWelriVelQuestionBySourceId(post.SOURCE_ID);

            if (existingPost == null)
            {
                return InsertWelriVelQuestion(post);
            }
            else
            {
                // Copying the stored ID makes the update target the existing row. Score, favorite
                // count and view count are kept from the database, so a re-import leaves them
                // unchanged, including the score recomputed from votes by UpdatePostScore.
                post.ID = existingPost.ID;
                //Ignore updating Score
                post.SCORE = existingPost.SCORE;
                post.FAVORITE_COUNT = existingPost.FAVORITE_COUNT;
                post.VIEW_COUNT = existingPost.VIEW_COUNT;

                return UpdateWelriVelQuestion(post);
            }
        }

        /// <summary>
        /// Inserts only new, non-blank space keys and returns the number inserted; null or empty
        /// input returns 0 without touching the database.
        /// </summary>
        public int UpdateWelriVelPostSpaces(List<string> spaces)
        {
            if (spaces == null || spaces.Count == 0)
            {
                return 0;
            }

            var existingPostSpaces = Query<AO_144497_POST_SPACES>(Queries.GetWelriVelPostSpaces);
            var existingSpaceKeys = existingPostSpaces.Select(x => x.SPACE_KEY).Distinct().ToList();

            // The check against stored keys ignores case, but Distinct is case-sensitive. Example:
            // stored {"DEV"}, input ["dev", " ", "QA", "QA"] gives ["QA"], so one row is inserted.
            spaces = spaces.Where(x => !string.IsNullOrWhiteSpace(x)
                                  && !existingSpaceKeys.Any(y => y.Equals(x, StringComparison.OrdinalIgnoreCase)))
                          .Distinct()
                          .ToList();

            if (spaces.Count == 0)
            {
                return 0;
            }

            // Passing a sequence makes Dapper run the insert once per key and return the summed
            // row count.
            var result = Execute(Queries.InsertWelriVelPostSpaces, spaces.Select(x => new
            {
                SPACE_KEY = x
            }));

            return result;
        }

        /// <summary>
        /// Matches incoming tags against stored ones by exact TAG_NAME and SPACE_KEY, with a stored
        /// null space key treated as empty. A matched tag gets the stored ID written into the
        /// caller's object; unmatched tags are inserted, and their new IDs are not read back. The
        /// stored list is loaded once, so duplicates within the input are all inserted.
        /// </summary>
        public int UpdateWelriVelTags(List<AO_144497_TAGS> tags)
        {
            if (tags == null || tags.Count == 0)
            {
                return 0;
            }

            var existingTags = Query<AO_144497_TAGS>(Queries.GetWelriVelTags);
            var newTags = new List<AO_144497_TAGS>();
            tags.ForEach(x =>
            {
                var tag = existingTags.FirstOrDefault(y => y.TAG_NAME.Equals(x.TAG_NAME)
                                                           && (y.SPACE_KEY ?? string.Empty).Equals(x.SPACE_KEY));
                if (tag != null)
                {
                    x.ID = tag.ID;
                }
                else
                {
                    newTags.Add(x);
                }
            });

            if (newTags.Count == 0)
            {
                return 0;
            }

            var result = Execute(Queries.InsertWelriVelTags, newTags);

            return result;
        }

        /// <summary>
        /// Keys are question source ids; values are the tags to link to that question. Returns only
        /// the number of new post-tag rows.
        /// </summary>
        public int UpdateWelriVelPostTags(Dictionary<decimal, List<AO_144497_TAGS>> questionTagDics)
        {
            if (questionTagDics == null || questionTagDics.Count == 0)
            {
                return 0;
            }

            var ids = questionTagDics.Keys.ToList();
            // Source ids are quoted and joined into the query text. Example: keys 12 and 15 become
            // "'12','15'".
            var questionQuery = string.Format(Queries.GetWelriVelQuestionBySourceIds, string.Join(",", ids.Select(x => string.Format("'{0}'", x))));

            var posts = Query<AO_144497_POSTS>(questionQuery);
            var tags = Query<AO_144497_TAGS>(Queries.GetWelriVelTags);
            // Null space keys become empty here and below, so the comparisons cannot throw and
            // null matches empty. Matching here ignores case, unlike UpdateWelriVelTags.
            tags.ForEach(x =>
            {
                x.SPACE_KEY = x.SPACE_KEY ?? string.Empty;
            });

            var postTags = new List<AO_144497_POST_TAGS>();

            foreach (var item in questionTagDics)
            {
                // Questions not yet stored and tags not in the tag table are skipped silently.
                var question = posts.FirstOrDefault(x => x.SOURCE_ID == item.Key);

                if (question != null)
                {
                    foreach (var tag in item.Value)
                    {
                        tag.SPACE_KEY = tag.SPACE_KEY ?? string.Empty;

                        var existingTag = tags.FirstOrDefault(x => x.TAG_NAME.Equals(tag.TAG_NAME, StringComparison.OrdinalIgnoreCase)
                                                                  && x.SPACE_KEY.Equals(tag.SPACE_KEY, StringComparison.OrdinalIgnoreCase));

                        if (existingTag != null)
                        {
                            var postTag = new AO_144497_POST_TAGS()
                            {
                                POST_ID = question.ID,
                                TAG_ID = existingTag.ID
                            };

                            postTags.Add(postTag);
                        }
                    }
                }
            }

            var result = 0;

            // Each pair is checked with its own query, and only missing links are inserted, so
            // running this again adds no duplicates.
            foreach (var item in postTags)
            {
                var existingPostTag = Query<AO_144497_POST_TAGS>(Queries.GetWelriVelPostTagByPostAndTagId, item).FirstOrDefault();
                if (existingPostTag == null)
                {
                    result += Execute(Queries.InsertWelriVelPostTag, item);
                }
            }

            // Every touched tag gets TAG_COUNT set to the number of all link rows for that tag ID,
            // not just those added in this call. Example: tag 7 linked to 3 posts gives TAG_COUNT
            // 3.
            var relatedTagIds = postTags.Select(x => x.TAG_ID).Distinct().ToList();

            var tagQuery = string.Format(Queries.GetWelriVelPostTagByTagIds, string.Join(",", relatedTagIds.Select(x => string.Format("'{0}'", x))));
            // With no tags there is no id list, so the query is skipped instead of running with an
            // empty list.
            var existingPostTags = relatedTagIds.Count > 0 ? Query<AO_144497_POST_TAGS>(tagQuery) : new List<AO_144497_POST_TAGS>();
            var countTags = new List<AO_144497_TAGS>();
            foreach (var tagId in relatedTagIds)
            {
                countTags.Add(new AO_144497_TAGS()
                {
                    ID = tagId ?? 0,
                    TAG_COUNT = existingPostTags.Count(x => x.TAG_ID == tagId)
                });
            }

            if (countTags.Count > 0)
            {
                Execute(Queries.UpdateWelriVelTagCount, countTags);
            }

            return result;
        }

        /// <summary>
        /// Upserts by SOURCE_ID, returns the affected row count, and keeps the stored score on
        /// update.
        /// </summary>
        public int UpdateWelriVelComment(AO_144497_COMMENTS comment)
        {
            var existingComment = Query<AO_144497_COMMENTS>(Queries.GetWelriVelCommentBySourceId, new { SOURCE_ID = comment.SOURCE_ID }).FirstOrDefault();

            if (existingComment == null)
            {
                // On Oracle, GetCommentParam wraps the text columns as CLOBs; other servers bind
                // the comment object directly.
                return Execute(Queries.InsertWelriVelComment, GetCommentParam(comment));
            }
            else
            {
                comment.ID = existingComment.ID;
                //Ignore updating Score
                comment.SCORE = existingComment.SCORE;

                return Execute(Queries.UpdateWelriVelComment, GetCommentParam(comment));
            }
        }

        public List<ConfluenceQuestion.AO_B1DBB9_ACCEPTANCE> GetConfluenceQuestionAcceptances()
        {
            var result = Query<ConfluenceQuestion.AO_B1DBB9_ACCEPTANCE>(Queries.GetConfluenceQuestionAcceptances);

            return result;
        }

        /// <summary>
        /// Runs in a fixed order: set the accepted answer, run the reset query for the question by
        /// PARENT_ID, then set the accepted answer again, so the last write follows the reset.
        /// Always returns 1, whatever rows were affected.
        /// </summary>
        public int UpdateWelriVelAcceptedAnswer(long questionId, long answerId)
        {
            Execute(Queries.UpdateWelriVelAcceptedAnswerId, new
            {
                ID = questionId,
                ACCEPTED_ANSWER_ID = answerId
            });

            Execute(Queries.ResetWelriVelAcceptedAnswerOfQuestion, new
            {
                PARENT_ID = questionId
            });

            Execute(Queries.UpdateWelriVelAcceptedAnswerId, new
            {
                ID = questionId,
                ACCEPTED_ANSWER_ID = answerId
            });

            return 1;
        }

        public List<AO_B1DBB9_VOTE> GetConfluenceQuestionVotes()
        {
            var result = Query<AO_B1DBB9_VOTE>(Queries.GetConfluenceQuestionVotes);

            return result;
        }

        public AO_144497_VOTES GetWelriVelVoteByPostIdAndUserId(long postId, string userId)
        {
            var result = Query<AO_144497_VOTES>(Queries.GetWelriVelVoteByPostIdAndUserId, new
            {
                POST_ID = postId,
                USER_ID = userId
            }).FirstOrDefault();

            return result;
        }

        public int UpdateWelriVelVote(AO_144497_VOTES vote)
        {
            // A null POST_ID is looked up as post 0.
            var existingVote = GetWelriVelVoteByPostIdAndUserId(vote.POST_ID ?? 0, vote.USER_ID);
            // A stored vote with VOTE_TYPE_ID 3 counts as absent, so a new vote row is inserted
            // beside it instead of updating it.
            if (existingVote == null || existingVote.VOTE_TYPE_ID == 3)
            {
                Execute(Queries.InsertWelriVelVote, vote);
            }
            else
            {
                vote.ID = existingVote.ID;
                Execute(Queries.UpdateWelriVelVote, vote);
            }

            return 1;
        }

        /// <summary>
        /// Recomputes each post's score from its stored votes and always returns 1; a null list
        /// throws at Distinct.
        /// </summary>
        public int UpdatePostScore(List<long> postIds)
        {
            // Duplicates are removed so each post is read and updated once.
            postIds = postIds.Distinct().ToList();

            foreach (long postId in postIds)
            {
                var votes = GetWelriVelVotesByPostId(postId);
                var upVoteCount = votes.Count(x => x.VOTE_TYPE_ID == 1);
                var downVoteCount = votes.Count(x => x.VOTE_TYPE_ID == 2);

                // Only types 1 (up) and 2 (down) count. Example: 5 up, 2 down and 1 of another
                // type gives a score of 3.
                var postScore = upVoteCount - downVoteCount;

                Execute(Queries.UpdateWelriVelPostScore, new
                {
                    SCORE = postScore,
                    ID = postId
                });
            }

            return 1;
        }

        public List<AO_144497_VOTES> GetWelriVelVotesByPostId(long postId)
        {
            var result = Query<AO_144497_VOTES>(Queries.GetWelriVelVotesByPostId, new { POST_ID = postId });

            return result;
        }

        public long GetConfluencePageIdBySpaceKeyAndTitle(string spaceKey, string pageTitle)
        {
            // Values are passed as given. When no page matches, FirstOrDefault returns 0 for long.
            var result = Query<long>(Queries.GetConfluencePageIdBySpaceKeyAndTitle, new { LOWERSPACEKEY = spaceKey, LOWERTITLE = pageTitle }).FirstOrDefault();

            return result;
        }

        #region Support

        /// <summary>
        /// Opens a connection, adapts the SQL to the server type, returns a fully read list and
        /// disposes the connection.
        /// </summary>
        protected virtual List<T> Query<T>(string sql,
                                           object param = null,
                                           IDbTransaction transaction = null,
                                           bool buffered = true,
                                           int? commandTimeout = null)
        {
            using (var conn = GetConnection())
            {

                if (ServerType.Equals(OracleServerType, StringComparison.OrdinalIgnoreCase))
                {
                    // Oracle binds named parameters with ":", so every "@" in the text is
                    // replaced, including any inside literals.
                    sql = sql.Replace("@", ":");
                }

                if (!ServerType.Equals("[PGSQL]", StringComparison.OrdinalIgnoreCase))
                {
                    // Double-quoted identifiers are kept only for PostgreSQL; on the other servers
                    // every double quote is stripped.
                    sql = sql.Replace("\"", "");
                }

                // Dapper's command timeout is in seconds, so the default is 10000 seconds.
                commandTimeout = commandTimeout ?? 10000;

                // AsList returns the materialized result before the using block disposes the
                // connection.
                var result = conn.Query<T>(sql, param, transaction, buffered, commandTimeout).AsList();

                return result;
            }
        }

        /// <summary>
        /// Applies the same SQL rewriting as Query. When param is a sequence, Dapper runs the
        /// command once per element and returns the total affected rows.
        /// </summary>
        protected virtual int Execute(string sql,
                                             object param = null,
                                             IDbTransaction transaction = null,
                                             int? commandTimeout = null)
        {
            using (var conn = GetConnection())
            {
                if (ServerType.Equals(OracleServerType, StringComparison.OrdinalIgnoreCase))
                {
                    sql = sql.Replace("@", ":");
                }

                if (!ServerType.Equals("[PGSQL]", StringComparison.OrdinalIgnoreCase))
                {
                    sql = sql.Replace("\"", "");
                }

                commandTimeout = commandTimeout ?? 10000;

                var result = conn.Execute(sql, param, transaction, commandTimeout);

                return result;
            }
        }

        /// <summary>
        /// Oracle needs the body columns bound as CLOBs, so it gets the explicit parameter object;
        /// other servers bind the post itself.
        /// </summary>
        private int InsertWelriVelQuestion(AO_144497_POSTS post)
        {
            if (ServerType.Equals(OracleServerType, StringComparison.OrdinalIgnoreCase))
            {
                return Execute(Queries.InsertWelriVelQuestion, GetQuestionParam(post));
            }

            return Execute(Queries.InsertWelriVelQuestion, post);
        }

        private int UpdateWelriVelQuestion(AO_144497_POSTS post)
        {
            if (ServerType.Equals(OracleServerType, StringComparison.OrdinalIgnoreCase))
            {
                return Execute(Queries.UpdateWelriVelQuestion, GetQuestionParam(post));
            }

            return Execute(Queries.UpdateWelriVelQuestion, post);
        }

        /// <summary>
        /// Lists every column by hand so BODY and BODY_TEXT can be wrapped as OracleClobParameter.
        /// A column added to the insert or update query must also be added here.
        /// </summary>
        private object GetQuestionParam(AO_144497_POSTS post)
        {
            var param = new
            {
                ACCEPTED_ANSWER_ID = post.ACCEPTED_ANSWER_ID,
                ANSWER_COUNT = post.ANSWER_COUNT,
                BODY = new OracleClobParameter(post.BODY),
                BODY_TEXT = new OracleClobParameter(post.BODY_TEXT),
                CLOSED_DATE = post.CLOSED_DATE,
                COMMENT_COUNT = post.COMMENT_COUNT,
                CREATION_DATE = post.CREATION_DATE,
                FAVORITE_COUNT = post.FAVORITE_COUNT,
                LAST_ACTIVITY_DATE = post.LAST_ACTIVITY_DATE,
                LAST_EDITOR_DISPLAY_NAME = post.LAST_EDITOR_DISPLAY_NAME,
                LAST_EDITOR_USER_ID = post.LAST_EDITOR_USER_ID,
                LAST_EDIT_DATE = post.LAST_EDIT_DATE,
                OWNER_DISPLAY_NAME = post.OWNER_DISPLAY_NAME,
                OWNER_USER_ID = post.OWNER_USER_ID,
                PARENT_ID = post.PARENT_ID,
                POST_TYPE_ID = post.POST_TYPE_ID,
                SCORE = post.SCORE,
                SPACE_KEY = post.SPACE_KEY,
                TAGS = post.TAGS,
                TITLE = post.TITLE,
                VIEW_COUNT = post.VIEW_COUNT,
                SOURCE_ID = post.SOURCE_ID,
                ID = post.ID
            };

            return param;
        }

        /// <summary>
        /// Builds the Oracle-only parameter set for comments; other servers get the comment object
        /// unchanged.
        /// </summary>
        private object GetCommentParam(AO_144497_COMMENTS comment)
        {
            if (!ServerType.Equals(OracleServerType, StringComparison.OrdinalIgnoreCase))
            {
                return comment;
            }

            var param = new
            {
                TEXT = new OracleClobParameter(comment.TEXT),
                HTML_TEXT = new OracleClobParameter(comment.HTML_TEXT),
                SCORE = comment.SCORE,
                POST_ID = comment.POST_ID,
                USER_ID = comment.USER_ID,
                USER_DISPLAY_NAME = comment.USER_DISPLAY_NAME,
                CREATION_DATE = comment.CREATION_DATE,
                SOURCE_ID = comment.SOURCE_ID,
                ID = comment.ID
            };

            return param;
        }

        /// <summary>
        /// Returns an already opened connection; the caller owns it and disposes it through its
        /// using block.
        /// </summary>
        private IDbConnection GetConnection()
        {
            IDbConnection connection;
            if (ServerType == "[MSSQL]")
            {
                connection = new SqlConnection(ConnectionString);
            }
            else if (ServerType == "[MYSQL]")
            {
                // Trailing semicolons are trimmed before appending, so "A=1;" becomes "A=1;Allow
                // User Variables = True;". This setting lets MySQL SQL use "@" session variables
                // without them being taken as missing parameters.
                var mySqlConnectionString = ConnectionString.TrimEnd(';') + ";Allow User Variables = True;";
                connection = new MySqlConnection(mySqlConnectionString);
            }
            else if (ServerType == "[PGSQL]")
            {
                connection = new NpgsqlConnection(ConnectionString);
            }
            else
            {
                // Any unmatched value opens an Oracle connection, including "[ORSQL]" and other
                // tags in different casing.
                connection = new OracleConnection(ConnectionString);
            }

            // The connection is opened here, so a bad connection string or unreachable server
            // fails before any SQL runs.
            connection.Open();

            return connection;
        }

        #endregion
    }
}
