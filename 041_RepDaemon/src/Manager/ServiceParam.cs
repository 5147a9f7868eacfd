namespace RepDaemon.Manager
{
    /// <summary>
    /// A parameter value the manager sets (task «Update» of ManagerLink): its code, the variant it is for
    /// ("magasins:&lt;code&gt;" for a store; null: the general value) and the value (null: the
    /// default).
    /// </summary>
    public class ServiceParam
    {
        public string Code { get; set; }

        public string Variant { get; set; }

        public string Value { get; set; }
    }
}
