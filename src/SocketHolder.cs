using System.Net.Sockets;

/// <summary>
/// Mutable wrapper, so the socket can be replaced while the holder itself is shared.
/// </summary>
internal sealed class SocketHolder
{
    private Socket socket;

    public SocketHolder(Socket socket)
    {
        SetSocket(socket);
    }

    public Socket GetSocket()
    {
        return socket;
    }

    public void SetSocket(Socket value)
    {
        socket = value;
    }
}
