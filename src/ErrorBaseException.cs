using System;

/// <summary>
/// The base of the exceptions the XML tokenizer throws for input it cannot take.
/// </summary>
internal class ErrorBaseException : Exception
{
}
