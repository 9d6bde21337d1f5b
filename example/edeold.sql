-- EdeOld's legacy tables, in SQLite, for the SQL Server stand-in of stubs/.
ATTACH DATABASE ':memory:' AS belterex;

CREATE TABLE belterex.ENV (TDatEnv, HeureEnv, Entete, Corps, Pied, Bovin, Cheptel, CodRelanc,
                           Zone_C1, Zone_C2, Zone_E5, Zone_E6, Zone_E9, Departement);
INSERT INTO belterex.ENV VALUES
  ('2019-03-04', '101500', 'ENT67-1', 'FR6712345678', 'PIED', 'FR6712345678', '67001001', 0, 'FR', '6712345678', 'V01', 'N98', 1, '67'),
  ('2019-03-05', '093000', 'ENT67-2', 'FR6712345679', 'PIED', 'FR6712345679', '67001002', 1, 'FR', '6712345679', 'V01', 'N98', 2, '67'),
  ('2019-03-05', '094500', 'ENT68-1', 'FR6812345670', 'PIED', 'FR6812345670', '68002001', 0, 'FR', '6812345670', 'V01', 'N98', 3, '68'),
  ('2019-03-06', '110000', 'ENT90-1', 'FR9012345671', 'PIED', 'FR9012345671', '90003001', 0, 'FR', '9012345671', 'V01', 'N98', 4, '90');

CREATE TABLE belterex.RET (CodeAno, CodeArchi, TDatRecep, HeureRecep, Bovin, Cheptel, Entete, Corps, Pied,
                           TDatarchi, Zone_C1, Zone_C2, Departement);
INSERT INTO belterex.RET VALUES
  ('E012', 0, '2019-03-07', '080000', 'FR6712345678', '67001001', 'ENT67-1', 'CORPS', 'PIED', NULL, 'FR', '6712345678', '67'),
  ('E207', 1, '2019-03-08', '081500', 'FR6812345670', '68002001', 'ENT68-1', 'CORPS', 'PIED', '2019-06-01', 'FR', '6812345670', '68');

CREATE TABLE belterex.QCRI (Critere, Libelle, Type, Regional, Valeur);
INSERT INTO belterex.QCRI VALUES
  ('C00001', 'Délai de notification des naissances', 'N', 0, 'C'),
  ('C00002', 'Taux d''anomalies', 'E', 1, 'S');

CREATE TABLE belterex.QVAD (Periode, Critere, Valeur, Departement);
INSERT INTO belterex.QVAD VALUES
  ('201812', 'C00001', 97.5, '67'),
  ('201812', 'C00001', 96.25, '68');

CREATE TABLE belterex.QVAE (Periode, Critere, CpCheptel, Cheptel, Valeur, Departement);
INSERT INTO belterex.QVAE VALUES
  ('200912', 'C00001', 'FR', '67001001', 91.0, '67'),
  ('201203', 'C00001', 'FR', '67001001', 95.5, '67'),
  ('201706', 'C00002', 'FR', '68002001', 2.25, '68'),
  ('202105', 'C00001', 'FR', '68002001', 99.0, '68');
