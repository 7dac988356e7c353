// Stand-in for ILStandardLIB (the maker's standard library): units, resource texts, tokens and the
// string and number helpers the measurements module calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ILStandardLIB
{
    /// <summary>Length units by their base names, in metres.</summary>
    public static class UnitsLIB
    {
        static readonly Dictionary<string, double> m_Metres = new Dictionary<string, double>
        {
            { "Meter", 1 }, { "Centimeter", 0.01 }, { "Millimeter", 0.001 }, { "Kilometer", 1000 }
        };

        /// <summary>The base name of a unit alias; an unknown unit stays as it is.</summary>
        public static string GetBaseUnit(Dictionary<string, string> aliases, string unit)
        {
            string baseUnit;
            return aliases.TryGetValue(unit, out baseUnit) ? baseUnit : unit;
        }

        public static string GetDisplayUnit(Dictionary<string, string> baseToDisplay, string baseUnit)
        {
            string unit;
            return baseToDisplay.TryGetValue(baseUnit, out unit) ? unit : baseUnit;
        }

        /// <summary>How many "to" units make one "from" unit.</summary>
        public static double UnitToUnitCoef(Dictionary<string, string> aliases, string from, string to)
        {
            return m_Metres[GetBaseUnit(aliases, from)] / m_Metres[GetBaseUnit(aliases, to)];
        }
    }

    public static class ilStandardLIB
    {
        public static string ExecutingAssemblyFolder { get { return Path.GetDirectoryName(new Uri(typeof(ilStandardLIB).Assembly.CodeBase).LocalPath); } }

        /// <summary>The value of key in "Key=Value;Key=Value", or "".</summary>
        public static string ReadToken(string key, string source, string separator)
        {
            var token = source.Split(new[] { separator }, StringSplitOptions.None).FirstOrDefault(t => t.Trim().StartsWith(key + "="));
            return token == null ? string.Empty : token.Trim().Substring(key.Length + 1);
        }

        /// <summary>The resource texts, read from Resources.txt ("Key=Text" lines) beside the assemblies.</summary>
        public static class RsrcMngr
        {
            static Dictionary<string, string> m_Texts;

            public static string GetStrRsrc(string key)
            {
                if (m_Texts == null)
                    m_Texts = File.ReadAllLines(Path.Combine(ExecutingAssemblyFolder, "Resources.txt")).Where(l => l.Contains("="))
                        .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
                string text;
                return m_Texts.TryGetValue(key, out text) ? text : key;
            }
        }
    }

    public static class StringExt
    {
        public static int s2i(this string s, int def)
        {
            int i;
            return int.TryParse(s, out i) ? i : def;
        }

        public static bool IsNumeric(this string s)
        {
            double d;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }

        /// <summary>A number as shown (decimal comma) written for calculation (decimal point).</summary>
        public static string Num2Calc(this string s) { return s.Replace(',', '.'); }

        /// <summary>A stored value as shown: a date when it reads as one, else the text.</summary>
        public static object Num2View(this string s)
        {
            DateTime d;
            return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? (object)d : s;
        }

        public static bool IsZero(this double d) { return Math.Abs(d) < 1e-12; }
    }
}
