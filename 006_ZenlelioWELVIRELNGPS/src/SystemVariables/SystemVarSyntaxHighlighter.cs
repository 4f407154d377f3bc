/*
 * Colors parts of editor lines from a store of highlight entries kept per line number. Callers
 * fill the store with AddHighlight and empty it with ClearHighlights. Whenever a line is drawn,
 * ColorizeLine looks up that line's entries, clamps their offsets to the line, and paints each
 * span blue or red according to its type.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
    public class SystemVarSyntaxHighlighter : DocumentColorizingTransformer
    {
        private int _DelimiterCache;
        private readonly MultiDictionary<int, HighlightEntity> _KeyWordLocations = new MultiDictionary<int, HighlightEntity>();

        protected override void ColorizeLine(DocumentLine line)
        {

            if (_DelimiterCache == 0)
            {
                _DelimiterCache = line.DelimiterLength;
            }

            int myline = line.LineNumber;

            // An ArgumentOutOfRangeException, for example from offsets that lie outside the drawn
            // line, is swallowed so that drawing goes on; any entries left on that line are
            // skipped.
            try
            {

                // Entries are keyed by the line's 1-based number, so an entry is only applied to
                // the line whose number it was stored under.
                if (_KeyWordLocations.TryGetValue(myline, out IList<HighlightEntity> keyHighlightList))
                {
                    foreach (var highlightEntity in keyHighlightList)
                    {


                        var type = highlightEntity.Type;
                        var startOffset = highlightEntity.StartOffset;
                        var endOffset = highlightEntity.EndOffset;

                        // Clamping example: for a line spanning offsets 10 to 20, an entry from 20
                        // to 25 becomes 20 to 20, and the start then steps back to 19, so the span
                        // still covers the last character instead of being empty.
                        if (startOffset < line.Offset) { startOffset = line.Offset; }; 
                        if (endOffset > line.EndOffset) {
                            endOffset = line.EndOffset;
                            if (startOffset == endOffset && startOffset > line.Offset)
                            {
                                startOffset--;
                            }

                        }; 

                        
                       
                        ChangeLinePart(
                        startOffset,  // startOffset
                        endOffset,    // endOffset
                        (VisualLineElement element) =>
                            {
                                // Any other type leaves the span with its default colors.
                                switch (type)
                                {
                                    case HighlightType.SystemVarIdent:
                                        element.TextRunProperties.SetForegroundBrush(Brushes.Blue);
                                        break;

                                    case HighlightType.Error:
                                        element.TextRunProperties.SetForegroundBrush(Brushes.Red);
                                        break;
                                }
                            });
                    }
                }
            }
            catch (ArgumentOutOfRangeException)
            {
            }
        }

        public void ClearHighlights()
        {
            // Entries pile up across AddHighlight calls until this is called.
            _KeyWordLocations.Clear();
        }

        public void AddHighlight(HighlightEntity highlightEntity)
        {
            if (highlightEntity == null)
            {
                throw new ArgumentNullException(nameof(highlightEntity));
            }

            _KeyWordLocations.Add(highlightEntity.LineNumber, highlightEntity);
        }
    }

    /// <summary>
    /// Offsets are absolute document offsets, not offsets within the line, because ColorizeLine
    /// compares them with line.Offset and line.EndOffset.
    /// </summary>
    public class HighlightEntity
    {
        public HighlightEntity(int startOffset, int endOffset, int lineNumber, HighlightType type)
        {
            StartOffset = startOffset;
            EndOffset = endOffset;
            LineNumber = lineNumber;
            Type = type;
        }

        public int StartOffset { get; private set; }
        public int EndOffset { get; private set; }
        public int LineNumber { get; private set; }
        public HighlightType Type { get; private set; }
    }
}
