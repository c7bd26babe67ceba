/*
 * Decodes length-prefixed UTF-16 strings from a byte table that is loaded once from an embedded
 * resource.
 */
namespace A
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Text;

    internal class ResourceStrings
    {
        public ResourceStrings()
        {
        }

        /// <summary>
        /// offset points at a length prefix. A first byte below 0x80 is the length itself, a
        /// top-bit pattern of 10 gives a 14-bit length over two bytes, and 11 gives a 30-bit length
        /// over four. For example, bytes 0x81 0x02 give 0x102, which is 258 bytes or 129
        /// characters. Results are interned.
        /// </summary>
        internal static string Get(int offset)
        {
            int count = 0;
            if ((data[offset] & 0x80) == 0)
            {
                count = data[offset++];
            }
            else if ((data[offset] & 0x40) == 0)
            {
                count = (data[offset] & -129) << 8;
                count |= data[offset + 1];
                offset += 2;
            }
            else
            {
                count = (data[offset] & -193) << 0x18;
                count |= data[offset + 1] << 0x10;
                count |= data[offset + 2] << 8;
                count |= data[offset + 3];
                offset += 4;
            }
            if (count <= 0)
            {
                return string.Empty;
            }
            string str = Encoding.Unicode.GetString(data, offset, count);
            return string.Intern(str);
        }

        internal static readonly byte[] data;

        /// <summary>
        /// The resource name is Base64 text decoded as UTF-8, and MSC.I turns the resource stream
        /// into the table.
        /// </summary>
        static ResourceStrings()
        {
            if (data == null)
            {
                string name = "Q29ubmVjdGlvbkRhdGFDb2xsZWN0b3Ik";
                byte[] bytes = Convert.FromBase64String(name);
                name = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
                data = MSC.I(97L, stream);
            }
        }
    }
}
