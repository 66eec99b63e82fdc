/*
 * Serves the fixed strings that the print layout uses: marker tags, the cell regex and its
 * replacement, the filler and the default font family. A static constructor restores the byte
 * table in place once. Each accessor then reads its own UTF-8 slice of the table and keeps the
 * result in a cache indexed by accessor, so each string is built only once. The accessors' offsets
 * follow one another with no gaps.
 */
namespace StringTables
{
    internal class StringTable
    {
        /// <summary>
        /// Reads count bytes from offset as UTF-8, stores the result under index, and returns it.
        /// The caller passes the index and offset for its own slice.
        /// </summary>
        private static string Decode(int index, int offset, int count)
        {
            string decStr = System.Text.Encoding.UTF8.GetString(encodedData, offset, count);
            decodedCache[index] = decStr;
            return decStr;
        }

        public static string DefaultFontFamily()
        {
            // Each accessor first checks its cache slot, and only on a miss decodes its fixed
            // slice.
            return decodedCache[0] != null ? decodedCache[0] : Decode(0, 0, 15);
        }

        public static string CellPattern()
        {
            return decodedCache[1] != null ? decodedCache[1] : Decode(1, 15, 37);
        }

        public static string EscapedNewLine()
        {
            return decodedCache[2] != null ? decodedCache[2] : Decode(2, 52, 2);
        }

        public static string LineBreak()
        {
            return decodedCache[3] != null ? decodedCache[3] : Decode(3, 54, 1);
        }

        public static string TableStart()
        {
            return decodedCache[4] != null ? decodedCache[4] : Decode(4, 55, 7);
        }

        public static string RowStart()
        {
            return decodedCache[5] != null ? decodedCache[5] : Decode(5, 62, 4);
        }

        public static string RowEnd()
        {
            return decodedCache[6] != null ? decodedCache[6] : Decode(6, 66, 5);
        }

        public static string CellReplacement()
        {
            return decodedCache[7] != null ? decodedCache[7] : Decode(7, 71, 2);
        }

        public static string Filler()
        {
            return decodedCache[8] != null ? decodedCache[8] : Decode(8, 73, 1);
        }

        public static string FillerReplacement()
        {
            return decodedCache[9] != null ? decodedCache[9] : Decode(9, 74, 1);
        }

        public static string TableEnd()
        {
            return decodedCache[10] != null ? decodedCache[10] : Decode(10, 75, 8);
        }

        public static string DashedLineMarker()
        {
            return decodedCache[11] != null ? decodedCache[11] : Decode(11, 83, 10);
        }

        public static string DashedLineTrim()
        {
            return decodedCache[12] != null ? decodedCache[12] : Decode(12, 93, 2);
        }

        public static string EmptyText()
        {
            return decodedCache[13] != null ? decodedCache[13] : Decode(13, 95, 0);
        }

        public static string CenterTag()
        {
            return decodedCache[14] != null ? decodedCache[14] : Decode(14, 95, 8);
        }

        public static string CenterTagEnd()
        {
            return decodedCache[15] != null ? decodedCache[15] : Decode(15, 103, 9);
        }

        public static string HeaderTag()
        {
            return decodedCache[16] != null ? decodedCache[16] : Decode(16, 112, 3);
        }

        /// <summary>
        /// One slot per accessor, indices 0 to 16; null means that slice has not been decoded yet.
        /// </summary>
        internal static string[] decodedCache;
        /// <summary>
        /// Holds the stored bytes until the static constructor restores them, and the restored
        /// bytes after that.
        /// </summary>
        internal static byte[] encodedData;

        static StringTable()
        {
            // The array has 17 slots, matching the 17 accessors.
            decodedCache = new string[17];
            encodedData = new byte[] {
                231,
                194,
                203,
                219,
                193,
                220,
                195,
                203,
                214,
                131,
                249,
                192,
                238,
                194,
                205,
                153,
                206,
                223,
                144,
                134,
                132,
                227,
                207,
                150,
                209,
                220,
                220,
                194,
                198,
                214,
                218,
                136,
                168,
                163,
                212,
                237,
                165,
                166,
                174,
                164,
                189,
                189,
                168,
                175,
                172,
                184,
                173,
                185,
                181,
                239,
                252,
                167,
                147,
                149,
                145,
                161,
                230,
                242,
                242,
                253,
                243,
                169,
                168,
                225,
                152,
                213,
                212,
                198,
                154,
                157,
                210,
                201,
                208,
                195,
                206,
                221,
                201,
                147,
                133,
                135,
                150,
                158,
                198,
                212,
                211,
                210,
                209,
                208,
                223,
                222,
                221,
                220,
                219,
                218,
                217,
                201,
                169,
                174,
                166,
                189,
                171,
                189,
                242,
                241,
                237,
                160,
                165,
                175,
                178,
                162,
                182,
                251,
                154,
                155,
                234
            };

            // Each byte is XORed with its own index and 170, in place, before any accessor reads
            // the table. Running this a second time would bring back the stored bytes, so it must
            // run only once.
            for (var i = 0; i < encodedData.Length; i++)
            {
                encodedData[i] = (byte)(encodedData[i] ^ i ^ 170);
            }
        }
    }
}
