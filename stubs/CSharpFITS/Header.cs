// Stand-in for CSharpFITS (nom.tam.fits): header cards and the header of an HDU.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace nom.tam.fits
{
    public class HeaderCard
    {
        public string Key { get; private set; }
        /// <summary>Value text: a string value without its quotes; null on a card without value.</summary>
        public string Value { get; private set; }
        public string Comment { get; private set; }
        public bool IsStringValue { get; private set; }

        public HeaderCard(string key, string value, string comment, bool isString)
        {
            Key = key;
            Value = value;
            Comment = comment;
            IsStringValue = isString;
        }

        static bool IsCommentary(string key)
        {
            return key == "COMMENT" || key == "HISTORY" || key.Length == 0;
        }

        /// <summary>The 80-character card image.</summary>
        public string ToCardImage()
        {
            string card;
            if (IsCommentary(Key))
                card = Key.PadRight(8) + (Comment ?? "");
            else if (Key == "END")
                card = "END";
            else
            {
                string value = IsStringValue ? ("'" + (Value ?? "").Replace("'", "''").PadRight(8) + "'") : (Value ?? "").PadLeft(20);
                card = Key.PadRight(8) + "= " + value;
                if (!string.IsNullOrEmpty(Comment))
                    card += " / " + Comment;
            }
            return card.Length > 80 ? card.Substring(0, 80) : card.PadRight(80);
        }

        public static HeaderCard Parse(string card)
        {
            string key = card.Length >= 8 ? card.Substring(0, 8).Trim() : card.Trim();
            if (card.Length < 10 || card.Substring(8, 2) != "= ")
            {
                // commentary card: the text is held as an empty string value with a comment
                return new HeaderCard(key, "", card.Length > 8 ? card.Substring(8).TrimEnd() : "", true);
            }
            string rest = card.Substring(10);
            string trimmed = rest.TrimStart();
            if (trimmed.StartsWith("'"))
            {
                StringBuilder sb = new StringBuilder();
                int i = 1;
                while (i < trimmed.Length)
                {
                    if (trimmed[i] == '\'')
                    {
                        if (i + 1 < trimmed.Length && trimmed[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                        i++;
                        break;
                    }
                    sb.Append(trimmed[i++]);
                }
                string after = trimmed.Substring(Math.Min(i, trimmed.Length));
                int slash = after.IndexOf('/');
                return new HeaderCard(key, sb.ToString().TrimEnd(), slash >= 0 ? after.Substring(slash + 1).Trim() : "", true);
            }
            int s = rest.IndexOf('/');
            string val = (s >= 0 ? rest.Substring(0, s) : rest).Trim();
            return new HeaderCard(key, val, s >= 0 ? rest.Substring(s + 1).Trim() : "", false);
        }
    }

    /// <summary>
    /// Ordered header cards. Enumerating gives DictionaryEntry items (key, HeaderCard).
    /// </summary>
    public class Header : IEnumerable
    {
        internal readonly List<HeaderCard> Cards = new List<HeaderCard>();

        public Header() { }

        /// <summary>Header describing the data: SIMPLE, BITPIX, NAXIS and NAXISn.</summary>
        public Header(ImageData data)
        {
            AddValue("SIMPLE", true, "");
            AddValue("BITPIX", data.BitPix, "");
            int[] axes = data.Axes;
            AddValue("NAXIS", axes.Length, "");
            for (int i = 0; i < axes.Length; i++)
                AddValue("NAXIS" + (i + 1), axes[axes.Length - 1 - i], "");
        }

        void Set(HeaderCard card)
        {
            int idx = Cards.FindIndex(c => c.Key == card.Key);
            if (idx >= 0) Cards[idx] = card;
            else Cards.Add(card);
        }

        public void AddValue(string key, bool value, string comment)
        {
            Set(new HeaderCard(key, value ? "T" : "F", comment, false));
        }

        public void AddValue(string key, int value, string comment)
        {
            Set(new HeaderCard(key, value.ToString(CultureInfo.InvariantCulture), comment, false));
        }

        public void AddValue(string key, double value, string comment)
        {
            Set(new HeaderCard(key, value.ToString("R", CultureInfo.InvariantCulture), comment, false));
        }

        public void AddValue(string key, string value, string comment)
        {
            Set(new HeaderCard(key, value, comment, true));
        }

        public void AddComment(string text)
        {
            Cards.Add(new HeaderCard("COMMENT", "", text, true));
        }

        internal HeaderCard FindCard(string key)
        {
            return Cards.Find(c => c.Key == key);
        }

        internal int GetIntValue(string key, int defaultValue)
        {
            HeaderCard c = FindCard(key);
            return c != null && int.TryParse(c.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;
        }

        public IEnumerator GetEnumerator()
        {
            foreach (HeaderCard c in Cards)
                yield return new DictionaryEntry(c.Key, c);
        }
    }
}
