-- Reference rows the screens depend on: the setup, a user to sign in with, the modules and a canvas per screen.

-- == site and content ==

INSERT INTO `pal_Setup` (`recId`, `code`, `securePath`, `isActive`) VALUES (1, 'GLOB-1', '', 1);

INSERT INTO `pal_User` (`recId`, `name`, `surname`, `email`, `userType`, `customerCode`, `isActive`) VALUES
  (1, 'Admin', 'User', 'admin@localhost', 4, 'GLOB-1', 1);

-- Modules 1-12 are the ids of pNums.Module; the screens' own modules follow from 30.
INSERT INTO `pal_Module` (`recId`, `module`, `control`, `objectName`, `isActive`) VALUES
  (1, 'Surfaces', '', '', 1),
  (2, 'SurfaceApp', '', '', 1),
  (3, 'ImageMap', '', '', 1),
  (4, 'ConfidentialImageNotes', '', '', 1),
  (5, 'Surface Items', '', '', 1),
  (6, 'Debtors', '', '', 1),
  (7, 'Medirolls', '', '', 1),
  (8, 'Patient', '', '', 1),
  (9, 'Contact', '', '', 1),
  (10, 'Properties', '', '', 1),
  (11, 'Sales', '', '', 1),
  (12, 'Surface Note', '', '', 1),
  (30, 'Unsubscribe', 'module/unsubscribe.ascx', '', 1),
  (31, 'Featured Products', 'module/featuredProducts.ascx', '', 1),
  (32, 'Media', 'module/media.ascx', '', 1),
  (33, 'BodyMap', 'module/bodyMap.ascx', '', 1);

INSERT INTO `pal_Canvas` (`recId`, `name`, `display`, `sequence`, `isActive`) VALUES
  (1, 'home', 'Home', 1, 1),
  (2, 'unsubscribe', 'Unsubscribe', 2, 1),
  (3, 'products', 'Products', 3, 1),
  (4, 'articles', 'Articles', 4, 1),
  (5, 'bodymap', 'Body Map', 5, 1);

INSERT INTO `pal_CanvasMetaData` (`canvasId`, `moduleId`, `entityId`, `sequence`, `isActive`) VALUES
  (1, 32, 0, 1, 1),
  (2, 30, 0, 1, 1),
  (3, 31, 0, 1, 1),
  (4, 32, 0, 1, 1),
  (5, 33, 0, 1, 1);

INSERT INTO `pal_MediaType` (`recId`, `mediaType`) VALUES (1, 'blog');

-- == job cards ==

INSERT INTO `pal_Customer` (`customer`, `code`, `isActive`) VALUES ('Global', 'GLOB-1', 1);

-- Category 4 is JOBCARDS and 5 SERVICEDESK (pNums.TaskCategory); a new form starts on category 1, type 1.
INSERT INTO `pal_TaskCategory` (`recId`, `taskCategory`, `isActive`) VALUES
  (1, 'Tasks', 1), (2, 'Ideas', 1), (3, 'Support', 1), (4, 'Job Cards', 1), (5, 'Service Desk', 1);
INSERT INTO `pal_TaskType` (`recId`, `taskType`, `taskCategoryId`, `isActive`) VALUES
  (1, 'General', 1, 1), (2, 'Idea', 2, 1), (3, 'Query', 3, 1), (4, 'Repair', 4, 1), (5, 'Service', 4, 1), (6, 'Call', 5, 1);
-- Status 1 starts a card, 8 a service desk call (pNums.TaskStatus); priority 3 starts a card, 7 a service desk call.
INSERT INTO `pal_TaskStatus` (`recId`, `taskStatus`, `sequence`, `isActive`) VALUES
  (1, 'New', 1, 1), (2, 'Pending', 2, 1), (3, 'Work In Progress', 3, 1), (4, 'On Hold', 4, 1),
  (5, 'Complete', 5, 1), (6, 'Cancelled', 6, 1), (8, 'Escalate', 7, 1);
INSERT INTO `pal_TaskPriority` (`recId`, `taskPriority`, `isActive`) VALUES
  (1, 'Critical', 1), (2, 'High', 1), (3, 'Medium', 1), (4, 'Low', 1), (7, 'Service desk', 1);
-- Notes on an "Ideas" card are of type 9 and carry a viability.
INSERT INTO `pal_NoteType` (`recId`, `noteType`, `customItem`) VALUES (9, 'Ideas', 'Viability');
INSERT INTO `pal_Template` (`templateTypeId`, `templateName`, `templateContent`) VALUES
  (1, 'Task notification', '<p>Job card {TaskNumber} ({Project}): {Subject}</p><p>Initiator: {Initiator}<br/>Assignee: {Assignee}<br/>Status: {Status}</p><p><a href="{WebAddress}/pages/jobcards">Open the job cards</a></p>');

INSERT INTO `pal_Module` (`recId`, `module`, `control`, `objectName`, `isActive`) VALUES
  (50, 'Job Cards', 'module/jobcards.ascx', '', 1),
  (51, 'Task Overlay', 'module/taskOverlay.ascx', '', 1);
INSERT INTO `pal_Canvas` (`name`, `display`, `sequence`, `isActive`) VALUES ('jobcards', 'Job Cards', 50, 1), ('overlay', 'Task Overlay', 51, 1);
INSERT INTO `pal_CanvasMetaData` (`canvasId`, `moduleId`, `entityId`, `sequence`, `isActive`) VALUES
  ((SELECT recId FROM pal_Canvas WHERE name='jobcards'), 50, 0, 1, 1),
  ((SELECT recId FROM pal_Canvas WHERE name='overlay'), 51, 0, 1, 1);
