-- Invoice lines: Facture_10_00's clean-up drops facturelig (and facturelien), facture_11_03
-- widens facturelig.classificationlibelle and Facture_13_04 retypes facturelig.code_tva, then
-- adds more columns. Nothing shows the columns of facturelien, and nothing reads it.
CREATE TABLE IF NOT EXISTS facturelig (
	no_facturelig BIGINT NOT NULL PRIMARY KEY,
	no_facture BIGINT,
	code_tva VARCHAR(2),
	classificationlibelle VARCHAR(50)
);
