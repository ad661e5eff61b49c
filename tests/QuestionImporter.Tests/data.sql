-- Two questions in two spaces, both on the topic "build", two answers and one whose question is not there,
-- a comment, an accepted answer, three votes and a page that the first question links to.
INSERT INTO SPACES VALUES (1, 'DEV', 'dev'), (2, 'OPS', 'ops');
INSERT INTO cwd_user VALUES ('alice', 'Alice Admin'), ('bob', 'Bob Builder');
INSERT INTO user_mapping VALUES ('k-alice', 'alice'), ('k-bob', 'bob');
INSERT INTO CONTENT (CONTENTID, CONTENTTYPE, TITLE, LOWERTITLE, CREATOR, CREATIONDATE, LASTMODIFIER, LASTMODDATE, SPACEID, PARENTCCID, PLUGINKEY) VALUES
    (10, 'CUSTOM', 'How to build?', 'how to build?', 'k-alice', '2024-01-02 10:00:00', 'k-bob', '2024-01-03 10:00:00', 1, NULL, 'com.atlassian.confluence.plugins.confluence-questions:question'),
    (11, 'CUSTOM', 'How to deploy?', 'how to deploy?', 'k-bob', '2024-01-02 11:00:00', 'k-bob', '2024-01-02 11:00:00', 2, NULL, 'com.atlassian.confluence.plugins.confluence-questions:question'),
    (20, 'CUSTOM', NULL, NULL, 'k-bob', '2024-01-04 10:00:00', 'k-bob', '2024-01-04 10:00:00', 1, 10, 'com.atlassian.confluence.plugins.confluence-questions:answer'),
    (21, 'CUSTOM', NULL, NULL, 'k-alice', '2024-01-05 10:00:00', 'k-alice', '2024-01-05 10:00:00', 1, 10, 'com.atlassian.confluence.plugins.confluence-questions:answer'),
    (22, 'CUSTOM', NULL, NULL, 'k-alice', '2024-01-05 10:00:00', 'k-alice', '2024-01-05 10:00:00', 1, 99, 'com.atlassian.confluence.plugins.confluence-questions:answer'),
    (30, 'CUSTOM', NULL, NULL, 'k-bob', '2024-01-06 10:00:00', 'k-bob', '2024-01-06 10:00:00', 1, 10, 'com.atlassian.confluence.plugins.confluence-questions:comment'),
    (40, 'CUSTOM', 'build', 'build', 'k-alice', '2024-01-01 10:00:00', 'k-alice', '2024-01-01 10:00:00', NULL, NULL, 'com.atlassian.confluence.plugins.confluence-questions:topic-metadata'),
    (50, 'PAGE', 'Install Guide', 'install guide', 'k-alice', '2024-01-01 10:00:00', 'k-alice', '2024-01-01 10:00:00', 1, NULL, NULL);
INSERT INTO BODYCONTENT VALUES
    (110, '<p>See <ac:link><ri:page ri:space-key=''DEV'' ri:content-title=''Install Guide'' /></ac:link>, <ac:link><ri:blog-post ri:space-key=''DEV'' ri:content-title=''News'' ri:posting-day=''2024/01/05'' /></ac:link> and <ac:link><ri:attachment ri:filename=''log.txt'' /></ac:link></p><ac:image ac:width=''300'' ac:height=''200''><ri:attachment ri:filename=''shot.png'' /></ac:image>', 10),
    (111, '<p>Deploy with care</p>', 11),
    (120, '<p>Run make</p>', 20),
    (121, '<p>Run ninja</p>', 21),
    (122, '<p>Lost answer</p>', 22),
    (130, '<p>Thanks</p>', 30),
    (140, 'Questions about building', 40);
INSERT INTO LABEL VALUES (1, 'build', '2024-01-01 10:00:00', '2024-01-01 10:00:00');
INSERT INTO CONTENT_LABEL VALUES (1, 10), (1, 11);
INSERT INTO "AO_B1DBB9_ACCEPTANCE" VALUES (20, 10);
INSERT INTO "AO_B1DBB9_VOTE" VALUES (20, 1, '2024-01-07 10:00:00', 'k-alice'), (20, 1, '2024-01-07 10:00:00', 'k-bob'),
    (21, -1, '2024-01-07 10:00:00', 'k-bob');
