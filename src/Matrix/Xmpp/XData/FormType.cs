namespace Matrix.Xmpp.XData
{
    /// <summary>
    /// The type of a data form; written in lower case.
    /// </summary>
    public enum FormType
    {
        Form,
        Submit,
        Cancel,
        Result
    }
}
