/*
 * Static helpers that cut attribute values and element text out of a single line of XML-like text
 * by index arithmetic; the Database line scanners use them.
 */
using System;

namespace ZenroTec
{
    public class Xml
    {
        /// <summary>
        /// Repeats Replace until oldStr no longer occurs, which also removes occurrences that a
        /// replacement joins together. newStr must not contain oldStr, or the loop never ends.
        /// </summary>
        public static string eraseString(String EditStr, String oldStr, string newStr)
        {
            string strBuf = EditStr;
            while (strBuf.IndexOf(oldStr) != -1)
            {
                strBuf = strBuf.Replace(oldStr, newStr);
            }
            return strBuf;
        }

        /// <summary>
        /// Strips spaces and tabs, then parses the text between the first &gt; and the next &lt; as
        /// a float: "  &lt;value&gt; 1.5 &lt;/value&gt;" becomes "1.5", which gives 1.5.
        /// </summary>
        public static float getXmlValue(string _str)
        {
            _str = eraseString(_str, " ", "");
            _str = eraseString(_str, "\t", "");
            return float.Parse(_str.Substring(_str.IndexOf(">", 0) + 1, _str.IndexOf("<", _str.IndexOf(">", 0) + 1) - _str.IndexOf(">", 0) - 1));
        }

        /// <summary>
        /// Same, but the search for &gt; starts at _offset in the stripped string.
        /// </summary>
        public static float getXmlValue(int _offset, string _str)
        {
            _str = eraseString(_str, " ", "");
            _str = eraseString(_str, "\t", "");
            return float.Parse(_str.Substring(_str.IndexOf(">", _offset) + 1, _str.IndexOf("<", _str.IndexOf(">", _offset) + 1) - _str.IndexOf(">", _offset) - 1));
        }

        public static byte getXmlByte(string _str)
        {
            _str = eraseString(_str, " ", "");
            _str = eraseString(_str, "\t", "");
            return byte.Parse(_str.Substring(_str.IndexOf(">", 0) + 1, _str.IndexOf("<", _str.IndexOf(">", 0) + 1) - _str.IndexOf(">", 0) - 1));
        }

        public static uint getXmlUInt(string _str)
        {
            _str = eraseString(_str, " ", "");
            _str = eraseString(_str, "\t", "");
            return uint.Parse(_str.Substring(_str.IndexOf(">", 0) + 1, _str.IndexOf("<", _str.IndexOf(">", 0) + 1) - _str.IndexOf(">", 0) - 1));
        }

        /// <summary>
        /// Reads the element text as hexadecimal, so "&lt;id&gt;1A&lt;/id&gt;" gives 26.
        /// </summary>
        public static ushort getXmlUInt16ForHexStr(string _str)
        {
            _str = eraseString(_str, " ", "");
            _str = eraseString(_str, "\t", "");
            return Convert.ToUInt16(_str.Substring(_str.IndexOf(">", 0) + 1, _str.IndexOf("<", _str.IndexOf(">", 0) + 1) - _str.IndexOf(">", 0) - 1), 16);
        }

        public static uint getXmlUIntForHexStr(string _str)
        {
            _str = eraseString(_str, " ", "");
            _str = eraseString(_str, "\t", "");
            return Convert.ToUInt32(_str.Substring(_str.IndexOf(">", 0) + 1, _str.IndexOf("<", _str.IndexOf(">", 0) + 1) - _str.IndexOf(">", 0) - 1), 16);
        }

        public static string getXmlString(string _str)
        {
            return _str.Substring(_str.IndexOf("\"", 0) + 1, _str.IndexOf("\"", _str.IndexOf("\"", 0) + 1) - (_str.IndexOf("\"", 0) + 1));
        }

        /// <summary>
        /// Returns the text between the first double quote at or after _offset and the next one.
        /// With the offset of caption= in &lt;define name="A" caption="B"&gt;, the result is B. If
        /// the attribute is missing, the offset is -1 and IndexOf throws.
        /// </summary>
        public static string getXmlString(int _offset, string _str)
        {
            return _str.Substring(_str.IndexOf("\"", _offset) + 1, _str.IndexOf("\"", _str.IndexOf("\"", _offset) + 1) - (_str.IndexOf("\"", _offset) + 1));
        }

        /// <summary>
        /// Returns true only for the exact text true; True or 1 give false.
        /// </summary>
        public static bool getXmlBool(string _str)
        {
            _str = eraseString(_str, " ", "");
            _str = eraseString(_str, "\t", "");
            if (_str.Substring(_str.IndexOf(">", 0) + 1, _str.IndexOf("<", _str.IndexOf(">", 0) + 1) - _str.IndexOf(">", 0) - 1) == "true")
                return true;
            else return false;
        }

        public static string getXmlType(string _str)
        {
            _str = eraseString(_str, " ", "");
            _str = eraseString(_str, "\t", "");
            return _str.Substring(_str.IndexOf(">", 0) + 1, _str.IndexOf("<", _str.IndexOf(">", 0) + 1) - _str.IndexOf(">", 0) - 1);
        }
        public static string getXmlType(int _offset, string _str)
        {
            _str = eraseString(_str, " ", "");
            _str = eraseString(_str, "\t", "");
            return _str.Substring(_str.IndexOf(">", _offset) + 1, _str.IndexOf("<", _str.IndexOf(">", _offset) + 1) - _str.IndexOf(">", _offset) - 1);
        }


        /// <summary>
        /// Returns its argument unchanged; every line the loaders read passes through it.
        /// </summary>
        public static string Big5ToUTF8(string _txt)
        {
            return _txt;
        }
    }

}
