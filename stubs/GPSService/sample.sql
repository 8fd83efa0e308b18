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
-- rota and clocking: a site (QR code SITE-1), shifts, absences and today's roster; Staff ID 12 clocks in as John Smith
-- (View DLA and Confirm Timesheet show for the company name Evretor: start the phone with --pref Name=Evretor)
insert into template_1005 (CAREROOMSNAME, CAREROOMSQRCODE) values ('West Depot', 'SITE-1');
insert into rota_shifts (SHIFTID, SHIFTNAME, STTIME, ENTIME) values (1, 'Early', 24, 56), (2, 'Late', 56, 88);
insert into rota_absences (ABSENCEID, ABSENCENAME) values (1, 'Holiday'), (2, 'Sick');
insert into rota (EMPLOYEEID, DATE, SITEID, JOBID, SHIFTID, STTIME, ENTIME, LASTUSER)
    select 12, date('now', 'localtime'), DOC_ID, 4, 1, 24, 56, 'jsmith' from template_1005 where CAREROOMSQRCODE='SITE-1';
