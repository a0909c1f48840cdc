-- Plainest schema and sample data of the repository database that the DB handlers read, under
-- the schema dsadmin (the DBSchema option). A handle id is the object's index followed by its
-- class id padded to four digits: Collection-2 is 20001, Document-1 is 10002.
drop schema if exists dsadmin cascade;
create schema dsadmin;
set search_path = dsadmin;

create table Class_Def_Table (class_name varchar(64), class_id int, originalName varchar(64));
create table Propdesc_table (className varchar(64), name varchar(64), type int, system int, required int,
    multiValued int, possibleValues varchar(256), DefaultValue varchar(256));
create table propColumnMap (className varchar(64), propDescName varchar(64), columnName varchar(64));
create table stringTable (stringKey varchar(128), stringValue varchar(128), stringType varchar(32), locale varchar(8), applicableClass varchar(64));
create table DSObject_table (handle_id bigint primary key, handle_class int, handle_index int, Object_Title varchar(256),
    Object_description varchar(1024), Object_summary varchar(1024), Object_isDeleted int default 0, Object_isSystemObj int default 0,
    Object_isRootElement int default 0, Object_create_date timestamp, Object_modified_date timestamp,
    Version_version_number int, Version_revision_comments varchar(256), Document_size bigint, Document_highest_version_used int, URL_url varchar(256),
    User_username varchar(64));
create table Link_table (source_id bigint, destination_id bigint, linkType int, destination_class int,
    destination_index int, destination_isDeleted int default 0);
create table DSProp_table (handle_id bigint, handle_class int, handle_index int, propName varchar(64),
    dateVal timestamp, intBoolVal int, textVal text, floatVal float, stringVal varchar(256));
create table CE_table (ce_key bigint, originalName varchar(256), content_size bigint, contentRepoHandle varchar(128));
create table ACL_table (handle_id bigint, user_group_class int, user_group_index int, reader int, writer int, manager int);

insert into Class_Def_Table values ('Object', 0, 'Object'), ('Collection', 1, 'Collection'), ('Document', 2, 'Document'),
    ('User', 3, 'User'), ('Group', 4, 'Group'), ('Version', 5, 'Version'), ('Rendition', 6, 'Rendition'),
    ('Subscription', 7, 'Subscription'), ('Calendar', 8, 'Calendar'), ('Event', 9, 'Event'), ('SavedQuery', 10, 'SavedQuery'),
    ('BulletinBoard', 11, 'BulletinBoard'), ('Bulletin', 12, 'Bulletin'), ('URL', 13, 'URL'), ('MailMessage', 14, 'MailMessage'),
    ('Workspace', 15, 'Workspace'), ('Weblog', 16, 'Weblog'), ('WeblogEntry', 17, 'WeblogEntry'), ('Wiki', 18, 'Wiki'),
    ('WikiPage', 19, 'WikiPage');

-- Property definitions: type 1 string, 4 date, 11 integer; each has a label in stringTable and,
-- where it is a column of DSObject_table, an entry in propColumnMap.
insert into Propdesc_table values
    ('Object', 'handle_id', 11, 1, 0, 0, null, null), ('Object', 'handle_class', 11, 1, 0, 0, null, null),
    ('Object', 'handle_index', 11, 1, 0, 0, null, null), ('Object', 'title', 1, 1, 1, 0, null, null),
    ('Object', 'description', 1, 1, 0, 0, null, null), ('Object', 'summary', 1, 1, 0, 0, null, null), ('Object', 'create_date', 4, 1, 0, 0, null, null),
    ('Object', 'modified_date', 4, 1, 0, 0, null, null), ('Object', 'keywords', 1, 1, 0, 0, null, null),
    ('Version', 'version_number', 11, 1, 0, 0, null, null), ('Version', 'revision_comments', 1, 1, 0, 0, null, null), ('Document', 'size', 11, 1, 0, 0, null, null),
    ('Document', 'highest_version_used', 11, 1, 0, 0, null, null), ('URL', 'url', 1, 1, 0, 0, null, null),
    ('Document', 'department', 1, 0, 0, 0, null, 'Sales'),
    ('Event', 'year', 11, 1, 0, 0, null, null), ('Event', 'month', 11, 1, 0, 0, null, null), ('Event', 'day', 11, 1, 0, 0, null, null),
    ('Event', 'has_time', 11, 1, 0, 0, null, null), ('Event', 'start_time', 11, 1, 0, 0, null, null), ('Event', 'end_time', 11, 1, 0, 0, null, null),
    ('Event', 'num_repeat', 11, 1, 0, 0, null, null), ('Event', 'repeat', 1, 1, 0, 0, null, null);
insert into propColumnMap values
    ('Object', 'handle_id', 'handle_id'), ('Object', 'handle_class', 'handle_class'), ('Object', 'handle_index', 'handle_index'),
    ('Object', 'title', 'Object_Title'), ('Object', 'description', 'Object_description'), ('Object', 'summary', 'Object_summary'),
    ('Object', 'create_date', 'Object_create_date'), ('Object', 'modified_date', 'Object_modified_date'),
    ('Version', 'version_number', 'Version_version_number'), ('Version', 'revision_comments', 'Version_revision_comments'), ('Document', 'size', 'Document_size'),
    ('Document', 'highest_version_used', 'Document_highest_version_used'), ('URL', 'url', 'URL_url');
insert into stringTable select className || '.' || name, initcap(replace(name, '_', ' ')), 'property name', 'en', className from Propdesc_table;

insert into DSObject_table (handle_id, handle_class, handle_index, Object_Title, Object_description, Object_isRootElement,
    Object_create_date, Object_modified_date, Version_version_number, Version_revision_comments, Document_size, Document_highest_version_used, URL_url, User_username) values
    (10003, 3, 1, 'Alice Adams', 'Editor', 0, '2024-01-02', '2024-01-02', null, null, null, null, null, 'alice'),
    (20003, 3, 2, 'Bob Brown', 'Reader', 0, '2024-01-02', '2024-01-02', null, null, null, null, null, 'bob'),
    (10004, 4, 1, 'Editors', 'Edits the projects', 0, '2024-01-02', '2024-01-02', null, null, null, null, null, null),
    (10001, 1, 1, 'Projects', 'All projects', 1, '2024-01-03', '2024-02-01', null, null, null, null, null, null),
    (20001, 1, 2, 'Specs', 'Specifications', 0, '2024-01-04', '2024-02-02', null, null, null, null, null, null),
    (10002, 2, 1, 'Plan', 'The project plan', 0, '2024-01-05', '2024-02-03', 2, null, 22, 2, null, null),
    (10005, 5, 1, 'Plan', null, 0, '2024-01-05', '2024-01-05', 1, 'First draft', null, null, null, null),
    (20005, 5, 2, 'Plan', null, 0, '2024-02-03', '2024-02-03', 2, 'Revised', null, null, null, null),
    (20002, 2, 2, 'Requirements', 'What it must do', 0, '2024-01-06', '2024-01-06', 1, null, 21, 1, null, null),
    (30005, 5, 3, 'Requirements', null, 0, '2024-01-06', '2024-01-06', 1, 'First draft', null, null, null, null),
    (10008, 8, 1, 'Team calendar', 'Meetings', 0, '2024-01-08', '2024-01-08', null, null, null, null, null, null),
    (10009, 9, 1, 'Weekly review', 'Every Monday', 0, '2024-01-08', '2024-01-08', null, null, null, null, null, null),
    (20009, 9, 2, 'Founding day', 'Every year', 0, '2024-01-08', '2024-01-08', null, null, null, null, null, null),
    (10011, 11, 1, 'Questions', 'Ask here', 0, '2024-01-10', '2024-01-10', null, null, null, null, null, null),
    (10012, 12, 1, 'Where is the kickoff?', 'Which room?', 0, '2024-01-10', '2024-01-10', null, null, null, null, null, null),
    (20012, 12, 2, 'Re: Where is the kickoff?', 'Room 3, see the map.', 0, '2024-01-10', '2024-01-10', null, null, null, null, null, null),
    (30002, 2, 3, 'map', 'Where room 3 is', 0, '2024-01-10', '2024-01-10', 1, null, 30, 1, null, null),
    (10014, 14, 1, 'Kickoff', 'Kickoff at ten.', 0, '2024-01-09', '2024-01-09', null, null, null, null, null, null),
    (40002, 2, 4, 'agenda', 'The agenda', 0, '2024-01-09', '2024-01-09', 1, null, 20, 1, null, null),
    (10015, 15, 1, 'Team space', 'Shared work', 0, '2024-01-11', '2024-01-11', null, null, null, null, null, null),
    (10018, 18, 1, 'Handbook', 'How we work', 0, '2024-01-11', '2024-01-11', null, null, null, null, null, null),
    (10019, 19, 1, 'Onboarding', '<p>First steps</p>', 0, '2024-01-11', '2024-01-12', null, null, null, null, null, null),
    (10016, 16, 1, 'News', 'What happened', 0, '2024-01-12', '2024-01-12', null, null, null, null, null, null),
    (10017, 17, 1, 'We started', 'The project is under way.', 0, '2024-01-12', '2024-01-12', null, null, null, null, null, null),
    (10013, 13, 1, 'Homepage', 'The project site', 0, '2024-01-07', '2024-01-07', null, null, null, null, 'http://localhost/projects', null),
    (30001, 1, 3, 'Bob''s notes', 'Personal collection of Bob Brown', 0, '2024-01-13', '2024-01-13', null, null, null, null, null, null),
    (50002, 2, 5, 'Notes', 'Meeting notes', 0, '2024-01-13', '2024-01-13', 1, null, 19, 1, null, null),
    (40005, 5, 4, 'Notes', null, 0, '2024-01-13', '2024-01-13', 1, 'First draft', null, null, null, null);
-- Comments: a weblog annotating Plan, and weblog entries with a summary.
insert into DSObject_table (handle_id, handle_class, handle_index, Object_Title, Object_description, Object_summary, Object_create_date, Object_modified_date) values
    (20016, 16, 2, 'Comments on Plan', null, null, '2024-02-04', '2024-02-04'),
    (20017, 17, 2, 'Looks good', 'Ship it.', 'Reviewed', '2024-02-04', '2024-02-04'),
    (30017, 17, 3, 'Congratulations', 'Good luck to the team.', 'Well done', '2024-01-13', '2024-01-13');

-- Link types: 1 containment, 8 version, 11 owner, 12 modified by, 14 preferred version (from 7 on
-- a version's content key), 16 preferred rendition (before 7 the content key is its destination_index).
insert into Link_table values
    (10004, 10003, 1, 3, 1, 0),
    (10001, 20001, 1, 1, 2, 0), (10001, 10008, 1, 8, 1, 0), (10008, 10009, 1, 9, 1, 0), (10008, 20009, 1, 9, 2, 0), (10001, 10002, 1, 2, 1, 0), (10001, 10013, 1, 13, 1, 0), (20001, 20002, 1, 2, 2, 0),
    -- A discussion: the topic's reply is linked by type 3, its attachment by type 30.
    (10001, 10011, 1, 11, 1, 0), (10011, 10012, 1, 12, 1, 0), (10012, 20012, 3, 12, 2, 0), (10012, 30002, 30, 2, 3, 0),
    -- A mail message with its attachment.
    (10001, 10014, 1, 14, 1, 0), (10014, 40002, 30, 2, 4, 0),
    -- A workspace holding a wiki with a page and a weblog with an entry.
    (10001, 10015, 1, 15, 1, 0), (10015, 10018, 1, 18, 1, 0), (10018, 10019, 1, 19, 1, 0),
    (10015, 10016, 1, 16, 1, 0), (10016, 10017, 1, 17, 1, 0),
    -- Requirements stands in Projects too; Projects, created first, is its first location.
    (10001, 20002, 1, 2, 2, 0),
    (10002, 10005, 8, 5, 1, 0), (10002, 20005, 8, 5, 2, 0), (20002, 30005, 8, 5, 3, 0),
    (10002, 20005, 14, 5, 2, 0), (20002, 30005, 14, 5, 3, 0),
    (10005, 10005, 14, 5, 1, 0), (20005, 20005, 14, 5, 2, 0), (30005, 30005, 14, 5, 3, 0),
    (10005, 10006, 16, 6, 10005, 0), (20005, 20006, 16, 6, 20005, 0), (30005, 30006, 16, 6, 30005, 0),
    (10002, 10003, 11, 3, 1, 0), (10002, 20003, 12, 3, 2, 0), (20002, 10003, 11, 3, 1, 0), (10013, 20003, 11, 3, 2, 0),
    (10001, 10003, 11, 3, 1, 0), (20001, 10003, 11, 3, 1, 0),
    -- Bob Brown's personal collection (link type 21) holding a document.
    (20003, 30001, 21, 1, 3, 0), (30001, 50002, 1, 2, 5, 0),
    (50002, 40005, 8, 5, 4, 0), (50002, 40005, 14, 5, 4, 0), (40005, 40005, 14, 5, 4, 0), (40005, 40006, 16, 6, 40005, 0),
    (30001, 20003, 11, 3, 2, 0), (50002, 20003, 11, 3, 2, 0),
    -- Comments: Plan's annotation (link type 27) is a weblog whose entries (26) are its comments;
    -- a weblog entry's comments are its annotations.
    (10002, 20016, 27, 16, 2, 0), (20016, 20017, 26, 17, 2, 0), (10017, 30017, 27, 17, 3, 0),
    (20016, 20003, 11, 3, 2, 0), (20017, 20003, 11, 3, 2, 0), (30017, 20003, 11, 3, 2, 0);

insert into DSProp_table values
    (10003, 3, 1, 'email', null, null, null, null, 'alice@example.org'),
    (20003, 3, 2, 'email', null, null, null, null, 'bob@example.org'),
    (10002, 2, 1, 'keywords', null, null, null, null, 'plan, schedule'),
    (10002, 2, 1, 'department', null, null, null, null, 'Engineering'),
    -- A weekly event at 9:00 to 10:00 on 8 January 2024, held three times.
    (10009, 9, 1, 'year', null, 2024, null, null, null), (10009, 9, 1, 'month', null, 1, null, null, null),
    (10009, 9, 1, 'day', null, 8, null, null, null), (10009, 9, 1, 'has_time', null, 1, null, null, null),
    (10009, 9, 1, 'start_time', null, 540, null, null, null), (10009, 9, 1, 'end_time', null, 600, null, null, null),
    (10009, 9, 1, 'num_repeat', null, 3, null, null, null), (10009, 9, 1, 'repeat', null, null, null, null, 'weekly'),
    -- A yearly event at 9:00 to 10:00 on 1 March 2024, held twice.
    (20009, 9, 2, 'year', null, 2024, null, null, null), (20009, 9, 2, 'month', null, 3, null, null, null),
    (20009, 9, 2, 'day', null, 1, null, null, null), (20009, 9, 2, 'has_time', null, 1, null, null, null),
    (20009, 9, 2, 'start_time', null, 540, null, null, null), (20009, 9, 2, 'end_time', null, 600, null, null, null),
    (20009, 9, 2, 'num_repeat', null, 2, null, null, null), (20009, 9, 2, 'repeat', null, null, null, null, 'yearly');

insert into CE_table values
    (40002, 'agenda.txt', 20, 'agenda.txt'),
    (30002, 'map.txt', 30, 'map.txt'),
    (10005, 'plan.txt', 20, 'plan-v1.txt'), (20005, 'plan.txt', 22, 'plan-v2.txt'), (30005, 'requirements.txt', 21, 'requirements-v1.txt'),
    (40005, 'notes.txt', 19, 'notes-v1.txt');

insert into ACL_table values (10001, 4, 1, 1, 1, 1), (10001, 3, 2, 1, 0, 0), (10002, 3, 2, 1, 0, 0);
