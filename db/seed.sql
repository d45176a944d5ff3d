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

-- == calendar ==

-- 17 and 22 are the module ids the calendar files notes and events' attachments and notes under; the linked-module
-- list of a calendar offers the modules marked isCalendar.
INSERT INTO `pal_Module` (`recId`, `module`, `control`, `objectName`, `isSurfaceField`, `isActive`) VALUES
  (17, 'Note', '', '', 0, 1),
  (22, 'Calendar Event', '', '', 0, 1),
  (40, 'Calendar', 'module/calendar.ascx', '', 1, 1);
UPDATE `pal_Module` SET `isCalendar` = 1 WHERE `recId` IN (1, 8, 9);

INSERT INTO `pal_Canvas` (`name`, `display`, `sequence`, `isActive`) VALUES ('calendar', 'Calendar', 10, 1);
INSERT INTO `pal_CanvasMetaData` (`canvasId`, `moduleId`, `entityId`, `sequence`, `isActive`) VALUES
  ((SELECT `recId` FROM `pal_Canvas` WHERE `name` = 'calendar'), 40, 0, 1, 1);
