-- Stand-in for the phone system's data: a small database with two tables of its kind.
DROP DATABASE IF EXISTS phonesystem;
DROP ROLE IF EXISTS pelrolio;
CREATE ROLE pelrolio LOGIN PASSWORD 'p@ss:w/rd';
CREATE DATABASE phonesystem OWNER pelrolio;
\c phonesystem
SET ROLE pelrolio;
CREATE TABLE extensions (id int PRIMARY KEY, number text, first_name text, last_name text);
INSERT INTO extensions VALUES (1, '100', 'Ana', 'Silva'), (2, '101', 'Ben', 'Okoro'), (3, '102', 'Chen', 'Li');
CREATE TABLE calls (id int PRIMARY KEY, extension text, dialed_number text, duration int);
INSERT INTO calls VALUES (1, '100', '5550101', 34), (2, '101', '5550102', 120), (3, '100', '5550103', 7),
	(4, '102', '5550104', 65), (5, '101', '5550105', 12), (6, '102', '5550106', 240);
