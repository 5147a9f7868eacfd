-- Settings per profile: userguid_12_02's clean-up drops userguid, Fonction_13_02 lets
-- userguid.no_profil be null, userguid_13_03 rewrites userguid.option, and the service reloads
-- its remote configuration (and the profiles allowed) when userguid changes (RepDaemon.7).
CREATE TABLE IF NOT EXISTS userguid (
	no_userguid BIGINT NOT NULL PRIMARY KEY,
	no_profil BIGINT NOT NULL,
	option TEXT NOT NULL DEFAULT ''
);
