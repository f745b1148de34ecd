/*
 * Kinds of member or type a completion entry can describe; Unknown comes first, so it is the
 * default value zero.
 */
using System;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using ICSharpCode.AvalonEdit.CodeCompletion;
using Calrerix.Studio.Core.Code;

namespace Calrerix.Studio.Core.CodeEditor.IntelliSense
{
    public enum CodeCompletionDataKind
    {
		Unknown,
        Class,
        Struct,
        Interface,
        Enum,
        Field,
        Constant,
        Method,
        Property,
        Event,
        Delegate,
		Constructor
    }
}
