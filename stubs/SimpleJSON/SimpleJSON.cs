// Replacement for the SimpleJSON library that Unity projects carry: written from this project's callers.
// JSON.Parse gives a tree of nodes read by key or index; a missing key or index gives a node that
// equals null, reads "" / 0 / false, converts to a null string and can be indexed again.
// Numbers are read and written in the invariant culture, whatever the current culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string pText)
        {
            return new JSONReader(pText).ReadDocument();
        }
    }

    public abstract class JSONNode
    {
        public virtual JSONNode this[string pKey]
        {
            // SimpleJSON's base indexer returns a C# null; this stub returns the shared missing
            // node, which equals null but can still be read and indexed.
            get { return JSONMissing.Instance; }
            // Assigning a key on a node that is not an object throws here, whereas SimpleJSON's
            // base JSONNode ignores the assignment; the same holds for the int indexer below.
            set { throw new InvalidOperationException("Not a JSON object: " + GetType().Name); }
        }

        public virtual JSONNode this[int pIndex]
        {
            get { return JSONMissing.Instance; }
            set { throw new InvalidOperationException("Not a JSON array: " + GetType().Name); }
        }

        public virtual int Count { get { return 0; } }

        public virtual string Value
        {
            get { return ""; }
            // Throws here, whereas SimpleJSON's base setter does nothing.
            set { throw new InvalidOperationException("No value to set on " + GetType().Name); }
        }

        public virtual IEnumerable<string> Keys { get { yield break; } }

        public virtual IEnumerable<JSONNode> Children { get { yield break; } }

        public virtual double AsDouble
        {
            get
            {
                double lValue;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out lValue) ? lValue : 0;
            }
        }

        public float AsFloat { get { return (float)AsDouble; } }

        public int AsInt { get { return (int)AsDouble; } }

        public virtual bool AsBool
        {
            get
            {
                bool lValue;
                // A Value such as "yes" gives false here because it is neither a boolean nor a
                // nonzero number, whereas SimpleJSON gives true for any non-empty Value that is
                // not a boolean.
                return bool.TryParse(Value, out lValue) ? lValue : AsDouble != 0;
            }
        }

        public JSONArray AsArray { get { return this as JSONArray; } }

        public JSONObject AsObject { get { return this as JSONObject; } }

        // JSON null and missing nodes compare equal to null
        internal virtual bool IsNull { get { return false; } }

        internal abstract void Write(StringBuilder pBuilder);

        public override string ToString()
        {
            StringBuilder lBuilder = new StringBuilder();
            Write(lBuilder);
            return lBuilder.ToString();
        }

        private static bool IsNullLike(object pObj)
        {
            return pObj == null || (pObj is JSONNode && ((JSONNode)pObj).IsNull);
        }

        public static bool operator ==(JSONNode pA, object pB)
        {
            if (ReferenceEquals(pA, pB))
            {
                return true;
            }
            bool lANull = IsNullLike(pA);
            bool lBNull = IsNullLike(pB);
            if (lANull || lBNull)
            {
                return lANull && lBNull;
            }
            // strings, numbers and booleans compare by value, objects and arrays by reference
            JSONNode lB = pB as JSONNode;
            // Comparing a JSONString with a plain C# string gives false here because pB must be a
            // JSONNode, whereas SimpleJSON's JSONString also equals a string with the same text.
            return !ReferenceEquals(lB, null) && !(pA is JSONArray) && !(pA is JSONObject) && pA.GetType() == lB.GetType() && pA.Value == lB.Value;
        }

        public static bool operator !=(JSONNode pA, object pB)
        {
            return !(pA == pB);
        }

        public override bool Equals(object pObj)
        {
            return this == pObj;
        }

        public override int GetHashCode()
        {
            if (IsNull)
            {
                return 0;
            }
            if (this is JSONArray || this is JSONObject)
            {
                return base.GetHashCode();
            }
            return Value.GetHashCode();
        }

        // null for JSON null and missing nodes; an object or an array gives its JSON text (its Value is "")
        public static implicit operator string(JSONNode pNode)
        {
            if (IsNullLike(pNode))
            {
                return null;
            }
            // SimpleJSON returns Value, which is empty for objects and arrays; this stub returns
            // their JSON text instead.
            return pNode is JSONObject || pNode is JSONArray ? pNode.ToString() : pNode.Value;
        }

        public static implicit operator JSONNode(string pValue)
        {
            return pValue == null ? (JSONNode)new JSONNull() : new JSONString(pValue);
        }

        public static implicit operator int(JSONNode pNode)
        {
            return IsNullLike(pNode) ? 0 : pNode.AsInt;
        }

        public static implicit operator JSONNode(int pValue)
        {
            return new JSONNumber(pValue);
        }

        public static implicit operator float(JSONNode pNode)
        {
            return IsNullLike(pNode) ? 0 : pNode.AsFloat;
        }

        public static implicit operator JSONNode(float pValue)
        {
            // through the float's shortest text, so that 1.1f writes 1.1
            return new JSONNumber(double.Parse(pValue.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
        }

        public static implicit operator double(JSONNode pNode)
        {
            return IsNullLike(pNode) ? 0 : pNode.AsDouble;
        }

        public static implicit operator JSONNode(double pValue)
        {
            return new JSONNumber(pValue);
        }

        public static implicit operator bool(JSONNode pNode)
        {
            return !IsNullLike(pNode) && pNode.AsBool;
        }

        public static implicit operator JSONNode(bool pValue)
        {
            return new JSONBool(pValue);
        }

        internal static void WriteString(StringBuilder pBuilder, string pText)
        {
            pBuilder.Append('"');
            foreach (char c in pText)
            {
                switch (c)
                {
                    case '"': pBuilder.Append("\\\""); break;
                    case '\\': pBuilder.Append("\\\\"); break;
                    case '\n': pBuilder.Append("\\n"); break;
                    case '\r': pBuilder.Append("\\r"); break;
                    case '\t': pBuilder.Append("\\t"); break;
                    case '\b': pBuilder.Append("\\b"); break;
                    case '\f': pBuilder.Append("\\f"); break;
                    default:
                        if (c < ' ')
                        {
                            pBuilder.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            pBuilder.Append(c);
                        }
                        break;
                }
            }
            pBuilder.Append('"');
        }
    }

    public class JSONObject : JSONNode
    {
        private readonly List<string> mKeys = new List<string>();
        private readonly Dictionary<string, JSONNode> mValues = new Dictionary<string, JSONNode>();

        public override JSONNode this[string pKey]
        {
            get
            {
                JSONNode lNode;
                return mValues.TryGetValue(pKey, out lNode) ? lNode : JSONMissing.Instance;
            }
            set
            {
                if (!mValues.ContainsKey(pKey))
                {
                    mKeys.Add(pKey);
                }
                mValues[pKey] = value ?? new JSONNull();
            }
        }

        // by position, in the order of the keys
        public override JSONNode this[int pIndex]
        {
            get { return pIndex >= 0 && pIndex < mKeys.Count ? mValues[mKeys[pIndex]] : JSONMissing.Instance; }
            // An index outside the keys throws ArgumentOutOfRangeException from the list here,
            // whereas SimpleJSON's JSONObject ignores the assignment.
            set { mValues[mKeys[pIndex]] = value ?? new JSONNull(); }
        }

        public override int Count { get { return mKeys.Count; } }

        public override IEnumerable<string> Keys { get { return mKeys; } }

        public override IEnumerable<JSONNode> Children
        {
            get
            {
                foreach (string lKey in mKeys)
                {
                    yield return mValues[lKey];
                }
            }
        }

        internal override void Write(StringBuilder pBuilder)
        {
            pBuilder.Append('{');
            for (int i = 0; i < mKeys.Count; i++)
            {
                if (i > 0)
                {
                    pBuilder.Append(',');
                }
                WriteString(pBuilder, mKeys[i]);
                pBuilder.Append(':');
                mValues[mKeys[i]].Write(pBuilder);
            }
            pBuilder.Append('}');
        }
    }

    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> mItems = new List<JSONNode>();

        public override JSONNode this[int pIndex]
        {
            get { return pIndex >= 0 && pIndex < mItems.Count ? mItems[pIndex] : JSONMissing.Instance; }
            set
            {
                if (pIndex >= 0 && pIndex < mItems.Count)
                {
                    mItems[pIndex] = value ?? new JSONNull();
                }
                else
                {
                    Add(value);
                }
            }
        }

        public override int Count { get { return mItems.Count; } }

        public override IEnumerable<JSONNode> Children { get { return mItems; } }

        public void Add(JSONNode pNode)
        {
            mItems.Add(pNode ?? new JSONNull());
        }

        internal override void Write(StringBuilder pBuilder)
        {
            pBuilder.Append('[');
            for (int i = 0; i < mItems.Count; i++)
            {
                if (i > 0)
                {
                    pBuilder.Append(',');
                }
                mItems[i].Write(pBuilder);
            }
            pBuilder.Append(']');
        }
    }

    public class JSONString : JSONNode
    {
        private string mValue;

        public JSONString(string pValue)
        {
            mValue = pValue;
        }

        public override string Value
        {
            get { return mValue; }
            set { mValue = value; }
        }

        internal override void Write(StringBuilder pBuilder)
        {
            WriteString(pBuilder, mValue);
        }
    }

    public class JSONNumber : JSONNode
    {
        private double mValue;

        public JSONNumber(double pValue)
        {
            mValue = pValue;
        }

        public override string Value
        {
            get { return mValue.ToString("R", CultureInfo.InvariantCulture); }
            // Text that is not a number throws FormatException here, whereas SimpleJSON keeps the
            // old value.
            set { mValue = double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture); }
        }

        public override double AsDouble { get { return mValue; } }

        internal override void Write(StringBuilder pBuilder)
        {
            pBuilder.Append(Value);
        }
    }

    public class JSONBool : JSONNode
    {
        private bool mValue;

        public JSONBool(bool pValue)
        {
            mValue = pValue;
        }

        public override string Value
        {
            get { return mValue ? "true" : "false"; }
            // Text that is not "true" or "false" throws FormatException here, whereas SimpleJSON
            // keeps the old value.
            set { mValue = bool.Parse(value); }
        }

        internal override void Write(StringBuilder pBuilder)
        {
            pBuilder.Append(Value);
        }
    }

    public class JSONNull : JSONNode
    {
        /// <summary>
        /// Value reads "" here (inherited), whereas SimpleJSON's JSONNull gives "null".
        /// </summary>
        internal override bool IsNull { get { return true; } }

        internal override void Write(StringBuilder pBuilder)
        {
            pBuilder.Append("null");
        }
    }

    // What a missing key or index gives: equals null, reads "" / 0 / false, indexes to itself
    internal sealed class JSONMissing : JSONNull
    {
        public static readonly JSONMissing Instance = new JSONMissing();
    }

    internal class JSONReader
    {
        private readonly string mText;
        private int mPos;

        public JSONReader(string pText)
        {
            mText = pText;
        }

        public JSONNode ReadDocument()
        {
            JSONNode lNode = ReadValue();
            SkipSpaces();
            if (mPos < mText.Length)
            {
                throw Error("end of text expected");
            }
            return lNode;
        }

        private JSONNode ReadValue()
        {
            SkipSpaces();
            if (mPos >= mText.Length)
            {
                throw Error("value expected");
            }
            char c = mText[mPos];
            switch (c)
            {
                case '{': return ReadObject();
                case '[': return ReadArray();
                case '"': return new JSONString(ReadString());
                case 't': ReadWord("true"); return new JSONBool(true);
                case 'f': ReadWord("false"); return new JSONBool(false);
                case 'n': ReadWord("null"); return new JSONNull();
            }
            if (c == '-' || (c >= '0' && c <= '9'))
            {
                int lStart = mPos;
                mPos++;
                while (mPos < mText.Length && "0123456789.eE+-".IndexOf(mText[mPos]) >= 0)
                {
                    mPos++;
                }
                double lValue;
                if (!double.TryParse(mText.Substring(lStart, mPos - lStart), NumberStyles.Float, CultureInfo.InvariantCulture, out lValue))
                {
                    mPos = lStart;
                    throw Error("bad number");
                }
                return new JSONNumber(lValue);
            }
            throw Error("unexpected '" + c + "'");
        }

        private JSONObject ReadObject()
        {
            JSONObject lObject = new JSONObject();
            mPos++;
            if (NextIs('}'))
            {
                return lObject;
            }
            do
            {
                SkipSpaces();
                if (mPos >= mText.Length || mText[mPos] != '"')
                {
                    throw Error("key expected");
                }
                string lKey = ReadString();
                Expect(':');
                lObject[lKey] = ReadValue();
            }
            while (NextIs(','));
            Expect('}');
            return lObject;
        }

        private JSONArray ReadArray()
        {
            JSONArray lArray = new JSONArray();
            mPos++;
            if (NextIs(']'))
            {
                return lArray;
            }
            do
            {
                lArray.Add(ReadValue());
            }
            while (NextIs(','));
            Expect(']');
            return lArray;
        }

        private string ReadString()
        {
            StringBuilder lBuilder = new StringBuilder();
            mPos++;
            while (true)
            {
                if (mPos >= mText.Length)
                {
                    throw Error("unterminated string");
                }
                char c = mText[mPos++];
                if (c == '"')
                {
                    return lBuilder.ToString();
                }
                if (c != '\\')
                {
                    lBuilder.Append(c);
                    continue;
                }
                if (mPos >= mText.Length)
                {
                    throw Error("unterminated string");
                }
                c = mText[mPos++];
                switch (c)
                {
                    case 'n': lBuilder.Append('\n'); break;
                    case 'r': lBuilder.Append('\r'); break;
                    case 't': lBuilder.Append('\t'); break;
                    case 'b': lBuilder.Append('\b'); break;
                    case 'f': lBuilder.Append('\f'); break;
                    case 'u':
                        int lCode;
                        if (mPos + 4 > mText.Length || !int.TryParse(mText.Substring(mPos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out lCode))
                        {
                            throw Error("bad \\u escape");
                        }
                        lBuilder.Append((char)lCode);
                        mPos += 4;
                        break;
                    default: lBuilder.Append(c); break;   // \" \\ \/
                }
            }
        }

        private void ReadWord(string pWord)
        {
            if (string.CompareOrdinal(mText, mPos, pWord, 0, pWord.Length) != 0)
            {
                throw Error(pWord + " expected");
            }
            mPos += pWord.Length;
        }

        private bool NextIs(char pChar)
        {
            SkipSpaces();
            if (mPos < mText.Length && mText[mPos] == pChar)
            {
                mPos++;
                return true;
            }
            return false;
        }

        private void Expect(char pChar)
        {
            if (!NextIs(pChar))
            {
                throw Error("'" + pChar + "' expected");
            }
        }

        private void SkipSpaces()
        {
            while (mPos < mText.Length && char.IsWhiteSpace(mText[mPos]))
            {
                mPos++;
            }
        }

        private FormatException Error(string pMessage)
        {
            return new FormatException("JSON: " + pMessage + " at position " + mPos);
        }
    }
}
