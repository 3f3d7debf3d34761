using System;
using System.Text;

namespace LogGrok.Core
{
    /// <summary>
    /// A field's text. Two texts are equal when their characters are, so they serve as index keys.
    /// </summary>
    public class Text
    {
        public static readonly Text Empty = new Text(string.Empty);

        private readonly string _text;

        public Text(string text)
        {
            _text = text;
        }

        public override string ToString()
        {
            return _text;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Text;
            return other != null && string.Equals(_text, other._text, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return _text.GetHashCode();
        }
    }

    /// <summary>
    /// The text of bytes [start, end) of a buffer in the given encoding.
    /// </summary>
    public class TextWithEncoding : Text
    {
        public TextWithEncoding(int start, int end, byte[] buffer, Encoding encoding)
            : base(encoding.GetString(buffer, start, end - start))
        {
        }
    }
}
