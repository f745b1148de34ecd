/*
 * Auto-indents a line in an AvalonEdit document when the editor asks for it, usually after Enter.
 * The line gets the leading whitespace of the line above. It gets one more IndentationString step
 * when that line's first non-blank character is an opening brace.
 */
using System;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Indentation;

namespace Calrerix.Studio.Core.CodeEditor
{
    internal class BlockIndentationStrategy : IIndentationStrategy
    {
        ICSharpCode.AvalonEdit.TextEditorOptions _options;

        public BlockIndentationStrategy(ICSharpCode.AvalonEdit.TextEditorOptions options)
        {
            _options = options;
        }

        public virtual void IndentLine(TextDocument document, DocumentLine line)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            if (line == null)
                throw new ArgumentNullException("line");

            DocumentLine previousLine = line.PreviousLine;
            if (previousLine != null)
            {
                ISegment indentationSegment = TextUtilities.GetWhitespaceAfter(document, previousLine.Offset);
                string indentation = document.GetText(indentationSegment);
                
                // Reads the one character just after the previous line's indentation. For a
                // previous line "    {" the new line gets four spaces plus one indentation step.
                if (document.GetText(indentationSegment.EndOffset, 1) == "{")
                    indentation += _options.IndentationString;
                
                indentationSegment = TextUtilities.GetWhitespaceAfter(document, line.Offset);
                document.Replace(indentationSegment, indentation);
            }
        }
        
        /// <summary>
        /// Left empty, so requests to reindent a range of lines change nothing.
        /// </summary>
        public virtual void IndentLines(TextDocument document, int beginLine, int endLine)
        {
        }
    }
}
