/*
 * Contract for sources of completion hints: member hints looked up by a runtime Type, a type name
 * or a Roslyn type symbol, plus constructor hints by symbol.
 */
using System;
using System.Collections.Generic;

using Microsoft.CodeAnalysis;

namespace Calrerix.Studio.Core.CodeEditor.IntelliSense
{
	public interface ICodeHintsProvider
	{
		// Use for DotNet types (e.g. Type.GetType)
		IEnumerable<CodeCompletionData> GetMemberHints(Type forType);

		IEnumerable<CodeCompletionData> GetMemberHints(string forTypeName);

		IEnumerable<CodeCompletionData> GetMemberHints(ITypeSymbol forTypeSymbol);

		IEnumerable<CodeCompletionData> GetCtorsHints(ITypeSymbol forTypeSymbol);

	}

}
