-- Tables of the GPSService stand-in. template_N are the app's own templates, with the columns the
-- app's SQL and record lists name; the other tables hold what the service's functions answer.
create table if not exists template_1001 (DOC_ID integer primary key, CARECLOCKACTUALCLOCK text, CARECLOCKRESIDENT text, CARECLOCKLINKNO integer default 0,
    CARECLOCKClientID integer, CARECLOCKNOTES text, CARECLOCKEmployeeID integer);
create table if not exists template_1004 (DOC_ID integer primary key, AREASDESCRIPTION text);
create table if not exists template_1005 (DOC_ID integer primary key, CAREROOMSNAME text, CAREROOMSContact1Address1 text, CAREROOMSContact1Address2 text,
    CAREROOMSContact1Town text, CAREROOMSContact1County text, CAREROOMSContact1Postcode text, CAREROOMSContact1Name text, CAREROOMSContact1Telephone text,
    CAREROOMSContact1Mobile text, CAREROOMSAllergy text, CAREROOMSFORMERRESIDENT integer default 0, CAREROOMSQRCODE text);
create table if not exists template_1006 (DOC_ID integer primary key, CARERSSurname text, CARERSFirstName text, CARERSPOVA text, CARERSFormerResident integer default 0);
create table if not exists template_20021 (DOC_ID integer primary key, LocationDescription text);
create table if not exists template_20062 (DOC_ID integer primary key, CardNamesName text, CardNamesType text);
create table if not exists template_60029 (DOC_ID integer primary key, AlarmsEmailSettingType text default '', AlarmsEmailSettingAlarm text, AlarmsEmailSettingArea text,
    AlarmsEmailSettingTo text);
create table if not exists template_60119 (DOC_ID integer primary key, EmailQueueDate text, EmailQueueTo text, EmailQueueSubject text, EmailQueueBody text, EmailQueueStatus text);
create table if not exists template_60132 (DOC_ID integer primary key, SpMaintenanceNameOfService text, SpMaintenanceDate text, SpMaintenanceLocation text,
    SpMaintenanceReportingStaff text, SpMaintenanceDescription text, SpMaintenancePriority text, SpMaintenanceCQCRequirement integer default 0);
create table if not exists template_60133 (DOC_ID integer primary key, SpAuthorisationDate text, SpAuthorisationStaffName text, SpAuthorisationRole text,
    SpAuthorisationComments text, SpAuthorisationRefId integer);
create table if not exists template_60134 (DOC_ID integer primary key, SpRoleDescription text);
create table if not exists template_60135 (DOC_ID integer primary key, SpPriorityDescription text);
create table if not exists template_60136 (DOC_ID integer primary key, SpJobSheetDate text, SpJobSheetStart text, SpJobSheetFinish text, SpJobSheetStaffName text,
    SpJobSheetWorkCompleted text, SpJobSheetActionStillRequired text, SpJobSheetAdditionalConcerns text, SpJobSheetComplete integer default 0,
    SpJobSheetArchived integer default 0, SpJobSheetRefId integer);
create table if not exists template_60137 (DOC_ID integer primary key, SpSigningDate text, SpSigningStaffName text, SpSigningRole text, SpSigningArchived integer default 0,
    SpSigningRefId integer);
create table if not exists template_60168 (DOC_ID integer primary key, SpRiskAssessmentRefId integer, SpRiskAssessmentDescriptionId integer);
create table if not exists template_60170 (DOC_ID integer primary key, ClnLocationDescription text, ClnLocationNotes text, ClnLocationProfileID integer, ClnLocationClientID integer);
create table if not exists template_60171 (DOC_ID integer primary key, ClnItemDescription text, ClnItemNotes text, ClnItemPeriod text, ClnItemPeriodUnit text,
    ClnItemProfileID integer, ClnItemWeight integer);
create table if not exists template_60172 (DOC_ID integer primary key, ClnActionTime text, ClnActionLocationID integer, ClnActionItemID integer, ClnActionStaffName text,
    ClnActionComments text, ClnActionImages text);
create table if not exists template_60173 (DOC_ID integer primary key, ClnLocationPictureImage text, ClnLocationPictureRefId integer);

-- the service: its version; users (PASSWORD as typed, DID = template_1006 DOC_ID) and the permissions of their sets
create table if not exists service (VERSION integer);
create table if not exists users (ID integer primary key, NAME text, PASSWORD text, SETID text, DID integer, Online text default '1');
create table if not exists jobfunctions (JOBFUNCTIONID integer primary key, JOBFUNCTIONNAME text);
create table if not exists set_areas (SETID integer, AREASDESCRIPTION text, VALUE text);
create table if not exists set_jobfunctions (SETID integer, JOBFUNCTIONID integer, VALUE integer);
create table if not exists set_pda (SETID integer, NAME text, VALUE integer);

-- the registration service: a customer code and the settings it imports (SERVER empty: this service)
create table if not exists customers (ID text primary key, SERVER text default '', PROJECT text default '1', TIMEOUT text default '300', NAME text, COLOUR text default '#930909',
    LOGO text default '', PIN text default '0000', FRONTIMAGE text default '', FRONTTEXT text default '', TEXTCOLOUR text default '#FFFFFF', MAINTENANCE text default '0',
    INSPECT text default '0', ESTIMATE text default '0', ACTION text default '0', CLOCKING text default '0', ROTA text default '0', AUTHORISE text default '0');

-- inspections: types, the sites that have them, questions (DROPDOWN 1: options), the inspections done and their answers
create table if not exists inspection_types (ID integer primary key, NAME text);
create table if not exists inspection_sites (SITEID integer, TYPEID integer);
create table if not exists inspection_items (ID integer primary key, TYPEID integer, DESCRIPTION text, DROPDOWN integer default 0, WEIGHT integer default 0);
create table if not exists inspection_options (ID integer primary key, ITEMID integer, DESCRIPTION text);
create table if not exists inspections (DID integer primary key, SITEID integer, TYPEID integer, CREATED text, STAFF text, CLOSED integer default 0, LASTDATE text, LASTSTAFF text);
create table if not exists inspection_answers (SAVEDROPID integer primary key, DID integer, ITEMID integer, VALUE text default '', OPTIONID integer);

-- estimations: cards, their items and options (an option id is its item's own: items may share ids), and the quantities saved for a site
create table if not exists estimation_cards (REF integer primary key, NAME text);
create table if not exists estimation_items (ID integer primary key, CARDREF integer, DESCRIPTION text, WEIGHT integer default 0);
create table if not exists estimation_options (OPTIONID integer, ITEMID integer, DESCRIPTION text, MULTIPLIER real default 1, primary key (ITEMID, OPTIONID));
create table if not exists estimation_quantities (SITEID integer, ITEMID integer, OPTIONID integer, QUANTITY integer, primary key (SITEID, ITEMID, OPTIONID));
create table if not exists estimation_saves (SITEID integer, CARDREF integer, DATE text, NAME text, primary key (SITEID, CARDREF));
-- photos of an inspection's answers (by SAVEDROPID)
create table if not exists inspection_photos (ID integer primary key, SAVEDROPID integer, IMAGE text);

-- risk-assessment files: the template_20062 card, the file's path on the service's machine and its content
create table if not exists risk_attachments (CARDID integer, PATH text, CONTENT blob);

-- rota: standard shifts (start and end as quarter-hour slots 0..96), absences, and the roster: per employee (template_1006) and day
-- (yyyy-MM-dd) a shift at a site (template_1005) for a work group (jobfunctions), or an absence; authorised times, ticks and notes,
-- and the user NAME who rostered it (LASTUSER)
create table if not exists rota_shifts (SHIFTID integer primary key, SHIFTNAME text, STTIME integer, ENTIME integer);
create table if not exists rota_absences (ABSENCEID integer primary key, ABSENCENAME text);
create table if not exists rota (DOC_ID integer primary key, EMPLOYEEID integer, DATE text, SITEID integer, JOBID integer, SHIFTID integer, ABSENCEID integer,
    ABSENCEREASON text default '', STTIME integer default 0, ENTIME integer default 0, AUTHORISED integer default 0, SEEN integer default 0,
    STAUTHORISE integer default 0, ENAUTHORISE integer default 0, NOTES text default '', LASTUSER text default '');
-- clockings go to template_1001: the Staff ID typed on the phone (MultiQRAndLocate buttonID) is the employee's template_1006 DOC_ID,
-- the QR code scanned a site's template_1005 CAREROOMSQRCODE
