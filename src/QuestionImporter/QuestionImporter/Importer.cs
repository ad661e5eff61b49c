/*
 * Copies questions, answers, comments, labels, acceptances and votes out of a Confluence database
 * and writes them as WelriVel posts, tags, comments and votes through two SystemRepository
 * instances. The constructor reads a config file that fills the connection settings and the base
 * URL, then builds the repositories. ImportQuestions loads every source list into memory, then
 * writes in a fixed order: questions and tags, answers, comments, acceptances, then votes. Later
 * phases find earlier rows again by their source content id, so that order matters. Each stored
 * body is first rewritten by ProcessHTMLContent, which turns Confluence storage-format links and
 * images into plain anchors and img tags that point at baseUrl.
 */
using HtmlAgilityPack;
using QuestionImporter.ConfluenceQuestion;
using QuestionImporter.WelriVelQuestion;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Transactions;

namespace QuestionImporter
{
    public class Importer
    {
        /// <summary>
        /// Built by GetConnectionsInformation; the repository that reads from Confluence is
        /// constructed from its server type and connection string.
        /// </summary>
        private ConfluenceConnection SourceConnection { get; set; }

        /// <summary>
        /// Filled from the same config line as SourceConnection, so in the shown code both
        /// repositories get identical settings.
        /// </summary>
        private ConfluenceConnection DestinationConnection { get; set; }

        private SystemRepository sourceRepository { get; set; }

        private SystemRepository destinationRepository { get; set; }

        /// <summary>
        /// Has any trailing slash removed, and is prefixed to every generated href and src. It
        /// stays empty when the config has only one line, which leaves URLs such as
        /// "/download/attachments/...".
        /// </summary>
        private string baseUrl { get; set; }

        /// <summary>
        /// Holds a log of every Print call, one message per line, for callers that want the run log
        /// after an import.
        /// </summary>
        public StringBuilder Message { get; set; }

        public Importer()
        {
            // Must run first, because the two repositories below are built from the connections it
            // creates.
            GetConnectionsInformation();
            sourceRepository = new SystemRepository(SourceConnection.ServerType, SourceConnection.ConnectionString);
            destinationRepository = new SystemRepository(DestinationConnection.ServerType, DestinationConnection.ConnectionString);
            Message = new StringBuilder();
        }

        /// <summary>
        /// Message gets the raw text. The console line is passed through string.Format only when
        /// values are given, and every call in this class passes none.
        /// </summary>
        private void Print(string message, params string[] values)
        {
            if (Message == null)
            {
                Message = new StringBuilder();
            }
            Message.AppendLine(message);
            Console.WriteLine(values.Length == 0 ? message : string.Format(message, values));
        }

        // Import Questions and Answers from Confluence Questions & Answer
        public void ImportQuestions()
        {
            #region Get information from Confluence
            // First phase: each source list is read once and kept in memory, with its row count
            // and elapsed milliseconds logged. The later loops search these lists and make no
            // further reads, except for acceptances and votes.
            Print("Begin loading Confluence information...");

            var sw = System.Diagnostics.Stopwatch.StartNew();
            var confluenceUsers = sourceRepository.GetConfluenceUsers();
            sw.Stop();
            Print(string.Format("Confluence users: {0}, time: {1} ms", confluenceUsers.Count, sw.ElapsedMilliseconds));

            sw = System.Diagnostics.Stopwatch.StartNew();
            var confluenceSpaces = sourceRepository.GetConfluenceSpaces();
            sw.Stop();
            Print(string.Format("Confluence spaces: {0}, time: {1} ms", confluenceSpaces.Count, sw.ElapsedMilliseconds));

            sw = System.Diagnostics.Stopwatch.StartNew();
            var confluenceQuestions = sourceRepository.GetConfluenceQuestions();
            sw.Stop();
            Print(string.Format("Confluence questions: {0}, time: {1} ms", confluenceQuestions.Count, sw.ElapsedMilliseconds));

            sw = System.Diagnostics.Stopwatch.StartNew();
            var confluenceAnswers = sourceRepository.GetConfluenceAnswers();
            sw.Stop();
            Print(string.Format("Confluence answers: {0}, time: {1} ms", confluenceAnswers.Count, sw.ElapsedMilliseconds));

            sw = System.Diagnostics.Stopwatch.StartNew();
            var confluenceComments = sourceRepository.GetConfluenceComments();
            sw.Stop();
            Print(string.Format("Confluence comments: {0}, time: {1} ms", confluenceComments.Count, sw.ElapsedMilliseconds));

            sw = System.Diagnostics.Stopwatch.StartNew();
            var confluenceQuestionlabels = sourceRepository.GetConfluenceLabelContents();
            sw.Stop();
            Print(string.Format("Confluence labels: {0}, time: {1} ms", confluenceQuestionlabels.Count, sw.ElapsedMilliseconds));

            Print("Finish loading Confluence information...");
            #endregion

            #region Write information to WelriVel Questions (8.2.x version): q&a, tags, user information, answers, accepted answer, votes, comments
            var tranOption = new TransactionOptions();
            tranOption.IsolationLevel = IsolationLevel.ReadCommitted;
            tranOption.Timeout = TimeSpan.FromMinutes(1000);

            //Insert Questions & Tags
            var postSpaceKeys = new List<string>();
            var tags = new List<AO_144497_TAGS>();
            var postTags = new Dictionary<decimal, List<AO_144497_TAGS>>();
            // One counter is shared by every phase, so the progress dots keep running from one
            // phase into the next instead of restarting.
            long progressflag = 1;
            Print("\nBegin importing questions & tags...");
            sw = System.Diagnostics.Stopwatch.StartNew();
            foreach (var question in confluenceQuestions)
            {
                var body = question.BODY ?? "";
                // The display name comes from a linear search of the loaded users by user key. If
                // no user matches, it becomes an empty string; a name that is too long is cut to
                // 255 characters.
                var lastEditor = Trim255Characters(confluenceUsers.FirstOrDefault(x => x.user_key.Equals(question.LASTMODIFIER))?.display_name ?? string.Empty);
                var owner = Trim255Characters(confluenceUsers.FirstOrDefault(x => x.user_key.Equals(question.CREATOR))?.display_name ?? string.Empty);
                var spaceKey = confluenceSpaces.FirstOrDefault(x => x.SPACEID == question.SPACEID)?.SPACEKEY ?? string.Empty;
                // Counted from the source answers whose parent content id is this question, before
                // any answer has been written.
                var answerCount = confluenceAnswers.Count(x => x.PARENTCCID == question.CONTENTID);
                // Every label attached to this question's content id. They feed both the shared
                // tag list and this question's own tag list.
                var contentLabels = confluenceQuestionlabels.Where(x => x.CONTENTID == question.CONTENTID).ToList();
                var labels = contentLabels.Select(x => new AO_144497_TAGS
                {
                    SPACE_KEY = spaceKey,
                    TAG_NAME = Trim255Characters(x.NAME),
                    CREATION_DATE = (long)GetMillisecondFrom111970(x.CREATIONDATE),
                    DESCRIPTION = x.BODY ?? string.Empty,
                    FEATURED = false,
                    TAG_COUNT = 0
                }).ToList();
                // A tag joins the global list only when no tag with the same space key and name is
                // already there. So a label used on many questions in one space is written once by
                // UpdateWelriVelTags.
                tags.AddRange(labels.Where(x => !tags.Any(t => t.SPACE_KEY.Equals(x.SPACE_KEY) && t.TAG_NAME.Equals(x.TAG_NAME))));
                // Keeps every label of the question, even ones already present in the global list.
                // A CONTENTID that repeats would make Dictionary.Add throw and stop the import.
                postTags.Add(question.CONTENTID, labels);
                // The first five labels, in source order, written as "<name>" and joined by
                // commas. For example, labels "api" and "db" give "<api>,<db>".
                var tagstring = string.Join(",", contentLabels.Skip(0).Take(5).Select(x => "<" + x.NAME + ">"));

                //Post Spacekeys
                postSpaceKeys.Add(spaceKey);

                //Post Content
                var htmlContent = ProcessHTMLContent(body, question.CONTENTID);
                // The stored body is the rewritten HTML; BODY_TEXT gets the same tree's text
                // without markup.
                body = htmlContent.InnerHtml;
                var bodyText = htmlContent.InnerText;

                var post = new AO_144497_POSTS
                {
                    TITLE = Trim255Characters(question.TITLE), // limit to 255 characters
                    POST_TYPE_ID = 1,
                    BODY = body,
                    BODY_TEXT = bodyText,
                    ACCEPTED_ANSWER_ID = 0, //updated with the acceptances
                    ANSWER_COUNT = answerCount,
                    COMMENT_COUNT = 0,
                    CREATION_DATE = (long)GetMillisecondFrom111970(question.CREATIONDATE),
                    FAVORITE_COUNT = 0,
                    LAST_ACTIVITY_DATE = (long)GetMillisecondFrom111970(question.LASTMODDATE),
                    LAST_EDITOR_DISPLAY_NAME = lastEditor,
                    LAST_EDITOR_USER_ID = question.LASTMODIFIER,
                    PARENT_ID = 0,
                    LAST_EDIT_DATE = (long)GetMillisecondFrom111970(question.LASTMODDATE),
                    OWNER_DISPLAY_NAME = owner,
                    OWNER_USER_ID = question.CREATOR,
                    SCORE = 0, //updated with the votes
                    SPACE_KEY = spaceKey,
                    TAGS = tagstring,
                    VIEW_COUNT = 0,
                    CLOSED_DATE = 0,
                    SOURCE_ID = (long)question.CONTENTID
                };
                // Written one question at a time. Answers and comments later find this row through
                // its SOURCE_ID.
                destinationRepository.UpdateWelriVelPost(post);

                progressflag = UpdateProgressFlag(progressflag);
            } // endforeach question

            // Spaces, tags and post-tag links are sent in bulk once every question has been
            // written.
            destinationRepository.UpdateWelriVelPostSpaces(postSpaceKeys);
            destinationRepository.UpdateWelriVelTags(tags);
            destinationRepository.UpdateWelriVelPostTags(postTags);

            sw.Stop();
            Print(string.Format("\nFinish importing questions & tags: {0} ms", sw.ElapsedMilliseconds));

            //Insert Answers
            Print("\nBegin importing answers...");
            sw = System.Diagnostics.Stopwatch.StartNew();
            foreach (var answer in confluenceAnswers)
            {
                // Unlike the question loop, a null body is not replaced here; ProcessHTMLContent
                // turns null into an empty string.
                var body = answer.BODY;
                var lastEditor = Trim255Characters(confluenceUsers.FirstOrDefault(x => x.user_key.Equals(answer.LASTMODIFIER))?.display_name ?? string.Empty);
                var owner = Trim255Characters(confluenceUsers.FirstOrDefault(x => x.user_key.Equals(answer.CREATOR))?.display_name ?? string.Empty);
                var spaceKey = confluenceSpaces.FirstOrDefault(x => x.SPACEID == answer.SPACEID)?.SPACEKEY ?? string.Empty;
                // A null parent id becomes 0. When no destination row is found, the answer is
                // skipped: it writes nothing and does not advance the progress counter.
                var parentQuestion = destinationRepository.GetWelriVelQuestionBySourceId(answer.PARENTCCID.GetValueOrDefault());
                if (parentQuestion != null)
                {
                    var htmlContent = ProcessHTMLContent(body, answer.CONTENTID);
                    body = htmlContent.InnerHtml;
                    var bodyText = htmlContent.InnerText;

                    var post = new AO_144497_POSTS
                    {
                        TITLE = Trim255Characters((answer.TITLE ?? string.Empty).Trim()), // limit to 255 characters
                        POST_TYPE_ID = 2,
                        BODY = body,
                        BODY_TEXT = bodyText,
                        ACCEPTED_ANSWER_ID = 0, //updated with the acceptances
                        ANSWER_COUNT = 0,
                        COMMENT_COUNT = 0,
                        CREATION_DATE = (long)GetMillisecondFrom111970(answer.CREATIONDATE),
                        FAVORITE_COUNT = 0,
                        LAST_ACTIVITY_DATE = (long)GetMillisecondFrom111970(answer.LASTMODDATE),
                        LAST_EDITOR_DISPLAY_NAME = lastEditor,
                        LAST_EDITOR_USER_ID = answer.LASTMODIFIER,
                        PARENT_ID = parentQuestion.ID,
                        LAST_EDIT_DATE = (long)GetMillisecondFrom111970(answer.LASTMODDATE),
                        OWNER_DISPLAY_NAME = owner,
                        OWNER_USER_ID = answer.CREATOR,
                        SCORE = 0, //updated with the votes
                        SPACE_KEY = spaceKey,
                        TAGS = string.Empty,
                        VIEW_COUNT = 0,
                        CLOSED_DATE = 0,
                        SOURCE_ID = (long)answer.CONTENTID
                    };
                    // Answers are written with POST_TYPE_ID 2, and PARENT_ID set to the
                    // destination ID of the question, not its source id.
                    destinationRepository.UpdateWelriVelPost(post);
                    progressflag = UpdateProgressFlag(progressflag);
                }
            }//endforeach answers
            sw.Stop();
            Print(string.Format("\nFinish importing answers: {0} ms", sw.ElapsedMilliseconds));


            //Insert Comments
            Print("\nBegin importing comments...");
            sw = System.Diagnostics.Stopwatch.StartNew();
            foreach (var comment in confluenceComments)
            {
                var owner = Trim255Characters(confluenceUsers.FirstOrDefault(x => x.user_key.Equals(comment.CREATOR))?.display_name ?? string.Empty);
                // The user id stored is the raw creator key, cut to 255 characters, or empty when
                // there is none. It is not the display name.
                var ownerId = Trim255Characters(comment.CREATOR ?? string.Empty);
                // The parent is found by source content id in the same way as for answers. A
                // comment whose parent id gives no row is dropped.
                var parent = destinationRepository.GetWelriVelQuestionBySourceId(comment.PARENTCCID.GetValueOrDefault());
                if (parent != null)
                {
                    // Surrounding whitespace is trimmed before parsing, so a whitespace-only
                    // comment comes back from ProcessHTMLContent as an empty tree.
                    var body = (comment.BODY ?? string.Empty).Trim();
                    var htmlContent = ProcessHTMLContent(body, comment.CONTENTID);
                    body = htmlContent.InnerHtml;
                    var textContent = htmlContent.InnerText;

                    var questionComment = new AO_144497_COMMENTS
                    {
                        TEXT = textContent,
                        HTML_TEXT = body,
                        SCORE = 0,
                        POST_ID = parent.ID,
                        USER_ID = ownerId,
                        USER_DISPLAY_NAME = owner,
                        CREATION_DATE = (long)GetMillisecondFrom111970(comment.CREATIONDATE),
                        SOURCE_ID = (long)comment.CONTENTID
                    };
                    destinationRepository.UpdateWelriVelComment(questionComment);
                    progressflag = UpdateProgressFlag(progressflag);
                }
            }
            sw.Stop();
            Print(string.Format("\nFinish importing comments: {0} ms", sw.ElapsedMilliseconds));

            // Acceptances (Updating accepted answer)

            // AO_B1DBB9_ACCEPTANCE - ANSWER_ID & QUESTION ID

            // Get Answer_ID from SOURCE_ID (ANSWER_ID). Get Question_ID from SOURCE_ID (Question_ID), Update Question_ID > accepted answer = answer_ID
            Print("\nBegin importing question acceptances...");
            sw = System.Diagnostics.Stopwatch.StartNew();
            // Acceptances are read from the source only now, after all posts exist, because both
            // ids must resolve to rows that are already written.
            var confluenceAcceptances = sourceRepository.GetConfluenceQuestionAcceptances();
            foreach (var acceptance in confluenceAcceptances)
            {
                // The answer must resolve first. When it does not, the question lookup is skipped,
                // and no accepted answer is set on either side.
                var answer = destinationRepository.GetWelriVelQuestionBySourceId(acceptance.ANSWER_ID);
                if (answer != null)
                {
                    var question = destinationRepository.GetWelriVelQuestionBySourceId(acceptance.QUESTION_ID);
                    if (question != null)
                    {
                        destinationRepository.UpdateWelriVelAcceptedAnswer(question.ID, answer.ID);
                        progressflag = UpdateProgressFlag(progressflag);
                    }
                }
            }
            sw.Stop();
            Print(string.Format("\nFinish importing question acceptances: {0} ms", sw.ElapsedMilliseconds));
            // Votes
            // AO_B1DBB9_VOTE - ANSWER_ID, 
            // Get Post_ID from SOURCE_ID (ANSWER_ID). 
            Print("\nBegin importing question votes...");
            sw = System.Diagnostics.Stopwatch.StartNew();
            // Votes are read from the source at this point as well, so each TARGET_ID can be
            // resolved to a destination post that has already been imported.
            var confluenceVotes = sourceRepository.GetConfluenceQuestionVotes();
            var updatedPosts = new List<long>();
            foreach (var vote in confluenceVotes)
            {
                var post = destinationRepository.GetWelriVelQuestionBySourceId(vote.TARGET_ID);
                if (post != null)
                {
                    // A post is listed once per vote it receives, so the list can hold repeated
                    // IDs. It feeds the single score update after the loop.
                    updatedPosts.Add(post.ID);
                    // A positive weight gives vote type 1. A weight of zero or below gives type 2;
                    // for example, weights 1, 0 and -1 give 1, 2 and 2.
                    var voteType = vote.WEIGHT > 0 ? 1 : 2;
                    var welriVelVote = new AO_144497_VOTES
                    {
                        VOTE_TYPE_ID = voteType,
                        BOUNTY_AMOUNT = 0,
                        CREATION_DATE = (long)GetMillisecondFrom111970(vote.CREATION_DATE),
                        POST_ID = post.ID,
                        USER_ID = vote.USER_KEY
                    };
                    destinationRepository.UpdateWelriVelVote(welriVelVote);
                    progressflag = UpdateProgressFlag(progressflag);
                }
            }
            // Scores are updated once, after every vote row has been written, instead of after
            // each vote.
            destinationRepository.UpdatePostScore(updatedPosts);
            #endregion

            sw.Stop();
            Print(string.Format("\nFinish importing question votes: {0} ms", sw.ElapsedMilliseconds));
        }

        /// <summary>
        /// Parses the body into a new HTML tree and rewrites it in place. A null body is treated as
        /// empty. An empty or whitespace-only body returns its parsed root without any rewriting.
        /// Links are rewritten before images; an ac:image nested inside an ac:link is replaced
        /// together with that link and is not seen by image processing. The sourceId is the
        /// fallback attachment owner when the markup names no content id.
        /// </summary>
        public HtmlNode ProcessHTMLContent(string body, decimal sourceId)
        {
            if (body == null)
            {
                body = "";
            }
            var content = GetDocumentNode(body);
            if (string.IsNullOrWhiteSpace(body))
            {
                return content;
            }
            ProcessHTMLLink(content, sourceId);
            ProcessHTMLImage(content, sourceId);
            return content;
        }

        /// <summary>
        /// Returns null or empty input unchanged, and strings of 255 characters or fewer as they
        /// are. A 300-character title keeps only its first 255 characters.
        /// </summary>
        private string Trim255Characters(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            if(input.Length <= 255)
            {
                return input;
            }
            return input.Substring(0, 255);
        }

        /// <summary>
        /// Returns the counter plus one and prints a dot whenever the new value is a multiple of
        /// 20. Starting from 1, the first dot comes on the 19th call, then one every 20 calls.
        /// </summary>
        private long UpdateProgressFlag(long progressFlag)
        {
            progressFlag = progressFlag + 1;
            if (progressFlag % 20 == 0)
            {
                Console.Write(".");
            }
            return progressFlag;
        }

        private void ProcessHTMLImage(HtmlNode HTMLContentDoc, decimal sourceId)
        {
            // The matches are copied to a list first because each one is replaced in the tree
            // during the loop.
            var images = HTMLContentDoc.Descendants("ac:image").ToList();
            if (images.Count > 0)
            {
                foreach (var node in images)
                {
                    var parentNode = node.ParentNode;
                    var childNodes = node.ChildNodes;

                    string width = "";
                    string height = "";
                    string fileName = "";
                    string contentId = "";
                    foreach (var child in childNodes)
                    {
                        // When there are several ri:attachment children, each one overwrites the
                        // values, so the last one wins.
                        ExtractAttachmentInformation(child, ref fileName, ref contentId);
                    }
                    var widthAttribute = node.Attributes.FirstOrDefault(x => x.Name.Equals("ac:width", StringComparison.OrdinalIgnoreCase));
                    if (widthAttribute != null)
                    {
                        width = widthAttribute.Value;
                    }
                    var heightAttribute = node.Attributes.FirstOrDefault(x => x.Name.Equals("ac:height", StringComparison.OrdinalIgnoreCase));
                    if (heightAttribute != null)
                    {
                        height = heightAttribute.Value;
                    }
                    // Width and height become attributes only when they hold non-whitespace text;
                    // otherwise they are left out entirely.
                    height = string.IsNullOrWhiteSpace(height) ? "" : "height=\"" + ToHtmlText(height) + "\"";
                    width = string.IsNullOrWhiteSpace(width) ? "" : "width=\"" + ToHtmlText(width) + "\"";
                    // Without a content-entity id, the attachment is assumed to belong to the post
                    // being imported. For example, sourceId 12345 with file "a.png" gives baseUrl
                    // + "/download/attachments/12345/a.png".
                    contentId = string.IsNullOrWhiteSpace(contentId) ? sourceId.ToString() : contentId;
                    var newNode = HtmlAgilityPack.HtmlNode.CreateNode("<img "+height+" "+width+" src=\"" + baseUrl + "/download/attachments/" + ToHtmlText(contentId) + "/" + ToHtmlText(fileName) + "\">");
                    // The new img node takes the exact place of the ac:image node under the same
                    // parent.
                    parentNode.ReplaceChild(newNode, node);
                }
            }
        }

        /// <summary>
        /// Only an ri:attachment node is examined. For any other node, both ref values are left as
        /// they were, so callers can pass every child without checking it first. fileName comes
        /// from the ri:filename attribute. contentId comes from ri:content-id on a direct
        /// ri:content-entity child, when there is one.
        /// </summary>
        private void ExtractAttachmentInformation(HtmlNode child, ref string fileName, ref string contentId)
        {
            if (child.Name.Equals("ri:attachment", StringComparison.OrdinalIgnoreCase))
            {
                var attributeFilename = child.Attributes.FirstOrDefault(x => x.Name.Equals("ri:filename", StringComparison.OrdinalIgnoreCase));
                if (attributeFilename != null)
                {
                    fileName = attributeFilename.Value;
                }
                var contentEntity = child.ChildNodes.FirstOrDefault(x => x.Name.Equals("ri:content-entity", StringComparison.OrdinalIgnoreCase));
                if (contentEntity != null)
                {
                    var contentIdAttribute = contentEntity.Attributes.FirstOrDefault(x => x.Name.Equals("ri:content-id", StringComparison.OrdinalIgnoreCase));
                    if (contentIdAttribute != null)
                    {
                        contentId = contentIdAttribute.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces each ac:link with a plain anchor. An attachment file name takes priority, then
        /// a page link, then a blog post. A link with none of these child nodes keeps isPage true
        /// and goes through the page lookup with an empty space and title.
        /// </summary>
        private void ProcessHTMLLink(HtmlNode HTMLContentDoc, decimal sourceId)
        {
            var links = HTMLContentDoc.Descendants("ac:link").ToList();
            if (links.Count > 0)
            {
                foreach (var node in links)
                {
                    var parentNode = node.ParentNode;
                    var childNodes = node.ChildNodes;

                    bool isPage = true;
                    string space = "";
                    string title = "";
                    string link = "";
                    string postingDay = "";
                    string fileName = "";
                    string contentId = "";
                    foreach (var child in childNodes)
                    {
                        if (child.Name.Equals("ri:page", StringComparison.OrdinalIgnoreCase))
                        {
                            var spaceAttribute = child.Attributes.FirstOrDefault(x => x.Name.Equals("ri:space-key", StringComparison.OrdinalIgnoreCase));
                            if (spaceAttribute != null)
                            {
                                space = spaceAttribute.Value;
                            }
                            var titleAttribute = child.Attributes.FirstOrDefault(x => x.Name.Equals("ri:content-title", StringComparison.OrdinalIgnoreCase));
                            if (titleAttribute != null)
                            {
                                title = titleAttribute.Value;
                                // The title is the default anchor text; an ac:plain-text-link-body
                                // child can replace it.
                                link = title;
                            }
                        }
                        if (child.Name.Equals("ri:blog-post", StringComparison.OrdinalIgnoreCase))
                        {
                            // Blog posts have no page id:
                            // link by space, posting day and content title instead
                            isPage = false;
                            var spaceAttribute = child.Attributes.FirstOrDefault(x => x.Name.Equals("ri:space-key", StringComparison.OrdinalIgnoreCase));
                            if (spaceAttribute != null)
                            {
                                space = spaceAttribute.Value;
                            }
                            var titleAttribute = child.Attributes.FirstOrDefault(x => x.Name.Equals("ri:content-title", StringComparison.OrdinalIgnoreCase));
                            if (titleAttribute != null)
                            {
                                title = titleAttribute.Value;
                                link = title;
                            }
                            var postingDayAttribute = child.Attributes.FirstOrDefault(x => x.Name.Equals("ri:posting-day", StringComparison.OrdinalIgnoreCase));
                            if (postingDayAttribute != null)
                            {
                                postingDay = postingDayAttribute.Value;
                            }
                        }
                        ExtractAttachmentInformation(child, ref fileName, ref contentId);

                        if (child.Name.Equals("ac:plain-text-link-body", StringComparison.OrdinalIgnoreCase))
                        {
                            // CDATA markers are removed and the inner text is used as the anchor
                            // text. Whichever child comes later wins between this and a page or
                            // blog title.
                            link = child.InnerHtml.Replace("<![CDATA[", "").Replace("]]>", "");
                        }
                    }
                    var replacedString = "";
                    if (!string.IsNullOrWhiteSpace(fileName))
                    {
                        contentId = string.IsNullOrWhiteSpace(contentId) ? sourceId.ToString() : contentId;
                        // With no other text available, the anchor shows the file name.
                        link = string.IsNullOrWhiteSpace(link) ? fileName : link;
                        replacedString = "<a href=\"" + baseUrl + "/download/attachments/" + ToHtmlText(contentId) + "/" + ToHtmlText(fileName) + "\" title=\"" + ToHtmlText(fileName) + "\">" + ToHtmlText(link) + "</a>";
                    }
                    else if (isPage == true)
                    {
                        // Transform Url Name to Page Id
                        var pageId = destinationRepository.GetConfluencePageIdBySpaceKeyAndTitle(space.ToLower(), title.ToLower());
                        // The page id comes from a destination lookup on the lower-cased space key
                        // and title. Both are lowered before the call.
                        replacedString = string.Format("<a href=\"{0}/pages/viewpage.action?pageId={1}\" title=\"{2}\">{3}</a>", baseUrl, pageId, ToHtmlText(title), ToHtmlText(link));
                    }
                    else
                    {
                        // The blog URL is built as baseUrl/display/space/postingDay/title, with
                        // each segment HTML-encoded.
                        replacedString = "<a href=\"" + baseUrl + "/display/" + ToHtmlText(space) + "/" + ToHtmlText(postingDay) + "/" + ToHtmlText(title) + "\" title=\"" + ToHtmlText(title) + "\">" + ToHtmlText(link) + "</a>";
                    }
                    var newNode = HtmlAgilityPack.HtmlNode.CreateNode(replacedString);
                    parentNode.ReplaceChild(newNode, node);
                }
            }
        }

        /// <summary>
        /// Decodes existing entities before encoding, so text that is already escaped is not
        /// escaped twice. For example, "a &amp;amp; b" becomes "a &amp; b" and then "a &amp;amp; b"
        /// again. Null becomes an empty string.
        /// </summary>
        private static string ToHtmlText(string value)
        {
            return WebUtility.HtmlEncode(HtmlEntity.DeEntitize(value ?? string.Empty) ?? string.Empty);
        }

        /// <summary>
        /// Each call parses into a separate HtmlDocument and returns its root, whose InnerHtml and
        /// InnerText are used as the stored body and plain text.
        /// </summary>
        private HtmlNode GetDocumentNode(string html)
        {
            var document = new HtmlAgilityPack.HtmlDocument();
            document.LoadHtml(html);
            return document.DocumentNode;
        }

        /// <summary>
        /// The config file has a first line of the form "serverType;#connectionString". An optional
        /// second line takes its text after ";#" as the base URL. Empty segments are removed before
        /// indexing, so the separator gives exactly the two parts that are read. The server type is
        /// upper-cased, and one trailing slash is removed from the base URL.
        /// </summary>
        private void GetConnectionsInformation()
        {
            // File path of the Confluence Configuration
            var data = File.ReadAllLines("Confluence.config");
            if (data == null || data.Count() == 0)
            {
                Print("No config file found.");
                return;
            }

            // Index 1 must exist; a first line without ";#" and a connection string makes the
            // indexing below throw.
            var instanceType = data[0].Split(new[] { ";#" }, StringSplitOptions.RemoveEmptyEntries);
            var serverType = instanceType[0].Trim();
            var confluenceConnectionString = instanceType[1].Trim();


            baseUrl = "";
            if (data.Count() > 1)
            {
                var baseUrlString = data[1].Split(new[] { ";#" }, StringSplitOptions.RemoveEmptyEntries);
                baseUrl = baseUrlString[1].Trim();
                if (baseUrl.EndsWith("/"))
                {
                    baseUrl = baseUrl.Remove(baseUrl.Length - 1);
                }
            }
            SourceConnection = new ConfluenceConnection
            {
                ServerType = serverType.ToUpper(),
                ConnectionString = confluenceConnectionString,
                BaseUrl = baseUrl
            };
            DestinationConnection = new ConfluenceConnection
            {
                ServerType = serverType.ToUpper(),
                ConnectionString = confluenceConnectionString,
                BaseUrl = baseUrl
            };
            Print("Database type:");
            Print(serverType);
            Print("Confluence database:");
            // The connection string is logged only after passwords are masked, because Message and
            // the console both keep what Print receives.
            Print(HidePassword(confluenceConnectionString));
        }

        /// <summary>
        /// Parses the string as key/value pairs and replaces any Password or Pwd value with
        /// asterisks. Text that cannot be parsed as a connection string is replaced entirely by
        /// "*****".
        /// </summary>
        private string HidePassword(string connectionString)
        {
            try
            {
                var builder = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connectionString };
                foreach (var key in new[] { "Password", "Pwd" })
                {
                    if (builder.ContainsKey(key))
                    {
                        builder[key] = "*****";
                    }
                }
                return builder.ConnectionString;
            }
            catch (ArgumentException)
            {
                return "*****";
            }
        }

        /// <summary>
        /// Returns the milliseconds between the date and 1970-01-01. The date's Kind is not used in
        /// the subtraction. A null date takes the current UTC time. For example, 1970-01-02 00:00
        /// gives 86,400,000, which callers cast to long.
        /// </summary>
        private double GetMillisecondFrom111970(DateTime? date)
        {
            if (date == null)
            {
                date = DateTime.UtcNow;
            }
            DateTime origin = new DateTime(1970, 1, 1);
            return ((DateTime)date - origin).TotalMilliseconds;
        }
    }
}
