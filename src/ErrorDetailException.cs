/*
 * Defines two exceptions: one carries an integer error code with an optional byte sub-code, and
 * the other carries a message and exposes message strings that StringLookup supplies when the type
 * is first used.
 */
using System;

internal sealed class ErrorDetailException : ErrorBaseException
{
    public ErrorDetailException(int errorCode, byte subCode)
    {
        this.errorCode = errorCode;
        this.subCode = subCode;
    }

    public ErrorDetailException(int errorCode)
    {
        this.errorCode = errorCode;
        // Without a sub-code the value is 0, so a caller cannot tell an omitted sub-code from an
        // explicit 0.
        this.subCode = 0;
    }

    private readonly int errorCode;
    private readonly byte subCode;

    public int GetErrorCode()
    {
        return this.errorCode;
    }

    public int GetSubCode()
    {
        // The byte is widened to int, so the result is always 0 to 255.
        return this.subCode;
    }
}

internal sealed class StringResources : Exception
{
    public StringResources(string message) : base(message)
    {
    }

    public static string UnassignedCodePoint = StringLookup.smethod_1(674356374);
    public static string ProhibitedCharacter = StringLookup.smethod_1(674356399);
    public static string MixedDirections = StringLookup.smethod_1(674356288);
    public static string RightToLeftNotAtEnds = StringLookup.smethod_1(674356254);
}
