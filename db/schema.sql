-- Tables, views and stored procedures of the site (MariaDB, database dbo; run under sql_mode MSSQL).

-- == site and content ==

CREATE TABLE `pal_Setup` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `code` longtext NOT NULL DEFAULT '',
  `securePath` longtext NOT NULL DEFAULT '',
  `isActive` tinyint(1) NOT NULL DEFAULT 0,
  `vatRegistered` tinyint(1) NOT NULL DEFAULT 0,
  `vatRate` decimal(18,4) NOT NULL DEFAULT 0,
  `communicationEmail` longtext NOT NULL DEFAULT '',
  `sendingEmailName` longtext NOT NULL DEFAULT '',
  `saleQTENextNum` int NOT NULL DEFAULT 0,
  `saleINVNextNum` int NOT NULL DEFAULT 0,
  `saleRCTNextNum` int NOT NULL DEFAULT 0,
  `saleCRNNextNum` int NOT NULL DEFAULT 0
);

CREATE TABLE `pal_User` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `name` longtext NOT NULL DEFAULT '',
  `surname` longtext NOT NULL DEFAULT '',
  `email` longtext NOT NULL DEFAULT '',
  `tel` longtext NOT NULL DEFAULT '',
  `userType` int NOT NULL DEFAULT 0,
  `customerCode` longtext NOT NULL DEFAULT '',
  `isActive` tinyint(1) NOT NULL DEFAULT 0,
  `isSetup` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_UserType` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `userType` longtext NOT NULL DEFAULT '',
  `sequence` int NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_UserAccess` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `userId` int NOT NULL DEFAULT 0,
  `allowCredit` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_Module` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `module` longtext NOT NULL DEFAULT '',
  `control` longtext NOT NULL DEFAULT '',
  `objectName` longtext NOT NULL DEFAULT '',
  `valueField` longtext NOT NULL DEFAULT '',
  `displayField` longtext NOT NULL DEFAULT '',
  `isSurfaceField` tinyint(1) NOT NULL DEFAULT 0,
  `isPicklist` tinyint(1) NOT NULL DEFAULT 0,
  `isCalendar` tinyint(1) NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_Canvas` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `name` longtext NOT NULL DEFAULT '',
  `display` longtext NOT NULL DEFAULT '',
  `sequence` int NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_CanvasMetaData` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `canvasId` int NOT NULL DEFAULT 0,
  `moduleId` int NOT NULL DEFAULT 0,
  `entityId` int NOT NULL DEFAULT 0,
  `sequence` int NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_Customer` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `customer` longtext NOT NULL DEFAULT '',
  `code` longtext NOT NULL DEFAULT '',
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_Template` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `templateTypeId` int NOT NULL DEFAULT 0,
  `templateName` longtext NOT NULL DEFAULT '',
  `templateContent` longtext NOT NULL DEFAULT ''
);

CREATE TABLE `pal_Note` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `moduleId` int NOT NULL DEFAULT 0,
  `entityId` int NOT NULL DEFAULT 0,
  `typeId` int NOT NULL DEFAULT 0,
  `fieldName` longtext NOT NULL DEFAULT '',
  `title` longtext NOT NULL DEFAULT '',
  `caption` longtext NOT NULL DEFAULT '',
  `customValue` longtext NOT NULL DEFAULT '',
  `isActive` tinyint(1) NOT NULL DEFAULT 0,
  `userIdSaved` int NOT NULL DEFAULT 0,
  `dateSaved` datetime NOT NULL DEFAULT '1900-01-01',
  `userIdUpdated` int NOT NULL DEFAULT 0,
  `dateUpdated` datetime NOT NULL DEFAULT '1900-01-01'
);

CREATE TABLE `pal_NoteType` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `noteType` longtext NOT NULL DEFAULT '',
  `customItem` longtext NOT NULL DEFAULT ''
);

CREATE TABLE `pal_Attachment` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `moduleId` int NOT NULL DEFAULT 0,
  `entityId` int NOT NULL DEFAULT 0,
  `folderName` longtext NOT NULL DEFAULT '',
  `fieldName` longtext NOT NULL DEFAULT '',
  `display` longtext NOT NULL DEFAULT '',
  `fileName` longtext NOT NULL DEFAULT '',
  `sourcePath` longtext NOT NULL DEFAULT '',
  `typeId` int NOT NULL DEFAULT 0,
  `sequence` int NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0,
  `userIdSaved` int NOT NULL DEFAULT 0,
  `dateSaved` datetime NOT NULL DEFAULT '1900-01-01',
  `userIdUpdated` int NOT NULL DEFAULT 0,
  `dateUpdated` datetime NOT NULL DEFAULT '1900-01-01',
  `isPrimary` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_Content` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `title` longtext NOT NULL DEFAULT '',
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_Composite` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `composite` longtext NOT NULL DEFAULT '',
  `canvasId` int NOT NULL DEFAULT 0
);

CREATE TABLE `pal_MediaType` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `mediaType` longtext NOT NULL DEFAULT ''
);

CREATE TABLE `pal_Media` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `name` longtext NOT NULL DEFAULT '',
  `title` longtext NOT NULL DEFAULT '',
  `introduction` longtext NOT NULL DEFAULT '',
  `detail` longtext NOT NULL DEFAULT '',
  `mediaAuthor` longtext NOT NULL DEFAULT '',
  `mediaBanner` longtext NOT NULL DEFAULT '',
  `mediathumb` longtext NOT NULL DEFAULT '',
  `mediaType` int NOT NULL DEFAULT 0,
  `mediaTypeName` longtext NOT NULL DEFAULT '',
  `mediaDate` datetime NOT NULL DEFAULT '1900-01-01',
  `dateAdded` datetime NOT NULL DEFAULT '1900-01-01',
  `sequence` int NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_ProductCategory` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `name` longtext NOT NULL DEFAULT ''
);

CREATE TABLE `pal_Product` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `name` longtext NOT NULL DEFAULT '',
  `categoryId` int NOT NULL DEFAULT 0,
  `isFeatured` tinyint(1) NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_Subscriber` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `email` longtext NOT NULL DEFAULT '',
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_SubscriberSMS` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `mobile` longtext NOT NULL DEFAULT '',
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

-- The users' shared columns.
CREATE VIEW `pal_vUserShared` AS
  SELECT `recId`, `name`, `surname`, `email`, TRIM(CONCAT(`name`, ' ', `surname`)) AS `userDisplay`, `customerCode`, `isActive`
  FROM `pal_User`;

-- == surface engine ==

CREATE TABLE `pal_Surface` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surface` longtext NOT NULL DEFAULT '',
  `name` longtext NOT NULL DEFAULT '',
  `columnCount` int NOT NULL DEFAULT 0,
  `surfaceActionId` int NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0,
  `isModal` tinyint(1) NOT NULL DEFAULT 0,
  `isPublished` tinyint(1) NOT NULL DEFAULT 0,
  `isDefaultToForm` tinyint(1) NOT NULL DEFAULT 0,
  `isWizzard` tinyint(1) NOT NULL DEFAULT 0,
  `isComparable` tinyint(1) NOT NULL DEFAULT 0,
  `isLinkedSurface` tinyint(1) NOT NULL DEFAULT 0,
  `isDisableRequired` tinyint(1) NOT NULL DEFAULT 0,
  `linkUser` tinyint(1) NOT NULL DEFAULT 0,
  `isCapitalizeInput` tinyint(1) NOT NULL DEFAULT 0,
  `dateCreated` datetime NOT NULL DEFAULT '1900-01-01'
);

CREATE TABLE `pal_SurfaceField` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceId` int NOT NULL DEFAULT 0,
  `surfaceFieldTypeId` int NOT NULL DEFAULT 0,
  `parentId` int NOT NULL DEFAULT 0,
  `surfaceFieldName` longtext NOT NULL DEFAULT '',
  `surfaceFieldDisplay` longtext NOT NULL DEFAULT '',
  `sequence` int NOT NULL DEFAULT 0,
  `gridSequence` int NOT NULL DEFAULT 0,
  `accessLevel` int NOT NULL DEFAULT 0,
  `lookupCategory` int NOT NULL DEFAULT 0,
  `length` int NOT NULL DEFAULT 0,
  `surfaceFieldSize` int NOT NULL DEFAULT 0,
  `labelSize` int NOT NULL DEFAULT 0,
  `contentId` int NOT NULL DEFAULT 0,
  `actionType` int NOT NULL DEFAULT 0,
  `action` int NOT NULL DEFAULT 0,
  `actionSource` int NOT NULL DEFAULT 0,
  `actionValue` longtext NOT NULL DEFAULT '',
  `surfaceDateTypeId` int NOT NULL DEFAULT 0,
  `validationType` int NOT NULL DEFAULT 0,
  `defaultValue` longtext NOT NULL DEFAULT '',
  `placeholder` longtext NOT NULL DEFAULT '',
  `relationalValues` longtext NOT NULL DEFAULT '',
  `relationalObject` longtext NOT NULL DEFAULT '',
  `relationalSurface` longtext NOT NULL DEFAULT '',
  `relationalFields` longtext NOT NULL DEFAULT '',
  `controlledValue` longtext NOT NULL DEFAULT '',
  `controlText` longtext NOT NULL DEFAULT '',
  `isActive` tinyint(1) NOT NULL DEFAULT 0,
  `isGrid` tinyint(1) NOT NULL DEFAULT 0,
  `isGrouped` tinyint(1) NOT NULL DEFAULT 0,
  `isFilter` tinyint(1) NOT NULL DEFAULT 0,
  `required` tinyint(1) NOT NULL DEFAULT 0,
  `isAutoPostback` tinyint(1) NOT NULL DEFAULT 0,
  `defaultToCurrent` tinyint(1) NOT NULL DEFAULT 0,
  `isHidden` tinyint(1) NOT NULL DEFAULT 0,
  `isHiddenFromWizzard` tinyint(1) NOT NULL DEFAULT 0,
  `isHiddenFromView` tinyint(1) NOT NULL DEFAULT 0,
  `isHiddenFromForm` tinyint(1) NOT NULL DEFAULT 0,
  `isReadOnly` tinyint(1) NOT NULL DEFAULT 0,
  `isUnique` tinyint(1) NOT NULL DEFAULT 0,
  `isComparable` tinyint(1) NOT NULL DEFAULT 0,
  `alternateView` tinyint(1) NOT NULL DEFAULT 0,
  `isLabelHidden` tinyint(1) NOT NULL DEFAULT 0,
  `isControlled` tinyint(1) NOT NULL DEFAULT 0,
  `isOnNewLine` tinyint(1) NOT NULL DEFAULT 0,
  `hasBottomBorder` tinyint(1) NOT NULL DEFAULT 0,
  `hasFullBorder` tinyint(1) NOT NULL DEFAULT 0,
  `enableBulkUpdate` tinyint(1) NOT NULL DEFAULT 0,
  `isCurrency` tinyint(1) NOT NULL DEFAULT 0,
  `isVerticalHeader` tinyint(1) NOT NULL DEFAULT 0,
  `isCloneable` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_SurfaceFieldType` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceFieldType` longtext NOT NULL DEFAULT '',
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_SurfaceDateType` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceDateType` longtext NOT NULL DEFAULT '',
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_SurfaceFieldValidationType` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `validationType` longtext NOT NULL DEFAULT '',
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_SurfaceFieldData` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceId` int NOT NULL DEFAULT 0,
  `surfaceItemId` int NOT NULL DEFAULT 0,
  `surfaceFieldID` int NOT NULL DEFAULT 0,
  `surfaceFieldName` longtext NOT NULL DEFAULT '',
  `surfaceFieldValueChar` longtext NOT NULL DEFAULT '',
  `surfaceFieldValueNum` int NOT NULL DEFAULT 0,
  `surfaceFieldValueDecimal` decimal(18,4) NOT NULL DEFAULT 0,
  `surfaceFieldValueDate` datetime NOT NULL DEFAULT '1900-01-01',
  `surfaceFieldValueTime` datetime NOT NULL DEFAULT '1900-01-01',
  `surfaceFieldValueBool` tinyint(1) NOT NULL DEFAULT 0,
  `surfaceFieldLookupID` int NOT NULL DEFAULT 0,
  `surfaceFieldLookupTypeId` int NOT NULL DEFAULT 0,
  `surfaceLookupParentRecId` int NOT NULL DEFAULT 0
);

CREATE TABLE `pal_SurfaceItem` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceId` int NOT NULL DEFAULT 0,
  `userLink` int NOT NULL DEFAULT 0,
  `createdBy` int NOT NULL DEFAULT 0,
  `updatedBy` int NOT NULL DEFAULT 0,
  `dateCreated` datetime NOT NULL DEFAULT '1900-01-01',
  `dateUpdated` datetime NOT NULL DEFAULT '1900-01-01',
  `isWizardCompleted` tinyint(1) NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0,
  `isDeleted` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_SurfaceLink` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceId` int NOT NULL DEFAULT 0,
  `linkedSurfaceId` int NOT NULL DEFAULT 0,
  `filterField` int NOT NULL DEFAULT 0,
  `filterValue` longtext NOT NULL DEFAULT ''
);

CREATE TABLE `pal_SurfaceLookupCategory` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `lookupCategory` longtext NOT NULL DEFAULT '',
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_SurfaceLookup` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `categoryId` int NOT NULL DEFAULT 0,
  `display` longtext NOT NULL DEFAULT '',
  `sequence` int NOT NULL DEFAULT 0,
  `wantsReason` tinyint(1) NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_SurfaceGridOptions` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceId` int NOT NULL DEFAULT 0,
  `surfaceGridEditTypeId` int NOT NULL DEFAULT 0,
  `allowEdit` tinyint(1) NOT NULL DEFAULT 0,
  `allowView` tinyint(1) NOT NULL DEFAULT 0,
  `allowRemove` tinyint(1) NOT NULL DEFAULT 0,
  `allowClone` tinyint(1) NOT NULL DEFAULT 0,
  `allowFilter` tinyint(1) NOT NULL DEFAULT 0,
  `showWizardStatus` tinyint(1) NOT NULL DEFAULT 0,
  `editAccessType` int NOT NULL DEFAULT 0,
  `viewAccessType` int NOT NULL DEFAULT 0,
  `removeAccessType` int NOT NULL DEFAULT 0,
  `cloneAccessType` int NOT NULL DEFAULT 0
);

CREATE TABLE `pal_SurfaceActionType` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `actionType` longtext NOT NULL DEFAULT '',
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_SurfaceAction` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `action` longtext NOT NULL DEFAULT '',
  `actionType` int NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

-- The rows of a surface's query table (qt_<surface name>, kept by the site) matching a condition; none while it has no table.
DELIMITER //
CREATE PROCEDURE `sp_SurfaceQueryRows`(IN queryTable varchar(200), IN condition_ text, IN orderBy varchar(100), IN rowLimit int)
BEGIN
  IF EXISTS (SELECT 1 FROM information_schema.tables WHERE table_schema = DATABASE() AND table_name = queryTable) THEN
    SET @surfaceSql = CONCAT('SELECT * FROM `', REPLACE(queryTable, '`', ''), '` WHERE isActive = 1 AND ', condition_, ' ORDER BY ', orderBy,
      IF(IFNULL(rowLimit, 0) > 0, CONCAT(' LIMIT ', rowLimit), ''));
    PREPARE surfaceStatement FROM @surfaceSql;
    EXECUTE surfaceStatement;
    DEALLOCATE PREPARE surfaceStatement;
  ELSE
    SELECT 0 AS itemId FROM DUAL WHERE 1 = 0;
  END IF;
END //

-- A parent item's child rows in a child surface, at most RowLimit (0 or none: all).
CREATE PROCEDURE `sp_GetChildSurfaceData`(IN SurfaceID int, IN ParentSurfaceItemId int, IN RowLimit int)
BEGIN
  CALL sp_SurfaceQueryRows((SELECT CONCAT('qt_', `name`) FROM `pal_Surface` WHERE `recId` = SurfaceID), CONCAT('ParentSurfaceItemId = ', IFNULL(ParentSurfaceItemId, 0)), 'itemId', RowLimit);
END //

-- A summary grid: the latest child rows first.
CREATE PROCEDURE `sp_GetChildSurfaceDataSummarized`(IN SurfaceID int, IN ParentSurfaceItemId int, IN RowLimit int)
BEGIN
  CALL sp_SurfaceQueryRows((SELECT CONCAT('qt_', `name`) FROM `pal_Surface` WHERE `recId` = SurfaceID), CONCAT('ParentSurfaceItemId = ', IFNULL(ParentSurfaceItemId, 0)), 'itemId DESC', RowLimit);
END //

-- A user's next item code: the user's initials and the number of items they created plus one ('-1' for no user).
CREATE PROCEDURE `sp_GetNextSurfaceItemCodeByUserId`(IN userId int)
BEGIN
  SELECT IFNULL((SELECT CONCAT(UPPER(LEFT(u.`name`, 1)), UPPER(LEFT(u.`surname`, 1)), LPAD((SELECT COUNT(*) FROM `pal_SurfaceItem` i WHERE i.`createdBy` = u.`recId`) + 1, 4, '0'))
    FROM `pal_User` u WHERE u.`recId` = userId), '-1') AS `code`;
END //

-- PROP-1: the properties and the tenants a picklist offers (the rows of the named surface).
CREATE PROCEDURE `sproc_PROP1_GetProperties`(IN surfaceName varchar(200))
BEGIN
  CALL sp_SurfaceQueryRows(CONCAT('qt_', surfaceName), '1 = 1', 'itemId', 0);
END //

CREATE PROCEDURE `sproc_PROP1_GetTenants`(IN surfaceName varchar(200))
BEGIN
  CALL sp_SurfaceQueryRows(CONCAT('qt_', surfaceName), '1 = 1', 'itemId', 0);
END //

-- STUD-1: a profile's devices and mentorships (the rows of those surfaces under the profile; option 1 mentor, 2 mentee, both kept there).
CREATE PROCEDURE `sp_STUD1_GetDeviceManagerChildData`(IN itemId int)
BEGIN
  CALL sp_SurfaceQueryRows((SELECT CONCAT('qt_', `name`) FROM `pal_Surface` WHERE `name` LIKE '%DeviceManagement' ORDER BY `recId` LIMIT 1), CONCAT('ParentSurfaceItemId = ', IFNULL(itemId, 0)), 'itemId', 0);
END //

CREATE PROCEDURE `sp_STUD1_GetMentorshipChildSurfaceData`(IN ProfilesItemId int, IN `option` varchar(10))
BEGIN
  CALL sp_SurfaceQueryRows((SELECT CONCAT('qt_', `name`) FROM `pal_Surface` WHERE `name` LIKE 'Mentorship%' ORDER BY `recId` LIMIT 1), CONCAT('ParentSurfaceItemId = ', IFNULL(ProfilesItemId, 0)), 'itemId', 0);
END //

-- STUD-1: an item's share (per cent) of the monthly income over the live items of its surface.
CREATE PROCEDURE `sp_STUD1_CalculatePortionOfTotalMonthlyIncome`(IN surfaceId int, IN surfaceItemId int)
BEGIN
  SELECT IFNULL(100 * SUM(CASE WHEN d.`surfaceItemId` = surfaceItemId THEN d.`surfaceFieldValueDecimal` ELSE 0 END) / NULLIF(SUM(d.`surfaceFieldValueDecimal`), 0), 0) AS `portion`
  FROM `pal_SurfaceFieldData` d JOIN `pal_SurfaceItem` i ON i.`recId` = d.`surfaceItemId` AND i.`isDeleted` = 0
  JOIN `pal_SurfaceField` f ON f.`recId` = d.`surfaceFieldID` AND f.`surfaceFieldDisplay` LIKE 'Monthly Income%'
  WHERE d.`surfaceId` = surfaceId;
END //
DELIMITER ;

-- == calendar ==

CREATE TABLE `pal_Calendar` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `name` longtext NOT NULL DEFAULT '',
  `description` longtext NOT NULL DEFAULT '',
  `interval` int NOT NULL DEFAULT 0,
  `firstDayOfWeek` longtext NOT NULL DEFAULT '',
  `defaultView` longtext NOT NULL DEFAULT '',
  `isDoubleBook` tinyint(1) NOT NULL DEFAULT 0,
  `isAccessRestricted` tinyint(1) NOT NULL DEFAULT 0,
  `billingModule` int NOT NULL DEFAULT 0,
  `sequence` int NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0,
  `userIdSaved` int NOT NULL DEFAULT 0,
  `dateSaved` datetime NOT NULL DEFAULT '1900-01-01',
  `userIdUpdated` int NOT NULL DEFAULT 0,
  `dateUpdated` datetime NOT NULL DEFAULT '1900-01-01'
);

CREATE TABLE `pal_CalendarEvent` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `calendarId` int NOT NULL DEFAULT 0,
  `calendarEventTypeId` int NOT NULL DEFAULT 0,
  `calendarRoomId` int NOT NULL DEFAULT 0,
  `calendarRoomOther` longtext NOT NULL DEFAULT '',
  `customerId` int NOT NULL DEFAULT 0,
  `start` datetime NOT NULL DEFAULT '1900-01-01',
  `end` datetime NOT NULL DEFAULT '1900-01-01',
  `subject` longtext NOT NULL DEFAULT '',
  `recurrenceRule` longtext NOT NULL DEFAULT '',
  `recurrenceParentId` int NOT NULL DEFAULT 0,
  `users` longtext NOT NULL DEFAULT '',
  `statusId` int NOT NULL DEFAULT 0,
  `isBilled` tinyint(1) NOT NULL DEFAULT 0,
  `isEmailReminder` tinyint(1) NOT NULL DEFAULT 0,
  `emailReminderMin` int NOT NULL DEFAULT 0,
  `isNewContact` tinyint(1) NOT NULL DEFAULT 0,
  `newContactName` longtext NOT NULL DEFAULT '',
  `newContactSurname` longtext NOT NULL DEFAULT '',
  `newContactTel` longtext NOT NULL DEFAULT '',
  `newContactEmail` longtext NOT NULL DEFAULT '',
  `userIdSaved` int NOT NULL DEFAULT 0,
  `dateSaved` datetime NOT NULL DEFAULT '1900-01-01',
  `userIdUpdated` int NOT NULL DEFAULT 0,
  `dateUpdated` datetime NOT NULL DEFAULT '1900-01-01'
);

CREATE TABLE `pal_CalendarEventType` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `calendarId` int NOT NULL DEFAULT 0,
  `name` longtext NOT NULL DEFAULT '',
  `colour` longtext NOT NULL DEFAULT '',
  `interval` int NOT NULL DEFAULT 0,
  `sequence` int NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_CalendarStatus` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `calendarId` int NOT NULL DEFAULT 0,
  `status` longtext NOT NULL DEFAULT '',
  `icon` longtext NOT NULL DEFAULT '',
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_CalendarRoom` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `calendarId` int NOT NULL DEFAULT 0,
  `name` longtext NOT NULL DEFAULT '',
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_CalendarUser` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `calendarId` int NOT NULL DEFAULT 0,
  `userId` int NOT NULL DEFAULT 0,
  `isViewOnly` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_CalendarEventModule` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `calendarId` int NOT NULL DEFAULT 0,
  `moduleId` int NOT NULL DEFAULT 0,
  `entityId` int NOT NULL DEFAULT 0,
  `entityNameField` int NOT NULL DEFAULT 0,
  `entitySurnameField` int NOT NULL DEFAULT 0,
  `entityEmailField` int NOT NULL DEFAULT 0,
  `entityMobileField` int NOT NULL DEFAULT 0
);

-- The calendars a user may see: those not restricted, and the restricted ones listing the user in pal_CalendarUser.
DELIMITER //
CREATE PROCEDURE `sp_CalendarAccess`(IN `userId` int)
BEGIN
  SELECT c.* FROM `pal_Calendar` c
  WHERE c.`isAccessRestricted` = 0
     OR EXISTS (SELECT 1 FROM `pal_CalendarUser` u WHERE u.`calendarId` = c.`recId` AND u.`userId` = `userId`)
  ORDER BY c.`sequence`, c.`name`;
END //
DELIMITER ;

-- == tasks ==

CREATE TABLE `pal_Task` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `taskNumber` longtext NOT NULL DEFAULT '',
  `name` longtext NOT NULL DEFAULT '',
  `description` longtext NOT NULL DEFAULT '',
  `customerCode` longtext NOT NULL DEFAULT '',
  `projectCode` longtext NOT NULL DEFAULT '',
  `taskCategoryId` int NOT NULL DEFAULT 0,
  `taskTypeId` int NOT NULL DEFAULT 0,
  `taskStatusId` int NOT NULL DEFAULT 0,
  `taskPriorityId` int NOT NULL DEFAULT 0,
  `assigneeUserId` int NOT NULL DEFAULT 0,
  `initiatorUserId` int NOT NULL DEFAULT 0,
  `canvasId` int NOT NULL DEFAULT 0,
  `taskSnapshotId` int NOT NULL DEFAULT 0,
  `taskSnapshotPosX` int NOT NULL DEFAULT 0,
  `taskSnapshotPosY` int NOT NULL DEFAULT 0,
  `createdDate` datetime NOT NULL DEFAULT '1900-01-01',
  `dueDate` datetime NOT NULL DEFAULT '1900-01-01',
  `updatedDate` datetime NOT NULL DEFAULT '1900-01-01'
);

CREATE TABLE `pal_TaskHistory` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `taskId` int NOT NULL DEFAULT 0,
  `userId` int NOT NULL DEFAULT 0,
  `changeDate` datetime NOT NULL DEFAULT '1900-01-01',
  `changeNum` int NOT NULL DEFAULT 0,
  `changeType` longtext NOT NULL DEFAULT '',
  `taskNumber` longtext NOT NULL DEFAULT '',
  `name` longtext NOT NULL DEFAULT '',
  `description` longtext NOT NULL DEFAULT '',
  `customerCode` longtext NOT NULL DEFAULT '',
  `projectCode` longtext NOT NULL DEFAULT '',
  `taskCategoryId` int NOT NULL DEFAULT 0,
  `taskTypeId` int NOT NULL DEFAULT 0,
  `taskStatusId` int NOT NULL DEFAULT 0,
  `taskPriorityId` int NOT NULL DEFAULT 0,
  `assigneeUserId` int NOT NULL DEFAULT 0,
  `initiatorUserId` int NOT NULL DEFAULT 0,
  `canvasId` int NOT NULL DEFAULT 0,
  `taskSnapshotId` int NOT NULL DEFAULT 0,
  `taskSnapshotPosX` int NOT NULL DEFAULT 0,
  `taskSnapshotPosY` int NOT NULL DEFAULT 0,
  `createdDate` datetime NOT NULL DEFAULT '1900-01-01',
  `dueDate` datetime NOT NULL DEFAULT '1900-01-01',
  `updatedDate` datetime NOT NULL DEFAULT '1900-01-01'
);

CREATE TABLE `pal_TaskSnapshot` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `canvasId` int NOT NULL DEFAULT 0,
  `customerCode` longtext NOT NULL DEFAULT '',
  `sourcePath` longtext NOT NULL DEFAULT '',
  `fileName` longtext NOT NULL DEFAULT '',
  `version` int NOT NULL DEFAULT 0,
  `createdByUserId` int NOT NULL DEFAULT 0,
  `dateCreated` datetime NOT NULL DEFAULT '1900-01-01',
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_TaskCategory` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `taskCategory` longtext NOT NULL DEFAULT '',
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_TaskType` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `taskType` longtext NOT NULL DEFAULT '',
  `taskCategoryId` int NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_TaskStatus` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `taskStatus` longtext NOT NULL DEFAULT '',
  `sequence` int NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_TaskPriority` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `taskPriority` longtext NOT NULL DEFAULT '',
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_TaskNumber` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `prefix` longtext NOT NULL DEFAULT '',
  `custCode` longtext NOT NULL DEFAULT '',
  `projCode` longtext NOT NULL DEFAULT '',
  `lastNumberUsed` int NOT NULL DEFAULT 0
);

CREATE TABLE `pal_Project` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `name` longtext NOT NULL DEFAULT '',
  `projectCode` longtext NOT NULL DEFAULT '',
  `customerCode` longtext NOT NULL DEFAULT '',
  `categoryId` int NOT NULL DEFAULT 0,
  `dateCreated` datetime NOT NULL DEFAULT '1900-01-01',
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_ProjectNumber` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `prefix` longtext NOT NULL DEFAULT '',
  `custCode` longtext NOT NULL DEFAULT '',
  `lastNumberUsed` int NOT NULL DEFAULT 0
);

-- == medical ==

CREATE TABLE `pal_MedicalProcedure` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `code` longtext NOT NULL DEFAULT '',
  `description` longtext NOT NULL DEFAULT '',
  `procedureAbbreviation` longtext NOT NULL DEFAULT '',
  `codeType` int NOT NULL DEFAULT 0,
  `nonSurgical` tinyint(1) NOT NULL DEFAULT 0,
  `modifier` decimal(18,4) NOT NULL DEFAULT 0,
  `additionalDescription` tinyint(1) NOT NULL DEFAULT 0,
  `additionalDescriptionOptions` longtext NOT NULL DEFAULT '',
  `consumableCode` longtext NOT NULL DEFAULT '',
  `nappi` longtext NOT NULL DEFAULT '',
  `nappiSuffix` longtext NOT NULL DEFAULT '',
  `icd1` longtext NOT NULL DEFAULT '',
  `macroProcedures` longtext NOT NULL DEFAULT '',
  `useMacroRate` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_TariffPlan` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `code` longtext NOT NULL DEFAULT '',
  `liableIndicator` int NOT NULL DEFAULT 0,
  `claimActivated` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_TariffRate` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `planCode` longtext NOT NULL DEFAULT '',
  `procedureCode` longtext NOT NULL DEFAULT '',
  `rate` decimal(18,4) NOT NULL DEFAULT 0,
  `iHRate` decimal(18,4) NOT NULL DEFAULT 0,
  `oHRate` decimal(18,4) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_PlaceOfService` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `indicator` longtext NOT NULL DEFAULT '',
  `rateType` longtext NOT NULL DEFAULT '',
  `description` longtext NOT NULL DEFAULT ''
);

CREATE TABLE `pal_MedicalPractice` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `isAstPaymentExVat` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_MedicalDoctor` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `title` longtext NOT NULL DEFAULT '',
  `initials` longtext NOT NULL DEFAULT '',
  `surname` longtext NOT NULL DEFAULT '',
  `practiceId` int NOT NULL DEFAULT 0,
  `registrationNo` longtext NOT NULL DEFAULT '',
  `assistantType` int NOT NULL DEFAULT 0
);

CREATE TABLE `pal_MedicalScheme` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `code` longtext NOT NULL DEFAULT '',
  `name` longtext NOT NULL DEFAULT '',
  `email` longtext NOT NULL DEFAULT ''
);

CREATE TABLE `pal_MedicalICD10` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `icdCode` longtext NOT NULL DEFAULT '',
  `icdDescription` longtext NOT NULL DEFAULT '',
  `isExternal` tinyint(1) NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_MedicalDiagnosisCategory` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `category` longtext NOT NULL DEFAULT '',
  `sequence` int NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_MedicalDiagnosis` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `diagnosis` longtext NOT NULL DEFAULT '',
  `categoryId` int NOT NULL DEFAULT 0,
  `primaryICD10Id` int NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_MedicalPatientDiagnosis` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceItemId` int NOT NULL DEFAULT 0,
  `diagnosisId` int NOT NULL DEFAULT 0,
  `primaryIcd` longtext NOT NULL DEFAULT '',
  `secondaryIcd` longtext NOT NULL DEFAULT '',
  `userIdSaved` int NOT NULL DEFAULT 0,
  `dateSaved` datetime NOT NULL DEFAULT '1900-01-01'
);

CREATE TABLE `pal_MedicalCondition` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `condition` longtext NOT NULL DEFAULT '',
  `conditionType` int NOT NULL DEFAULT 0,
  `patientType` int NOT NULL DEFAULT 0,
  `sequence` int NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_MedicalPatientHistory` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceItemId` int NOT NULL DEFAULT 0,
  `specifiedConditions` longtext NOT NULL DEFAULT '',
  `seriousConditions` longtext NOT NULL DEFAULT '',
  `familyConditions` longtext NOT NULL DEFAULT '',
  `familyTreated` longtext NOT NULL DEFAULT '',
  `hereditaryConditions` longtext NOT NULL DEFAULT '',
  `pastCurrentConditions` longtext NOT NULL DEFAULT '',
  `socialConditions` longtext NOT NULL DEFAULT ''
);

CREATE TABLE `pal_MedicalSymptom` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `symptom` longtext NOT NULL DEFAULT '',
  `patientType` int NOT NULL DEFAULT 0,
  `sequence` int NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_MedicalTraumaticEvent` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `traumaticEvent` longtext NOT NULL DEFAULT '',
  `patientType` int NOT NULL DEFAULT 0,
  `sequence` int NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_MedicalPatientSymptom` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceItemId` int NOT NULL DEFAULT 0,
  `symptoms` longtext NOT NULL DEFAULT '',
  `drugsTaken` longtext NOT NULL DEFAULT '',
  `traumaticEvents` longtext NOT NULL DEFAULT ''
);

CREATE TABLE `pal_MedicalPracticeExtra` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `practiceExtra` longtext NOT NULL DEFAULT ''
);

CREATE TABLE `pal_MedicalPatientPracticeExtra` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceItemId` int NOT NULL DEFAULT 0,
  `practiceExtraId` int NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_MedicalPatientProcedureBooking` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceItemId` int NOT NULL DEFAULT 0,
  `macroProcedureId` int NOT NULL DEFAULT 0,
  `procedureId` int NOT NULL DEFAULT 0,
  `procedureQty` int NOT NULL DEFAULT 0,
  `userIdSaved` int NOT NULL DEFAULT 0,
  `dateSaved` datetime NOT NULL DEFAULT '1900-01-01'
);

CREATE TABLE `pal_MedicalPatientVisitLog` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceItemId` int NOT NULL DEFAULT 0,
  `signInDate` datetime NOT NULL DEFAULT '1900-01-01',
  `signOutDate` datetime NOT NULL DEFAULT '1900-01-01'
);

-- == accounts ==

CREATE TABLE `pal_Account` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceItemId` int NOT NULL DEFAULT 0,
  `invoiceNo` int NOT NULL DEFAULT 0,
  `receiptNo` int NOT NULL DEFAULT 0,
  `sequence` int NOT NULL DEFAULT 0,
  `procedureType` longtext NOT NULL DEFAULT '',
  `procedureCode` longtext NOT NULL DEFAULT '',
  `procedureDescription` longtext NOT NULL DEFAULT '',
  `procedureNAPPI` longtext NOT NULL DEFAULT '',
  `consumableCode` longtext NOT NULL DEFAULT '',
  `modifier1` longtext NOT NULL DEFAULT '',
  `modifier2` longtext NOT NULL DEFAULT '',
  `modifier3` longtext NOT NULL DEFAULT '',
  `modifier4` longtext NOT NULL DEFAULT '',
  `qty` decimal(18,4) NOT NULL DEFAULT 0,
  `unitFee` decimal(18,4) NOT NULL DEFAULT 0,
  `amount` decimal(18,4) NOT NULL DEFAULT 0,
  `vatRate` decimal(18,4) NOT NULL DEFAULT 0,
  `liableMed` decimal(18,4) NOT NULL DEFAULT 0,
  `liablePat` decimal(18,4) NOT NULL DEFAULT 0,
  `allocated` decimal(18,4) NOT NULL DEFAULT 0,
  `allocatedReference` longtext NOT NULL DEFAULT '',
  `allocatedAssist` decimal(18,4) NOT NULL DEFAULT 0,
  `allocatedAssistReference` longtext NOT NULL DEFAULT '',
  `runningBal` decimal(18,4) NOT NULL DEFAULT 0,
  `planCode` longtext NOT NULL DEFAULT '',
  `icd1` longtext NOT NULL DEFAULT '',
  `icd2` longtext NOT NULL DEFAULT '',
  `externalCause` longtext NOT NULL DEFAULT '',
  `placeOfService` int NOT NULL DEFAULT 0,
  `practiceNo` int NOT NULL DEFAULT 0,
  `doctorNo` int NOT NULL DEFAULT 0,
  `doctor` longtext NOT NULL DEFAULT '',
  `authorisationNo` longtext NOT NULL DEFAULT '',
  `referringDoctor` longtext NOT NULL DEFAULT '',
  `referringDocNo` longtext NOT NULL DEFAULT '',
  `serviceType` longtext NOT NULL DEFAULT '',
  `category` int NOT NULL DEFAULT 0,
  `inHospital` tinyint(1) NOT NULL DEFAULT 0,
  `isVisible` tinyint(1) NOT NULL DEFAULT 0,
  `claimSend` tinyint(1) NOT NULL DEFAULT 0,
  `claimSent` tinyint(1) NOT NULL DEFAULT 0,
  `dateOfService` datetime NOT NULL DEFAULT '1900-01-01',
  `dateOfCapture` datetime NOT NULL DEFAULT '1900-01-01',
  `dateOfTransaction` datetime NOT NULL DEFAULT '1900-01-01',
  `userId` int NOT NULL DEFAULT 0,
  `title` longtext NOT NULL DEFAULT '',
  `initials` longtext NOT NULL DEFAULT '',
  `name` longtext NOT NULL DEFAULT '',
  `surname` longtext NOT NULL DEFAULT '',
  `idNumber` longtext NOT NULL DEFAULT '',
  `gender` longtext NOT NULL DEFAULT '',
  `birthDate` datetime NOT NULL DEFAULT '1900-01-01',
  `postalAddress` longtext NOT NULL DEFAULT '',
  `email` longtext NOT NULL DEFAULT '',
  `patientNumber` longtext NOT NULL DEFAULT '',
  `patientCode` longtext NOT NULL DEFAULT '',
  `patientTitle` longtext NOT NULL DEFAULT '',
  `patientInitials` longtext NOT NULL DEFAULT '',
  `patientName` longtext NOT NULL DEFAULT '',
  `patientSurname` longtext NOT NULL DEFAULT '',
  `medAidNumber` longtext NOT NULL DEFAULT '',
  `medCode` longtext NOT NULL DEFAULT '',
  `medAidName` longtext NOT NULL DEFAULT '',
  `isIOD` tinyint(1) NOT NULL DEFAULT 0,
  `iodEmployerName` longtext NOT NULL DEFAULT '',
  `iodEmployerRegNo` longtext NOT NULL DEFAULT '',
  `iodEmployeeNo` longtext NOT NULL DEFAULT '',
  `iodRefNo` longtext NOT NULL DEFAULT '',
  `iodDate` datetime NOT NULL DEFAULT '1900-01-01'
);

CREATE TABLE `pal_MSClaimResponse` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `claimRefNo` longtext NOT NULL DEFAULT '',
  `respondingParty` longtext NOT NULL DEFAULT '',
  `msDeliveryTypeInd` longtext NOT NULL DEFAULT '',
  `claimLogId` int NOT NULL DEFAULT 0,
  `resultCode` longtext NOT NULL DEFAULT '',
  `resultDescription` longtext NOT NULL DEFAULT '',
  `reversalAllowed` tinyint(1) NOT NULL DEFAULT 0,
  `dateReceived` datetime NOT NULL DEFAULT '1900-01-01'
);

CREATE TABLE `pal_MSClaimLog` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceItemId` int NOT NULL DEFAULT 0,
  `invoiceNo` int NOT NULL DEFAULT 0,
  `claimType` longtext NOT NULL DEFAULT '',
  `request` longtext NOT NULL DEFAULT '',
  `dateSent` datetime NOT NULL DEFAULT '1900-01-01'
);

CREATE TABLE `pal_MSClaimResponseDetail` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `responseId` int NOT NULL DEFAULT 0,
  `accountId` int NOT NULL DEFAULT 0,
  `procedureCode` longtext NOT NULL DEFAULT '',
  `treatmentClaimedAmount` decimal(18,4) NOT NULL DEFAULT 0,
  `authAmountToProvider` decimal(18,4) NOT NULL DEFAULT 0,
  `patientLiableAmount` decimal(18,4) NOT NULL DEFAULT 0,
  `message` longtext NOT NULL DEFAULT ''
);

CREATE TABLE `pal_MSClaimResponseError` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `responseId` int NOT NULL DEFAULT 0,
  `errorCode` longtext NOT NULL DEFAULT '',
  `errorDescription` longtext NOT NULL DEFAULT ''
);

-- The claimable invoices of a patient: visible billings of a claim-activated plan not yet sent, one row per invoice.
CREATE VIEW `pal_vAccountsClaimable` AS
SELECT MIN(a.`recId`) AS `recId`, a.`surfaceItemId`, a.`invoiceNo`, MIN(a.`dateOfService`) AS `dateOfService`, '' AS `procedureCode`, SUM(a.`amount`) AS `amount`, '' AS `claimResponse`
FROM `pal_Account` a WHERE a.`procedureType` = 'TI' AND a.`isVisible` = 1 AND a.`claimSend` = 1 AND a.`claimSent` = 0 AND a.`invoiceNo` > 0
GROUP BY a.`surfaceItemId`, a.`invoiceNo`;

-- Patients whose membership a medical aid has confirmed by answering one of their claims.
CREATE VIEW `pal_vAccountsVerifiedMSV` AS
SELECT DISTINCT l.`surfaceItemId` FROM `pal_MSClaimLog` l JOIN `pal_MSClaimResponse` r ON r.`claimLogId` = l.`recId` WHERE r.`respondingParty` = '02';

-- Each claim or reversal of a patient with its latest answer ("Queued" until there is one).
CREATE VIEW `pal_vAccountClaimHistory` AS
SELECT l.`surfaceItemId`, l.`recId` AS `claimLogId`, l.`invoiceNo`, l.`claimType`, l.`dateSent`,
  IFNULL((SELECT MIN(a.`dateOfService`) FROM `pal_Account` a WHERE a.`invoiceNo` = l.`invoiceNo` AND a.`procedureType` = 'TI'), '1900-01-01') AS `dateOfService`,
  IFNULL((SELECT MIN(a.`icd1`) FROM `pal_Account` a WHERE a.`invoiceNo` = l.`invoiceNo` AND a.`procedureType` = 'TI'), '') AS `icd1`,
  IFNULL(r.`resultDescription`, 'Queued') AS `claimResponse`, IFNULL(r.`resultCode`, '') AS `claimResultCode`,
  IFNULL(r.`respondingParty`, '') AS `claimResponseParty`, IFNULL(r.`reversalAllowed`, 0) AS `reversalAllowed`
FROM `pal_MSClaimLog` l LEFT JOIN `pal_MSClaimResponse` r ON r.`recId` = (SELECT MAX(x.`recId`) FROM `pal_MSClaimResponse` x WHERE x.`claimLogId` = l.`recId`);

CREATE VIEW `pal_vAccountClaimHistoryLog` AS
SELECT l.`recId` AS `claimLogId`, l.`invoiceNo`, l.`surfaceItemId`, l.`claimType`, l.`dateSent` FROM `pal_MSClaimLog` l;

CREATE VIEW `pal_vAccountClaimResponseHeader` AS
SELECT r.`recId`, r.`claimLogId`, r.`recId` AS `responseId`, r.`respondingParty`, r.`resultCode`, r.`resultDescription`, r.`dateReceived` FROM `pal_MSClaimResponse` r;

CREATE VIEW `pal_vAccountClaimResponseDetail` AS
SELECT d.`recId`, d.`responseId`, d.`procedureCode`, d.`treatmentClaimedAmount`, d.`authAmountToProvider`, d.`patientLiableAmount`, d.`message` FROM `pal_MSClaimResponseDetail` d;

-- The errors of a response, keyed (recId) by the response.
CREATE VIEW `pal_vAccountClaimResponseErrors` AS
SELECT e.`responseId` AS `recId`, e.`errorCode`, e.`errorDescription` FROM `pal_MSClaimResponseError` e;

-- The lines of an invoice with the latest answer to each.
DELIMITER //
CREATE PROCEDURE `sp_GetClaimResultDetails`(IN invoiceNo int)
BEGIN
  SELECT a.`recId`, a.`surfaceItemId`, a.`invoiceNo`, a.`dateOfService`, a.`procedureCode`, a.`amount`,
    IFNULL((SELECT d.`message` FROM `pal_MSClaimResponseDetail` d WHERE d.`accountId` = a.`recId` ORDER BY d.`recId` DESC LIMIT 1), '') AS `claimResponse`
  FROM `pal_Account` a WHERE a.`invoiceNo` = invoiceNo AND a.`procedureType` = 'TI' AND a.`isVisible` = 1 ORDER BY a.`sequence`;
END //
DELIMITER ;


-- == sales ==

CREATE TABLE `pal_Sales` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceItemId` int NOT NULL DEFAULT 0,
  `itemType` longtext NOT NULL DEFAULT '',
  `invoiceNo` int NOT NULL DEFAULT 0,
  `receiptNo` int NOT NULL DEFAULT 0,
  `sequence` int NOT NULL DEFAULT 0,
  `itemCode` longtext NOT NULL DEFAULT '',
  `itemDescription` longtext NOT NULL DEFAULT '',
  `reference` longtext NOT NULL DEFAULT '',
  `qty` decimal(18,4) NOT NULL DEFAULT 0,
  `unitFee` decimal(18,4) NOT NULL DEFAULT 0,
  `amount` decimal(18,4) NOT NULL DEFAULT 0,
  `vatRate` decimal(18,4) NOT NULL DEFAULT 0,
  `allocated` decimal(18,4) NOT NULL DEFAULT 0,
  `allocatedReference` longtext NOT NULL DEFAULT '',
  `runningBal` decimal(18,4) NOT NULL DEFAULT 0,
  `dateOfService` datetime NOT NULL DEFAULT '1900-01-01',
  `dateOfCapture` datetime NOT NULL DEFAULT '1900-01-01',
  `isVisible` tinyint(1) NOT NULL DEFAULT 0,
  `isDraft` tinyint(1) NOT NULL DEFAULT 0,
  `statusId` int NOT NULL DEFAULT 0,
  `email` longtext NOT NULL DEFAULT '',
  `emailCC` longtext NOT NULL DEFAULT '',
  `emailSent` tinyint(1) NOT NULL DEFAULT 0,
  `updateUserId` int NOT NULL DEFAULT 0,
  `updateDate` datetime NOT NULL DEFAULT '1900-01-01'
);

CREATE TABLE `pal_SalesItem` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `code` longtext NOT NULL DEFAULT '',
  `description` longtext NOT NULL DEFAULT '',
  `comments` longtext NOT NULL DEFAULT '',
  `price` decimal(18,4) NOT NULL DEFAULT 0,
  `isDeleted` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_SalesExtraNote` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `type` int NOT NULL DEFAULT 0,
  `number` int NOT NULL DEFAULT 0,
  `note` longtext NOT NULL DEFAULT '',
  `dateSaved` datetime NOT NULL DEFAULT '1900-01-01'
);

-- == campaigns ==

CREATE TABLE `pal_Campaign` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `campaignTitle` longtext NOT NULL DEFAULT '',
  `campaignType` int NOT NULL DEFAULT 0,
  `messageType` int NOT NULL DEFAULT 0,
  `campaignBody` longtext NOT NULL DEFAULT '',
  `interval` int NOT NULL DEFAULT 0,
  `nextSend` datetime NOT NULL DEFAULT '1900-01-01',
  `lastSent` datetime NOT NULL DEFAULT '1900-01-01',
  `isRecurring` tinyint(1) NOT NULL DEFAULT 0,
  `isActive` tinyint(1) NOT NULL DEFAULT 0,
  `isDraft` tinyint(1) NOT NULL DEFAULT 0,
  `contactSourceSurface` int NOT NULL DEFAULT 0,
  `contactNumberField` longtext NOT NULL DEFAULT '',
  `contactNameField` longtext NOT NULL DEFAULT '',
  `filterField` longtext NOT NULL DEFAULT '',
  `filterValue` longtext NOT NULL DEFAULT '',
  `createdBy` int NOT NULL DEFAULT 0,
  `dateSaved` datetime NOT NULL DEFAULT '1900-01-01',
  `dateUpdated` datetime NOT NULL DEFAULT '1900-01-01'
);

CREATE TABLE `pal_CampaignType` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `campaignType` longtext NOT NULL DEFAULT '',
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_CampaignInterval` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `interval` longtext NOT NULL DEFAULT '',
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_CampaignRecipient` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `campaignId` int NOT NULL DEFAULT 0,
  `recipientName` longtext NOT NULL DEFAULT '',
  `recipientNumber` longtext NOT NULL DEFAULT '',
  `isIncluded` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_SMSCredit` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `customerCode` longtext NOT NULL DEFAULT '',
  `currentBalance` int NOT NULL DEFAULT 0,
  `allocatedBalance` int NOT NULL DEFAULT 0,
  `availableBalance` int NOT NULL DEFAULT 0
);

-- == reports ==

CREATE TABLE `pal_Report` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `name` longtext NOT NULL DEFAULT '',
  `enableAggregation` tinyint(1) NOT NULL DEFAULT 0,
  `createdBy` int NOT NULL DEFAULT 0
);

CREATE TABLE `pal_ReportField` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `reportId` int NOT NULL DEFAULT 0,
  `reportFieldName` longtext NOT NULL DEFAULT '',
  `reportFieldTypeId` int NOT NULL DEFAULT 0,
  `surfaceId` int NOT NULL DEFAULT 0,
  `parentSurfaceId` int NOT NULL DEFAULT 0,
  `surfaceFieldId` int NOT NULL DEFAULT 0,
  `isGrouped` tinyint(1) NOT NULL DEFAULT 0,
  `aggregationType` int NOT NULL DEFAULT 0,
  `sequence` int NOT NULL DEFAULT 0
);

-- STUD-1: the document checklist, a row per live item of the newest active surface named '...DocumentChecklist' (from
-- its query table): Status (the report works it out), the fields whose display ends in Name and Surname, then a column
-- per other field, named by its display, holding the value as shown ("Yes", "N/A", "No" or a flag).
DELIMITER //
CREATE PROCEDURE `sp_STUD1_GetReportDataDocumentChecklist`()
BEGIN
  DECLARE checklistId int;
  DECLARE checklistTable varchar(200);
  SELECT `recId`, CONCAT('qt_', REPLACE(`name`, '`', '')) INTO checklistId, checklistTable FROM `pal_Surface`
    WHERE `name` LIKE '%DocumentChecklist' AND `isActive` = 1 ORDER BY `recId` DESC LIMIT 1;
  SET @checklistColumns = (SELECT GROUP_CONCAT(CONCAT('`', c.`COLUMN_NAME`, '` AS `', REPLACE(f.`surfaceFieldDisplay`, '`', ''), '`')
      ORDER BY CASE WHEN f.`surfaceFieldDisplay` LIKE '%Surname' THEN 1 WHEN f.`surfaceFieldDisplay` LIKE '%Name' THEN 0 ELSE 2 END, f.`sequence` SEPARATOR ', ')
    FROM `pal_SurfaceField` f JOIN information_schema.COLUMNS c ON c.`TABLE_SCHEMA` = DATABASE() AND c.`TABLE_NAME` = checklistTable AND c.`COLUMN_NAME` = f.`surfaceFieldName`
    WHERE f.`surfaceId` = checklistId AND f.`isActive` = 1 AND f.`surfaceFieldName` <> 'ParentSurfaceItemId');
  IF @checklistColumns IS NULL THEN
    SELECT '' AS `Status` FROM DUAL WHERE 1 = 0;
  ELSE
    SET @checklistSql = CONCAT('SELECT '''' AS `Status`, ', @checklistColumns, ' FROM `', checklistTable, '` WHERE `isActive` = 1 ORDER BY `itemId`');
    PREPARE checklistStatement FROM @checklistSql;
    EXECUTE checklistStatement;
    DEALLOCATE PREPARE checklistStatement;
  END IF;
END //
DELIMITER ;

-- == job cards ==

-- The job cards of a customer (and project, when one is given) with the names the grid shows and filters on.
DELIMITER //
CREATE PROCEDURE `sp_Tasks`(IN `CustomerCode` VARCHAR(100), IN `ProjectCode` VARCHAR(100))
BEGIN
    SELECT t.`recId`, t.`taskNumber`, t.`name`, t.`createdDate`, t.`dueDate`,
        IFNULL(p.`name`, '') AS `Project`, IFNULL(ty.`taskType`, '') AS `Type`, IFNULL(s.`taskStatus`, '') AS `Status`,
        IFNULL(pr.`taskPriority`, '') AS `Priority`, IFNULL(a.`name`, '') AS `Assignee`, IFNULL(i.`name`, '') AS `Initiator`
    FROM `pal_Task` t
    LEFT JOIN `pal_Project` p ON p.`projectCode` = t.`projectCode` AND p.`customerCode` = t.`customerCode`
    LEFT JOIN `pal_TaskType` ty ON ty.`recId` = t.`taskTypeId`
    LEFT JOIN `pal_TaskStatus` s ON s.`recId` = t.`taskStatusId`
    LEFT JOIN `pal_TaskPriority` pr ON pr.`recId` = t.`taskPriorityId`
    LEFT JOIN `pal_User` a ON a.`recId` = t.`assigneeUserId`
    LEFT JOIN `pal_User` i ON i.`recId` = t.`initiatorUserId`
    WHERE t.`customerCode` = `CustomerCode` AND (IFNULL(`ProjectCode`, '') IN ('', '0') OR t.`projectCode` = `ProjectCode`)
    ORDER BY t.`recId` DESC;
END //

-- A job card's history, newest change first, with the names of who changed it and of its status and assignee then.
CREATE PROCEDURE `sp_TaskActivityLog`(IN `taskId` INT)
BEGIN
    SELECT h.`recId`, h.`changeNum`, h.`changeType`, h.`changeDate`, h.`name`, h.`dueDate`,
        IFNULL(u.`name`, '') AS `User`, IFNULL(s.`taskStatus`, '') AS `Status`, IFNULL(a.`name`, '') AS `Assignee`
    FROM `pal_TaskHistory` h
    LEFT JOIN `pal_User` u ON u.`recId` = h.`userId`
    LEFT JOIN `pal_TaskStatus` s ON s.`recId` = h.`taskStatusId`
    LEFT JOIN `pal_User` a ON a.`recId` = h.`assigneeUserId`
    WHERE h.`taskId` = `taskId`
    ORDER BY h.`changeNum` DESC, h.`recId` DESC;
END //
DELIMITER ;

-- == custom field controls ==

CREATE TABLE `pal_MedicalPatientSubjective` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceItemId` int NOT NULL DEFAULT 0,
  `subjectiveDate` datetime NOT NULL DEFAULT '1900-01-01',
  `subjective` longtext NOT NULL DEFAULT '',
  `score` int NOT NULL DEFAULT 0,
  `note` longtext NOT NULL DEFAULT ''
);

-- Notes with the names of who wrote and who last edited them.
CREATE VIEW `pal_vNoteDetail` AS
  SELECT n.`recId`, n.`moduleId`, n.`entityId`, n.`typeId`, n.`fieldName`, n.`title`, n.`caption`, n.`isActive`, n.`userIdSaved`, n.`dateSaved`,
    TRIM(CONCAT(IFNULL(s.`name`, ''), ' ', IFNULL(s.`surname`, ''))) AS `userDisplay`, n.`userIdUpdated`, n.`dateUpdated`,
    TRIM(CONCAT(IFNULL(u.`name`, ''), ' ', IFNULL(u.`surname`, ''))) AS `editUserDisplay`
  FROM `pal_Note` n LEFT JOIN `pal_User` s ON s.`recId` = n.`userIdSaved` LEFT JOIN `pal_User` u ON u.`recId` = n.`userIdUpdated`;

DELIMITER //
-- Every practice extra with whether the item has it ("True" when its row for the item is active).
CREATE PROCEDURE `sp_GetPracticeExtrasForSurfaceItemId`(IN `surfaceItemId` int)
BEGIN
    SELECT e.`recId`, e.`practiceExtra`, IF(MAX(p.`isActive`) = 1, 'True', 'False') AS `patientActive`
    FROM `pal_MedicalPracticeExtra` e
    LEFT JOIN `pal_MedicalPatientPracticeExtra` p ON p.`practiceExtraId` = e.`recId` AND p.`surfaceItemId` = `surfaceItemId`
    GROUP BY e.`recId`, e.`practiceExtra`
    ORDER BY e.`practiceExtra`;
END //

-- Adds a gallery image (recId 0) or rewrites it; a primary image is the only primary one of its item's field.
CREATE PROCEDURE `sproc_PROP1_SurfaceGallery_AddNewImage`(IN `recId` int, IN `moduleId` int, IN `entityId` int, IN `folderName` longtext,
    IN `fieldName` longtext, IN `display` longtext, IN `fileName` longtext, IN `sourcePath` longtext, IN `typeId` int, IN `sequence` int,
    IN `isActive` tinyint(1), IN `userIdSaved` int, IN `dateSaved` datetime, IN `userIdUpdated` int, IN `dateUpdated` datetime, IN `isPrimary` int)
BEGIN
    DECLARE id int DEFAULT `recId`;
    IF id = 0 THEN
        INSERT INTO `pal_Attachment` (`moduleId`, `entityId`, `folderName`, `fieldName`, `display`, `fileName`, `sourcePath`, `typeId`, `sequence`,
            `isActive`, `userIdSaved`, `dateSaved`, `userIdUpdated`, `dateUpdated`, `isPrimary`)
        VALUES (`moduleId`, `entityId`, `folderName`, `fieldName`, `display`, `fileName`, `sourcePath`, `typeId`, `sequence`,
            `isActive`, `userIdSaved`, `dateSaved`, `userIdUpdated`, `dateUpdated`, `isPrimary`);
        SET id = LAST_INSERT_ID();
    ELSE
        UPDATE `pal_Attachment` a SET a.`moduleId` = `moduleId`, a.`entityId` = `entityId`, a.`folderName` = `folderName`, a.`fieldName` = `fieldName`,
            a.`display` = `display`, a.`fileName` = `fileName`, a.`sourcePath` = `sourcePath`, a.`typeId` = `typeId`, a.`sequence` = `sequence`,
            a.`isActive` = `isActive`, a.`userIdSaved` = `userIdSaved`, a.`dateSaved` = `dateSaved`, a.`userIdUpdated` = `userIdUpdated`,
            a.`dateUpdated` = `dateUpdated`, a.`isPrimary` = `isPrimary`
        WHERE a.`recId` = id;
    END IF;
    IF `isPrimary` = 1 THEN
        UPDATE `pal_Attachment` a SET a.`isPrimary` = 0
        WHERE a.`moduleId` = `moduleId` AND a.`entityId` = `entityId` AND a.`fieldName` = `fieldName` AND a.`recId` <> id;
    END IF;
    SELECT id AS `recId`;
END //
DELIMITER ;
