/*
 * Keeps appended byte arrays twice: as a linked list of chunks and as one MemoryStream holding
 * their concatenation. ToByteArray and ToString read the stream. Discard drops bytes from the
 * front of the list, then rebuilds the stream from what remains.
 */
using System;
using System.IO;
using System.Text;

internal sealed class ByteChunkBuffer
{
    private sealed class Chunk
    {
        public byte[] data;

        public Chunk next;
    }

    private Chunk head;

    private Chunk tail;

    private MemoryStream buffer = new MemoryStream();

    public void Append(byte[] bytes)
    {
        buffer.Write(bytes, 0, bytes.Length);
        if (tail == null)
        {
            tail = new Chunk();
            head = tail;
            // The chunk holds the caller's array itself, while the stream holds a copy, so the
            // array must not change after Append.
            head.data = bytes;
            return;
        }
        Chunk chunk = new Chunk();
        chunk.data = bytes;
        tail.next = chunk;
        tail = chunk;
    }

    public byte[] ToByteArray()
    {
        return buffer.ToArray();
    }

    public void Discard(int count)
    {
        int offset = 0;
        int remainder = -1;
        Chunk chunk = head;
        while (chunk != null)
        {
            if (offset + chunk.data.Length <= count)
            {
                if (offset + chunk.data.Length == count)
                {
                    chunk = chunk.next;
                    break;
                }
                offset += chunk.data.Length;
                chunk = chunk.next;
                continue;
            }
            // Example: with chunks of 3 and 5 bytes, Discard(4) skips the first chunk, then
            // remainder = 3+5-4 = 4, so the last four bytes of the second chunk are kept.
            remainder = offset + chunk.data.Length - count;
            break;
        }
        head = chunk;
        // Discarding the total length or more leaves no chunk, so both ends are cleared.
        if (head == null)
        {
            tail = null;
        }
        if (remainder > 0)
        {
            byte[] array = new byte[remainder];
            Buffer.BlockCopy(head.data, head.data.Length - remainder, array, 0, remainder);
            head.data = array;
        }
        buffer.SetLength(0L);
        chunk = head;
        while (chunk != null)
        {
            buffer.Write(chunk.data, 0, chunk.data.Length);
            chunk = chunk.next;
        }
    }

    public override string ToString()
    {
        byte[] bytes = ToByteArray();
        return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
    }
}
