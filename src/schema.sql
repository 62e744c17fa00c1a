-- Schema of the tables that QuaraNo.NawHelper reads and writes (MariaDB), generated from the *Fields classes in src/Entities.
-- Enums are stored by name, bool as TINYINT(1), uint as INT UNSIGNED. Foreign keys are not declared: the CMS tables live in their own schema file.
-- Strings longer than MariaDB allows for a utf8mb4 VARCHAR (16383) become MEDIUMTEXT.

-- MsgThreadSrvNawFields (MsgThreadSrvNaw.cs)
CREATE TABLE IF NOT EXISTS `msg_thread_srv_naw` (
  `id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `fk_thread_event` INT UNSIGNED NULL,
  `json_details` MEDIUMTEXT NULL,
  `state` VARCHAR(50) NULL,
  KEY `ix_thread_event` (`fk_thread_event`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- MsgThreadSrvNawContactFields (MsgThreadSrvNawContact.cs)
CREATE TABLE IF NOT EXISTS `msg_thread_srv_naw_contact` (
  `id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `fk_thread_event` INT UNSIGNED NULL,
  `contact_type` VARCHAR(7) NULL,
  `msgid` VARCHAR(128) NULL,
  `subject` VARCHAR(100) NULL,
  `address` VARCHAR(254) NULL,
  `state` VARCHAR(7) NULL,
  KEY `ix_thread_event` (`fk_thread_event`),
  KEY `ix_contact_type` (`contact_type`),
  KEY `ix_msg_id` (`msgid`),
  KEY `ix_state` (`state`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- MsgThreadSrvNawFollowupFields (MsgThreadSrvNawFollowup.cs)
CREATE TABLE IF NOT EXISTS `msg_thread_srv_naw_followup` (
  `id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `fk_thread_event` INT UNSIGNED NULL,
  `fk_srv_naw_followup` INT UNSIGNED NULL,
  `state` VARCHAR(50) NULL,
  KEY `ix_thread_event` (`fk_thread_event`),
  KEY `ix_srv_naw_followup` (`fk_srv_naw_followup`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- MsgThreadSrvNawLeadFields (MsgThreadSrvNawLead.cs)
CREATE TABLE IF NOT EXISTS `msg_thread_srv_naw_lead` (
  `id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `fk_thread_event` INT UNSIGNED NULL,
  `fk_srv_naw_lead` INT UNSIGNED NULL,
  `state` VARCHAR(50) NULL,
  KEY `ix_thread_event` (`fk_thread_event`),
  KEY `ix_srv_naw_lead` (`fk_srv_naw_lead`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- MsgThreadSrvNawMergedFields (MsgThreadSrvNawMerged.cs)
CREATE TABLE IF NOT EXISTS `msg_thread_srv_naw_merged` (
  `id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `fk_thread_event` INT UNSIGNED NULL,
  `fk_srv_naw_from` INT UNSIGNED NULL,
  `fk_srv_naw_to` INT UNSIGNED NULL,
  KEY `ix_thread_event` (`fk_thread_event`),
  KEY `ix_srv_naw_from` (`fk_srv_naw_from`),
  KEY `ix_srv_naw_to` (`fk_srv_naw_to`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- MsgThreadSrvNawRelatedFields (MsgThreadSrvNawRelatedFields.cs)
CREATE TABLE IF NOT EXISTS `msg_thread_srv_naw_related` (
  `id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `fk_thread_event` INT UNSIGNED NULL,
  `fk_srv_naw_related` INT UNSIGNED NULL,
  `fk_srv_naw_organisation` INT UNSIGNED NULL,
  `fk_srv_naw_contact` INT UNSIGNED NULL,
  `fk_preferred_email` INT UNSIGNED NULL,
  `fk_preferred_phone` INT UNSIGNED NULL,
  `description` VARCHAR(100) NULL,
  `state` VARCHAR(50) NULL,
  KEY `ix_thread_event` (`fk_thread_event`),
  KEY `ix_srv_naw_related` (`fk_srv_naw_related`),
  KEY `ix_srv_naw_organisation` (`fk_srv_naw_organisation`),
  KEY `ix_srv_naw_contact` (`fk_srv_naw_contact`),
  KEY `ix_preferred_email` (`fk_preferred_email`),
  KEY `ix_preferred_phone` (`fk_preferred_phone`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- SrvNawFields (SrvNawFields.cs)
CREATE TABLE IF NOT EXISTS `srv_naw` (
  `id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `nawtype` VARCHAR(50) NULL,
  `pk_history` INT UNSIGNED NULL,
  `name` VARCHAR(200) NULL,
  `gender` VARCHAR(50) NULL,
  `address1` VARCHAR(100) NULL,
  `address2` VARCHAR(100) NULL,
  `zipcode` VARCHAR(20) NULL,
  `city` VARCHAR(80) NULL,
  `state` VARCHAR(50) NULL,
  `fk_iso3166` INT UNSIGNED NULL,
  `phone` VARCHAR(30) NULL,
  `phonemob` VARCHAR(30) NULL,
  `phonefax` VARCHAR(30) NULL,
  `email` VARCHAR(254) NULL,
  `email_invoice` VARCHAR(254) NULL,
  `website` VARCHAR(255) NULL,
  `datecreated` DATETIME NULL,
  `date_modified` DATETIME NULL,
  `prio` INT NULL,
  `company` INT UNSIGNED NULL,
  `chamber_of_commerce` VARCHAR(20) NULL,
  `tax_number` VARCHAR(20) NULL,
  `iban` VARCHAR(50) NULL,
  `inactive` TINYINT(1) NULL,
  `birth_date` DATETIME NULL,
  `birth_place` VARCHAR(80) NULL,
  `fk_iso3166_birth_place` INT UNSIGNED NULL,
  `surname` VARCHAR(100) NULL,
  `prefix` VARCHAR(20) NULL,
  `first_names` VARCHAR(100) NULL,
  `initials` VARCHAR(20) NULL,
  `creditor_number` INT UNSIGNED NULL,
  `customer_number` INT UNSIGNED NULL,
  `comment` TEXT NULL,
  `fk_source` INT UNSIGNED NULL,
  `fk_account_exam` INT UNSIGNED NULL,
  `blacklisted` TINYINT(1) NULL,
  `po_address` VARCHAR(100) NULL,
  `po_zipcode` VARCHAR(20) NULL,
  `po_city` VARCHAR(80) NULL,
  `fk_po_iso3166` INT UNSIGNED NULL,
  `bic` VARCHAR(20) NULL,
  KEY `ix_nawtype` (`nawtype`),
  KEY `ix_pk_history` (`pk_history`),
  KEY `ix_name` (`name`),
  KEY `ix_iso3166` (`fk_iso3166`),
  KEY `ix_inactive` (`inactive`),
  KEY `ix_surname` (`surname`),
  KEY `ix_creditor_number` (`creditor_number`),
  KEY `ix_customer_number` (`customer_number`),
  KEY `ix_source` (`fk_source`),
  KEY `ix_account_exam` (`fk_account_exam`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- SrvNawAccountFields (SrvNawAccountFields.cs)
CREATE TABLE IF NOT EXISTS `srv_naw_account` (
  `id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `fk_srv_naw` INT UNSIGNED NULL,
  `fk_account` INT UNSIGNED NULL,
  `date_modified` DATETIME NULL,
  KEY `ix_srv_naw` (`fk_srv_naw`),
  KEY `ix_account` (`fk_account`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- SrvNawAddressFields (SrvNawAddressFields.cs)
CREATE TABLE IF NOT EXISTS `srv_naw_address` (
  `id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `fk_srv_naw` INT NULL,
  `fk_role` INT UNSIGNED NULL,
  `fk_source` INT UNSIGNED NULL,
  `address_1` VARCHAR(100) NULL,
  `address_2` VARCHAR(100) NULL,
  `zipcode` VARCHAR(10) NULL,
  `state` VARCHAR(50) NULL,
  `city` VARCHAR(80) NULL,
  `fk_iso_3166` INT UNSIGNED NULL,
  `date_modified` DATETIME NULL,
  `date_removed` DATETIME NULL,
  KEY `ix_naw` (`fk_srv_naw`),
  KEY `ix_role` (`fk_role`),
  KEY `ix_source` (`fk_source`),
  KEY `ix_country` (`fk_iso_3166`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- SrvNawCompanyFields (SrvNawCompanyFields.cs)
CREATE TABLE IF NOT EXISTS `srv_naw_company` (
  `id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `fk_srv_naw` INT UNSIGNED NULL,
  `fk_srv_naw_company` INT UNSIGNED NULL,
  `role` VARCHAR(50) NULL,
  `fk_preferred_email` INT UNSIGNED NULL,
  `fk_preferred_phone` INT UNSIGNED NULL,
  `date_start` DATETIME NULL,
  `date_end` DATETIME NULL,
  KEY `ix_srv_naw` (`fk_srv_naw`),
  KEY `ix_srv_naw_company` (`fk_srv_naw_company`),
  KEY `ix_preferred_email` (`fk_preferred_email`),
  KEY `ix_preferred_phone` (`fk_preferred_phone`),
  KEY `ix_date_start` (`date_start`),
  KEY `ix_date_end` (`date_end`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- SrvNawCompanyRoomFields (SrvNawCompanyRoomEntity.cs)
CREATE TABLE IF NOT EXISTS `srv_naw_company_room` (
  `id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `fk_srv_naw` INT UNSIGNED NULL,
  `label` VARCHAR(50) NULL,
  `capacity` INT UNSIGNED NULL,
  `date_created` DATETIME NULL,
  `date_modified` DATETIME NULL,
  `date_deleted` DATETIME NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- SrvNawEmailFields (SrvNawEmailEntity.cs)
CREATE TABLE IF NOT EXISTS `srv_naw_email` (
  `id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `fk_role` INT UNSIGNED NULL,
  `fk_source` INT UNSIGNED NULL,
  `fk_srv_naw` INT UNSIGNED NULL,
  `email` VARCHAR(254) NULL,
  `is_default` TINYINT(1) NULL,
  `date_modified` DATETIME NULL,
  KEY `ix_source` (`fk_source`),
  KEY `ix_srv_naw` (`fk_srv_naw`),
  UNIQUE KEY `ux_email` (`email`, `fk_srv_naw`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- SrvNawFollowUpFields (SrvNawFollowUp.cs)
CREATE TABLE IF NOT EXISTS `srv_naw_followup` (
  `id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `fk_srv_naw` INT UNSIGNED NULL,
  `fk_cms_activity` INT UNSIGNED NULL,
  `description` TEXT NULL,
  `state` VARCHAR(50) NULL,
  `date_created` DATETIME NULL,
  `date_modified` DATETIME NULL,
  KEY `ix_srv_naw` (`fk_srv_naw`),
  KEY `ix_cms_activity` (`fk_cms_activity`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- SrvNawLeadsFields (SrvNawLeads.cs)
CREATE TABLE IF NOT EXISTS `srv_naw_leads` (
  `id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `fk_session` INT UNSIGNED NULL,
  `fk_naw` INT UNSIGNED NULL,
  `fk_naw_company` INT UNSIGNED NULL,
  `company` VARCHAR(100) NULL,
  `name` VARCHAR(100) NULL,
  `email` VARCHAR(128) NULL,
  `phone` VARCHAR(15) NULL,
  `newsletter` TINYINT(1) NULL,
  `deleted` TINYINT(1) NULL,
  `date_created` DATETIME NULL,
  `date_modified` DATETIME NULL,
  KEY `ix_session` (`fk_session`),
  KEY `ix_naw` (`fk_naw`),
  KEY `ix_naw_company` (`fk_naw_company`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- SrvNawLeadsSubjectFields (SrvNawLeads.cs)
CREATE TABLE IF NOT EXISTS `srv_naw_leads_subject` (
  `id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `fk_lead` INT UNSIGNED NULL,
  `fk_node` INT UNSIGNED NULL,
  `subject` VARCHAR(100) NULL,
  `message` MEDIUMTEXT NULL,
  `fk_related` INT UNSIGNED NULL,
  `date_created` DATETIME NULL,
  KEY `ix_lead` (`fk_lead`),
  KEY `ix_node` (`fk_node`),
  KEY `ix_subject` (`subject`),
  KEY `ix_related` (`fk_related`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- SrvNawNotequalFields (SrvNawNotequal.cs)
CREATE TABLE IF NOT EXISTS `srv_naw_notequal` (
  `id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `fk_srv_naw_left` INT UNSIGNED NULL,
  `fk_srv_naw_right` INT UNSIGNED NULL,
  `date_modified` DATETIME NULL,
  KEY `ix_naw_left` (`fk_srv_naw_left`),
  KEY `ix_naw_right` (`fk_srv_naw_right`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- SrvNawPhoneFields (SrvNawPhone.cs)
CREATE TABLE IF NOT EXISTS `srv_naw_phone` (
  `id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `fk_srv_naw` INT UNSIGNED NULL,
  `fk_role` INT UNSIGNED NULL,
  `fk_source` INT UNSIGNED NULL,
  `phonenumber` VARCHAR(20) NULL,
  `date_modified` DATETIME NULL,
  `date_removed` DATETIME NULL,
  KEY `ix_naw` (`fk_srv_naw`),
  KEY `ix_role` (`fk_role`),
  KEY `ix_source` (`fk_source`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- SrvNawPropertySourceFields (SrvNawPropertySource.cs)
CREATE TABLE IF NOT EXISTS `srv_naw_property_source` (
  `id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `label` VARCHAR(25) NULL,
  `date_modified` DATETIME NULL,
  `date_removed` DATETIME NULL,
  KEY `ix_label` (`label`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- SrvNawPropertyTagFields (Entities.cs)
CREATE TABLE IF NOT EXISTS `srv_naw_property_tag` (
  `id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `label` VARCHAR(25) NULL,
  `date_removed` DATETIME NULL,
  `date_modified` DATETIME NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- SrvNawTagsFields (Entities.cs)
CREATE TABLE IF NOT EXISTS `srv_naw_tags` (
  `id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `fk_srv_naw` INT UNSIGNED NULL,
  `fk_cms_tag` INT UNSIGNED NULL,
  `date_modified` DATETIME NULL,
  KEY `ix_srv_naw` (`fk_srv_naw`),
  KEY `ix_tag` (`fk_cms_tag`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;
