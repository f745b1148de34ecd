/*
 * Computes code-folding ranges for C# source text and hands them to an AvalonEdit FoldingManager,
 * either at once or on a BackgroundWorker. The text is parsed with Roslyn, and a recursive walk
 * over namespace, class and struct nodes collects brace blocks, #region pairs and comment groups.
 * A single stack of open #region directives is shared across the whole walk. Regions still open
 * after the walk fold to the end of the text, and the result is ordered by start offset before the
 * manager receives it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using Calrerix.Studio.Core.Code;

namespace Calrerix.Studio.Core.CodeEditor
{
  public class CSharpFoldingStrategy
  {
    /// <summary>
    /// Non-null only while an asynchronous pass is pending; the completion handler clears it, so
    /// each accepted call builds a new worker with new handlers.
    /// </summary>
    private BackgroundWorker _bgWorker;

    /// <summary>
    /// Passing -1 as the first-error offset tells the manager there is no parse error position to
    /// respect when replacing old foldings.
    /// </summary>
    public void UpdateFoldings(FoldingManager manager, TextDocument document)
    {
      var text = document.GetText(0, document.TextLength);
      var folds = CreateNewFoldings(ref text);
      if (folds != null)
        manager.UpdateFoldings(folds, -1);
    }

    public bool UpdateFoldingsAsync(FoldingManager manager, TextDocument document)
    {
      // A pass already running causes this call to return false without scheduling anything, so
      // the caller has to retry later.
      if (_bgWorker != null && _bgWorker.IsBusy)
        return false;

      IEnumerable<NewFolding> newFoldings = null;
      // The text is copied on the calling thread, so the worker only ever reads this string and
      // never touches the document.
      var text = document.GetText(0, document.TextLength);

      if (_bgWorker == null)
      {
        _bgWorker = new BackgroundWorker();
        _bgWorker.DoWork += (_, __) =>
        {
          newFoldings = CreateNewFoldings(ref text);
        };
        // BackgroundWorker raises this on the caller's synchronization context (the UI thread
        // under WPF), so the manager is updated there.
        _bgWorker.RunWorkerCompleted += (_, __) =>
        {
          if (newFoldings != null)
            manager.UpdateFoldings(newFoldings, -1);

          _bgWorker = null;
        };
      }
      _bgWorker.RunWorkerAsync();

      return true;
    }

    private IEnumerable<NewFolding> CreateNewFoldings(ref string text)
    {
      List<NewFolding> newFoldings = new List<NewFolding>();
      // Shared by the whole walk so that a #region and its #endregion can pair up even when they
      // sit in the trivia of different nodes.
      Stack<SyntaxTrivia> regions = new Stack<SyntaxTrivia>();

      SyntaxNode root = CSharpSyntaxTree.ParseText(text).GetRoot();
      if (root is CompilationUnitSyntax cu)
      {
        // An empty using list gives Start equal to End, so no fold is added.
        var usings = cu.Usings.Span;
        if (usings.Start < usings.End)
          newFoldings.Add(new NewFolding(usings.Start, usings.End) { Name = "usings..." });
      }

      CreateNewFoldingsCore(newFoldings, regions, root);

      // Any #region without a matching #endregion folds from its start to the end of the text.
      while (regions.Count > 0)
      {
        var region = regions.Pop();
        newFoldings.Add(new NewFolding(region.SpanStart, region.SyntaxTree.Length) { Name = ExctractRegionName(region)});
      }

      // FoldingManager.UpdateFoldings expects its input sorted by start offset.
      return newFoldings.Where(f => f != null).OrderBy(f => f.StartOffset);
    }

    /// <summary>
    /// Each child gets a block fold if it is a namespace, class, struct, method, property or
    /// constructor. Region directives are read from its descendant trivia, and comment groups from
    /// the leading trivia of its own tokens. The walk then descends only into namespaces, classes
    /// and structs.
    /// </summary>
    private void CreateNewFoldingsCore(List<NewFolding> foldings, Stack<SyntaxTrivia> regions, SyntaxNode root)
    {
      foreach (var childNode in root.ChildNodes())
      {
        switch (childNode.Kind())
        {
          case SyntaxKind.NamespaceDeclaration:
          case SyntaxKind.ClassDeclaration:
          case SyntaxKind.StructDeclaration:
          case SyntaxKind.MethodDeclaration:
          case SyntaxKind.PropertyDeclaration:
          case SyntaxKind.ConstructorDeclaration:
            var folding = CreateBlockFolding(childNode, "...");
            if (folding != null)
              foldings.Add(folding);
            break;
        }

        // #region and #endregion are structured trivia, so nodes without structured trivia can
        // skip the trivia scan.
        if (childNode.HasStructuredTrivia)
        {
          foreach (var folding in CreateRegionFoldings(regions, childNode.DescendantTrivia()))
          {
            if (folding != null)
              foldings.Add(folding);
          }
        }

        switch (childNode.Kind())
        {
          case SyntaxKind.NamespaceDeclaration:
          case SyntaxKind.ClassDeclaration:
          case SyntaxKind.StructDeclaration:
            // Only the node's own tokens, such as modifiers, keywords and braces, are checked
            // here. Comments attached to member nodes are not reached by this loop.
            foreach (var token in childNode.ChildTokens())
            {
              if (token.HasLeadingTrivia)
              {
                foreach (var folding in CreateCommentFoldings(token.LeadingTrivia))
                {
                  if (folding != null)
                    foldings.Add(folding);
                }
              }
            }
            CreateNewFoldingsCore(foldings, regions, childNode);
            break;
        }
      }
    }

    /// <summary>
    /// Returns null when no brace start is found before the node's end, for example on a node
    /// without a brace block.
    /// </summary>
    private NewFolding CreateBlockFolding(SyntaxNode node, string nameOverride = null)
    {
      int spanStart = FindBlockFoldingStart(node);
      if (spanStart < node.Span.End)
        return new NewFolding(spanStart, node.Span.End) { Name = nameOverride };
      return null;
    }

    /// <summary>
    /// This is a lazy iterator, so the stack is pushed and popped only as the caller enumerates the
    /// results.
    /// </summary>
    private IEnumerable<NewFolding> CreateRegionFoldings(Stack<SyntaxTrivia> regions, IEnumerable<SyntaxTrivia> triviaList)
    {
      foreach (var trivia in triviaList)
      {
        switch (trivia.Kind())
        {
          case SyntaxKind.RegionDirectiveTrivia:
            regions.Push(trivia);
            break;
          case SyntaxKind.EndRegionDirectiveTrivia:
            // An #endregion with no open #region is ignored.
            if (regions.Count > 0)
            {
              var region = regions.Pop();
              yield return new NewFolding(region.SpanStart, trivia.Span.End) { Name = ExctractRegionName(region) };
            }
            break;
        }
      }
    }

    private IEnumerable<NewFolding> CreateCommentFoldings(SyntaxTriviaList triviaList)
    {
      if (triviaList.Count > 0)
      {
        // The first pass walks backwards and removes every line break, so comments on successive
        // lines, even across blank lines, become adjacent entries. Whitespace just before a line
        // break or at the end of the list is removed as well.
        var comments = triviaList.ToList();
        bool eolOrWhitespaceProcessed = true;
        for (int i = comments.Count - 1; i >= 0; i--)
        {
          var t = triviaList[i];

          if (t.IsKind(SyntaxKind.EndOfLineTrivia))
          {
            comments.RemoveAt(i);
            eolOrWhitespaceProcessed = true;
          }
          else if (t.IsKind(SyntaxKind.WhitespaceTrivia))
          {
            if (eolOrWhitespaceProcessed)
            {
              comments.RemoveAt(i);
            }
          }
          else
            eolOrWhitespaceProcessed = false;
        }

        // A default trivia has RawKind 0, which here means that no comment group is open.
        SyntaxTrivia grStartComment = new SyntaxTrivia();
        SyntaxTrivia grEndComment = new SyntaxTrivia();
        int commentLines = 0;
        foreach (var t in comments)
        {
          if (t.IsKind(SyntaxKind.WhitespaceTrivia))
            continue;

          if (grStartComment.RawKind == 0)
          {
            // Search group of one line comments or "///" comments
            grStartComment = t;
            commentLines = 1;
          }
          else if (grStartComment.RawKind == t.RawKind) // One line comments
          {
            commentLines++;
            grEndComment = t;
          }
          else
          {
            // A run of at least two comments of one kind folds from the first to the last when a
            // different kind ends the run.
            if (commentLines > 1)
              yield return new NewFolding(grStartComment.Span.Start, grEndComment.Span.End) { Name = ExtractCommentName(grStartComment) };

            grStartComment = new SyntaxTrivia();

            commentLines = 0;
          }

          // The fold stops two characters short of the span end, which for CRLF text leaves the
          // comment's closing line break out of the fold.
          if (t.IsKind(SyntaxKind.SingleLineDocumentationCommentTrivia) && t.GetLineSpan() > 2)
          {
            // Documentation comments
            yield return new NewFolding(t.FullSpan.Start, t.Span.End - 2) { Name = ExtractCommentName(t) };

            grStartComment = new SyntaxTrivia();
            grEndComment = new SyntaxTrivia();
            commentLines = 0;
          }
          else if (t.IsKind(SyntaxKind.MultiLineCommentTrivia) && t.IsMultiLine())
          {
            // Multiline comments
            yield return new NewFolding(t.Span.Start, t.Span.End) { Name = ExtractCommentName(t) };

            grStartComment = new SyntaxTrivia();
            grEndComment = new SyntaxTrivia();
            commentLines = 0;
          }
        }

        // A run of single-line comments that is still open when the list ends is emitted here.
        if (grStartComment.IsKind(SyntaxKind.SingleLineCommentTrivia) && commentLines > 1)
          yield return new NewFolding(grStartComment.Span.Start, grEndComment.Span.End) { Name = ExtractCommentName(grStartComment) };
      }
    }

    /// <summary>
    /// Builds the fold label as a comment prefix plus a trimmed excerpt of the comment text. Other
    /// trivia kinds get a null name.
    /// </summary>
    private string ExtractCommentName(SyntaxTrivia trivia)
    {
      switch (trivia.Kind())
      {
        case SyntaxKind.SingleLineCommentTrivia: return "// " + trivia.ToString().Left(2, 10).Trim() + " ...";
        case SyntaxKind.MultiLineCommentTrivia: return "/* " + trivia.ToString().Left(2, 10).Trim() + " ...";
        case SyntaxKind.SingleLineDocumentationCommentTrivia:
        case SyntaxKind.MultiLineDocumentationCommentTrivia: return "/// " + trivia.ToString().Left(24).Trim();
        default: return null;
      }
    }

    private string ExctractRegionName(SyntaxTrivia region)
    {
      if (region.GetStructure() is RegionDirectiveTriviaSyntax structure)
      {
        // Math.Min keeps start from passing the end-of-directive token when nothing follows the
        // keyword. For "#region Helpers" the span covers "Helpers", while a bare "#region" yields
        // an empty span and the default label.
        int start = Math.Min(structure.RegionKeyword.Span.End + 1, structure.EndOfDirectiveToken.SpanStart);
        var span = new TextSpan(start, structure.EndOfDirectiveToken.SpanStart - start);
        if (!span.IsEmpty)
          return structure.SyntaxTree.GetText().GetSubText(span).ToString().Trim();
      }
      return "#region";
    }

    /// <summary>
    /// Scans tokens from the node's first token onward to its first open brace. If the token before
    /// the brace ends its line, the fold starts right after that token: for "class A" followed by
    /// "{" on the next line, the fold starts after "A". Otherwise, as in "class A {", it starts at
    /// the brace.
    /// </summary>
    private int FindBlockFoldingStart(SyntaxNode root)
    {
      var firstToken = root.GetFirstToken();

      while (true)
      {
        if (firstToken.IsKind(SyntaxKind.OpenBraceToken))
        {
          var precedingToken = firstToken.GetPreviousToken();
          if (precedingToken.HasTrailingTrivia)
          {
            foreach (var trivia in precedingToken.TrailingTrivia)
            {
              if (trivia.IsKind(SyntaxKind.EndOfLineTrivia))
                return precedingToken.Span.End;
            }
          }
          return firstToken.SpanStart;
        }

        // GetNextToken returns a default token past the end of the tree, so this ends the scan
        // with no fold start.
        if (firstToken.RawKind == 0)
          return root.Span.End;

        firstToken = firstToken.GetNextToken();
      }
    }
  }
}
