// Stand-in for the Code7248.word_reader library, which NuGet does not serve, written from its callers.
using System;
using System.IO;
using System.Text;
using OpenMcdf;

namespace Code7248.word_reader {
    /// <summary>
    /// Reads the main document text of a Word 97-2003 binary .doc (MS-DOC): the FIB in the
    /// WordDocument stream points to the Clx in the table stream, whose piece table tells where
    /// each run of text lies. Paragraph marks stay as "\r".
    /// </summary>
    public class TextExtractor {
        private readonly string path;

        public TextExtractor(string path) {
            this.path = path;
        }

        public string ExtractText() {
            using (RootStorage root = RootStorage.OpenRead(path)) {
                byte[] doc = ReadAll(root, "WordDocument");
                if (BitConverter.ToUInt16(doc, 0) != 0xA5EC) throw new InvalidDataException("Not a Word 97-2003 document.");
                ushort flags = BitConverter.ToUInt16(doc, 0x0A);
                if ((flags & 0x0100) != 0) throw new InvalidDataException("The document is encrypted.");
                byte[] table = ReadAll(root, (flags & 0x0200) != 0 ? "1Table" : "0Table");

                // FibBase (32 bytes), then csw + FibRgW97, cslw + FibRgLw97, cbRgFcLcb + FibRgFcLcb97.
                int pos = 32;
                pos += 2 + BitConverter.ToUInt16(doc, pos) * 2;
                int rgLw = pos + 2;
                int ccpText = BitConverter.ToInt32(doc, rgLw + 12);
                pos = rgLw + BitConverter.ToUInt16(doc, pos) * 4;
                int fcClx = BitConverter.ToInt32(doc, pos + 2 + 33 * 8);
                int lcbClx = BitConverter.ToInt32(doc, pos + 2 + 33 * 8 + 4);
                if (lcbClx <= 0) throw new InvalidDataException("The document has no piece table.");

                // Clx: any number of Prc (0x01, cbGrpprl, grpprl), then one Pcdt (0x02, lcb, PlcPcd).
                int i = fcClx;
                while (table[i] == 0x01) i += 3 + BitConverter.ToInt16(table, i + 1);
                if (table[i] != 0x02) throw new InvalidDataException("The piece table is damaged.");
                int lcb = BitConverter.ToInt32(table, i + 1);
                int plc = i + 5;
                int pieces = (lcb - 4) / 12;

                Encoding cp1252 = Encoding.GetEncoding(1252);
                StringBuilder sb = new StringBuilder(ccpText);
                for (int k = 0; k < pieces && sb.Length < ccpText; k++) {
                    int cpStart = BitConverter.ToInt32(table, plc + k * 4);
                    int cpEnd = BitConverter.ToInt32(table, plc + (k + 1) * 4);
                    int count = Math.Min(cpEnd - cpStart, ccpText - sb.Length);
                    uint fc = BitConverter.ToUInt32(table, plc + (pieces + 1) * 4 + k * 8 + 2);
                    if ((fc & 0x40000000) != 0) {
                        sb.Append(cp1252.GetString(doc, (int)(fc & ~0x40000000u) / 2, count));
                    } else {
                        sb.Append(Encoding.Unicode.GetString(doc, (int)fc, count * 2));
                    }
                }
                return sb.ToString();
            }
        }

        private static byte[] ReadAll(RootStorage root, string name) {
            using (CfbStream stream = root.OpenStream(name)) {
                MemoryStream ms = new MemoryStream();
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
