-- Contraintes_5_00's clean-up drops these three keys: an invoice's previous and new invoice, and
-- an invoice's movements go with it.
ALTER TABLE facture ADD CONSTRAINT facture_last_fkey FOREIGN KEY (no_last_facture) REFERENCES facture (no_facture) ON UPDATE CASCADE ON DELETE CASCADE;
ALTER TABLE facture ADD CONSTRAINT facture_new_fkey FOREIGN KEY (t_no_new_facture) REFERENCES facture (no_facture) ON UPDATE CASCADE ON DELETE CASCADE;
ALTER TABLE mvtmagasinfacture ADD CONSTRAINT mvtmagasinfacture_fkey_facture FOREIGN KEY (no_facture) REFERENCES facture (no_facture) ON UPDATE CASCADE ON DELETE CASCADE;
