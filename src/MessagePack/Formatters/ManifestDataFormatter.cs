/*
 * Writes ManifestData as a one-element MessagePack array whose only element is the mamanifests
 * string dictionary, or as nil for null. Deserialize reads by position: element 0 fills
 * mamanifests, and any further elements are skipped.
 */
using MessagePack;
using System.Collections.Generic;

namespace MessagePack.Formatters
{
    public sealed class ManifestDataFormatter : IMessagePackFormatter<ManifestData>
    {

        public int Serialize(ref byte[] bytes, int offset, ManifestData value, IFormatterResolver formatterResolver)
        {
            if (value == null) return MessagePackBinary.WriteNil(ref bytes, offset);
            
            var startOffset = offset;
            // The header count of 1 must match the single field written after it.
            offset += MessagePackBinary.WriteFixedArrayHeaderUnsafe(ref bytes, offset, 1);
            offset += formatterResolver.GetFormatterWithVerify<Dictionary<string, string>>().Serialize(ref bytes, offset, value.mamanifests, formatterResolver);
            return offset - startOffset;
        }

        public ManifestData Deserialize(byte[] bytes, int offset, IFormatterResolver formatterResolver, out int readSize)
        {
            if (MessagePackBinary.IsNil(bytes, offset)) { readSize = 1; return null; }

            var startOffset = offset;
            var length = MessagePackBinary.ReadArrayHeader(bytes, offset, out readSize);
            offset += readSize;

            var __mamanifests__ = default(Dictionary<string, string>);

            // Each pass adds the size of the element just read, so offset always points at the
            // next element.
            for (int i = 0; i < length; i++, offset += readSize)
            {
                var key = i;

                switch (key)
                {
                    case 0:
                        __mamanifests__ = formatterResolver.GetFormatterWithVerify<Dictionary<string, string>>().Deserialize(bytes, offset, formatterResolver, out readSize);
                        break;
                    default:
                        readSize = MessagePackBinary.ReadNextBlock(bytes, offset);
                        break;
                }
            }

            // readSize becomes the whole array span, not the size of the last element.
            readSize = offset - startOffset;

            var ____result = new ManifestData();
            ____result.mamanifests = __mamanifests__;
            return ____result;
        }
    }
} 
