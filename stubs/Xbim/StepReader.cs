// Stand-in for xbim (Xbim.IO), which no registry here serves: reads the DATA section of an IFC file
// in STEP physical file format (ISO 10303-21) into records of #id, entity type and attribute values.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Xbim.IO
{
    public class StepReader
    {
        private readonly string text;
        private int pos;

        private StepReader(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Each record's values are a string (text, or an .ENUM. without its dots), a double, an int
        /// (a #id reference), a List of values, or null ($ and *). A typed value such as
        /// IFCLENGTHMEASURE(2.) gives its inner value.
        /// </summary>
        public static IEnumerable<(int Id, string Type, List<object> Args)> Read(string text)
        {
            var reader = new StepReader(text);
            reader.pos = text.IndexOf("DATA;", StringComparison.Ordinal) + 5;
            while (true)
            {
                reader.Skip();
                if (string.CompareOrdinal(text, reader.pos, "ENDSEC", 0, 6) == 0)
                {
                    yield break;
                }
                reader.pos++;
                int id = int.Parse(reader.Word(), CultureInfo.InvariantCulture);
                reader.Expect('=');
                reader.Skip();
                string type = reader.Word();
                var args = reader.List();
                reader.Expect(';');
                yield return (id, type, args);
            }
        }

        private void Skip()
        {
            while (char.IsWhiteSpace(text[pos]) || string.CompareOrdinal(text, pos, "/*", 0, 2) == 0)
            {
                pos = text[pos] == '/' ? text.IndexOf("*/", pos, StringComparison.Ordinal) + 2 : pos + 1;
            }
        }

        private void Expect(char c)
        {
            Skip();
            if (text[pos++] != c)
            {
                throw new FormatException("'" + c + "' expected at position " + (pos - 1));
            }
        }

        private string Word()
        {
            int start = pos;
            while (char.IsLetterOrDigit(text[pos]) || "_+-.".IndexOf(text[pos]) >= 0)
            {
                pos++;
            }
            return text.Substring(start, pos - start);
        }

        private List<object> List()
        {
            Expect('(');
            var values = new List<object>();
            Skip();
            if (text[pos] == ')')
            {
                pos++;
                return values;
            }
            do
            {
                values.Add(Value());
                Skip();
            } while (text[pos++] == ',');
            return values;
        }

        private object Value()
        {
            Skip();
            char c = text[pos];
            switch (c)
            {
                case '\'':
                    // The \X\, \X2\ and \S\ escapes of ISO 10303-21 stay in the text as written
                    // here, whereas xbim decodes them to characters.
                    var str = new System.Text.StringBuilder();
                    // A quote inside a string is written twice.
                    while (true)
                    {
                        int end = text.IndexOf('\'', pos + 1);
                        str.Append(text, pos + 1, end - pos - 1);
                        pos = end + 1;
                        if (text[pos] != '\'')
                        {
                            return str.ToString();
                        }
                        str.Append('\'');
                    }
                case '$':
                case '*':
                    pos++;
                    return null;
                // .T. and .F. come back as the strings "T" and "F" here, where xbim gives
                // booleans.
                case '.':
                    int dot = text.IndexOf('.', pos + 1);
                    string enumValue = text.Substring(pos + 1, dot - pos - 1);
                    pos = dot + 1;
                    return enumValue;
                case '#':
                    pos++;
                    return int.Parse(Word(), CultureInfo.InvariantCulture);
                case '(':
                    return List();
                case '"':
                    int quote = text.IndexOf('"', pos + 1);
                    string binary = text.Substring(pos + 1, quote - pos - 1);
                    pos = quote + 1;
                    return binary;
            }
            string word = Word();
            if (char.IsLetter(c))
            {
                var typed = List();
                return typed.Count > 0 ? typed[0] : null;
            }
            // An integer such as 5 is parsed as the double 5.0 here, since only #ids give an int,
            // whereas xbim keeps integer attributes as integers.
            return double.Parse(word, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
