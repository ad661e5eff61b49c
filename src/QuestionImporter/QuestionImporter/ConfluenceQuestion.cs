/*
 * Plain data classes, one per row shape, with one settable property per column and no logic of
 * their own. Property names keep the column spelling and case. Confluence ids are decimal and its
 * dates nullable DateTime, while the plug-in tables use long ids.
 */
using System;

// The rows of Confluence and of its Questions plug-in (AO_B1DBB9_*) that SystemRepository reads
namespace QuestionImporter.ConfluenceQuestion
{
    public class Content
    {
        public decimal CONTENTID { get; set; }

        public string TITLE { get; set; }

        public string LOWERTITLE { get; set; }

        public string CREATOR { get; set; }

        public DateTime? CREATIONDATE { get; set; }

        public string LASTMODIFIER { get; set; }

        public DateTime? LASTMODDATE { get; set; }

        public decimal? SPACEID { get; set; }

        public decimal? PARENTCCID { get; set; }

        public string BODY { get; set; }
    }

    /// <summary>
    /// The text is stored apart from Content here, with a CONTENTID of the same decimal type, but
    /// nullable, unlike on Content and Label.
    /// </summary>
    public class BodyContent
    {
        public decimal BODYCONTENTID { get; set; }

        public string BODY { get; set; }

        public decimal? CONTENTID { get; set; }
    }

    public class User
    {
        public string user_key { get; set; }

        public string user_name { get; set; }

        public string display_name { get; set; }
    }

    public class Space
    {
        public decimal SPACEID { get; set; }

        public string SPACEKEY { get; set; }

        public string LOWERSPACEKEY { get; set; }
    }

    public class Label
    {
        public decimal LABELID { get; set; }

        public string NAME { get; set; }

        public string BODY { get; set; }

        public decimal CONTENTID { get; set; }

        public DateTime? CREATIONDATE { get; set; }

        public DateTime? LASTMODDATE { get; set; }
    }

    /// <summary>
    /// Pairs an answer id with a question id, both non-nullable long.
    /// </summary>
    public class AO_B1DBB9_ACCEPTANCE
    {
        public long ANSWER_ID { get; set; }

        public long QUESTION_ID { get; set; }
    }

    public class AO_B1DBB9_VOTE
    {
        public long TARGET_ID { get; set; }

        /// <summary>
        /// WEIGHT is a plain int, so any value it holds is taken as it stands.
        /// </summary>
        public int WEIGHT { get; set; }

        public DateTime? CREATION_DATE { get; set; }

        public string USER_KEY { get; set; }
    }
}
