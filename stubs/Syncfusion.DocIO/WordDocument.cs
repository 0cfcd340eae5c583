// Stand-in for Syncfusion DocIO's WordDocument (a paid package no registry serves): open, find and
// replace text, insert a sub-document and save, handed on to DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Syncfusion.DocIO
{
    public enum FormatType { Automatic, Docx }
}

namespace Syncfusion.DocIO.DLS
{
    public interface IWordDocument
    {
    }

    public class WordDocument : IWordDocument, IDisposable
    {
        private MemoryStream _buffer;
        private WordprocessingDocument _package;

        internal Body Body
        {
            get
            {
                EnsureMinimal();
                return _package.MainDocumentPart.Document.Body;
            }
        }

        /// <summary>Gives the document an empty body when it has none yet.</summary>
        public void EnsureMinimal()
        {
            if (_package != null)
            {
                return;
            }
            _buffer = new MemoryStream();
            _package = WordprocessingDocument.Create(_buffer, WordprocessingDocumentType.Document);
            _package.AddMainDocumentPart().Document = new Document(new Body());
        }

        /// <summary>Reads a .docx from the stream; the stream may be closed afterwards.</summary>
        public void Open(Stream stream, FormatType formatType)
        {
            Close();
            _buffer = new MemoryStream();
            stream.CopyTo(_buffer);
            _package = WordprocessingDocument.Open(_buffer, true);
        }

        public void Save(Stream stream, FormatType formatType)
        {
            // Word wants a paragraph in every table cell.
            foreach (var cell in Body.Descendants<TableCell>().Where(c => !c.Elements<Paragraph>().Any()))
            {
                cell.AppendChild(new Paragraph());
            }
            using (var copy = new MemoryStream())
            {
                _package.Clone(copy).Dispose();
                copy.WriteTo(stream);
            }
        }

        public void Close()
        {
            _package?.Dispose();
            _package = null;
            _buffer?.Dispose();
            _buffer = null;
        }

        public void Dispose() => Close();

        /// <summary>Every match of the text in the document's paragraphs, or null when there is none.</summary>
        public TextSelection[] FindAll(string given, bool caseSensitive, bool wholeWord)
        {
            var pattern = Pattern(given, caseSensitive, wholeWord);
            var selections = Paragraphs()
                .SelectMany(p => pattern.Matches(TextOf(p)).Cast<Match>().Select(m => new TextSelection(p, pattern)))
                .ToArray();
            return selections.Length == 0 ? null : selections;
        }

        /// <summary>
        /// Removes each match and puts the body of the other document after the paragraph that held
        /// it; a paragraph left without text goes. Returns the number of matches.
        /// </summary>
        public int Replace(string given, IWordDocument textSelection, bool caseSensitive, bool wholeWord, bool saveFormatting)
        {
            var pattern = Pattern(given, caseSensitive, wholeWord);
            var content = ((WordDocument)textSelection).Body.ChildElements.Where(e => !(e is SectionProperties)).ToList();
            var count = 0;
            foreach (var paragraph in Paragraphs().ToList())
            {
                var replaced = false;
                while (ReplaceFirst(paragraph, pattern, string.Empty))
                {
                    count++;
                    replaced = true;
                    OpenXmlElement anchor = paragraph;
                    foreach (var element in content)
                    {
                        anchor = anchor.InsertAfterSelf(element.CloneNode(true));
                    }
                }
                if (replaced && TextOf(paragraph).Trim().Length == 0 && paragraph.Parent is Body)
                {
                    paragraph.Remove();
                }
            }

            return count;
        }

        public IWSection AddSection() => new WSection(Body);

        private IEnumerable<Paragraph> Paragraphs()
        {
            EnsureMinimal();
            var main = _package.MainDocumentPart;
            return main.Document.Descendants<Paragraph>()
                .Concat(main.HeaderParts.SelectMany(h => h.Header.Descendants<Paragraph>()))
                .Concat(main.FooterParts.SelectMany(f => f.Footer.Descendants<Paragraph>()));
        }

        private static Regex Pattern(string given, bool caseSensitive, bool wholeWord)
        {
            var text = Regex.Escape(given);
            return new Regex(wholeWord ? $@"(?<!\w){text}(?!\w)" : text, caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
        }

        internal static string TextOf(Paragraph paragraph) => string.Concat(paragraph.Descendants<Text>().Select(t => t.Text));

        /// <summary>
        /// Replaces the first match in the paragraph, even where it spans several runs: the new text
        /// goes into the run where the match starts and keeps its format.
        /// </summary>
        internal static bool ReplaceFirst(Paragraph paragraph, Regex pattern, string replacement)
        {
            var match = pattern.Match(TextOf(paragraph));
            if (!match.Success)
            {
                return false;
            }
            var position = 0;
            var placed = false;
            foreach (var text in paragraph.Descendants<Text>().ToList())
            {
                var start = position;
                position += text.Text.Length;
                var from = Math.Max(match.Index, start);
                var to = Math.Min(match.Index + match.Length, position);
                if (from >= to)
                {
                    continue;
                }
                text.Text = text.Text.Substring(0, from - start) + (placed ? string.Empty : replacement) + text.Text.Substring(to - start);
                text.Space = SpaceProcessingModeValues.Preserve;
                placed = true;
            }

            return true;
        }
    }

    public class TextSelection
    {
        private readonly Paragraph _paragraph;
        private readonly Regex _pattern;

        internal TextSelection(Paragraph paragraph, Regex pattern)
        {
            _paragraph = paragraph;
            _pattern = pattern;
        }

        /// <summary>The match as one range: setting its text replaces the whole match.</summary>
        public WTextRange GetAsOneRange() => new WTextRange(null, text => WordDocument.ReplaceFirst(_paragraph, _pattern, text));
    }
}
