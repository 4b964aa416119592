-- Demo database of the data service replacement: the tables and columns the pages' SQL names,
-- with the types SQL Server would give them, and demo data for every job. Dates are relative to
-- the day the file is made.
CREATE TABLE programsetup (parm varchar(30) PRIMARY KEY, value varchar(100));
CREATE TABLE geo_ext_appl_version_expired (appl_id varchar(30), version_number varchar(20));
CREATE TABLE web_settings (module_code varchar(10), settings_code char(2), settings_name varchar(100), settings_value text, PRIMARY KEY (module_code, settings_code));
CREATE TABLE increment (table_name varchar(50) PRIMARY KEY, last_used int NOT NULL);
CREATE TABLE app_modules (app_module varchar(20) PRIMARY KEY, app_key varchar(20));
CREATE TABLE app_settings (app_section varchar(30), app_key varchar(30), app_value varchar(200));
CREATE TABLE postal_codes (postal_codes_id varchar(4) PRIMARY KEY, postal_codes_name varchar(40));
CREATE TABLE road_codes (road_code int PRIMARY KEY, road_name_1 varchar(40));
CREATE TABLE site (site_seq_no int PRIMARY KEY, site_name varchar(60), site_address varchar(60), postal_codes_id varchar(4), road_code int, house_no_1 int, house_no_2 varchar(4));
CREATE TABLE mapsheet (mapsheet_id int PRIMARY KEY, type_of_projection varchar(30));
CREATE TABLE x_site_mapsheet (site_seq_no int, mapsheet_id int, coor_no int, x_coor numeric(12,2), y_coor numeric(12,2));
CREATE TABLE addresses (address_seq_no int PRIMARY KEY, address_name varchar(60), addr varchar(60), postal_codes_id varchar(4), phone_no varchar(20), e_mail_addr varchar(60));
CREATE TABLE ind_district (code varchar(10) PRIMARY KEY, name varchar(40), sys_type char(1), address_seq_no int);
CREATE TABLE opc_utilize_code (util_code varchar(4) PRIMARY KEY, util_code_name varchar(40));
CREATE TABLE opc_status (site_seq_no int PRIMARY KEY, district_code varchar(10), ref_phone varchar(20), ref_email varchar(60), ref_email_receipt char(1), util_code varchar(4), comments varchar(250), changed datetime, changed_by varchar(10));
CREATE TABLE ind_building (building_no_1 int, building_no_2 int, owner_name varchar(60), owner_address varchar(60), owner_postal_code varchar(60));
CREATE TABLE ind_x_site_build (site_seq_no int, building_no_1 int, building_no_2 int);
CREATE TABLE opc_tank_type (tank_type varchar(4) PRIMARY KEY, tank_type_name varchar(40));
CREATE TABLE opc_tank (tank_seq_no int PRIMARY KEY, site_seq_no int, collect_settle char(1), manufactor varchar(40), type_settling_tank varchar(4), from_year int, total_vol numeric(8,2), x_coor numeric(12,2), y_coor numeric(12,2), comments varchar(250), created datetime, created_by varchar(10), changed datetime, changed_by varchar(10));
CREATE TABLE opc_collect_system (tank_seq_no int, collect_system char(1), com_collect_system varchar(100), dispensed char(1), smf_ms char(1), measure_date datetime, diameter numeric(8,2), depth numeric(8,2), volume numeric(8,2), created datetime, created_by varchar(10), changed datetime, changed_by varchar(10));
CREATE TABLE opc_operator (op_id varchar(10) PRIMARY KEY, address_seq_no int, ref_name varchar(40), username varchar(20));
CREATE TABLE opc_dump (dump_id int PRIMARY KEY, address_seq_no int);
CREATE TABLE opc_collect_firm (collect_seq_no int PRIMARY KEY, tank_seq_no int, collect_firm_id varchar(10), last_collect datetime, last_collect_time varchar(5), cartype char(1), collect_type char(1),
  floating_sludge numeric(8,2), bottom_sludge numeric(8,2), volume_collected numeric(8,2), volume_filled_up numeric(8,2), fill_degree char(1), dump_id int, comments varchar(250), date_order datetime,
  tank_evaluated char(1), tank_eval char(1), problem_access char(1), problem_inlet char(1), drain_clog char(1), t_tube_mis char(1), problem_chambre char(1), heavy_cover char(1), impeded_access char(1), problem_bottom char(1),
  problem_access_com varchar(100), inlet_comments varchar(100), drain_clog_com varchar(100), t_tube_mis_com varchar(100), chambre_comments varchar(100), heavy_cover_com varchar(100), impeded_access_com varchar(100), bottom_comments varchar(100),
  created datetime);
CREATE TABLE ind_district_route (route_seq_no int PRIMARY KEY, district_code varchar(10), route_name varchar(40), week_begin varchar(2), week_end varchar(2), created datetime, created_by varchar(10), changed datetime, changed_by varchar(10));
CREATE TABLE ind_district_route_element (route_seq_no int, site_seq_no int, created datetime, created_by varchar(10));
CREATE TABLE note_titles (note_title_seq_no int PRIMARY KEY, note_title varchar(40), active char(1));
CREATE TABLE x_site_note (site_seq_no int, note_title_seq_no int, note varchar(500), sort_key int, note_date datetime, created datetime, created_by varchar(10));
CREATE TABLE opc_tank_picture (pic_seq_no int PRIMARY KEY, tank_seq_no int, file_name varchar(100), picture blob, width int, height int, pic_date datetime, comments varchar(250), created datetime, created_by varchar(10));

INSERT INTO programsetup VALUES ('databasever', '8.4.1');
INSERT INTO increment VALUES ('opc_tank', 400), ('opc_tank_picture', 10), ('ind_district_route', 10);
INSERT INTO app_settings VALUES ('Kunde', 'adressetekst1', 'Skanderborg Kommune'), ('Kunde', 'adressetekst2', 'Natur og Miljø'), ('Kunde', 'adressetekst3', 'Adelgade 44, 8660 Skanderborg');
INSERT INTO web_settings VALUES
 ('SEPTIK', '01', 'Afsenderadresse', 'septic@kommune.example'),
 ('SEPTIK', '02', 'Sagsbehandleres e-mailadresser', 'sagsbehandler1@kommune.example, sagsbehandler2@kommune.example'),
 ('SEPTIK', '03', 'Kommunens navn', 'Skanderborg Kommune'),
 ('SEPTIK', '04', 'Kvittering (HTML)', '<html><body><table border="1" cellspacing="0">
<tr><td colspan="2"><b>#council_name;</b> - #council_department;, #council_address;</td></tr>
<tr><td>Tømt den</td><td>#date;</td></tr><tr><td>Tanknr.</td><td>#tank_seq_no;</td></tr>
<tr><td>Ejendom</td><td>#site_name;, #site_address;</td></tr><tr><td>Biltype</td><td>#cartype;</td></tr>
<tr><td>Tømningstype</td><td>#collect_type;</td></tr><tr><td>Flydeslam / bundslam</td><td>#floating_sludge; / #bottom_sludge;</td></tr>
<tr><td>Tømt / påfyldt m³</td><td>#volume_collected; / #volume_filled_up;</td></tr><tr><td>Fyldningsgrad</td><td>#fill_degree;</td></tr>
<tr><td>Tømt på</td><td>#dump_id_name;</td></tr><tr><td>Bemærkninger</td><td>#comments;</td></tr><tr><td>Tilstand vurderet</td><td>#tank_evaluated;</td></tr>
<tr><td>Adgangsvej</td><td>#problem_access; #problem_access_com;</td></tr><tr><td>Indløb</td><td>#problem_inlet; #inlet_comments;</td></tr>
<tr><td>Udløb</td><td>#drain_clog; #drain_clog_com;</td></tr><tr><td>T-rør</td><td>#t_tube_mis; #t_tube_mis_com;</td></tr>
<tr><td>Kamre</td><td>#problem_chambre; #chambre_comments;</td></tr><tr><td>Dæksel</td><td>#heavy_cover; #heavy_cover_com;</td></tr>
<tr><td>Dæksel fritlagt</td><td>#impeded_access; #impeded_access_com;</td></tr><tr><td>Tank</td><td>#problem_bottom; #bottom_comments;</td></tr>
<tr><td>Tank</td><td>#manufactor;, #tank_type_name;, #from_year;, Ø #diameter; x #depth;, #total_vol; m³, #tank_comments;</td></tr>
<tr><td>Udført af</td><td>#drain_comp;</td></tr></table></body></html>'),
 ('SEPTIK', '05', 'Emne: besked fra borger', 'Besked fra borger om tømning'),
 ('SEPTIK', '06', 'Besked fra borger (HTML)', '<html><body><h3>Besked fra borger</h3><p>#name;<br />#address;<br />#zipTown;</p><p>Telefon: #phone;<br />E-mail: #email;<br />Kvitteringsmail: #emailReceipt;</p><p>#message;</p></body></html>'),
 ('SEPTIK', '07', 'Emne: ny tank oprettet', 'Ny tank oprettet'),
 ('SEPTIK', '08', 'Ny tank oprettet (HTML)', '<html><body><h3>Ny tank</h3><p>#name;<br />#address;<br />#zipTown;<br />Telefon: #phone;, e-mail: #email;</p><p>Fabrikat: #manufactor;<br />Type: #tankType;<br />Årgang: #formationYear;<br />Diameter: #diameter;<br />Dybde: #depth;<br />Volumen: #volume;<br />Position: #lng;, #lat; (<a href="https://maps.google.com/?q=#linkLat;,#linkLng;">kort</a>)<br />Bemærkning: #comments;</p></body></html>'),
 ('SEPTIK', '09', 'Emne: anmeldelse af ny tank', 'Anmeldelse af ny tank'),
 ('SEPTIK', '10', 'Anmeldelse af ny tank (HTML)', '<html><body><h3>Anmeldelse af ny tank</h3><p>#name;<br />#address;<br />#zipTown;<br />Telefon: #phone;, e-mail: #email;</p><p>Fabrikat: #manufactor;<br />Type: #tankType;<br />Årgang: #formationYear;<br />Diameter: #diameter;<br />Dybde: #depth;<br />Volumen: #volume;<br />Position: #lng;, #lat; (<a href="https://maps.google.com/?q=#linkLat;,#linkLng;">kort</a>)<br />Bemærkning: #comments;</p></body></html>'),
 ('SEPTIK', '11', 'Google Maps API-nøgle', 'demo-key'),
 ('SEPTIK', '12', 'MapSheetTypeOfProjection', 'utm32'),
 ('SEPTIK', '13', 'EmptiedTimeSpanMarkInDays', '30'),
 ('SEPTIK', '14', 'Topbillede', 'b'),
 ('SEPTIK', '15', 'Kommunenummer', '746');
INSERT INTO postal_codes VALUES ('8660', 'Skanderborg'), ('8700', 'Horsens');
INSERT INTO road_codes VALUES (101, 'Skovvejen'), (102, 'Bakkevej'), (201, 'Engvej');
INSERT INTO mapsheet VALUES (1, 'utm32');
INSERT INTO site VALUES (1, 'Skovhuset', 'Skovvejen 12', '8660', 101, 12, NULL), (2, 'Bakkegården', 'Bakkevej 3', '8660', 102, 3, NULL), (3, 'Enghuset', 'Engvej 7', '8700', 201, 7, NULL);
INSERT INTO x_site_mapsheet VALUES (1, 1, 0, 560500.5, 6213500.25), (2, 1, 0, 561200, 6214100), (3, 1, 0, 552300, 6191800);
INSERT INTO addresses VALUES (1, 'Slamsugeren A/S', 'Industrivej 1', '8660', '86 52 11 11', 'info@slamsugeren.example'),
 (2, 'Tankservice ApS', 'Havnevej 5', '8700', '75 62 22 22', 'post@tankservice.example'),
 (3, 'Renseanlæg Syd', 'Åvej 2', '8660', '86 52 33 33', NULL);
INSERT INTO ind_district VALUES ('D1', 'Skanderborg Nord', 'o', 1), ('D2', 'Horsens Syd', 'o', 2);
INSERT INTO opc_utilize_code VALUES ('H', 'Helårsbolig'), ('S', 'Sommerhus'), ('E', 'Erhverv');
INSERT INTO opc_status VALUES (1, 'D1', '20 30 40 50', 'skov@borger.example', '1', 'H', 'Hund på grunden', NULL, NULL),
 (2, 'D1', NULL, NULL, '0', 'S', NULL, NULL, NULL), (3, 'D2', '30 40 50 60', NULL, NULL, 'H', NULL, NULL, NULL);
INSERT INTO ind_building VALUES (7461, 1, 'Karen Skov', 'Skovvejen 12', '8660 Skanderborg');
INSERT INTO ind_x_site_build VALUES (1, 7461, 1);
INSERT INTO opc_tank_type VALUES ('1', 'Betontank'), ('2', 'Plasttank'), ('3', 'Glasfibertank');
INSERT INTO opc_tank VALUES (101, 1, 'b', 'Perstrup', '1', 1985, 3.5, 560510.5, 6213510.5, 'Ved indkørslen', '2010-05-01', 'WEB', NULL, NULL),
 (102, 1, 's', 'Uponor', '2', 2001, 2, 560520, 6213490, NULL, '2010-05-01', 'WEB', NULL, NULL),
 (201, 2, 'b', 'Wavin', '2', 1999, 2.5, 561210, 6214110, NULL, '2010-05-01', 'WEB', NULL, NULL),
 (301, 3, 'b', NULL, '3', NULL, 4, NULL, NULL, NULL, '2010-05-01', 'WEB', NULL, NULL);
INSERT INTO opc_collect_system VALUES (101, 'j', 'Ordning', 'n', 'n', '2010-05-01', 1.6, 1.8, 3.5, '2010-05-01', 'WEB', NULL, NULL),
 (102, 'n', 'Ikke i ordning', 'n', 'n', '2010-05-01', 1.2, 1.5, 2, '2010-05-01', 'WEB', NULL, NULL),
 (201, 'j', 'Ordning', 'n', 'n', '2010-05-01', 1.4, 1.6, 2.5, '2010-05-01', 'WEB', NULL, NULL),
 (301, 'j', 'Ordning', 'n', 'n', '2010-05-01', 1.8, 2, 4, '2010-05-01', 'WEB', NULL, NULL);
INSERT INTO opc_operator VALUES ('OP1', 1, 'Jens Hansen', 'jh'), ('OP2', 2, 'Per Larsen', 'pl');
INSERT INTO opc_dump VALUES (1, 3);
INSERT INTO opc_collect_firm VALUES
 (1001, 101, 'OP1', date('now', 'localtime', '-400 days'), '09:15', '2', '1', 0.2, 0.1, 3.1, 3.0, '2', 1, 'Ordinær tømning', date('now', 'localtime', '-410 days'), '1', '1',
  'n', '9', 'n', 'n', '9', 'n', 'n', '9', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, date('now', 'localtime', '-400 days')),
 (1002, 101, 'OP1', date('now', 'localtime', '-1 day'), '10:30', '1', '1', 0.3, 0.2, 3.2, 3.1, '3', 1, 'Alt i orden', NULL, '0', '1',
  'n', '9', 'n', 'n', '9', 'n', 'n', '9', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, date('now', 'localtime', '-1 day')),
 (1003, 201, 'OP1', date('now', 'localtime'), '08:45', '2', '2', 0.4, 0.3, 2.4, 2.3, '1', 1, 'Fejl fundet', date('now', 'localtime', '-7 days'), '1', '2',
  'n', '1', 'n', 'n', '9', 'h', 'n', '9', NULL, 'Indløb knækket', NULL, NULL, NULL, 'Dækslet er for tungt', NULL, NULL, date('now', 'localtime')),
 (1004, 301, 'OP2', '2023-06-01', '13:00', '3', '1', 0.5, 0.4, 3.9, 3.8, '2', 1, NULL, NULL, '0', '1',
  'n', '9', 'n', 'n', '9', 'n', 'n', '9', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, '2023-06-01');
INSERT INTO ind_district_route VALUES (1, 'D1', 'Rute Skanderborg', '10', '12', '2020-01-01', 'WEB', NULL, NULL);
INSERT INTO ind_district_route_element VALUES (1, 1, '2020-01-01', 'WEB'), (1, 2, '2020-01-01', 'WEB');
INSERT INTO note_titles VALUES (950, 'Henvendelse', '1'), (951, 'Klage', '1'), (952, 'Gammel note', '0'), (10, 'Intern', '1');
INSERT INTO x_site_note VALUES (1, 950, 'Ejer ringede om tømning', 1, '2024-03-05 10:00', '2024-03-05', 'WEB');
INSERT INTO opc_tank_picture VALUES (1, 101, 'daeksel.png', X'89504E470D0A1A0A0000000D49484452000000010000000108060000001F15C4890000000D4944415478DA63F8FFFF3F0005FE02FEA7D6A5D70000000049454E44AE426082', 1, 1, '2024-03-05 10:05', 'Dækslet', '2024-03-05 10:05', 'WEB');
