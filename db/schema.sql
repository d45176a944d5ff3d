-- Tables, views and stored procedures of the site (MariaDB, database dbo; run under sql_mode MSSQL).

-- == site and content ==

CREATE TABLE `pal_Setup` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `code` longtext NOT NULL DEFAULT '',
  `securePath` longtext NOT NULL DEFAULT '',
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_User` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `name` longtext NOT NULL DEFAULT '',
  `surname` longtext NOT NULL DEFAULT '',
  `email` longtext NOT NULL DEFAULT '',
  `tel` longtext NOT NULL DEFAULT '',
  `userType` int NOT NULL DEFAULT 0,
  `customerCode` longtext NOT NULL DEFAULT '',
  `isActive` tinyint(1) NOT NULL DEFAULT 0
);

CREATE TABLE `pal_Module` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `module` longtext NOT NULL DEFAULT '',
  `control` longtext NOT NULL DEFAULT '',
  `objectName` longtext NOT NULL DEFAULT '',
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

-- == surface engine ==

CREATE TABLE `pal_SurfaceFieldData` (
  `recId` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceId` int NOT NULL DEFAULT 0,
  `surfaceItemId` int NOT NULL DEFAULT 0,
  `surfaceFieldID` int NOT NULL DEFAULT 0,
  `surfaceFieldValueChar` longtext NOT NULL DEFAULT '',
  `surfaceFieldValueNum` int NOT NULL DEFAULT 0,
  `surfaceFieldValueDecimal` decimal(18,4) NOT NULL DEFAULT 0,
  `surfaceFieldValueDate` datetime NOT NULL DEFAULT '1900-01-01',
  `surfaceFieldValueTime` datetime NOT NULL DEFAULT '1900-01-01',
  `surfaceFieldValueBool` tinyint(1) NOT NULL DEFAULT 0,
  `surfaceFieldLookupID` int NOT NULL DEFAULT 0
);

