namespace DynamicCodes
{
    /// <summary>
    /// The object for which a <see cref="DynamicMathFormula"/> is evaluated: it gives the values
    /// of the variables that the formula names as var["Name"] (nombre[], entier[] and texte[] are
    /// the same with a cast).
    /// </summary>
    public interface IDynamicCaller
    {
        /// <summary>
        /// The value of a variable of the formula, boxed in the type the formula expects
        /// (decimal for nombre[], int for entier[], string for texte[]).
        /// </summary>
        object this[string Name] { get; }
    }
}
