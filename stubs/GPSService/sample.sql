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
-- maintenance: a location, a role, a risk assessment with its file, e-mail settings for Buildings and one open request
insert into template_20021 (LocationDescription) values ('Boiler Room');
insert into template_60134 (SpRoleDescription) values ('Supervisor');
insert into template_20062 (DOC_ID, CardNamesName, CardNamesType) values (3, 'Working at Height', 'Home');
insert into risk_attachments (CARDID, PATH, CONTENT) values (3, 'C:\Files\height.txt', 'Use a ladder with a second person holding it.');
insert into template_60029 (AlarmsEmailSettingType, AlarmsEmailSettingAlarm, AlarmsEmailSettingArea, AlarmsEmailSettingTo) values ('', 'Maintenance Request', '', '');
insert into template_60029 (AlarmsEmailSettingType, AlarmsEmailSettingAlarm, AlarmsEmailSettingArea, AlarmsEmailSettingTo) values ('5', 'Maintenance Request', 'Buildings', 'facilities@example.com');
insert into template_60132 (SpMaintenanceNameOfService, SpMaintenanceDate, SpMaintenanceLocation, SpMaintenanceReportingStaff, SpMaintenanceDescription, SpMaintenanceCQCRequirement)
    values ('Buildings', '2026-01-05 09:30', 'Boiler Room', 'Smith, John', 'Boiler pressure low', 1);
