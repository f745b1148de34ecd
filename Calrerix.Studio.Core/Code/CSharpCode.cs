/*
 * String and char constants for C# punctuation, comment markers, keywords, built-in type names and
 * literal delimiters, so code can write C# tokens by name. All are compile-time const, so their
 * values are copied into every assembly that uses them when that assembly is compiled; changing
 * one here needs those callers rebuilt.
 */
using System;

namespace Calrerix.Studio.Core.Code
{
	public static class CSharpCode
	{
		public const string PAREN_OPEN = "(";
		public const string PAREN_CLOSE = ")";
		public const string BRACKET_OPEN = "[";
		public const string BRACKET_CLOSE = "]";
		public const string BLOCK_OPEN = "{";
		public const string BLOCK_CLOSE = "}";
		public const string ANGLE_OPEN = "<";
		public const string ANGLE_CLOSE = ">";
		/// <summary>
		/// A single space; COMMASPC joins a comma with this space in one token.
		/// </summary>
		public const string WHTSPC = " ";
		public const string COMMA = ",";
		public const string COMMASPC = ", ";
		public const string DOT = ".";

		/// <summary>
		/// Statement terminator.
		/// </summary>
		public const string CMD_END = ";";
		
		public const string LNCOMMENT = "//";

		public const string MULTILNCMNT_OPEN = "/*";
		public const string MULTILNCMNT_CLOSE = "*/";

		public const string KW_NULL = "null";
		public const string KW_VOID = "void";

		public const string KW_CLASS = "class";
		public const string KW_STRUCT = "struct";

		public const string KW_PRIVATE = "private";
		public const string KW_PROTECTED = "protected";
		public const string KW_PUBLIC = "public";
		public const string KW_INTERNAL = "internal";
		public const string KW_STATIC = "static";
		public const string KW_DYNAMIC = "dynamic";
		public const string KW_ASYNC = "async";

		public const string KW_AWAIT = "await";

		public const string KW_RETURN = "return";
		public const string KW_YIELD = "yield";

		public const string TA_OBJECT = "object";
		public const string TA_BOOL = "bool";
		public const string TA_BYTE = "byte";
		public const string TA_SBYTE = "sbyte";
		public const string TA_SHORT = "short";
		public const string TA_INT = "int";
		public const string TA_LONG = "long";
		public const string TA_UINT = "uint";
		public const string TA_ULONG = "ulong";
		public const string KW_USHORT = "ushort";
		public const string TA_DECIMAL = "decimal";
		public const string TA_FLOAT = "float";
		public const string TA_DOUBLE = "double";

		public const string KW_IF = "if";
		public const string KW_SWITCH = "switch";
		public const string KW_CASE = "case";
		public const string KW_DO = "do";
		public const string KW_WHILE = "while";
		public const string KW_FOR = "for";
		public const string KW_FOREACH = "foreach";

		/// <summary>
		/// Opens a verbatim string, an at sign followed by a quote; STR_OPEN opens a regular
		/// string, and both close with STR_CLOSE.
		/// </summary>
		public const string STR_OPEN_V = "@\"";
		public const string STR_OPEN = "\"";
		public const string STR_CLOSE = "\"";
		public const string CHR_OPEN = "'";
		public const string CHR_CLOSE = "'";

		/// <summary>
		/// Inside a verbatim string a quote is escaped by doubling it, so the quote itself is the
		/// escape char there; regular strings escape with the backslash below.
		/// </summary>
		public const char STR_ESCCHAR_V = '"';
		public const char STR_ESCCHAR = '\\';



	}
}
