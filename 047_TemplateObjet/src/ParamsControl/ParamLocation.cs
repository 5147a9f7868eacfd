namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// Where a parameter's value is stored and for whom it holds.
    /// </summary>
    public enum ParamLocation
    {
        /// <summary>Held by the controller of the replication service.</summary>
        AAController,
        /// <summary>Held by the store the replication service serves.</summary>
        RepMagasin,
        /// <summary>Held by the machine the replication service runs on.</summary>
        RepMachine,
        /// <summary>Read from the YAML settings of the product.</summary>
        Yaml,
        /// <summary>Held by the store and signalled to the remote server.</summary>
        RemoteSignal,
        /// <summary>Held for the ordering screens.</summary>
        ccCommande,
    }
}
