-- Esquema de la base de datos de SeltaRa (PostgreSQL con PostGIS)
CREATE EXTENSION IF NOT EXISTS postgis;

-- Municipios (ImportControl.ListMunicipalities)
CREATE TABLE municipios (id_provincia varchar(2), id_ine varchar(3), nombreoficial varchar(100));
CREATE TABLE entidades_municipios (id_municipio integer);

-- Documentos adjuntos
CREATE TABLE layers (id_layer integer PRIMARY KEY, name varchar(100));
CREATE SEQUENCE seq_documento;
CREATE TABLE documento (id_documento integer PRIMARY KEY, id_municipio numeric, nombre varchar(255), fecha_alta timestamp, fecha_modificacion timestamp, tipo numeric, tamanio numeric, thumbnail bytea, is_imgdoctext char(1));
CREATE TABLE anexofeature (id_documento integer, id_layer integer, id_feature integer);

-- Geometrias de los filtros de la exportacion
CREATE TABLE referencias (id bigint PRIMARY KEY, "GEOMETRY" geometry);

-- Una tabla por entidad del GMLI01: prefijo de conf.xml + codigo de la entidad
CREATE SEQUENCE seq_gis_farola;
CREATE TABLE gis_farola (id integer PRIMARY KEY, idgis varchar(50), id_municipio integer, "GEOMETRY" geometry(MultiPointZ, 4230),
  nombre varchar(100), tipo varchar(10), altura double precision, cod_exp varchar(50), anno integer);
CREATE SEQUENCE seq_gis_tuberia;
CREATE TABLE gis_tuberia (id integer PRIMARY KEY, idgis varchar(50), id_municipio integer, "GEOMETRY" geometry(MultiLineStringZ, 4230),
  nombre varchar(100), material varchar(10), diametro double precision, cod_exp varchar(50), anno integer);
CREATE SEQUENCE seq_gis_parcela;
CREATE TABLE gis_parcela (id integer PRIMARY KEY, idgis varchar(50), id_municipio integer, "GEOMETRY" geometry(MultiPolygonZ, 4230),
  nombre varchar(100), uso varchar(10), superficie double precision, documento varchar(255), cod_exp varchar(50), anno integer);

INSERT INTO layers VALUES (1, 'gis_farola'), (2, 'gis_tuberia'), (3, 'gis_parcela');

INSERT INTO municipios VALUES ('01', '059', 'Vitoria-Gasteiz'), ('20', '069', 'Donostia/San Sebastian'), ('48', '020', 'Bilbao');
INSERT INTO entidades_municipios VALUES (1059), (20069), (48020);
