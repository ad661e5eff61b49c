/*
 * Holds SQL text as read-only properties. Each property returns a constant verbatim string, and
 * nothing is executed here. The GetConfluence* and AO_B1DBB9 reads select question, answer,
 * comment, user, space, label, acceptance and vote data. Most of the custom-content queries match
 * CONTENTTYPE 'CUSTOM' with a plugin key and keep only rows whose PREVVER is null. The WelriVel
 * queries read and write the AO_144497_ tables through @-named parameters. Two of them hold a {0}
 * placeholder that must be filled with string.Format before the text is sent to the database.
 */
using System.Runtime.InteropServices;
using System.Transactions;

using Dapper;
using HtmlAgilityPack;
using Npgsql;
using MySql.Data.MySqlClient;
using Oracle.ManagedDataAccess.Client;

namespace QuestionImporter
{
    /// <summary>
    /// The class has no fields, so an instance carries no state between calls, and the order in
    /// which properties are read does not matter.
    /// </summary>
    public class QueryCommand
    {
        /* == Confluence Queries == */
        public string GetConfluenceQuestions{
            // The inner join to BODYCONTENT attaches BODY to each question. A question with no
            // body row is dropped, and a question with two body rows comes back twice.
            get{
                return @"
                            Select c.CONTENTID,TITLE,LOWERTITLE,CREATOR,CREATIONDATE,
                                LASTMODIFIER,LASTMODDATE,SPACEID,PARENTCCID,BODY
                            From CONTENT c INNER JOIN BODYCONTENT b On c.CONTENTID = b.CONTENTID
		                    Where CONTENTTYPE = 'CUSTOM'
		                    And PLUGINKEY = 'com.atlassian.confluence.plugins.confluence-questions:question'
                            And PREVVER IS NULL
                       ";
            }
        }
        /// <summary>
        /// Returns every BODYCONTENT column for the same question filter, using an IN subquery
        /// instead of a join. A question without a body yields no row here rather than removing it
        /// from the question list.
        /// </summary>
        public string GetConfluenceQuestionsBodies{
            get{
                return @"
                            Select * From BODYCONTENT Where CONTENTID IN (Select CONTENTID From CONTENT
		                        WHERE CONTENTTYPE = 'CUSTOM'
		                        AND PLUGINKEY = 'com.atlassian.confluence.plugins.confluence-questions:question'
                                And PREVVER IS NULL )
                        ";
            }
        }
        public string GetConfluenceAnswers{
            // Same column list and order as GetConfluenceQuestions, with only the plugin key
            // changed to the answer key, so answer rows have the same shape as question rows.
            get{
                return @"
                            Select c.CONTENTID,TITLE,LOWERTITLE,CREATOR,CREATIONDATE,
                                LASTMODIFIER,LASTMODDATE,SPACEID,PARENTCCID,BODY
                            From CONTENT c INNER JOIN BODYCONTENT b On c.CONTENTID = b.CONTENTID
		                    Where CONTENTTYPE = 'CUSTOM'
		                    And PLUGINKEY = 'com.atlassian.confluence.plugins.confluence-questions:answer'
                            And PREVVER IS NULL
                       ";
            }
        }
        public string GetConfluenceAnswersBodies{
            // The answer counterpart of GetConfluenceQuestionsBodies. The filter is identical
            // apart from the plugin key.
            get{
                return @"
                            Select * From BODYCONTENT Where CONTENTID IN (Select CONTENTID From CONTENT
		                        WHERE CONTENTTYPE = 'CUSTOM'
		                        AND PLUGINKEY = 'com.atlassian.confluence.plugins.confluence-questions:answer'
                                And PREVVER IS NULL )
                        ";
            }
        }
        public string GetConfluenceComments{
            // Same columns and join as the question and answer reads, using the comment plugin
            // key. No separate bodies query exists for comments, so BODY from this join is the
            // only body text available for them.
            get{
                return @"
                            Select c.CONTENTID,TITLE,LOWERTITLE,CREATOR,CREATIONDATE,
                                    LASTMODIFIER,LASTMODDATE,SPACEID,PARENTCCID,BODY
                                From CONTENT c INNER JOIN BODYCONTENT b On c.CONTENTID = b.CONTENTID
		                        Where CONTENTTYPE = 'CUSTOM'
		                            And PLUGINKEY = 'com.atlassian.confluence.plugins.confluence-questions:comment'
                                    And PREVVER IS NULL
                       ";
            }
        }
        public string GetConfluenceUsers{
            // Resolves user_key through user_mapping to cwd_user by matching lower-case names. The
            // quoted aliases fix the result column names at exactly user_key, user_name and
            // display_name, whatever casing the database would otherwise report. The WHERE ORs
            // five IN subqueries: creators and last modifiers of questions and answers, plus
            // creators of comments; comment last modifiers are not included. Because the OR sits
            // in one WHERE, a user who created a question and also edited an answer still matches
            // through a single joined row.
            get{
                return @"
                            Select um.user_key AS ""user_key"", u.lower_user_name AS ""user_name"", 
                                    u.display_name AS ""display_name"" 
                                From cwd_user u inner join user_mapping um
				                    on u.lower_user_name = um.lower_username

                                        where user_key In(


                                        Select distinct CREATOR From CONTENT c 
		                                                            Where CONTENTTYPE = 'CUSTOM'
		                                                            And PLUGINKEY = 'com.atlassian.confluence.plugins.confluence-questions:question'
                                                                    And PREVVER IS NULL ) 
                                        or							user_key In(


                                        Select distinct LASTMODIFIER From CONTENT c 
		                                                            Where CONTENTTYPE = 'CUSTOM'
		                                                            And PLUGINKEY = 'com.atlassian.confluence.plugins.confluence-questions:question'
                                                                    And PREVVER IS NULL ) 

                                        Or user_key In (
                                        Select distinct CREATOR From CONTENT c 
		                                                            Where CONTENTTYPE = 'CUSTOM'
		                                                            And PLUGINKEY = 'com.atlassian.confluence.plugins.confluence-questions:answer'
                                                                    And PREVVER IS NULL
                                        )

                                        Or user_key In (
                                        Select distinct LASTMODIFIER From CONTENT c 
		                                                            Where CONTENTTYPE = 'CUSTOM'
		                                                            And PLUGINKEY = 'com.atlassian.confluence.plugins.confluence-questions:answer'
                                                                    And PREVVER IS NULL
                                        )

                                        Or user_key In (

                                        Select distinct CREATOR From CONTENT c 
		                                                                Where CONTENTTYPE = 'CUSTOM'
		                                                                    And PLUGINKEY = 'com.atlassian.confluence.plugins.confluence-questions:comment'
                                                                            And PREVVER IS NULL
                                        )


                        ";
            }
        }
        public string GetConfluenceSpaces{
            // Returns full SPACES rows for spaces that hold at least one question or answer
            // passing the PREVVER filter. Spaces that contain only comments are not selected.
            get{
                return @"
                            Select * From SPACES Where SPACEID In (
	                                    Select distinct SPACEID From CONTENT c 
		                                                        Where CONTENTTYPE = 'CUSTOM'
		                                                        And PLUGINKEY = 'com.atlassian.confluence.plugins.confluence-questions:question'
                                                                And PREVVER IS NULL
                                    )
                                    Or SPACEID In (
	                                    Select distinct SPACEID From CONTENT c 
		                                                        Where CONTENTTYPE = 'CUSTOM'
		                                                        And PLUGINKEY = 'com.atlassian.confluence.plugins.confluence-questions:answer'
                                                                And PREVVER IS NULL
                                    )

                        ";
            }
        }
        public string GetConfluenceLabelContents{
            // Pairs each LABEL with the topic-metadata content whose LOWERTITLE equals the label
            // NAME. BODYCONTENT is a left join, so a label whose content has no body still
            // returns, with BODY null. The CONTENT_LABEL inner join gives one row per labelled
            // content: a label attached to three contents yields three rows, each with its own
            // cl.CONTENTID, which is the labelled content and not c.CONTENTID. The dates come from
            // LABEL, and no PREVVER filter applies here.
            get{
                return @"
                            Select l.LABELID, NAME, BODY, cl.CONTENTID, l.CREATIONDATE, l.LASTMODDATE
                                        From LABEL l inner join CONTENT c 
						                    on l.NAME = c.LOWERTITLE
						                    left join BODYCONTENT b
						                    on c.CONTENTID = b.CONTENTID
						                    inner join CONTENT_LABEL cl on l.LABELID = cl.LABELID
                                        Where c.PLUGINKEY = 'com.atlassian.confluence.plugins.confluence-questions:topic-metadata'
                        ";
            }
        }
        
        /* == WelriVel Queries == */
        public string GetWelriVelQuestionBySourceId{
            // Nothing in the statement makes SOURCE_ID unique, so more than one post row can come
            // back for one @SOURCE_ID.
            get{
                return @"
                            Select * From ""AO_144497_POSTS""
                                        Where ""SOURCE_ID"" = @SOURCE_ID
                        ";
            }
        }
        public string GetWelriVelQuestionBySourceIds{
            // The {0} must be replaced with a comma-separated list of values before execution; for
            // example, values 10 and 11 give IN (10,11). An empty list leaves IN (), which
            // standard SQL rejects. The rest of the text has no braces, so string.Format changes
            // only the placeholder.
            get{
                return @"
                            Select * From ""AO_144497_POSTS""
                                        Where ""SOURCE_ID"" IN ({0})
                        ";
            }
        }
        public string InsertWelriVelQuestion{
            // Writes all 22 columns except ID, leaving the key to the database. The statement
            // returns nothing, so a caller that needs the new ID has to read the row again, for
            // example by SOURCE_ID. Nullable columns such as CLOSED_DATE still need a parameter
            // with that name.
            get{
                return @"

                            INSERT INTO ""AO_144497_POSTS""
                                   (""ACCEPTED_ANSWER_ID""
                                   ,""ANSWER_COUNT""
                                   ,""BODY""
                                   ,""BODY_TEXT""
                                   ,""CLOSED_DATE""
                                   ,""COMMENT_COUNT""
                                   ,""CREATION_DATE""
                                   ,""FAVORITE_COUNT""
                                   ,""LAST_ACTIVITY_DATE""
                                   ,""LAST_EDITOR_DISPLAY_NAME""
                                   ,""LAST_EDITOR_USER_ID""
                                   ,""LAST_EDIT_DATE""
                                   ,""OWNER_DISPLAY_NAME""
                                   ,""OWNER_USER_ID""
                                   ,""PARENT_ID""
                                   ,""POST_TYPE_ID""
                                   ,""SCORE""
                                   ,""SPACE_KEY""
                                   ,""TAGS""
                                   ,""TITLE""
                                   ,""VIEW_COUNT""
                                   ,""SOURCE_ID"")
                             VALUES
                                   (@ACCEPTED_ANSWER_ID
                                   ,@ANSWER_COUNT
                                   ,@BODY
                                   ,@BODY_TEXT
                                   ,@CLOSED_DATE
                                   ,@COMMENT_COUNT
                                   ,@CREATION_DATE
                                   ,@FAVORITE_COUNT
                                   ,@LAST_ACTIVITY_DATE
                                   ,@LAST_EDITOR_DISPLAY_NAME
                                   ,@LAST_EDITOR_USER_ID
                                   ,@LAST_EDIT_DATE
                                   ,@OWNER_DISPLAY_NAME
                                   ,@OWNER_USER_ID
                                   ,@PARENT_ID
                                   ,@POST_TYPE_ID
                                   ,@SCORE
                                   ,@SPACE_KEY
                                   ,@TAGS
                                   ,@TITLE
                                   ,@VIEW_COUNT
                                   ,@SOURCE_ID)
    
                        ";
            }
        }
        public string UpdateWelriVelQuestion{
            // Overwrites the same 22 columns, SOURCE_ID included, on the row matching @ID. A field
            // the caller leaves unset is written with whatever value is passed, not kept. It needs
            // @ID in addition to every insert parameter.
            get{
                return @"

                            UPDATE ""AO_144497_POSTS""
                                SET ""ACCEPTED_ANSWER_ID"" = @ACCEPTED_ANSWER_ID
                                   ,""ANSWER_COUNT"" = @ANSWER_COUNT
                                   ,""BODY"" = @BODY
                                   ,""BODY_TEXT"" = @BODY_TEXT
                                   ,""CLOSED_DATE"" = @CLOSED_DATE
                                   ,""COMMENT_COUNT"" = @COMMENT_COUNT
                                   ,""CREATION_DATE"" = @CREATION_DATE
                                   ,""FAVORITE_COUNT"" = @FAVORITE_COUNT
                                   ,""LAST_ACTIVITY_DATE"" = @LAST_ACTIVITY_DATE
                                   ,""LAST_EDITOR_DISPLAY_NAME"" = @LAST_EDITOR_DISPLAY_NAME
                                   ,""LAST_EDITOR_USER_ID"" = @LAST_EDITOR_USER_ID
                                   ,""LAST_EDIT_DATE"" = @LAST_EDIT_DATE
                                   ,""OWNER_DISPLAY_NAME"" = @OWNER_DISPLAY_NAME
                                   ,""OWNER_USER_ID"" = @OWNER_USER_ID
                                   ,""PARENT_ID"" = @PARENT_ID
                                   ,""POST_TYPE_ID"" = @POST_TYPE_ID
                                   ,""SCORE"" = @SCORE
                                   ,""SPACE_KEY"" = @SPACE_KEY
                                   ,""TAGS"" = @TAGS
                                   ,""TITLE"" = @TITLE
                                   ,""VIEW_COUNT"" = @VIEW_COUNT
                                   ,""SOURCE_ID"" = @SOURCE_ID
                             WHERE ""ID"" = @ID
    
                        ";
            }
        }
        public string GetWelriVelPostSpaces{
            // Reads every post-space row with no filter.
            get{
                return @"
                            Select * From ""AO_144497_POST_SPACES""

                        ";
            }
        }
        public string InsertWelriVelPostSpaces{
            // Only SPACE_KEY is written, and the statement does no existence check, so inserting a
            // key twice is not prevented here.
            get{
                return @"
                            INSERT INTO ""AO_144497_POST_SPACES"" (""SPACE_KEY"") VALUES (@SPACE_KEY)
                        ";
            }
        }
        public string GetWelriVelTags{
            // Reads every tag row with no filter.
            get{
                return @"
                            Select * From ""AO_144497_TAGS""
                        ";
            }
        }
        public string InsertWelriVelTags{
            // FEATURED is the literal '0' rather than a parameter, so every tag inserted through
            // this text starts unfeatured. The other five columns are parameters, and ID is left
            // to the database.
            get{
                return @"
                            INSERT INTO ""AO_144497_TAGS""(""CREATION_DATE"",""DESCRIPTION"",""FEATURED"",""SPACE_KEY"",""TAG_COUNT"",""TAG_NAME"")
                                VALUES(@CREATION_DATE,@DESCRIPTION,'0',@SPACE_KEY,@TAG_COUNT,@TAG_NAME)
                        ";
            }
        }
        public string GetWelriVelPostTagByPostAndTagId{
            // Matches a single post-and-tag pair; an empty result means the link does not exist
            // yet.
            get{
                return @" 
                            Select * From ""AO_144497_POST_TAGS"" 
                                        Where ""POST_ID"" = @POST_ID And ""TAG_ID"" = @TAG_ID 
                        ";
            }
        }
        public string InsertWelriVelPostTag{
            // Adds the post-to-tag link row. The statement itself does not guard against duplicate
            // pairs.
            get{
                return @"
                            Insert Into ""AO_144497_POST_TAGS"" (""POST_ID"", ""TAG_ID"")
                                Values(@POST_ID, @TAG_ID)
                        ";
            }
        }
        public string GetWelriVelPostTagByTagIds{
            // Uses the same {0} placeholder rule as GetWelriVelQuestionBySourceIds, here with
            // TAG_ID values, and returns every link row for those tags.
            get{
                return @" 
                            Select * From ""AO_144497_POST_TAGS"" 
                                        Where ""TAG_ID"" IN ({0})
                        ";
            }
        }

        public string UpdateWelriVelTagCount{
            // Sets TAG_COUNT for one tag by ID. The number itself must be computed by the caller,
            // since nothing here counts the link rows.
            get{
                return @"

                            Update ""AO_144497_TAGS"" Set ""TAG_COUNT"" = @TAG_COUNT
                                Where ""ID"" = @ID
                        ";
            }
        }
        public string GetWelriVelCommentBySourceId{
            // Like the post lookup, nothing here makes SOURCE_ID unique, so several comment rows
            // may return.
            get{
                return @"
                            Select * From ""AO_144497_COMMENTS""
                                        Where ""SOURCE_ID"" = @SOURCE_ID
                        ";
            }
        }
        public string InsertWelriVelComment{
            // Writes eight columns and leaves ID to the database. POST_ID must refer to the row in
            // the posts table that the comment belongs to.
            get{
                return @"
                            INSERT INTO ""AO_144497_COMMENTS""(""CREATION_DATE"",""HTML_TEXT"",""POST_ID"",""SCORE"",""TEXT"",""USER_DISPLAY_NAME"",""USER_ID"",""SOURCE_ID"")
                                VALUES(@CREATION_DATE,@HTML_TEXT,@POST_ID,@SCORE,@TEXT,@USER_DISPLAY_NAME,@USER_ID,@SOURCE_ID)
                            
                        ";
            }
        }
        public string UpdateWelriVelComment{
            // Overwrites all eight comment columns on the row matching @ID, so every insert
            // parameter plus @ID must be supplied.
            get{
                return @"
                            UPDATE ""AO_144497_COMMENTS""
                               SET ""CREATION_DATE"" = @CREATION_DATE
                                  ,""HTML_TEXT"" = @HTML_TEXT
                                  ,""POST_ID"" = @POST_ID
                                  ,""SCORE"" = @SCORE
                                  ,""TEXT"" = @TEXT
                                  ,""USER_DISPLAY_NAME"" = @USER_DISPLAY_NAME
                                  ,""USER_ID"" = @USER_ID
                                  ,""SOURCE_ID"" = @SOURCE_ID
                             WHERE ""ID"" = @ID
                        ";
            }
        }
        public string GetConfluenceQuestionAcceptances{
            // Despite the quoted AO_ name, this reads the AO_B1DBB9 acceptance table rather than
            // an AO_144497 table. It returns every column with no filter.
            get{
                return @"
                            Select * From ""AO_B1DBB9_ACCEPTANCE""
                        ";
            }
        }
        
        public string GetConfluenceQuestionVotes{
            // Reads every AO_B1DBB9 vote row with no filter.
            get{
                return @"
                            Select * From ""AO_B1DBB9_VOTE""
                        ";
            }
        }
        
        public string UpdateWelriVelAcceptedAnswerId{
            // Changes ACCEPTED_ANSWER_ID on one post only, matched by ID.
            get{
                return @"
                            Update ""AO_144497_POSTS"" 
	                            Set ""ACCEPTED_ANSWER_ID"" = @ACCEPTED_ANSWER_ID
	                            Where ""ID"" = @ID
                        ";
            }
        }
        public string ResetWelriVelAcceptedAnswerOfQuestion{
            // Clears ACCEPTED_ANSWER_ID on every post whose PARENT_ID matches, not on the parent
            // post itself. For example, with @PARENT_ID 5, posts 7 and 8 with parent 5 are both
            // set to '0' and post 5 is untouched. If this runs after
            // UpdateWelriVelAcceptedAnswerId on one of those child posts, it clears that value
            // again.
            get{
                return @"
                            Update ""AO_144497_POSTS"" 
	                            Set ""ACCEPTED_ANSWER_ID"" = '0'
	                            Where ""PARENT_ID"" = @PARENT_ID
                        ";
            }
        }
        public string GetWelriVelVoteByPostIdAndUserId{
            // Matches one vote by post and user; an empty result means that user has no vote row
            // on the post.
            get{
                return @"
                            Select * From ""AO_144497_VOTES"" 
		                        Where ""POST_ID"" = @POST_ID
			                        And ""USER_ID"" = @USER_ID
                        ";
            }
        }
        public string InsertWelriVelVote{
            // Writes five columns and leaves ID to the database.
            get{
                return @"
                            INSERT INTO ""AO_144497_VOTES""(""BOUNTY_AMOUNT"",""CREATION_DATE"",""POST_ID"",""USER_ID"",""VOTE_TYPE_ID"")
                                VALUES(@BOUNTY_AMOUNT,@CREATION_DATE,@POST_ID,@USER_ID,@VOTE_TYPE_ID)
                        ";
            }
        }
        public string UpdateWelriVelVote{
            // Overwrites all five vote columns on the row matching @ID.
            get{
                return @"
                            UPDATE ""AO_144497_VOTES""
                               SET ""BOUNTY_AMOUNT"" = @BOUNTY_AMOUNT
                                  ,""CREATION_DATE"" = @CREATION_DATE
                                  ,""POST_ID"" = @POST_ID
                                  ,""USER_ID"" = @USER_ID
                                  ,""VOTE_TYPE_ID"" = @VOTE_TYPE_ID
                             WHERE ""ID"" = @ID
                        ";
            }
        }
        public string GetWelriVelVotesByPostId{
            // Returns only the POST_ID and VOTE_TYPE_ID columns, and only rows whose type is '1'
            // or '2'. Any score built from these rows therefore counts only those two vote types
            // for the given post.
            get{
                return @"
                            Select ""POST_ID"", ""VOTE_TYPE_ID"" From ""AO_144497_VOTES""
				                Where ""VOTE_TYPE_ID"" IN ('1', '2')
                                    And ""POST_ID"" = @POST_ID
                        ";
            }
        }
        public string UpdateWelriVelPostScore{
            // Sets SCORE on one post by ID. The value must be computed by the caller; nothing here
            // sums the votes.
            get{
                return @"
                            Update ""AO_144497_POSTS"" 
	                            Set ""SCORE"" = @SCORE
	                            Where ""ID"" = @ID
                        ";
            }
        }
        
        public string GetConfluencePageIdBySpaceKeyAndTitle{
            // Both parameters are compared directly with LOWERSPACEKEY and LOWERTITLE, so they
            // must already be lower case or the match fails. Unlike the custom-content reads, this
            // query has no PREVVER filter, so more than one CONTENTID can be returned.
            get{
                return @"
                            Select CONTENTID From CONTENT c INNER JOIN SPACES s ON c.SPACEID = s.SPACEID
	                            Where CONTENTTYPE = 'PAGE'
		                            AND s.LOWERSPACEKEY = @LOWERSPACEKEY
		                            AND c.LOWERTITLE = @LOWERTITLE
                        ";
            }
        }
    }
}
