// The rows of the WelriVel Questions plug-in (AO_144497_*) that SystemRepository reads and writes
namespace QuestionImporter.WelriVelQuestion
{
    /// <summary>
    /// Every date column here is a long rather than a DateTime, and the id, count and date columns
    /// are non-nullable value types, so each reads as 0 when never set.
    /// </summary>
    public class AO_144497_POSTS
    {
        public long ID { get; set; }

        public long ACCEPTED_ANSWER_ID { get; set; }

        public int ANSWER_COUNT { get; set; }

        public string BODY { get; set; }

        public string BODY_TEXT { get; set; }

        public long CLOSED_DATE { get; set; }

        public int COMMENT_COUNT { get; set; }

        public long CREATION_DATE { get; set; }

        public int FAVORITE_COUNT { get; set; }

        public long LAST_ACTIVITY_DATE { get; set; }

        public string LAST_EDITOR_DISPLAY_NAME { get; set; }

        public string LAST_EDITOR_USER_ID { get; set; }

        public long LAST_EDIT_DATE { get; set; }

        public string OWNER_DISPLAY_NAME { get; set; }

        public string OWNER_USER_ID { get; set; }

        /// <summary>
        /// PARENT_ID, like ACCEPTED_ANSWER_ID and CLOSED_DATE, cannot be null, so an absent value
        /// has to be written as a number.
        /// </summary>
        public long PARENT_ID { get; set; }

        public int POST_TYPE_ID { get; set; }

        public int SCORE { get; set; }

        public string SPACE_KEY { get; set; }

        public string TAGS { get; set; }

        public string TITLE { get; set; }

        public int VIEW_COUNT { get; set; }

        public long SOURCE_ID { get; set; }
    }

    public class AO_144497_POST_SPACES
    {
        public long ID { get; set; }

        public string SPACE_KEY { get; set; }
    }

    public class AO_144497_TAGS
    {
        public long ID { get; set; }

        public long CREATION_DATE { get; set; }

        public string DESCRIPTION { get; set; }

        public bool FEATURED { get; set; }

        public string SPACE_KEY { get; set; }

        public int TAG_COUNT { get; set; }

        public string TAG_NAME { get; set; }
    }

    /// <summary>
    /// POST_ID is a non-nullable long but TAG_ID is nullable, so a row may name a post without a
    /// tag.
    /// </summary>
    public class AO_144497_POST_TAGS
    {
        public long ID { get; set; }

        public long POST_ID { get; set; }

        public long? TAG_ID { get; set; }
    }

    public class AO_144497_COMMENTS
    {
        public long ID { get; set; }

        public long CREATION_DATE { get; set; }

        public string HTML_TEXT { get; set; }

        public long POST_ID { get; set; }

        public int SCORE { get; set; }

        public string TEXT { get; set; }

        public string USER_DISPLAY_NAME { get; set; }

        /// <summary>
        /// USER_ID is a string here and on posts and votes, the same type as user_key on the
        /// Confluence User row.
        /// </summary>
        public string USER_ID { get; set; }

        public long SOURCE_ID { get; set; }
    }

    public class AO_144497_VOTES
    {
        public long ID { get; set; }

        public int BOUNTY_AMOUNT { get; set; }

        public long CREATION_DATE { get; set; }

        /// <summary>
        /// POST_ID is nullable here, unlike on comments and post-tag rows, so a vote may carry no
        /// post.
        /// </summary>
        public long? POST_ID { get; set; }

        public string USER_ID { get; set; }

        public int VOTE_TYPE_ID { get; set; }
    }
}
