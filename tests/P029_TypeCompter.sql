-- Table of the people counters' counts (compterpassage), as melnoZo.TypeCompter.ACompterFichier
-- saves them; loaded after baseSOS.sql by P029_TypeCompterTests.
CREATE TABLE compterpassage (
    no_compterpassage BIGINT NOT NULL PRIMARY KEY,
    no_magasin BIGINT NOT NULL,
    idmachine INTEGER NOT NULL,
    idcapteur INTEGER NOT NULL,
    heure TIMESTAMP NOT NULL,
    date DATE NOT NULL,
    passage INTEGER NOT NULL,
    sens SMALLINT NOT NULL,
    tagmeta VARCHAR(50)
);
