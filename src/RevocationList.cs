/// <summary>
/// The licences that were revoked. The code holds none to list.
/// </summary>
internal static class RevocationList
{
    internal static bool smethod_0(string license)
    {
        return false;
    }
}
