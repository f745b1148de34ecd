/*
 * A parameter type to look for in C# source. A method parameter written with a C# keyword
 * (int, object, string...) is matched by the keyword's syntax kind (Alias), any other parameter
 * by the type's full name as written in the code.
 */
using System;
using System.Collections.Generic;
using Microsoft.CodeAnalysis.CSharp;

namespace Calrerix.Studio.Core.Code
{
	/// <summary>
	/// A type as it can appear in C# syntax.
	/// </summary>
	public sealed class SyntaxType
	{
		#region Fields

		private static readonly Dictionary<Type, SyntaxKind> _keywords = new Dictionary<Type, SyntaxKind>
		{
			[typeof(bool)] = SyntaxKind.BoolKeyword,
			[typeof(byte)] = SyntaxKind.ByteKeyword,
			[typeof(sbyte)] = SyntaxKind.SByteKeyword,
			[typeof(short)] = SyntaxKind.ShortKeyword,
			[typeof(ushort)] = SyntaxKind.UShortKeyword,
			[typeof(int)] = SyntaxKind.IntKeyword,
			[typeof(uint)] = SyntaxKind.UIntKeyword,
			[typeof(long)] = SyntaxKind.LongKeyword,
			[typeof(ulong)] = SyntaxKind.ULongKeyword,
			[typeof(float)] = SyntaxKind.FloatKeyword,
			[typeof(double)] = SyntaxKind.DoubleKeyword,
			[typeof(decimal)] = SyntaxKind.DecimalKeyword,
			[typeof(char)] = SyntaxKind.CharKeyword,
			[typeof(string)] = SyntaxKind.StringKeyword,
			[typeof(object)] = SyntaxKind.ObjectKeyword,
			[typeof(void)] = SyntaxKind.VoidKeyword
		};

		/// <summary>
		/// The object type (keyword object), e.g. the sender of an event handler.
		/// </summary>
		public static readonly SyntaxType Object = FromType(typeof(object));

		#endregion

		#region Constructors

		private SyntaxType(Type type, SyntaxKind? alias)
		{
			Type = type;
			Alias = alias;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the type.
		/// </summary>
		public Type Type { get; }

		/// <summary>
		/// Gets the syntax kind of the C# keyword for the type, null when it has none.
		/// </summary>
		public SyntaxKind? Alias { get; }

		#endregion

		#region Methods

		/// <summary>
		/// Gets the syntax type of a type.
		/// </summary>
		public static SyntaxType FromType(Type type)
		{
			SyntaxKind keyword;
			return _keywords.TryGetValue(type, out keyword)
				? new SyntaxType(type, keyword)
				: new SyntaxType(type, null);
		}

		#endregion
	}
}
