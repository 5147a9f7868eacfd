/*
 * Holds per-model records keyed by eight identifier strings, and builds string keys from them.
 * CHistorique tracks whether any counter or amount changed through its properties' Modif flag, and
 * can roll running stock totals backward through DecStock. CStock carries one stock line whose Cle
 * matches CHistorique.CleStock for the same identifiers, so the two can be paired in a
 * string-keyed lookup. CronArgsHistorique holds a task's arguments.
 */
using System;
using TemplateObjet;

namespace obteLin
{
    /// <summary>
    /// Identifier fields default to empty strings rather than null, so the keys built from them
    /// never contain missing parts.
    /// </summary>
    class CHistorique
    {
        public string No_Categorie1 = "";
        public string No_Categorie2 = "";
        public string No_Categorie3 = "";
        public string No_Categorie4 = "";
        public string No_Sous_famille = "";
        public string No_Marque = "";
        public string No_Magasin = "";
        public string No_Modele = "";
        public string Code_Modele = "";
        public string No_Historique = "";
        /// <summary>
        /// Left at DateTime.MinValue until set. It is part of Cle but not of CleStock.
        /// </summary>
        public DateTime Date = DateTime.MinValue;

        private int _Stock;
        private decimal _StockPa;
        private decimal _StockPv;
        private int _Reception;
        private decimal _ReceptionPa;
        private decimal _ReceptionPv;
        private int _Vente;
        private int _Solde;
        private decimal _VentePa;
        private decimal _VentePv;
        private decimal _VentePvTheo;
        /// <summary>
        /// The Tmp_ fields and Quarantaine are plain fields, so writing them never sets Modif.
        /// </summary>
        public int Tmp_Reception;
        public decimal Tmp_ReceptionPa;
        public decimal Tmp_ReceptionPv;
        public int Quarantaine;
        /// <summary>
        /// Set by every tracked property setter when a value actually changes. Nothing in this
        /// class clears it, so it stays true until outside code resets it.
        /// </summary>
        public bool Modif;

        #region Propri大t大s
        /// <summary>
        /// Each setter below writes only when the new value differs. Assigning the current value
        /// leaves Modif untouched, so a record rewritten with identical figures still reads as
        /// unchanged.
        /// </summary>
        public int Stock
        {
            get { return _Stock; }
            set 
            {
                if (_Stock != value)
                {
                    _Stock = value;
                    Modif = true;
                };
            }
        }
        public decimal StockPa
        {
            get { return _StockPa; }
            set 
            { 
                if (_StockPa != value)
                {
                    _StockPa = value;
                    Modif = true;
                };
            }
        }
        public decimal StockPv
        {
            get { return _StockPv; }
            set 
            {
                if (_StockPv != value)
                {
                    _StockPv = value;
                    Modif = true;
                };
            }
        }
        public int Reception
        {
            get { return _Reception; }
            set 
            { 
                if (_Reception != value)
                {
                    _Reception = value;
                    Modif = true;
                };
            }
        }
        public decimal ReceptionPa
        {
            get { return _ReceptionPa; }
            set 
            {
                if (_ReceptionPa != value)
                {
                    _ReceptionPa = value;
                    Modif = true;
                };
            }
        }
        public decimal ReceptionPv
        {
            get { return _ReceptionPv; }
            set 
            {
                if (_ReceptionPv != value)
                {
                    _ReceptionPv = value;
                    Modif = true;
                };
            }
        }
        public int Vente
        {
            get { return _Vente; }
            set 
            {
                if (_Vente != value)
                {
                    _Vente = value;
                    Modif = true;
                };
            }
        }
        public int Solde
        {
            get { return _Solde; }
            set 
            {
                if (_Solde != value)
                {
                    _Solde = value;
                    Modif = true;
                };
            }
        }
        public decimal VentePa
        {
            get { return _VentePa; }
            set 
            {
                if (_VentePa != value)
                {
                    _VentePa = value;
                    Modif = true;
                };
            }
        }
        public decimal VentePv
        {
            get { return _VentePv; }
            set 
            {
                if (_VentePv != value)
                {
                    _VentePv = value;
                    Modif = true;
                };
            }
        }
        public decimal VentePvTheo
        {
            get { return _VentePvTheo; }
            set 
            {
                if (_VentePvTheo != value)
                {
                    _VentePvTheo = value;
                    Modif = true;
                };
            }
        }
        #endregion

        /// <summary>
        /// The date uses the "d" format, which is the short date pattern of the current culture, so
        /// keys built under different cultures differ for the same date.
        /// </summary>
        public string Cle()
        {
            return string.Format("{0}-{1}-{2}-{3}-{4}-{5}-{6}-{7}-{8:d}",No_Categorie1,
                                                                    No_Categorie2,
                                                                    No_Categorie3,
                                                                    No_Categorie4,
                                                                    No_Sous_famille,
                                                                    No_Marque,
                                                                    No_Magasin,
                                                                    No_Modele,
                                                                    Date);
        }

        /// <summary>
        /// Same eight identifiers in the same order and separators as CStock.Cle, without the date.
        /// A history record and a stock line for the same model and store therefore yield equal
        /// strings.
        /// </summary>
        public string CleStock()
        {
            return string.Format("{0}-{1}-{2}-{3}-{4}-{5}-{6}-{7}",    No_Categorie1,
                                                                    No_Categorie2,
                                                                    No_Categorie3,
                                                                    No_Categorie4,
                                                                    No_Sous_famille,
                                                                    No_Marque,
                                                                    No_Magasin,
                                                                    No_Modele);
        }

        /// <summary>
        /// Steps the caller's running totals back across this record by adding its sales and
        /// subtracting its receptions, then stores the result in this record. Because the totals
        /// are passed by ref, calling it on successive records carries them from one record to the
        /// next. Example: PStock 10, _Vente 3, Reception 5 gives 10 + 3 - 5 = 8, which becomes both
        /// PStock and Stock.
        /// </summary>
        public void DecStock(ref int PStock,ref decimal PStockPa,ref decimal PStockPv)
        {
            PStock = PStock + _Vente - Reception;
            PStockPa = PStockPa + _VentePa - ReceptionPa;
            // The value total uses _VentePvTheo for sales, not _VentePv.
            PStockPv = PStockPv + _VentePvTheo - ReceptionPv;
            // Assigning through the properties rather than the backing fields sets Modif whenever
            // the stored figures change.
            Stock = PStock;
            StockPa = PStockPa;
            StockPv = PStockPv;
        }
    }

    /// <summary>
    /// Carries the task's two settings in public fields. Its base class is generic over this type
    /// itself.
    /// </summary>
    public class CronArgsHistorique : SerializableXml<CronArgsHistorique>
    {
        public TypeDeRecolte TypeDeRecolte;
        public bool HPermanent;
    }

    /// <summary>
    /// One stock line. Its identifier fields default to empty strings, like those of CHistorique.
    /// </summary>
    class CStock
    {
        public string No_Categorie1 = "";
        public string No_Categorie2 = "";
        public string No_Categorie3 = "";
        public string No_Categorie4 = "";
        public string No_Sous_famille = "";
        public string No_Marque = "";
        public string No_Magasin = "";
        public string No_Modele = "";
        public string Code_Modele = "";
        public int Stock;
        public decimal Pa;
        public decimal Pv;

        /// <summary>
        /// The format matches CHistorique.CleStock exactly, so any change here must be made there
        /// too, or records stop pairing with their stock lines.
        /// </summary>
        public string Cle()
        {
            return string.Format("{0}-{1}-{2}-{3}-{4}-{5}-{6}-{7}",No_Categorie1,
                                                                    No_Categorie2,
                                                                    No_Categorie3,
                                                                    No_Categorie4,
                                                                    No_Sous_famille,
                                                                    No_Marque,
                                                                    No_Magasin,
                                                                    No_Modele);
        }
    }
}
