namespace IOLicence
{
    /// <summary>
    /// One metric of the service, as sent to the manager: its code and its value as text.
    /// </summary>
    public class MetricData
    {
        public string Code { get; private set; }
        public string Value { get; private set; }

        public MetricData(string code, string value)
        {
            Code = code;
            Value = value ?? "";
        }
    }
}
