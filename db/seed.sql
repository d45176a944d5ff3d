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

-- == accounts ==

-- The debtors' account enquiry is module 6 (pNums.Module.DEBTORS), on the canvas the calendar sends a patient's billing to.
UPDATE `pal_Module` SET `control` = 'module/enquiry.ascx' WHERE `recId` = 6;
INSERT INTO `pal_Canvas` (`name`, `display`, `sequence`, `isActive`) VALUES ('debtors', 'Debtors', 6, 1);
INSERT INTO `pal_CanvasMetaData` (`canvasId`, `moduleId`, `entityId`, `sequence`, `isActive`) VALUES
  ((SELECT recId FROM pal_Canvas WHERE name='debtors'), 6, 0, 1, 1);

-- The admin user may pass credit journals.
INSERT INTO `pal_UserAccess` (`userId`, `allowCredit`) VALUES (1, 1);

-- Medical billing: plans (0 = the scheme is liable), rates, places of service, procedures, modifiers (codeType 1)
-- and a macro (codeType 3, "recId|qty|rate" entries), the practice, its doctors and assistants, schemes and diagnoses.
INSERT INTO `pal_TariffPlan` (`code`, `liableIndicator`, `claimActivated`) VALUES ('DISC', 0, 1), ('PRIV', 1, 0);

INSERT INTO `pal_PlaceOfService` (`indicator`, `rateType`, `description`) VALUES
  ('11', 'OH', 'Consulting rooms'), ('21', 'IH', 'Inpatient hospital'), ('22', 'OH', 'Outpatient hospital');

INSERT INTO `pal_MedicalProcedure` (`recId`, `code`, `description`, `codeType`, `nonSurgical`, `modifier`, `additionalDescription`, `additionalDescriptionOptions`, `icd1`, `macroProcedures`, `useMacroRate`) VALUES
  (1, '0190', 'Consultation', 0, 1, 0, 0, '', 'Z00.0', '', 0),
  (2, '0191', 'Follow-up consultation', 0, 1, 0, 0, '', 'Z00.0', '', 0),
  (3, '1200', 'Excision of skin lesion', 0, 0, 0, 1, 'Face~Trunk~Limb', 'L98.9', '', 0),
  (4, '1205', 'Repair of laceration', 0, 0, 0, 0, '', 'S01.8', '', 0),
  (5, '1210', 'Drainage of abscess', 0, 0, 0, 0, '', 'L02.4', '', 0),
  (6, '3602', 'Injection', 0, 1, 0, 0, '', '', '', 0),
  (7, 'C2', 'Consumables', 0, 1, 0, 0, '', '', '', 0),
  (8, '0005', 'Multiple procedures', 1, 0, 0, 0, '', '', '', 0),
  (9, '0008', 'Specialist surgeon assistant', 1, 0, 33, 0, '', '', '', 0),
  (10, '0009', 'Assistant', 1, 0, 20, 0, '', '', '', 0),
  (11, '0011', 'Emergency time', 1, 0, 0, 0, '', '', '', 0),
  (12, '0018', 'Body mass index over 35', 1, 0, 150, 0, '', '', '', 0),
  (13, 'M01', 'Laceration pack', 3, 0, 0, 0, '', '', '4|1|650,7|2|45', 1);

INSERT INTO `pal_TariffRate` (`planCode`, `procedureCode`, `rate`, `iHRate`, `oHRate`) VALUES
  ('DISC', '0190', 400, 480, 400), ('DISC', '0191', 250, 300, 250), ('DISC', '1200', 900, 1100, 900), ('DISC', '1205', 700, 800, 700),
  ('DISC', '1210', 600, 720, 600), ('DISC', '3602', 120, 150, 140), ('DISC', 'C2', 50, 60, 55),
  ('PRIV', '0190', 450, 520, 450), ('PRIV', '0191', 300, 350, 300), ('PRIV', '1200', 950, 1150, 950), ('PRIV', '1205', 750, 850, 750),
  ('PRIV', '1210', 650, 760, 650), ('PRIV', '3602', 130, 160, 150), ('PRIV', 'C2', 55, 65, 60);

INSERT INTO `pal_MedicalPractice` (`recId`, `isAstPaymentExVat`) VALUES (1, 0);

INSERT INTO `pal_MedicalDoctor` (`title`, `initials`, `surname`, `practiceId`, `registrationNo`, `assistantType`) VALUES
  ('Dr', 'A', 'Naidoo', 1, 'MP0101', 0), ('Dr', 'B', 'Smith', 1, 'MP0202', 1), ('Dr', 'C', 'Botha', 1, 'MP0303', 2);

INSERT INTO `pal_MedicalScheme` (`code`, `name`, `email`) VALUES ('DISC', 'Discovery Health', 'claims@scheme.example.com'), ('PRIV', 'Private', '');

INSERT INTO `pal_MedicalICD10` (`icdCode`, `icdDescription`, `isExternal`, `isActive`) VALUES
  ('Z00.0', 'General medical examination', 0, 1), ('J06.9', 'Acute upper respiratory infection', 0, 1),
  ('L02.4', 'Abscess of limb', 0, 1), ('L98.9', 'Disorder of skin', 0, 1), ('S01.8', 'Open wound of head', 1, 1);

-- == sales ==

-- The sender of the sales documents and where their number series start.
UPDATE `pal_Setup` SET `communicationEmail`='accounts@localhost', `sendingEmailName`='Accounts', `saleQTENextNum`=1, `saleINVNextNum`=1, `saleRCTNextNum`=1, `saleCRNNextNum`=1 WHERE `recId`=1;

-- The sales screen is the Sales module; its objectName names the surface whose items are the sales contacts.
UPDATE `pal_Module` SET `control`='module/sales.ascx', `objectName`='contacts' WHERE `recId`=11;

INSERT INTO `pal_Canvas` (`name`, `display`, `sequence`, `isActive`) VALUES ('sales', 'Sales', 20, 1);

INSERT INTO `pal_CanvasMetaData` (`canvasId`, `moduleId`, `entityId`, `sequence`, `isActive`) VALUES
  ((SELECT `recId` FROM `pal_Canvas` WHERE `name`='sales'), 11, 0, 1, 1);

INSERT INTO `pal_Template` (`templateTypeId`, `templateName`, `templateContent`) VALUES
  (1, 'Sales Statement E-mail Template', '<p>Dear {name},</p><p>Please find your statement attached. The balance of your account is R {balance}.</p><p>Kind regards,<br/>{sendingEmailName}</p>');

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

-- == calendar ==

-- 17 and 22 are the module ids the calendar files notes and events' attachments and notes under; the linked-module
-- list of a calendar offers the modules marked isCalendar.
INSERT INTO `pal_Module` (`recId`, `module`, `control`, `objectName`, `isSurfaceField`, `isActive`) VALUES
  (17, 'Note', '', '', 0, 1),
  (22, 'Calendar Event', '', '', 0, 1),
  (40, 'Calendar', 'module/calendar.ascx', '', 1, 1);
UPDATE `pal_Module` SET `isCalendar` = 1 WHERE `recId` IN (1, 8, 9);

-- The calendar a fresh site opens on, with the statuses, types and rooms its appointment form needs.
INSERT INTO `pal_Calendar` (`recId`, `name`, `description`, `interval`, `firstDayOfWeek`, `defaultView`, `isDoubleBook`, `sequence`, `isActive`) VALUES
  (1, 'Calendar', 'Calendar', 30, 'Sunday', 'Month', 1, 1, 1);
INSERT INTO `pal_CalendarStatus` (`calendarId`, `status`, `icon`, `isActive`) VALUES
  (1, 'Booked', 'fa fa-calendar-o', 1), (1, 'Confirmed', 'fa fa-check', 1), (1, 'Arrived', 'fa fa-sign-in', 1), (1, 'Cancelled', 'fa fa-times', 1);
INSERT INTO `pal_CalendarEventType` (`calendarId`, `name`, `colour`, `interval`, `sequence`, `isActive`) VALUES
  (1, 'Appointment', '#3a87ad', 30, 1, 1), (1, 'Consultation', '#5cb85c', 60, 2, 1), (1, 'Meeting', '#f0ad4e', 0, 3, 1);
INSERT INTO `pal_CalendarRoom` (`calendarId`, `name`, `isActive`) VALUES (1, 'Room 1', 1), (1, 'Room 2', 1);

INSERT INTO `pal_Canvas` (`name`, `display`, `sequence`, `isActive`) VALUES ('calendar', 'Calendar', 10, 1);
INSERT INTO `pal_CanvasMetaData` (`canvasId`, `moduleId`, `entityId`, `sequence`, `isActive`) VALUES
  ((SELECT `recId` FROM `pal_Canvas` WHERE `name` = 'calendar'), 40, 0, 1, 1);

-- == surface engine ==

UPDATE `pal_Module` SET `control` = 'surface/surface.ascx' WHERE `recId` = 1;
UPDATE `pal_Module` SET `control` = 'surface/surface_template.txt' WHERE `recId` = 2;

INSERT INTO `pal_SurfaceFieldType` (`recId`, `surfaceFieldType`, `isActive`) VALUES
  (1, 'Tab', 1), (2, 'Group', 1), (3, 'Text', 1), (4, 'Integer', 1), (5, 'Decimal', 1), (6, 'Picklist', 1), (7, 'Date', 1), (8, 'Time', 1),
  (9, 'Radio Button', 1), (10, 'Calendar', 1), (11, 'Computed', 1), (12, 'Image', 1), (13, 'Money', 1), (14, 'Money No Decimal', 1),
  (15, 'Password', 1), (16, 'Multi Select', 1), (17, 'Checkbox List', 1), (18, 'Content', 1), (19, 'Auto Complete', 1), (20, 'Picture', 1),
  (21, 'Sketch', 1), (22, 'Diagram', 1), (23, 'Email Address', 1), (24, 'Composite', 1), (25, 'Surface', 1), (26, 'Image Map', 1),
  (27, 'Control Linker', 1), (28, 'Grid', 1), (29, 'Label', 1), (30, 'Checkbox', 1), (31, 'Hyperlink', 1), (32, 'Limited Text', 1), (33, 'Address', 1);

INSERT INTO `pal_SurfaceDateType` (`recId`, `surfaceDateType`, `isActive`) VALUES (1, 'Date', 1), (2, 'Month Year', 1), (3, 'Year', 1);

INSERT INTO `pal_SurfaceFieldValidationType` (`recId`, `validationType`, `isActive`) VALUES (1, 'Mobile Number', 1);

INSERT INTO `pal_SurfaceActionType` (`recId`, `actionType`, `isActive`) VALUES
  (1, 'Text', 1), (2, 'Static Label', 1), (3, 'Value', 1), (4, 'Calc Aggregation', 1), (5, 'Calc Field Aggregation', 1), (6, 'Styling Text Colour', 1), (7, 'Summary Field', 1);

INSERT INTO `pal_SurfaceAction` (`action`, `actionType`, `isActive`) VALUES
  ('Copy', 1, 1), ('Visible', 1, 1), ('Divide', 1, 1), ('Lookup', 1, 1), ('VAT', 1, 1), ('Age', 1, 1), ('Gender', 1, 1), ('Ranking', 1, 1),
  ('Surface Save', 3, 1), ('Sum', 4, 1), ('Average', 5, 1), ('Distinction Count', 5, 1), ('Text Colour', 6, 1);

-- == campaigns ==

INSERT INTO `pal_Module` (`recId`, `module`, `control`, `objectName`, `isActive`) VALUES (100, 'Campaigns', 'admin/campaigns.ascx', '', 1);
INSERT INTO `pal_Canvas` (`name`, `display`, `sequence`, `isActive`) VALUES ('campaigns', 'Campaigns', 100, 1);
INSERT INTO `pal_CanvasMetaData` (`canvasId`, `moduleId`, `entityId`, `sequence`, `isActive`) VALUES
  ((SELECT `recId` FROM `pal_Canvas` WHERE `name` = 'campaigns'), 100, 0, 1, 1);

-- Type 1 prefills the reminder SMS text; interval 1 sends once (any other interval makes a campaign recurring).
INSERT INTO `pal_CampaignType` (`recId`, `campaignType`, `isActive`) VALUES (1, 'Appointment reminder', 1), (2, 'General', 1);
INSERT INTO `pal_CampaignInterval` (`recId`, `interval`, `isActive`) VALUES (1, 'Once', 1), (2, 'Daily', 1), (3, 'Weekly', 1), (4, 'Monthly', 1);
-- Templates of type 3 are the campaign e-mails.
INSERT INTO `pal_Template` (`templateTypeId`, `templateName`, `templateContent`) VALUES
  (3, 'Campaign newsletter', '<p><img src="/images/logo.png" alt="" /></p><p>Dear client,</p><p>Our news of the month is on <a href="{WebAddress}/home">our site</a>.</p>');
-- The SMS credits of the setup's customer (pal_Setup code).
INSERT INTO `pal_SMSCredit` (`customerCode`, `currentBalance`, `allocatedBalance`, `availableBalance`) VALUES ('GLOB-1', 500, 0, 500);

-- == reports ==

-- The report module shows the report its canvas row names by entityId (none here: the canvas says it could not be loaded).
INSERT INTO `pal_Module` (`recId`, `module`, `control`, `objectName`, `isActive`) VALUES (110, 'Report', 'module/report.ascx', '', 1);
INSERT INTO `pal_Canvas` (`name`, `display`, `sequence`, `isActive`) VALUES ('reports', 'Reports', 110, 1);
INSERT INTO `pal_CanvasMetaData` (`canvasId`, `moduleId`, `entityId`, `sequence`, `isActive`) VALUES
  ((SELECT `recId` FROM `pal_Canvas` WHERE `name` = 'reports'), 110, 0, 1, 1);

-- == surface designer ==

-- The user types (pNums.UserType) are the access levels of a field and of the grid actions.
INSERT INTO `pal_UserType` (`recId`, `userType`, `sequence`, `isActive`) VALUES
  (1, 'Client', 1, 1), (2, 'System User', 2, 1), (3, 'Data Capture Staff', 3, 1), (4, 'Administrator', 4, 1);

INSERT INTO `pal_Module` (`recId`, `module`, `control`, `objectName`, `isActive`) VALUES
  (80, 'Surface Designer', 'admin/surface.ascx', '', 1);
INSERT INTO `pal_Canvas` (`name`, `display`, `sequence`, `isActive`) VALUES ('designer', 'Surface Designer', 80, 1);
INSERT INTO `pal_CanvasMetaData` (`canvasId`, `moduleId`, `entityId`, `sequence`, `isActive`) VALUES
  ((SELECT recId FROM pal_Canvas WHERE name='designer'), 80, 0, 1, 1);

-- The image map and confidential notes are controls a ControlLinker field places in a form.
UPDATE `pal_Module` SET `isSurfaceField` = 1 WHERE `recId` IN (3, 4);

-- == custom field controls ==

-- The controls a ControlLinker field places in a surface form (its controlledValue is the module's recId); the control's ID in
-- the form is objectName + the field's name.
INSERT INTO `pal_Module` (`recId`, `module`, `control`, `objectName`, `isSurfaceField`, `isActive`) VALUES
  (90, 'Gallery', 'admin/surfaceGallery.ascx', 'gallery', 1, 1),
  (91, 'Notes', 'module/surfacenotes.ascx', 'surfaceNotes', 1, 1),
  (92, 'Diagnosis', 'module/diagnosis.ascx', 'diagnosis', 1, 1),
  (93, 'Medical History', 'module/medicalHistory.ascx', 'medicalHistory', 1, 1),
  (94, 'Practice Extras', 'module/medicalPracticeExtras.ascx', 'practiceExtras', 1, 1),
  (95, 'Subjectives', 'module/medicalSubjectives.ascx', 'subjectives', 1, 1),
  (96, 'Symptoms', 'module/medicalSymptoms.ascx', 'symptoms', 1, 1),
  (97, 'Procedure Booking', 'module/procedureBooking.ascx', 'procedureBooking', 1, 1);
UPDATE `pal_Module` SET `objectName` = 'bodyMap', `isSurfaceField` = 1 WHERE `recId` = 33;
UPDATE `pal_Module` SET `objectName` = 'calendar' WHERE `recId` = 40;
