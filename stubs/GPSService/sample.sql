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
