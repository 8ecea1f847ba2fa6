/*
 * Writes LazyElemData as a four-element MessagePack array, with elemset, elem2RealtimeBase,
 * elem2circle and elem2MatenBase at positions 0 to 3, each written by the resolver's dictionary
 * formatter. Deserialize reads fields by array position, not by name, so the order here must match
 * the switch cases there. A null value maps to nil in both directions.
 */
using MessagePack;
using System.Collections.Generic;

namespace MessagePack.Formatters
{
    public sealed class LazyElemDataFormatter : IMessagePackFormatter<LazyElemData>
    {
        public int Serialize(ref byte[] bytes, int offset, LazyElemData value, IFormatterResolver formatterResolver)
        {
            if (value == null) return MessagePackBinary.WriteNil(ref bytes, offset);
            
            var startOffset = offset;
            // The header count of 4 must equal the number of fields written below, or a reader
            // would misplace every later value.
            offset += MessagePackBinary.WriteFixedArrayHeaderUnsafe(ref bytes, offset, 4);
            offset += formatterResolver.GetFormatterWithVerify<Dictionary<int, string>>().Serialize(ref bytes, offset, value.elemset, formatterResolver);
            offset += formatterResolver.GetFormatterWithVerify<Dictionary<int, int>>().Serialize(ref bytes, offset, value.elem2RealtimeBase, formatterResolver);
            offset += formatterResolver.GetFormatterWithVerify<Dictionary<int, int>>().Serialize(ref bytes, offset, value.elem2circle, formatterResolver);
            offset += formatterResolver.GetFormatterWithVerify<Dictionary<int, int>>().Serialize(ref bytes, offset, value.elem2MatenBase, formatterResolver);
            // The return value is the total number of bytes written, header included, which lets
            // callers advance their own offset.
            return offset - startOffset;
        }

        public LazyElemData Deserialize(byte[] bytes, int offset, IFormatterResolver formatterResolver, out int readSize)
        {
            // A nil marker is a single byte, so that is all that is consumed.
            if (MessagePackBinary.IsNil(bytes, offset)) { readSize = 1; return null; }

            var startOffset = offset;
            var length = MessagePackBinary.ReadArrayHeader(bytes, offset, out readSize);
            offset += readSize;

            var __elemset__ = default(Dictionary<int, string>);
            var __elem2RealtimeBase__ = default(Dictionary<int, int>);
            var __elem2circle__ = default(Dictionary<int, int>);
            var __elem2MatenBase__ = default(Dictionary<int, int>);


            for (int i = 0; i < length; i++, offset += readSize)
            {
                // The key is the element's position in the array, and it selects which field that
                // element fills.
                var key = i;

                switch (key)
                {
                    case 0:
                        __elemset__ = formatterResolver.GetFormatterWithVerify<Dictionary<int, string>>().Deserialize(bytes, offset, formatterResolver, out readSize);
                        break;
                    case 1:
                        __elem2RealtimeBase__ = formatterResolver.GetFormatterWithVerify<Dictionary<int, int>>().Deserialize(bytes, offset, formatterResolver, out readSize);
                        break;
                    case 2:
                        __elem2circle__ = formatterResolver.GetFormatterWithVerify<Dictionary<int, int>>().Deserialize(bytes, offset, formatterResolver, out readSize);
                        break;
                    case 3:
                        __elem2MatenBase__ = formatterResolver.GetFormatterWithVerify<Dictionary<int, int>>().Deserialize(bytes, offset, formatterResolver, out readSize);
                        break;
                    default:
                        // Elements past index 3 are skipped whole, so an array with more fields
                        // still reads. Fields missing from a shorter array stay null.
                        readSize = MessagePackBinary.ReadNextBlock(bytes, offset);
                        break;
                }
            }

            // readSize is overwritten with the total span consumed, replacing the size of the last
            // element read.
            readSize = offset - startOffset;

            var ____result = new LazyElemData();
            ____result.elemset = __elemset__;
            ____result.elem2RealtimeBase = __elem2RealtimeBase__;
            ____result.elem2circle = __elem2circle__;
            ____result.elem2MatenBase = __elem2MatenBase__;
            return ____result;
        }
    }

}
