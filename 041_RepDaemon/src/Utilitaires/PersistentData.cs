/*
 * Keeps one value of type T in a file under the daemon zone folder and caches it in memory after
 * the first read. The file is named after the data name, licence id and NUR. Values are stored as
 * JSON or through T's TypeDescriptor converter. Writing the default value deletes the file
 * instead, and a missing file reads back as the default.
 */
namespace RepDaemon.Utilitaires
{
    using System;
    using System.IO;
    using Newtonsoft.Json;

    using LoadResources;

    public class PersistentData<T>
    {
        readonly string _DataFilename;
        readonly T _DefaultValue;
        readonly string _CacheDefaultValueString;

        T _CacheValue;
        string _CacheValueString;
        bool _CacheValid = false;

        private bool _ModeJSON;

        public T Data
        {
            get
            {
                // The file is read only on first access; later outside changes to it are not seen
                // by this instance.
                if (!this._CacheValid)
                {
                    if (File.Exists(this._DataFilename))
                    {
                        using (StreamReader sr = new StreamReader(this._DataFilename))
                            this._CacheValueString = sr.ReadToEnd();

                        if (_ModeJSON)
                            this._CacheValue = JsonConvert.DeserializeObject<T>(this._CacheValueString);
                        else
                            this._CacheValue = (T)System.ComponentModel.TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(this._CacheValueString);
                    }
                    else
                    {
                        this._CacheValue = this._DefaultValue;
                    }

                    this._CacheValid = true;
                }

                return this._CacheValue;
            }
            set
            {
                // Comparison is on serialized text: text equal to the default deletes the file,
                // and text equal to the last read or written text skips the write.
                var js = _ModeJSON ?
                    JsonConvert.SerializeObject(value) :
                    System.ComponentModel.TypeDescriptor.GetConverter(typeof(T)).ConvertToString(value) as string;

                // Efface le fichier
                if (js == this._CacheDefaultValueString)
                {
                    File.Delete(this._DataFilename);
                }
                // Crée le cache que si la valeur change !
                else if (this._CacheValueString != js)
                {
                    using (StreamWriter sw = new StreamWriter(this._DataFilename))
                        sw.Write(js);
                }

                this._CacheValueString = js;
                this._CacheValue = value;
                this._CacheValid = true;
            }
        }

        public PersistentData(RepDaemon daemon, string dataName, T defaultValue, bool json = false)
        {
            _ModeJSON = json;

            if (daemon.Environment == null)
            {
                throw new Exception(LoadResources.LoadPack.Translate("Les variables persistantes ne peuvent pas fonctionner si le service n'est pas activé !"));
            }

            // Licence id and NUR in the name keep separate values per licence and station; the
            // check above is needed because both come from Environment.
            this._DataFilename = Path.Combine(daemon.Config.ZonePath, dataName + "." + daemon.Environment.LicenceID + "." + daemon.Environment.NUR.ToString());
            this._DefaultValue = defaultValue;
            this._CacheDefaultValueString = json ?
                JsonConvert.SerializeObject(this._DefaultValue) :
                System.ComponentModel.TypeDescriptor.GetConverter(typeof(T)).ConvertToString(this._DefaultValue);
        }

        public void Flush()
        {
            // Reassigning serializes the value again. Changes made inside a mutable T after
            // reading are written out when their text differs from the cached text; an unchanged
            // value writes nothing.
            this.Data = this.Data;
        }
    }
}
