-- Tables that the library itself writes (MariaDB / MySQL). Tables of a caller's own entities are the caller's.

CREATE TABLE IF NOT EXISTS `AuditData` (
  `ID` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `Name` VARCHAR(255) NULL,
  `Active` TINYINT(1) NOT NULL DEFAULT 1,
  `CreatedBy` INT NOT NULL DEFAULT 0,
  `CreatedOn` DATETIME NOT NULL,
  `ModifiedBy` INT NOT NULL DEFAULT 0,
  `ModifiedOn` DATETIME NOT NULL,
  `ActionTypeID` INT NOT NULL,
  `AuditUID` VARCHAR(64) NULL,
  `EntityID` INT NOT NULL,
  `EntityType` INT NOT NULL,
  `ParentID` INT NULL,
  KEY `IX_AuditData_AuditUID` (`AuditUID`)
);

CREATE TABLE IF NOT EXISTS `AuditSubData` (
  `AuditDataID` INT NOT NULL,
  `FieldName` VARCHAR(255) NOT NULL,
  `PrevData` LONGTEXT NULL,
  `Data` LONGTEXT NULL,
  KEY `IX_AuditSubData_AuditDataID` (`AuditDataID`)
);

CREATE TABLE IF NOT EXISTS `AuditErrorLog` (
  `ID` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `Name` VARCHAR(255) NULL,
  `Active` TINYINT(1) NOT NULL DEFAULT 1,
  `CreatedBy` INT NOT NULL DEFAULT 0,
  `CreatedOn` DATETIME NOT NULL,
  `ModifiedBy` INT NOT NULL DEFAULT 0,
  `ModifiedOn` DATETIME NOT NULL,
  `Message` LONGTEXT NULL,
  `Data` LONGTEXT NULL,
  `Proceed` TINYINT(1) NOT NULL DEFAULT 0
);
