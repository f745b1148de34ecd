/*
 * A named source of Roslyn syntax trees, returned as one sequence.
 */
using System.Collections.Generic;

using Microsoft.CodeAnalysis;

namespace Calrerix.Studio.Core.CodeEditor.IntelliSense
{
    public interface ISyntaxTreesProvider
    {
        string Name { get; }
        IEnumerable<SyntaxTree> GetSyntaxTrees();
    }
}
