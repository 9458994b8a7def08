// Stands in for SimpleJSON (Bunny83's JSON node library), vendored by the game as XSystem.SimpleJSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace XSystem.SimpleJSON
{
	public static class JSON
	{
		/// <summary>
		/// Parses one JSON value; throws FormatException on malformed text.
		/// </summary>
		public static JSONNode Parse(string aJSON)
		{
			aJSON = aJSON ?? string.Empty;
			int index = 0;
			JSONNode node = ParseValue(aJSON, ref index);
			SkipWhite(aJSON, ref index);
			if (index < aJSON.Length) throw new FormatException("JSON Parse: unexpected text at " + index);
			return node;
		}

		private static void SkipWhite(string s, ref int i)
		{
			while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
		}

		/// <summary>
		/// Skips white space and then c when it comes next.
		/// </summary>
		private static bool Next(string s, ref int i, char c)
		{
			SkipWhite(s, ref i);
			if (i >= s.Length || s[i] != c) return false;
			i++;
			return true;
		}

		private static void Expect(string s, ref int i, char c)
		{
			if (!Next(s, ref i, c)) throw new FormatException("JSON Parse: expected '" + c + "' at " + i);
		}

		private static JSONNode ParseValue(string s, ref int i)
		{
			if (Next(s, ref i, '{'))
			{
				JSONObject obj = new JSONObject();
				if (Next(s, ref i, '}')) return obj;
				do
				{
					SkipWhite(s, ref i);
					string key = ParseString(s, ref i);
					Expect(s, ref i, ':');
					obj[key] = ParseValue(s, ref i);
				}
				while (Next(s, ref i, ','));
				Expect(s, ref i, '}');
				return obj;
			}
			if (Next(s, ref i, '['))
			{
				JSONArray array = new JSONArray();
				if (Next(s, ref i, ']')) return array;
				do array.Add(ParseValue(s, ref i));
				while (Next(s, ref i, ','));
				Expect(s, ref i, ']');
				return array;
			}
			if (i < s.Length && s[i] == '"') return new JSONString(ParseString(s, ref i));
			int start = i;
			while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '-' || s[i] == '+' || s[i] == '.')) i++;
			string token = s.Substring(start, i - start);
			double number;
			if (token == "true" || token == "false") return new JSONBool(token == "true");
			if (token == "null") return new JSONNull();
			if (token.Length > 0 && double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) return new JSONNumber(number);
			// A bare word that is not true, false, null or a number throws here, while
			// SimpleJSON's own parser keeps such an unquoted token as a JSONString.
			throw new FormatException("JSON Parse: unexpected token '" + token + "' at " + start);
		}

		private static string ParseString(string s, ref int i)
		{
			if (i >= s.Length || s[i] != '"') throw new FormatException("JSON Parse: expected a string at " + i);
			StringBuilder sb = new StringBuilder();
			for (i++; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '"')
				{
					i++;
					return sb.ToString();
				}
				if (c != '\\' || ++i >= s.Length)
				{
					sb.Append(c);
					continue;
				}
				switch (s[i])
				{
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'u':
						sb.Append((char)int.Parse(s.Substring(i + 1, 4), NumberStyles.HexNumber));
						i += 4;
						break;
					default: sb.Append(s[i]); break;
				}
			}
			throw new FormatException("JSON Parse: unterminated string");
		}
	}

	/// <summary>
	/// Base of every node. A missing key reads as a node that == null, whose Value is "", AsInt 0,
	/// AsBool false and AsObject null.
	/// </summary>
	public abstract class JSONNode
	{
		public abstract JSONNodeType Tag { get; }

		public virtual JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(); }
			set { }
		}

		public virtual string Value
		{
			get { return string.Empty; }
			set { }
		}

		public virtual double AsDouble
		{
			get
			{
				double v;
				return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0.0;
			}
		}

		public virtual int AsInt { get { return (int)AsDouble; } }

		public virtual bool AsBool
		{
			get
			{
				bool v;
				return bool.TryParse(Value, out v) ? v : !string.IsNullOrEmpty(Value);
			}
		}

		public virtual JSONObject AsObject { get { return this as JSONObject; } }

		/// <summary>
		/// Compact JSON text.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}

		internal abstract void Write(StringBuilder sb);

		internal static void WriteString(StringBuilder sb, string text)
		{
			sb.Append('"');
			foreach (char c in text)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("X4"));
						else sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}

		public static implicit operator JSONNode(string s) { return s == null ? (JSONNode)new JSONNull() : new JSONString(s); }
		public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }

		private static bool IsNull(object o) { return ReferenceEquals(o, null) || o is JSONNull || o is JSONLazyCreator; }

		public static bool operator ==(JSONNode a, object b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return a.Equals(b);
		}

		public static bool operator !=(JSONNode a, object b) { return !(a == b); }

		public override bool Equals(object obj) { return ReferenceEquals(this, obj); }

		public override int GetHashCode() { return base.GetHashCode(); }
	}

	public class JSONObject : JSONNode
	{
		private readonly Dictionary<string, JSONNode> mDict = new Dictionary<string, JSONNode>();
		private readonly List<string> mKeys = new List<string>();

		public override JSONNodeType Tag { get { return JSONNodeType.Object; } }

		public override JSONNode this[string aKey]
		{
			get
			{
				JSONNode node;
				return mDict.TryGetValue(aKey, out node) ? node : new JSONLazyCreator();
			}
			set
			{
				if (!mDict.ContainsKey(aKey)) mKeys.Add(aKey);
				mDict[aKey] = ReferenceEquals(value, null) ? new JSONNull() : value;
			}
		}

		internal override void Write(StringBuilder sb)
		{
			sb.Append('{');
			for (int i = 0; i < mKeys.Count; i++)
			{
				if (i > 0) sb.Append(',');
				WriteString(sb, mKeys[i]);
				sb.Append(':');
				mDict[mKeys[i]].Write(sb);
			}
			sb.Append('}');
		}
	}

	public class JSONArray : JSONNode
	{
		private readonly List<JSONNode> mList = new List<JSONNode>();

		public override JSONNodeType Tag { get { return JSONNodeType.Array; } }

		public void Add(JSONNode aItem) { mList.Add(ReferenceEquals(aItem, null) ? new JSONNull() : aItem); }

		internal override void Write(StringBuilder sb)
		{
			sb.Append('[');
			for (int i = 0; i < mList.Count; i++)
			{
				if (i > 0) sb.Append(',');
				mList[i].Write(sb);
			}
			sb.Append(']');
		}
	}

	public class JSONString : JSONNode
	{
		private string mData;

		public JSONString(string aData) { mData = aData; }

		public override JSONNodeType Tag { get { return JSONNodeType.String; } }

		public override string Value { get { return mData; } set { mData = value; } }

		internal override void Write(StringBuilder sb) { WriteString(sb, mData); }

		public override bool Equals(object obj)
		{
			return base.Equals(obj) || (obj is string && (string)obj == mData) || (obj is JSONString && ((JSONString)obj).mData == mData);
		}

		public override int GetHashCode() { return mData.GetHashCode(); }
	}

	public class JSONNumber : JSONNode
	{
		private double mData;

		public JSONNumber(double aData) { mData = aData; }

		public override JSONNodeType Tag { get { return JSONNodeType.Number; } }

		public override string Value
		{
			get { return mData.ToString("R", CultureInfo.InvariantCulture); }
			// Text that does not parse sets the number to 0 here, because TryParse writes its out
			// field even when it fails; SimpleJSON keeps the old number in that case.
			set { double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out mData); }
		}

		public override double AsDouble { get { return mData; } }

		internal override void Write(StringBuilder sb) { sb.Append(Value); }
	}

	public class JSONBool : JSONNode
	{
		private bool mData;

		public JSONBool(bool aData) { mData = aData; }

		public override JSONNodeType Tag { get { return JSONNodeType.Boolean; } }

		/// <summary>
		/// Text other than true or false sets the flag to false here, because TryParse writes mData
		/// even when it fails; SimpleJSON leaves the old value.
		/// </summary>
		public override string Value { get { return mData ? "true" : "false"; } set { bool.TryParse(value, out mData); } }

		public override bool AsBool { get { return mData; } }

		internal override void Write(StringBuilder sb) { sb.Append(Value); }
	}

	public class JSONNull : JSONNode
	{
		public override JSONNodeType Tag { get { return JSONNodeType.NullValue; } }

		public override string Value { get { return "null"; } set { } }

		public override bool AsBool { get { return false; } }

		internal override void Write(StringBuilder sb) { sb.Append("null"); }
	}

	/// <summary>
	/// What a missing key reads as: equal to null, with empty Value.
	/// </summary>
	internal class JSONLazyCreator : JSONNode
	{
		/// <summary>
		/// This stub stores nothing when a value is assigned through a missing key, because it
		/// inherits the empty base setter, so obj["a"]["b"] = x is lost; SimpleJSON's lazy creator
		/// adds the new node to its parent.
		/// </summary>
		public override JSONNodeType Tag { get { return JSONNodeType.None; } }

		internal override void Write(StringBuilder sb) { sb.Append("null"); }
	}
}
