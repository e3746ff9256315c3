-- Data of the stand-in application server, made anew in memory each time a host opens.
CREATE TABLE USUARIOS (usuario TEXT PRIMARY KEY, clave TEXT NOT NULL, nombre TEXT NOT NULL);
CREATE TABLE PROGRAMAS (programa TEXT PRIMARY KEY, ruta TEXT NOT NULL);
CREATE TABLE SALIDAS (programa TEXT, usuario TEXT, empresa TEXT, fecha DATETIME);
CREATE TABLE RMT (id INTEGER PRIMARY KEY, usuario TEXT, empresa TEXT, datos TEXT);

INSERT INTO USUARIOS VALUES ('admin', 'kactus', 'Administrador');
INSERT INTO PROGRAMAS VALUES ('NM', 'C:\Kactus\NM\Nomina.exe');
INSERT INTO PROGRAMAS VALUES ('BI', 'C:\Kactus\BI\Bienestar.exe');
INSERT INTO PROGRAMAS VALUES ('SE', 'C:\Kactus\SE\Seleccion.exe');
