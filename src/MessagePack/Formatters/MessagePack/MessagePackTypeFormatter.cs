/*
 * MessagePack formatter that writes a MessagePackType enum as a MessagePack byte value and reads
 * it back by casting the byte to the enum.
 */
using MessagePack;

namespace MessagePack.Formatters.MessagePack
{
    public sealed class MessagePackTypeFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MessagePack.MessagePackType>
    {
        public int Serialize(ref byte[] bytes, int offset, global::MessagePack.MessagePackType value, global::MessagePack.IFormatterResolver formatterResolver)
        {
            // The return value is the number of bytes written, which callers use to advance their
            // offset; on the read side, readSize reports the bytes consumed.
            return global::MessagePack.MessagePackBinary.WriteByte(ref bytes, offset, (byte)value);
        }
    
        public global::MessagePack.MessagePackType Deserialize(byte[] bytes, int offset, global::MessagePack.IFormatterResolver formatterResolver, out int readSize)
        {
            return (global::MessagePack.MessagePackType)global::MessagePack.MessagePackBinary.ReadByte(bytes, offset, out readSize);
        }
    }
}
