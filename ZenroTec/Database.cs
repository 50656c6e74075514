/*
 * Loads vehicle, spec and VSCode configuration into in-memory dictionaries by walking a directory
 * tree and scanning every file line by line for tag text, so each opening tag must sit on one line
 * together with its attributes. Each of the three nested loader classes keeps its own StreamReader
 * field. Its public setXxxBuf method opens a file into that field, and its private getXxx helpers
 * keep calling ReadLine on the same reader. Each helper consumes lines up to its own closing tag
 * and then returns to its caller, which carries on from the next line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;


namespace ZenroTec
{
    public class Database
    {
        public static Dictionary<String, _Dictionary_> DictionaryList = new Dictionary<string, _Dictionary_>();

        public class _Dictionary_
        {
            public DataGridViewRow Row;

            /// <summary>
            /// Builds a row shaped like the given grid's columns and fills its first two cells with
            /// _k and _tw. The grid needs at least two columns, or the Cells[1] assignment throws.
            /// </summary>
            public _Dictionary_(DataGridView _dgv, String _k, String _tw)
            {
                Row = new DataGridViewRow();
                Row.CreateCells(_dgv);
                Row.Cells[0].Value = _k;
                Row.Cells[1].Value = _tw;
            }
        }

        /// <summary>
        /// One named value: name and caption come from the opening tag's attributes, and fvalue
        /// comes from a &lt;value&gt; line, staying 0 if none is read.
        /// </summary>
        public class _define_
        {
            public String name = "";
            public String caption = "";
            public float fvalue;
            public _define_()
            { }
        }

        /// <summary>
        /// Reads Big5-encoded files into VehicleBuf, keyed by the car attribute of each &lt;vehicle
        /// tag.
        /// </summary>
        public class vehicle
        {
            public class _vehicle_
            {
                public string car;
                public string class_typ;
                public Dictionary<String, _define_> define;
                public _vehicle_() { }
            }

            /// <summary>
            /// Takes the &lt;define line the caller already read and pulls name and caption from
            /// it, then reads on until a line holding &lt;/define&gt;. Each &lt;value&gt; line on
            /// the way overwrites fvalue, so the last one wins. The loop tests the opening line
            /// first, so a define closed on that same line reads nothing more and keeps fvalue 0.
            /// </summary>
            private _define_ getDefine(string _str)
            {
                _define_ _def = new _define_();
                String StrBuf = _str;

                _def.name = Xml.getXmlString(StrBuf.IndexOf("name="), StrBuf);
                _def.caption = Xml.getXmlString(StrBuf.IndexOf("caption="), StrBuf);
                while (StrBuf.IndexOf("</define>") == -1)
                {
                    StrBuf = Xml.Big5ToUTF8(sr.ReadLine());
                    if (StrBuf.IndexOf("<value>", 0) != -1)
                        _def.fvalue = Xml.getXmlValue(StrBuf);
                }
                return _def;
            }

            /// <summary>
            /// Called right after a &lt;defines&gt; line and reads until &lt;/defines&gt;. Each
            /// define is keyed by its name attribute, so a repeated name replaces the earlier
            /// entry. The lines up to each &lt;/define&gt; are consumed inside getDefine.
            /// </summary>
            private Dictionary<String, _define_> getDefineBuf()
            {
                String StrBuf = "";
                Dictionary<String, _define_> _DefineBuf = new Dictionary<string, _define_>();
                while (StrBuf.IndexOf("</defines>") == -1)
                {
                    StrBuf = Xml.Big5ToUTF8(sr.ReadLine());
                    if (StrBuf.IndexOf("<define ", 0) != -1)
                    {
                        String Key = Xml.getXmlString(StrBuf.IndexOf("name="), StrBuf);
                        _DefineBuf[Key] = getDefine(StrBuf);
                    }
                }

                return _DefineBuf;
            }

            /// <summary>
            /// Reads one vehicle body up to &lt;/vehicle&gt; and keeps only its &lt;defines&gt;
            /// section; a vehicle without one leaves define null.
            /// </summary>
            private _vehicle_ getVehicle()
            {

                String StrBuf = "";
                _vehicle_ _vehicle = new _vehicle_();

                while (StrBuf.IndexOf("</vehicle>") == -1)
                {
                    StrBuf = Xml.Big5ToUTF8(sr.ReadLine());

                    if (StrBuf.IndexOf("<defines>", 0) != -1)
                        _vehicle.define = getDefineBuf();

                }

                return _vehicle;
            }

            /// <summary>
            /// Opens the file as Big5 into the shared sr field and scans it for &lt;vehicle tags.
            /// The class attribute is read from the opening line before getVehicle moves the reader
            /// on. A repeated car key replaces the earlier vehicle, even when it comes from another
            /// file.
            /// </summary>
            public void setVehicleBuf(string iDPath)
            {

                using (sr = new StreamReader(iDPath, System.Text.Encoding.GetEncoding("Big5")))
                {
                    while (sr.Peek() >= 0)
                    {
                        string StrBuf = Xml.Big5ToUTF8(sr.ReadLine());
                        if (StrBuf.IndexOf("<vehicle ") != -1)
                        {
                            string key = Xml.getXmlString(StrBuf.IndexOf("car="), StrBuf);
                            string val = Xml.getXmlString(StrBuf.IndexOf("class="), StrBuf);
                            VehicleBuf[key] = getVehicle();
                            // Set after getVehicle because getVehicle returns a fresh object that
                            // never sees the opening line.
                            VehicleBuf[key].car = key;
                            VehicleBuf[key].class_typ = val;
                        }

                    }
                }

            }
            private StreamReader sr;

            /// <summary>
            /// Depth-first: every file in the directory is loaded, whatever its extension, before
            /// recursing into each subdirectory. Files with no &lt;vehicle tag add nothing.
            /// </summary>
            public void searchVehicleFile(string _CfgDirPath)
            {
                string[] files = Directory.GetFiles(_CfgDirPath);
                string[] directories = Directory.GetDirectories(_CfgDirPath);

                for (int i = 0; i < files.Length; i++)
                {
                    setVehicleBuf(files[i]);
                }

                for (int i = 0; i < directories.Length; i++)
                {
                    searchVehicleFile(directories[i]);
                }
            }

            /// <summary>
            /// Filled by setVehicleBuf and never cleared, so searching several directories
            /// accumulates results.
            /// </summary>
            public Dictionary<string, _vehicle_> VehicleBuf = new Dictionary<string, _vehicle_>();
        }


        /// <summary>
        /// Reads UTF-8 spec files into SpecBuf, grouping the defines of each &lt;spec&gt; block
        /// first by class and then by version.
        /// </summary>
        public class spec
        {
            public class _spec_
            {
                public String CarClass = "";
                public Dictionary<String, Dictionary<String, _define_>> version = new Dictionary<string, Dictionary<string, _define_>>();
                public _spec_() { }
            }

            private _define_ getDefine(string _str)
            {
                _define_ _def = new _define_();
                String StrBuf = _str;

                _def.name = Xml.getXmlString(StrBuf.IndexOf("name="), StrBuf);
                _def.caption = Xml.getXmlString(StrBuf.IndexOf("caption="), StrBuf);
                while (StrBuf.IndexOf("</define>") == -1)
                {
                    StrBuf = Xml.Big5ToUTF8(sr.ReadLine());
                    if (StrBuf.IndexOf("<value>", 0) != -1)
                        _def.fvalue = Xml.getXmlValue(StrBuf);
                }
                return _def;
            }

            private Dictionary<String, _define_> getDefineBuf()
            {
                String StrBuf = "";
                Dictionary<String, _define_> _DefineBuf = new Dictionary<string, _define_>();
                while (StrBuf.IndexOf("</defines>") == -1)
                {
                    StrBuf = Xml.Big5ToUTF8(sr.ReadLine());
                    if (StrBuf.IndexOf("<define ", 0) != -1)
                    {
                        String Key = Xml.getXmlString(StrBuf.IndexOf("name="), StrBuf);
                        _DefineBuf[Key] = getDefine(StrBuf);
                    }
                }

                return _DefineBuf;
            }

            private StreamReader sr;

            /// <summary>
            /// Reads one spec body up to &lt;/spec&gt; and stores its defines under _version in a
            /// temporary _spec_; the caller copies only that entry out.
            /// </summary>
            private _spec_ getSpec(string _version)
            {
                String StrBuf = "";
                _spec_ _specbuf = new _spec_();

                while (StrBuf.IndexOf("</spec>") == -1)
                {
                    StrBuf = Xml.Big5ToUTF8(sr.ReadLine());

                    if (StrBuf.IndexOf("<defines>", 0) != -1)
                        _specbuf.version[_version] = getDefineBuf();
                }

                return _specbuf;
            }

            /// <summary>
            /// The spec block must contain &lt;defines&gt;; otherwise the lookup of
            /// _specbuf.version[version] throws KeyNotFoundException. Meeting the same class and
            /// version twice makes version.Add throw ArgumentException.
            /// </summary>
            public void setSpecBuf(string iDPath)
            {
                using (sr = new StreamReader(iDPath, System.Text.Encoding.UTF8))
                {
                    while (sr.Peek() >= 0)
                    {
                        string StrBuf = Xml.Big5ToUTF8(sr.ReadLine());
                        if (StrBuf.IndexOf("<spec ") != -1)
                        {
                            string SpecClass = Xml.getXmlString(StrBuf.IndexOf("class="), StrBuf);
                            // A class entry is created once and then shared, so versions from
                            // several blocks and files merge under it. For example, <spec
                            // class="A" version="1"> followed by <spec class="A" version="2">
                            // gives SpecBuf["A"].version the keys 1 and 2.
                            if (!SpecBuf.ContainsKey(SpecClass))
                                SpecBuf.Add(SpecClass, new _spec_());

                            string version = Xml.getXmlString(StrBuf.IndexOf("version="), StrBuf);
                            _spec_ _specbuf = getSpec(version);
                            SpecBuf[SpecClass].version.Add(version, _specbuf.version[version]);
                            SpecBuf[SpecClass].CarClass = SpecClass;
                        }

                    }
                }

            }


            public void searchSpecFile(string _CfgDirPath)
            {
                string[] files = Directory.GetFiles(_CfgDirPath);
                string[] directories = Directory.GetDirectories(_CfgDirPath);

                for (int i = 0; i < files.Length; i++)
                {
                    setSpecBuf(files[i]);
                }

                for (int i = 0; i < directories.Length; i++)
                {
                    searchSpecFile(directories[i]);
                }
            }

            public Dictionary<String, _spec_> SpecBuf = new Dictionary<string, _spec_>();

            Xml _Xml = new Xml();
        }

        /// <summary>
        /// Adds to the vehicle loader's buffer and returns true whenever the walk completes; errors
        /// from the walk come out as exceptions, not as false.
        /// </summary>
        public bool searchVehicleData(string _Dir)
        {
            _vehicle.searchVehicleFile(_Dir);

            return true;
        }

        public bool searchSpecData(string _Dir)
        {
            _spec.searchSpecFile(_Dir);

            return true;
        }

        public Database()
        { }

        public vehicle _vehicle = new vehicle();
        public spec _spec = new spec();

        /// <summary>
        /// Reads UTF-8 VSCode files into VSCodeBuf. A &lt;VSCode&gt; element holds &lt;region&gt;
        /// lines and &lt;compu spec=&gt; blocks. Each compu holds &lt;firmware version=&gt; blocks,
        /// and each firmware holds one &lt;parameters&gt; section and &lt;device id=&gt; blocks. In
        /// both places, a parameter lists &lt;exp format=&gt; lines.
        /// </summary>
        public class VSCode
        {

            /// <summary>
            /// A parsed rule expression. count numbers the tokens in order, and each token goes
            /// into exactly one of var, sign, value or block under its position, so walking keys 0
            /// to count-1 across the four dictionaries restores the sequence.
            /// </summary>
            public class _block_
            {
                public int count;
                public Dictionary<int, String> var = new Dictionary<int, string>();
                public Dictionary<int, String> sign = new Dictionary<int, string>();
                public Dictionary<int, float> value = new Dictionary<int, float>();

                public Dictionary<int, _block_> block = new Dictionary<int, _block_>();
            }

            public class _exp_
            {
                public _block_ block = new _block_();
                public string format = "";
                public string rule = "";
            }

            /// <summary>
            /// The expressions of one device, keyed by parameter name, each in file order.
            /// </summary>
            public class _compu_
            {
                public int id;
                public Dictionary<String, Dictionary<int, _exp_>> Parameter = new Dictionary<string, Dictionary<int, _exp_>>();
            }

            public class _VSparameter_
            {
                public Dictionary<String, Dictionary<int, _exp_>> Parameters = new Dictionary<string, Dictionary<int, _exp_>>();
                public Dictionary<int, _compu_> dev = new Dictionary<int, _compu_>();
            }
            /// <summary>
            /// region works as a set of names; spec maps a compu spec attribute to firmware version
            /// to that firmware's parameters and devices.
            /// </summary>
            public class _VSCode_
            {
                public String code = "";
                public String class_typ = "";
                public Dictionary<String, String> region = new Dictionary<string, String>();
                public Dictionary<String, Dictionary<String, _VSparameter_>> spec = new Dictionary<string, Dictionary<string, _VSparameter_>>();
            }

            /// <summary>
            /// Scans the string once. A parenthesised span, found by counting nesting depth, is
            /// parsed recursively into a child block. Each of + - * / &amp; | ^ ~ becomes a sign,
            /// text between two $ becomes a variable name, and text between [ and ] becomes a
            /// float; any other character is skipped. Example: "($a$*[3])-[1]" gives block[0]
            /// (var[0]="a", sign[1]="*", value[2]=3), then sign[1]="-" and value[2]=1, with count
            /// 3.
            /// </summary>
            public _block_ getBlock(string _str)
            {
                _block_ _blc = new _block_();
                _blc.count = 0;
                for (int i = 0; i < _str.Length; i++)
                {
                    if (_str[i] == '(')
                    {
                        string strBuf = "";
                        int count = 1;
                        for (int j = i + 1; j < _str.Length; j++)
                        {
                            if (_str[j] == '(') count++;
                            else if (_str[j] == ')') count--;

                            if (count == 0)
                            {
                                // i jumps to the closing parenthesis, so the inner characters are
                                // not scanned again at this level. The checks that follow see ')'
                                // and match nothing.
                                i = j;
                                break;
                            }
                            else
                            {
                                strBuf += _str[j];
                            }
                        }
                        _blc.block.Add(_blc.count++, getBlock(strBuf));
                    }

                    if (_str[i] == '+' || _str[i] == '-' || _str[i] == '*' || _str[i] == '/' || _str[i] == '&' || _str[i] == '|' || _str[i] == '^' || _str[i] == '~')
                    {
                        _blc.sign.Add(_blc.count++, _str[i].ToString());
                    }

                    if (_str[i] == '$')
                    {
                        string strBuf = "";
                        for (int j = i + 1; j < _str.Length; j++)
                        {
                            if (_str[j] == '$')
                            {
                                i = j;
                                break;
                            }
                            else
                            {
                                strBuf += _str[j];
                            }
                        }
                        _blc.var.Add(_blc.count++, strBuf);
                    }

                    if (_str[i] == '[')
                    {
                        string strBuf = "";
                        for (int j = i + 1; j < _str.Length; j++)
                        {
                            if (_str[j] == ']')
                            {
                                i = j;
                                break;
                            }
                            else
                            {
                                strBuf += _str[j];
                            }
                        }
                        // float.Parse follows the current culture's decimal separator and throws
                        // FormatException on text that is not a number.
                        _blc.value.Add(_blc.count++, float.Parse(strBuf));

                    }
                }
                return _blc;
            }

            /// <summary>
            /// The format attribute comes from the exp line; the rule comes from getXmlType,
            /// starting at the format= offset, and getBlock parses that rule.
            /// </summary>
            private _exp_ getExp(string strbuf)
            {
                _exp_ _exp = new _exp_();
                _exp.format = Xml.getXmlString(strbuf.IndexOf("format="), strbuf);
                _exp.rule = Xml.getXmlType(strbuf.IndexOf("format="), strbuf);
                _exp.block = getBlock(_exp.rule);
                return _exp;
            }

            private Dictionary<int, _exp_> getParameter()
            {
                String StrBuf = "";
                Dictionary<int, _exp_> _getParameter = new Dictionary<int, _exp_>();
                int count = 0;
                while (StrBuf.IndexOf("</parameter>") == -1)
                {
                    StrBuf = Xml.Big5ToUTF8(sr.ReadLine());
                    if (StrBuf.IndexOf("<exp ", 0) != -1)
                    {
                        _getParameter[count++] = getExp(StrBuf);
                    }
                }
                return _getParameter;
            }

            /// <summary>
            /// Reads one device body up to &lt;/device&gt;, keying each parameter's expressions by
            /// its name attribute; the caller fills in id.
            /// </summary>
            private _compu_ getCompu()
            {
                String StrBuf = "";
                _compu_ _getcompu = new _compu_();
                while (StrBuf.IndexOf("</device>") == -1)
                {
                    StrBuf = Xml.Big5ToUTF8(sr.ReadLine());
                    if (StrBuf.IndexOf("<parameter ", 0) != -1)
                    {
                        string sparameter = Xml.getXmlString(StrBuf.IndexOf("name="), StrBuf);
                        _getcompu.Parameter[sparameter] = getParameter();
                    }

                }
                return _getcompu;
            }

            /// <summary>
            /// Same as getCompu, but for the firmware-wide section ending at &lt;/parameters&gt;.
            /// </summary>
            private Dictionary<String, Dictionary<int, _exp_>> getParameters()
            {
                String StrBuf = "";
                Dictionary<String, Dictionary<int, _exp_>> _getParameters = new Dictionary<string, Dictionary<int, _exp_>>();
                while (StrBuf.IndexOf("</parameters>") == -1)
                {
                    StrBuf = Xml.Big5ToUTF8(sr.ReadLine());

                    if (StrBuf.IndexOf("<parameter ", 0) != -1)
                    {
                        string sparameter = Xml.getXmlString(StrBuf.IndexOf("name="), StrBuf);
                        _getParameters[sparameter] = getParameter();
                    }
                }
                return _getParameters;
            }

            /// <summary>
            /// Reads one firmware block up to &lt;/firmware&gt;. Devices are keyed by the id
            /// attribute, which int.Parse requires to be a decimal integer. A repeated id or a
            /// second &lt;parameters&gt; section replaces the earlier one.
            /// </summary>
            private _VSparameter_ getDeviceBuf()
            {
                String StrBuf = "";
                _VSparameter_ _DeviceBuf = new _VSparameter_();
                while (StrBuf.IndexOf("</firmware>") == -1)
                {
                    StrBuf = Xml.Big5ToUTF8(sr.ReadLine());
                    if (StrBuf.IndexOf("<parameters>", 0) != -1)
                    {
                        _DeviceBuf.Parameters = getParameters();
                    }
                    else if (StrBuf.IndexOf("<device ", 0) != -1)
                    {
                        int id = int.Parse(Xml.getXmlString(StrBuf.IndexOf("id=", 0), StrBuf));
                        _DeviceBuf.dev[id] = getCompu();
                        _DeviceBuf.dev[id].id = id;
                    }
                }
                return _DeviceBuf;
            }

            /// <summary>
            /// Reads one compu block up to &lt;/compu&gt;, keying each firmware's contents by its
            /// version attribute.
            /// </summary>
            private Dictionary<String, _VSparameter_> getSpecBuf()
            {
                String StrBuf = "";
                Dictionary<String, _VSparameter_> _SpecBuf = new Dictionary<string, _VSparameter_>();

                while (StrBuf.IndexOf("</compu>") == -1)
                {
                    StrBuf = Xml.Big5ToUTF8(sr.ReadLine());
                    if (StrBuf.IndexOf("<firmware ", 0) != -1)
                    {
                        string verson = Xml.getXmlString(StrBuf.IndexOf("version=", 0), StrBuf);
                        _SpecBuf[verson] = getDeviceBuf();
                    }
                }

                return _SpecBuf;
            }

            /// <summary>
            /// Reads one VSCode body up to &lt;/VSCode&gt;. Region names are stored as both key and
            /// value, and compu blocks are keyed by their spec attribute.
            /// </summary>
            private _VSCode_ getVSCode()
            {
                String StrBuf = "";
                _VSCode_ _vs = new _VSCode_();

                while (StrBuf.IndexOf("</VSCode>") == -1)
                {
                    StrBuf = Xml.Big5ToUTF8(sr.ReadLine());

                    if (StrBuf.IndexOf("<region ", 0) != -1)
                    {
                        string region = Xml.getXmlString(StrBuf.IndexOf("name="), StrBuf);
                        _vs.region[region] = region;
                    }
                    else if (StrBuf.IndexOf("<compu ", 0) != -1)
                    {
                        string specclass = Xml.getXmlString(StrBuf.IndexOf("spec="), StrBuf);
                        _vs.spec[specclass] = getSpecBuf();
                    }
                }

                return _vs;
            }

            /// <summary>
            /// Opens the file as UTF-8 into the shared sr field and loads each &lt;VSCode block.
            /// The name attribute becomes the key and code, and class becomes class_typ. A repeated
            /// name replaces the earlier entry.
            /// </summary>
            public void setVSCodeBuf(string iDPath)
            {
                using (sr = new StreamReader(iDPath, System.Text.Encoding.UTF8))
                {
                    while (sr.Peek() >= 0)
                    {
                        string StrBuf = Xml.Big5ToUTF8(sr.ReadLine());
                        if (StrBuf.IndexOf("<VSCode ") != -1)
                        {
                            string key = Xml.getXmlString(StrBuf.IndexOf("name="), StrBuf);
                            string val = Xml.getXmlString(StrBuf.IndexOf("class="), StrBuf);
                            VSCodeBuf[key] = getVSCode();
                            VSCodeBuf[key].code = key;
                            VSCodeBuf[key].class_typ = val;
                        }
                    }
                }

            }
            private StreamReader sr;

            public void searchVSCodeFile(string _CfgDirPath)
            {
                string[] files = Directory.GetFiles(_CfgDirPath);
                string[] directories = Directory.GetDirectories(_CfgDirPath);

                for (int i = 0; i < files.Length; i++)
                {
                    setVSCodeBuf(files[i]);
                }

                for (int i = 0; i < directories.Length; i++)
                {
                    searchVSCodeFile(directories[i]);
                }
            }

            public Dictionary<string, _VSCode_> VSCodeBuf = new Dictionary<string, _VSCode_>();
            Xml _Xml = new Xml();
        }

        public VSCode _VSCode = new VSCode();

        public bool searchVSCodeData(string _Dir)
        {
            _VSCode.searchVSCodeFile(_Dir);

            return true;
        }
    }
}
