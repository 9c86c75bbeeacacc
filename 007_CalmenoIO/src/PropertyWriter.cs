/*
 * Each call writes one tagged property record: the HeaderBlockType value as a 16-bit tag,
 * sizeParam as a 32-bit length, then the value in BinaryWriter's encoding. It then adds the
 * record's total bytes to sizeBlock. A sizeParam of 0 writes nothing and leaves sizeBlock
 * unchanged, so passing 0 omits the property.
 */
namespace Calmeno.IO
{
    public class PropertyWriter
    {
        /// <summary>
        /// sizeParam is not checked against the bytes written, so it must match the value's width:
        /// 2 for a ushort. sizeBlock then grows by 2 + 4 + 2 = 8.
        /// </summary>
        public static void Write(ushort property, System.IO.BinaryWriter bWrite, HeaderBlockType headerBlock, uint sizeParam, ref uint sizeBlock)
        {
            if (sizeParam != 0)
            {
                // The tag is the enum's own numeric value cast to ushort.
                bWrite.Write((ushort)headerBlock);
                bWrite.Write(sizeParam);
                bWrite.Write(property);
                sizeBlock = sizeBlock + 2 + 4 + sizeParam;
            }

        }
        public static void Write(float property, System.IO.BinaryWriter bWrite, HeaderBlockType headerBlock, uint sizeParam, ref uint sizeBlock)
        {
            if (sizeParam != 0)
            {
                bWrite.Write((ushort)headerBlock);
                bWrite.Write(sizeParam);
                bWrite.Write(property);
                sizeBlock = sizeBlock + 2 + 4 + sizeParam;
            }

        }

        /// <summary>
        /// A uint record takes sizeParam 4, adding 10 to sizeBlock.
        /// </summary>
        public static void Write(uint property, System.IO.BinaryWriter bWrite, HeaderBlockType headerBlock, uint sizeParam, ref uint sizeBlock)
        {
            if (sizeParam != 0)
            {
                bWrite.Write((ushort)headerBlock);
                bWrite.Write(sizeParam);
                bWrite.Write(property);
                sizeBlock = sizeBlock + 2 + 4 + sizeParam;
            }

        }

        public static void Write(byte[] property, System.IO.BinaryWriter bWrite, HeaderBlockType headerBlock, uint sizeParam, ref uint sizeBlock)
        {
            if (sizeParam != 0)
            {
                bWrite.Write((ushort)headerBlock);
                bWrite.Write(sizeParam);
                // BinaryWriter writes the array's bytes with no length prefix, so sizeParam is the
                // only record of its length.
                bWrite.Write(property);
                sizeBlock = sizeBlock + 2 + 4 + sizeParam;
            }

        }

        public static void Write(byte property, System.IO.BinaryWriter bWrite, HeaderBlockType headerBlock, uint sizeParam, ref uint sizeBlock)
        {
            if (sizeParam != 0)
            {
                bWrite.Write((ushort)headerBlock);
                bWrite.Write(sizeParam);
                bWrite.Write(property);
                sizeBlock = sizeBlock + 2 + 4 + sizeParam;
            }

        }

        public static void Write(bool property, System.IO.BinaryWriter bWrite, HeaderBlockType headerBlock, uint sizeParam, ref uint sizeBlock)
        {
            if (sizeParam != 0)
            {
                bWrite.Write((ushort)headerBlock);
                bWrite.Write(sizeParam);
                // A bool is written as one byte.
                bWrite.Write(property);
                sizeBlock = sizeBlock + 2 + 4 + sizeParam;
            }

        }

        /// <summary>
        /// Only R, G and B are written, three bytes in all; the alpha channel is not stored.
        /// </summary>
        public static void Write(System.Windows.Media.Color property, System.IO.BinaryWriter bWrite, HeaderBlockType headerBlock, uint sizeParam, ref uint sizeBlock)
        {
            if (sizeParam != 0)
            {
                bWrite.Write((ushort)headerBlock);
                bWrite.Write(sizeParam);
                bWrite.Write(property.R);
                bWrite.Write(property.G);
                bWrite.Write(property.B);
                sizeBlock = sizeBlock + 2 + 4 + sizeParam;
            }

        }
    }

}
