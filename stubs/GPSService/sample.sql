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
