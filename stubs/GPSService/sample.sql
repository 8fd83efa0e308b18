-- Sample data for the GPSService stand-in: one user (jsmith, password Sample1234) and a customer
-- (code DEMO) whose settings switch every module on.
insert into service (VERSION) values (1031);
insert into customers (ID, NAME, MAINTENANCE, INSPECT, ESTIMATE, ACTION, CLOCKING, ROTA, AUTHORISE) values ('DEMO', 'Sample Services Co', '1', '1', '1', '1', '1', '1', '1');
insert into template_1006 (DOC_ID, CARERSSurname, CARERSFirstName, CARERSPOVA) values (12, 'Smith', 'John', '');
insert into users (ID, NAME, PASSWORD, SETID, DID) values (7, 'jsmith', 'Sample1234', '1', 12);
insert into template_1004 (AREASDESCRIPTION) values ('Buildings');
insert into set_areas (SETID, AREASDESCRIPTION, VALUE) values (1, 'Buildings', 'true');
insert into jobfunctions (JOBFUNCTIONID, JOBFUNCTIONNAME) values (4, 'Cleaner');
insert into set_jobfunctions (SETID, JOBFUNCTIONID, VALUE) values (1, 4, 1);
insert into set_pda (SETID, NAME, VALUE) values (1, 'Rota', 1);
-- cleaning actions: two sites with QR codes, the Town Hall's locations and their items
insert into template_1005 (DOC_ID, CAREROOMSNAME, CAREROOMSContact1Address1, CAREROOMSContact1Town, CAREROOMSContact1Name, CAREROOMSAllergy, CAREROOMSQRCODE) values
    (21, 'Town Hall', '1 High Street', 'Leeds', 'Ann Clark', 'Keys at reception', 'SITE-21'), (22, 'Library', '2 Park Road', 'Leeds', '', '', 'SITE-22');
insert into template_60170 (DOC_ID, ClnLocationDescription, ClnLocationNotes, ClnLocationProfileID, ClnLocationClientID) values (70, 'Foyer', 'Main entrance', 23, 21), (71, 'Kitchen', 'First floor', 24, 21);
insert into template_60171 (DOC_ID, ClnItemDescription, ClnItemNotes, ClnItemPeriod, ClnItemPeriodUnit, ClnItemProfileID, ClnItemWeight) values
    (80, 'Floor', 'Mop and dry', '1', 'Day', 23, 1), (81, 'Windows', 'Inside only', '1', 'Week', 23, 2), (82, 'Worktops', 'Wipe down', '1', 'Day', 24, 1);

-- inspections and estimations: two sites (QR codes SITE-RIV, SITE-OAK); Fire Safety at both, Cleaning
-- Audit at Riverside House only; a closed Fire Safety inspection with a photo; an Office card
insert into template_1005 (CAREROOMSNAME, CAREROOMSContact1Address1, CAREROOMSContact1Town, CAREROOMSContact1Postcode, CAREROOMSContact1Name,
    CAREROOMSContact1Telephone, CAREROOMSAllergy, CAREROOMSQRCODE) values
    ('Riverside House', '12 River Lane', 'Leeds', 'LS1 4AB', 'Mary Jones', '0113 496 0001', 'Keys at reception', 'SITE-RIV'),
    ('Oak Court', '3 Oak Road', 'York', 'YO1 7HH', 'Tom Brown', '01904 496002', '', 'SITE-OAK');
insert into template_60029 (AlarmsEmailSettingType, AlarmsEmailSettingTo) values ('5', 'manager@example.com');
insert into inspection_types (ID, NAME) values (1, 'Fire Safety'), (2, 'Cleaning Audit');
insert into inspection_sites (SITEID, TYPEID) select DOC_ID, 1 from template_1005 where CAREROOMSQRCODE in ('SITE-RIV', 'SITE-OAK');
insert into inspection_sites (SITEID, TYPEID) select DOC_ID, 2 from template_1005 where CAREROOMSQRCODE='SITE-RIV';
insert into inspection_items (ID, TYPEID, DESCRIPTION, DROPDOWN, WEIGHT) values (1, 1, 'Fire exits clear', 1, 1), (2, 1, 'Extinguishers checked', 1, 2),
    (3, 1, 'Notes', 0, 3), (4, 2, 'Floors', 1, 1), (5, 2, 'Comments', 0, 2);
insert into inspection_options (ID, ITEMID, DESCRIPTION) values (1, 1, 'Yes'), (2, 1, 'No'), (3, 2, 'Yes'), (4, 2, 'No'), (5, 4, '1'), (6, 4, '2'), (7, 4, '3');
insert into inspections (DID, SITEID, TYPEID, CREATED, STAFF, CLOSED, LASTDATE, LASTSTAFF)
    select 1, DOC_ID, 1, '2025-01-06 09:30:00', 'jsmith', 1, '2025-01-06 10:00:00', 'jsmith' from template_1005 where CAREROOMSQRCODE='SITE-RIV';
insert into inspection_answers (SAVEDROPID, DID, ITEMID, VALUE, OPTIONID) values (1, 1, 1, '', 1), (2, 1, 2, '', 4), (3, 1, 3, 'Two extinguishers due for service', null);
insert into inspection_photos (SAVEDROPID, IMAGE) values (2, '/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDAAEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQH/wAALCAAIAAgBAREA/8QAFAABAAAAAAAAAAAAAAAAAAAAAP/EABQQAQAAAAAAAAAAAAAAAAAAAAD/2gAIAQEAAD8AP//Z');
insert into estimation_cards (REF, NAME) values (1, 'Office Cleaning');
insert into estimation_items (ID, CARDREF, DESCRIPTION, WEIGHT) values (1, 1, 'Desks', 1), (2, 1, 'Windows', 2);
insert into estimation_options (OPTIONID, ITEMID, DESCRIPTION, MULTIPLIER) values (1, 1, 'Small', 0.5), (2, 1, 'Large', 1), (3, 2, 'Inside', 0.25), (4, 2, 'Outside', 0.5);
insert into estimation_quantities (SITEID, ITEMID, OPTIONID, QUANTITY) select DOC_ID, 1, 2, 4 from template_1005 where CAREROOMSQRCODE='SITE-RIV';
insert into estimation_saves (SITEID, CARDREF, DATE, NAME) select DOC_ID, 1, '2025-01-06 11:00:00', 'jsmith' from template_1005 where CAREROOMSQRCODE='SITE-RIV';
-- maintenance: a location, a role, a risk assessment with its file, e-mail settings for Buildings and one open request
insert into template_20021 (LocationDescription) values ('Boiler Room');
insert into template_60134 (SpRoleDescription) values ('Supervisor');
insert into template_20062 (DOC_ID, CardNamesName, CardNamesType) values (3, 'Working at Height', 'Home');
insert into risk_attachments (CARDID, PATH, CONTENT) values (3, 'C:\Files\height.txt', 'Use a ladder with a second person holding it.');
insert into template_60029 (AlarmsEmailSettingType, AlarmsEmailSettingAlarm, AlarmsEmailSettingArea, AlarmsEmailSettingTo) values ('', 'Maintenance Request', '', '');
insert into template_60029 (AlarmsEmailSettingType, AlarmsEmailSettingAlarm, AlarmsEmailSettingArea, AlarmsEmailSettingTo) values ('5', 'Maintenance Request', 'Buildings', 'facilities@example.com');
insert into template_60132 (SpMaintenanceNameOfService, SpMaintenanceDate, SpMaintenanceLocation, SpMaintenanceReportingStaff, SpMaintenanceDescription, SpMaintenanceCQCRequirement)
    values ('Buildings', '2026-01-05 09:30', 'Boiler Room', 'Smith, John', 'Boiler pressure low', 1);
-- rota and clocking: a site (QR code SITE-1), shifts, absences and today's roster; Staff ID 12 clocks in as John Smith
-- (View DLA and Confirm Timesheet show for the company name Evretor: start the phone with --pref Name=Evretor)
insert into template_1005 (CAREROOMSNAME, CAREROOMSQRCODE) values ('West Depot', 'SITE-1');
insert into rota_shifts (SHIFTID, SHIFTNAME, STTIME, ENTIME) values (1, 'Early', 24, 56), (2, 'Late', 56, 88);
insert into rota_absences (ABSENCEID, ABSENCENAME) values (1, 'Holiday'), (2, 'Sick');
insert into rota (EMPLOYEEID, DATE, SITEID, JOBID, SHIFTID, STTIME, ENTIME, LASTUSER)
    select 12, date('now', 'localtime'), DOC_ID, 4, 1, 24, 56, 'jsmith' from template_1005 where CAREROOMSQRCODE='SITE-1';
