/*
 * Splits a free-form phone number into dial prefix, country code, area code and remaining number,
 * using a table of codes. The table comes from the embedded PhoneCodes XML in the constructor and
 * can be extended with Load or AddCode; Save writes it back. A row with an empty area code is a
 * country code, and any other row is an area code tied to a country code. Assigning Input runs
 * ParseNumber at once, so DefaultCountryCode and any extra codes must be in place first.
 * Exceptions in the constructor, ParseNumber and Save go to the Error event instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VELTEVIK.Types.DataConversion;
using VELTEVIK.Types;

namespace VELTEVIK.DataConversion
{
    public class PhoneSplitter
    {
        #region Variablen, Enums
        public delegate void ErrorHandler(string message, string trace);

        #endregion

        #region Properties

        private XmlWrapper XmlClient { get; set; }

        private string _Input = "";
        /// <summary>
        /// Reading returns the raw text last assigned; the split parts are only in the other
        /// properties.
        /// </summary>
        public string Input
        {
            get
            {
                return _Input;
            }
            set
            {
                _Input = value;
                ParseNumber();
            }
        }

        /// <summary>
        /// After parsing this holds the prefix ("+" or "00") joined to the matched code, e.g.
        /// "+49". A prefix with no matching country code leaves just "+" or "00".
        /// </summary>
        public string CountryCode { get; set; }

        public string AreaCode { get; set; }

        public string Number { get; set; }

        public string Country { get; set; }

        /// <summary>
        /// Consulted only when the input has no recognised country code. A parse of non-empty input
        /// strips a leading "+" and then a leading "00" from this property itself, so it reads back
        /// in bare form afterwards.
        /// </summary>
        public string DefaultCountryCode { get; set; }

        #endregion


        #region Events

        public event ErrorHandler Error;


        protected void OnError(string message, string trace)
        {
            if (Error != null)
                Error(message, trace);
        }

        #endregion


        public char CountryCodeSplitter = ']';

        public char AreaCodeSplitter = '/';

        #region Constructors

        /// <summary>
        /// Starts every result as an empty string and fills Codes from the embedded table. No Error
        /// handler can be attached before the constructor returns, so any earlier failure is not
        /// reported. Codes keeps whatever rows were added before it.
        /// </summary>
        public PhoneSplitter()
        {
            try
            {
                CountryCode = "";
                AreaCode = "";
                Number = "";
                Country = "";

                XmlClient = new XmlWrapper();

                XmlClient.LoadFromXml(Properties.Resources.PhoneCodes);

                // On a fresh wrapper GoToFirst falls through to the root's first child. Nodes that
                // are not elements named phonecode, text nodes included, fail the name test and
                // are skipped.
                if (XmlClient.GoToFirst())
                    do
                    {
                        if (XmlClient.CurrentName == "phonecode")
                        {
                            PhoneSplitterCodes c = new PhoneSplitterCodes();


                            c.CountryCode = XmlClient.GetAttributeFromCurrent("countrycode");
                            c.Country = XmlClient.GetAttributeFromCurrent("country");
                            c.AreaCode = XmlClient.GetAttributeFromCurrent("areacode");


                            Codes.Add(c);

                        }
                    } while (XmlClient.GoToNext());



            }
            catch (Exception ex)
            {

                OnError(ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Appends this XML's phonecode rows to Codes without clearing it, so duplicates stay and
        /// earlier rows win first-match lookups. It also replaces XmlClient, so Save then writes
        /// under this document's root. Exceptions propagate to the caller.
        /// </summary>
        public void Load(string xmlString)
        {
            XmlClient = new XmlWrapper();

            XmlClient.LoadFromXml(xmlString);

            if (XmlClient.GoToFirst())
                do
                {
                    if (XmlClient.CurrentName == "phonecode")
                    {
                        PhoneSplitterCodes c = new PhoneSplitterCodes();


                        c.CountryCode = XmlClient.GetAttributeFromCurrent("countrycode");
                        c.Country = XmlClient.GetAttributeFromCurrent("country");
                        c.AreaCode = XmlClient.GetAttributeFromCurrent("areacode");


                        Codes.Add(c);

                    }
                } while (XmlClient.GoToNext());
        }

        #endregion

        #region Funktionen

        /// <summary>
        /// One table row; an empty AreaCode means the row describes a country code.
        /// </summary>
        private class PhoneSplitterCodes
        {
            public string CountryCode = "";
            public string AreaCode = "";
            public string Country = "";
        }

        private List<PhoneSplitterCodes> Codes = new List<PhoneSplitterCodes>();

        /// <summary>
        /// Keeps only the characters '0' to '9', in order, e.g. "(030) 12-34" gives "0301234". Null
        /// or empty input is returned as is.
        /// </summary>
        private string removeNaN(string str)
        {
            if (string.IsNullOrEmpty(str))
                return str;

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < str.Length; i++)
            {
                bool isNaN = false;
                if (str[i] == '0')
                    isNaN = true;

                if (str[i] == '1')
                    isNaN = true;

                if (str[i] == '2')
                    isNaN = true;

                if (str[i] == '3')
                    isNaN = true;

                if (str[i] == '4')
                    isNaN = true;

                if (str[i] == '5')
                    isNaN = true;

                if (str[i] == '6')
                    isNaN = true;

                if (str[i] == '7')
                    isNaN = true;

                if (str[i] == '8')
                    isNaN = true;

                if (str[i] == '9')
                    isNaN = true;

                if (isNaN)
                    sb.Append(str[i].ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Drops leading non-digits but never shortens the text below one character, e.g. " -1234"
        /// gives "1234" and " -" gives "-".
        /// </summary>
        private string trimNaN(string input)
        {
            List<string> NaN = new List<string>();
            NaN.Add("0");
            NaN.Add("1");
            NaN.Add("2");
            NaN.Add("3");
            NaN.Add("4");
            NaN.Add("5");
            NaN.Add("6");
            NaN.Add("7");
            NaN.Add("8");
            NaN.Add("9");

            if (!string.IsNullOrEmpty(input))
                while (input.Length > 1 && !NaN.Contains(input.Substring(0, 1)))
                    input = input.Substring(1);

            return input;
        }

        /// <summary>
        /// With rows {49, ""} and {49, "030"}, "+49 30 1234" loses "+" and "49", leaving " 30 1234"
        /// with digits "301234". "030" matches only once a 0 is prepended, so AreaCode is "30",
        /// Number is "1234" and CountryCode becomes "+49".
        /// </summary>
        private void ParseNumber()
        {
            try
            {
                CountryCode = "";
                AreaCode = "";
                Number = "";
                Country = "";

                string _in = _Input.ToVeltevikString().Trim();

                string digits = "";
                bool hadPrefix = false;

                List<PhoneSplitterCodes> areaCodes = null;

                string prefix = "";

                // Empty input returns before DefaultCountryCode is normalised, leaving all results
                // empty.
                if (string.IsNullOrEmpty(_in))
                {
                    return;
                }

                if (!string.IsNullOrEmpty(DefaultCountryCode) && DefaultCountryCode.StartsWith("+"))
                {
                    DefaultCountryCode = DefaultCountryCode.Substring(1);
                }

                if (!string.IsNullOrEmpty(DefaultCountryCode) && DefaultCountryCode.StartsWith("00"))
                {
                    DefaultCountryCode = DefaultCountryCode.Substring(2);
                }



                if (_in.StartsWith("-"))
                {
                    Number = _in;
                    return;
                }

                if (_in.StartsWith("+"))
                {
                    prefix = "+";
                    _in = _in.Substring(1);
                    hadPrefix = true;
                }
                // Both checks run in turn, so "+00..." loses both and the prefix ends as "00".
                if (_in.StartsWith("00"))
                {
                    prefix = "00";
                    _in = _in.Substring(2);
                    hadPrefix = true;
                }




                // Country codes are looked for only after a prefix, so "049..." goes straight to
                // area matching. Country rows are tried longest first, so "49" wins over a row "4"
                // that shares its start.
                if (hadPrefix)
                {
                    foreach (PhoneSplitterCodes code in Codes.FindAll(item => item.AreaCode == "").OrderByDescending(item => item.CountryCode.Length))
                    {
                        if (_in.StartsWith(code.CountryCode))
                        {
                            CountryCode = code.CountryCode;
                            Country = code.Country;
                            _in = _in.Substring(CountryCode.Length);
                            break;
                        }
                    }
                }

                digits = removeNaN(_in);

                // Candidate area codes come from the recognised country, otherwise from
                // DefaultCountryCode, otherwise from every country.
                if (!string.IsNullOrEmpty(CountryCode))
                {
                    areaCodes = Codes.FindAll(item => item.CountryCode == CountryCode && !string.IsNullOrEmpty(item.AreaCode));
                }
                else if (!string.IsNullOrEmpty(DefaultCountryCode))
                {
                    areaCodes = Codes.FindAll(item => item.CountryCode == DefaultCountryCode && !string.IsNullOrEmpty(item.AreaCode));
                }
                else
                {
                    areaCodes = Codes.FindAll(item => !string.IsNullOrEmpty(item.AreaCode));
                }

                // The first hit in list order wins, and Country is overwritten from it. The second
                // branch handles a number written without a leading zero: "301234" matches "030"
                // as "0301234", and AreaCode keeps "30" as typed.
                foreach (PhoneSplitterCodes code in areaCodes)
                {
                    if (digits.StartsWith(code.AreaCode))
                    {
                        AreaCode = code.AreaCode;
                        Country = code.Country;

                        break;
                    }
                    else if (!digits.StartsWith("0") && ("0" + digits).StartsWith(code.AreaCode))
                    {
                        AreaCode = code.AreaCode.Substring(1);
                        Country = code.Country;

                        break;
                    }

                }

                // If the default country gave no match and the input had no country code, the
                // search repeats over every country's area codes.
                if (AreaCode == "" && string.IsNullOrEmpty(CountryCode) && !string.IsNullOrEmpty(DefaultCountryCode))
                {
                    areaCodes = Codes.FindAll(item => !string.IsNullOrEmpty(item.AreaCode));

                    foreach (PhoneSplitterCodes code in areaCodes)
                    {
                        if (digits.StartsWith(code.AreaCode))
                        {
                            AreaCode = code.AreaCode;
                            Country = code.Country;

                            break;
                        }
                        else if (!digits.StartsWith("0") && ("0" + digits).StartsWith(code.AreaCode))
                        {
                            AreaCode = code.AreaCode.Substring(1);
                            Country = code.Country;
                            break;
                        }

                    }
                }



                // Finds the area code's digits in _in as an in-order subsequence. Non-matching
                // characters before its last digit are dropped, and everything after it goes to
                // Number. With an empty AreaCode, all of _in becomes Number.
                int foundAreaCodePos = 0;

                for (int i = 0; i < _in.Length; i++)
                {
                    if (foundAreaCodePos < AreaCode.Length)
                    {
                        if (_in[i] == AreaCode[foundAreaCodePos])
                        {
                            foundAreaCodePos++;
                        }
                    }
                    else
                    {
                        Number = Number + _in[i].ToString();
                    }
                }

                // Separators between area code and number are stripped only when some code was
                // found. Otherwise Number keeps the rest of the input unchanged.
                if (!string.IsNullOrEmpty(AreaCode) || !string.IsNullOrEmpty(CountryCode))
                    Number = trimNaN(Number);

                CountryCode = prefix + CountryCode;
            }
            catch (Exception ex)
            {
                OnError(ex.Message, ex.StackTrace);
            }
        }

        public void AddCode(string CountryCode, string AreaCode, string Country)
        {
            PhoneSplitterCodes code = new PhoneSplitterCodes();

            code.CountryCode = CountryCode;
            code.AreaCode = AreaCode;
            code.Country = Country;

            Codes.Add(code);
        }

        #endregion


        #region Speichern

        /// <summary>
        /// Clears XmlClient's root and writes one phonecode element per row, including rows added
        /// by AddCode or Load. NewNode makes each new element current, which is where the
        /// attributes land.
        /// </summary>
        public void Save(string path)
        {
            try
            {

                XmlClient.RemoveAll();

                foreach (PhoneSplitterCodes code in Codes)
                {
                    XmlClient.NewNode("phonecode");
                    XmlClient.SetAttributeToCurrent("countrycode", code.CountryCode);
                    XmlClient.SetAttributeToCurrent("country", code.Country);
                    XmlClient.SetAttributeToCurrent("areacode", code.AreaCode);
                }

                XmlClient.SaveToDisk(path);
            }
            catch (Exception ex)
            {

                OnError(ex.Message, ex.StackTrace);
            }
        }


        #endregion
    }
}
