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
