namespace LoadResources
{
    /// <summary>
    /// A text to translate with its arguments, kept apart so that it is translated when shown.
    /// </summary>
    public class LString
    {
        public readonly string Format;
        public readonly object[] Args;

        LString(string format, object[] args)
        {
            Format = format;
            Args = args;
        }

        public static LString From(string format, params object[] args)
        {
            return new LString(format, args);
        }

        public string Translate()
        {
            return LoadPack.StringFormat(Format, Args);
        }

        public override string ToString()
        {
            return Translate();
        }
    }
}
