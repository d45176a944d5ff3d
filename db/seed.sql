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
