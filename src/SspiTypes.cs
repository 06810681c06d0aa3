/// <summary>
/// The SSPI buffer types, as the native API numbers them.
/// </summary>
internal enum BufferKind
{
    Data = 1,
    Token = 2,
    Padding = 9,
    Stream = 10
}

/// <summary>
/// The security package a context is built with.
/// </summary>
internal enum ContextFlags
{
    Negotiate,
    Kerberos,
    Delegate
}
