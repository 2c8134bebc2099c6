// Stand-in for Word's object model (Microsoft.Office.Interop.Word). Word does not run here and no
// registry serves it, so this plays its part: only the members the add-in and the stand-in Word
// window call, in the forms they call them. The document is a run of paragraphs, each ending in
// '\r'; every range it hands out is live and moves when text is inserted or replaced before it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
    public enum WdColorIndex { wdNoHighlight = 0, wdYellow = 7 }
    public enum WdCollapseDirection { wdCollapseEnd = 0, wdCollapseStart = 1 }
    public enum WdUnits { wdCharacter = 1 }
    public enum WdFindWrap { wdFindStop = 0 }
    public enum WdReplace { wdReplaceNone = 0, wdReplaceOne = 1 }
    public enum WdInlineShapeType { wdInlineShapePicture = 3, wdInlineShapeLinkedPicture = 4 }
    public enum WdSaveOptions { wdDoNotSaveChanges = 0 }

    public class Application
    {
        public Application()
        {
            Documents = new Documents(this);
            Selection = new Selection(this);
        }

        public Documents Documents { get; }
        public Document ActiveDocument { get; internal set; }
        public Selection Selection { get; }
    }

    /// <summary>The user's selection in the active document, as character positions.</summary>
    public class Selection
    {
        private readonly Application _app;
        private int _start, _end;

        internal Selection(Application app) { _app = app; }

        public Range Range
        {
            get
            {
                Document d = _app.ActiveDocument;
                if (d == null) return null;
                int s = Math.Min(_start, d.Length), e = Math.Min(_end, d.Length);
                return d.Range(s, Math.Max(s, e));
            }
        }

        public string Text => Range?.Text ?? "";

        public void SetRange(int Start, int End)
        {
            _start = Math.Max(0, Math.Min(Start, End));
            _end = Math.Max(Start, End);
        }
    }

    public class Documents : IEnumerable
    {
        private readonly Application _app;
        private readonly List<Document> _docs = new List<Document>();

        internal Documents(Application app) { _app = app; }

        public int Count => _docs.Count;

        public IEnumerator GetEnumerator() => _docs.GetEnumerator();

        /// <summary>A new blank document, made active.</summary>
        public Document Add() => Attach(new Document(""), true);

        /// <summary>
        /// Opens a file as a document (see DocumentReader for the formats). A hidden document
        /// (Visible: false) does not become the active one. A file that cannot be read throws.
        /// </summary>
        public Document Open(object FileName, object ReadOnly = null, object Visible = null)
        {
            Document doc = DocumentReader.Read(Convert.ToString(FileName));
            bool visible = !Document.Given(Visible) || Convert.ToBoolean(Visible);
            return Attach(doc, visible);
        }

        private Document Attach(Document doc, bool activate)
        {
            doc.Application = _app;
            _docs.Add(doc);
            if (activate) _app.ActiveDocument = doc;
            return doc;
        }

        internal void Remove(Document doc)
        {
            _docs.Remove(doc);
            if (_app.ActiveDocument == doc) _app.ActiveDocument = _docs.Count > 0 ? _docs[_docs.Count - 1] : null;
        }
    }

    public interface _Document
    {
        void Close(object SaveChanges = null);
    }

    public class Document : _Document
    {
        private readonly StringBuilder _text = new StringBuilder();
        private readonly List<WdColorIndex> _highlight = new List<WdColorIndex>();
        private readonly List<WeakReference<Range>> _live = new List<WeakReference<Range>>();

        /// <summary>A document made from text; "\r\n", "\n" and "\r" each end a paragraph.</summary>
        public Document(string text)
        {
            string t = Normalize(text);
            if (!t.EndsWith("\r")) t += "\r";
            _text.Append(t);
            for (int i = 0; i < t.Length; i++) _highlight.Add(WdColorIndex.wdNoHighlight);
            InlineShapes = new InlineShapes(this, null);
            Shapes = new Shapes(this);
            Comments = new Comments();
        }

        public Application Application { get; internal set; }
        internal int Length => _text.Length;
        public Range Content => Range(0, Length);
        public InlineShapes InlineShapes { get; }
        public Shapes Shapes { get; }
        public Comments Comments { get; }

        public Paragraphs Paragraphs
        {
            get
            {
                var list = new List<Paragraph>();
                int start = 0;
                for (int i = 0; i < _text.Length; i++)
                {
                    if (_text[i] != '\r') continue;
                    list.Add(new Paragraph(Range(start, i + 1)));
                    start = i + 1;
                }
                return new Paragraphs(list);
            }
        }

        public Range Range(int Start, int End)
        {
            var r = new Range(this, Start, End);
            _live.Add(new WeakReference<Range>(r));
            return r;
        }

        public Range Range(ref object Start, ref object End) => Range(Convert.ToInt32(Start), Convert.ToInt32(End));

        public void Close(object SaveChanges = null) => Application?.Documents.Remove(this);

        internal string Slice(int start, int end) => _text.ToString(start, Math.Max(0, end - start));

        internal WdColorIndex HighlightAt(int i) => _highlight[i];

        internal void SetHighlight(int start, int end, WdColorIndex color)
        {
            for (int i = start; i < end; i++) _highlight[i] = color;
        }

        /// <summary>Whether an optional argument was passed (not null, not Type.Missing).</summary>
        internal static bool Given(object o) => o != null && !(o is System.Reflection.Missing);

        internal static string Normalize(string s) => (s ?? "").Replace("\r\n", "\r").Replace('\n', '\r');

        /// <summary>
        /// Replaces [a, b) with s and moves every live range as Word does: a range wholly after the
        /// change shifts, one that ends where text is inserted does not grow, and the acting range
        /// is left for its caller to set. As in Word, nothing goes after the final paragraph mark.
        /// Returns where the new text starts and its length.
        /// </summary>
        internal int Replace(Range actor, int a, int b, string s, out int n)
        {
            s = Normalize(s);
            n = s.Length;
            if (a == b && a == _text.Length) a = b = _text.Length - 1;
            _text.Remove(a, b - a).Insert(a, s);
            _highlight.RemoveRange(a, b - a);
            for (int i = 0; i < n; i++) _highlight.Insert(a, WdColorIndex.wdNoHighlight);
            int delta = n - (b - a);
            _live.RemoveAll(w => !w.TryGetTarget(out _));
            foreach (var w in _live)
            {
                if (!w.TryGetTarget(out Range r) || r == actor) continue;
                int st = r.Start, en = r.End;
                if (a == b)
                {
                    if (st >= a) st += n;
                    if (en > a || (en == a && r.Start >= a)) en += n;
                }
                else
                {
                    st = st <= a ? st : st >= b ? st + delta : a;
                    en = en <= a ? en : en >= b ? en + delta : a + n;
                }
                r.Set(st, en);
            }
            return a;
        }
    }

    public class Paragraphs : IEnumerable
    {
        private readonly List<Paragraph> _list;
        internal Paragraphs(List<Paragraph> list) { _list = list; }
        public int Count => _list.Count;
        /// <summary>1-based, as in Word.</summary>
        public Paragraph this[int index] => _list[index - 1];
        public IEnumerator GetEnumerator() => _list.GetEnumerator();
    }

    public class Paragraph
    {
        private readonly Range _extent;
        internal Paragraph(Range extent) { _extent = extent; }
        /// <summary>A new range over the paragraph, its closing mark included, each time.</summary>
        public Range Range => _extent.Duplicate;
    }

    public class Range
    {
        private Find _find;

        internal Range(Document doc, int start, int end)
        {
            Document = doc;
            Set(start, end);
        }

        public Document Document { get; }
        public int Start { get; private set; }
        public int End { get; private set; }

        internal void Set(int start, int end)
        {
            Start = Math.Max(0, Math.Min(start, Document.Length));
            End = Math.Max(Start, Math.Min(end, Document.Length));
        }

        public string Text
        {
            get => Document.Slice(Start, End);
            set
            {
                int a = Document.Replace(this, Start, End, value, out int n);
                Set(a, a + n);
            }
        }

        public Range Duplicate => Document.Range(Start, End);

        /// <summary>Inserts at the end; the range grows over what it inserted.</summary>
        public void InsertAfter(string Text)
        {
            int start = Start;
            int a = Document.Replace(this, End, End, Text, out int n);
            Set(Math.Min(start, a), a + n);
        }

        public void Collapse(ref object Direction) => Collapse(Direction);

        public void Collapse(object Direction = null)
        {
            bool toEnd = Document.Given(Direction) && Convert.ToInt32(Direction) == (int)WdCollapseDirection.wdCollapseEnd;
            if (toEnd) Start = End; else End = Start;
        }

        /// <summary>Moves the start by Count characters; returns how far it moved.</summary>
        public int MoveStart(ref object Unit, ref object Count)
        {
            int old = Start;
            int s = Math.Max(0, Math.Min(Start + Convert.ToInt32(Count), Document.Length));
            Set(s, Math.Max(s, End));
            return Start - old;
        }

        /// <summary>Moves the end by Count characters; returns how far it moved.</summary>
        public int MoveEnd(ref object Unit, ref object Count)
        {
            int old = End;
            int e = Math.Max(0, Math.Min(End + Convert.ToInt32(Count), Document.Length));
            Set(Math.Min(Start, e), e);
            return End - old;
        }

        /// <summary>Kept per character; reads the colour the whole range shares, else no highlight.</summary>
        public WdColorIndex HighlightColorIndex
        {
            get
            {
                if (End <= Start) return WdColorIndex.wdNoHighlight;
                WdColorIndex c = Document.HighlightAt(Start);
                for (int i = Start + 1; i < End; i++)
                    if (Document.HighlightAt(i) != c) return WdColorIndex.wdNoHighlight;
                return c;
            }
            set => Document.SetHighlight(Start, End, value);
        }

        public InlineShapes InlineShapes => new InlineShapes(Document, this);

        public Find Find => _find ?? (_find = new Find(this));
    }

    /// <summary>
    /// Find on a range. The first Execute searches the range; a hit moves the range onto the found
    /// text (with Replace, onto the replacement), and each later Execute goes on from the range's
    /// end up to the end of the document, as Word's does with wdFindStop.
    /// </summary>
    public class Find
    {
        private readonly Range _owner;
        private bool _searched;

        internal Find(Range owner) { _owner = owner; }

        public string Text { get; set; } = "";
        public bool MatchCase { get; set; }
        public bool MatchWholeWord { get; set; }
        public bool MatchWildcards { get; set; }
        public bool MatchSoundsLike { get; set; }
        public bool MatchAllWordForms { get; set; }
        public bool Forward { get; set; } = true;
        public bool Format { get; set; }
        public WdFindWrap Wrap { get; set; }
        public Replacement Replacement { get; } = new Replacement();

        public void ClearFormatting() { }

        public bool Execute(object FindText = null, object ReplaceWith = null, object Replace = null)
        {
            string what = Document.Given(FindText) ? Convert.ToString(FindText) : Text;
            if (string.IsNullOrEmpty(what)) return false;
            int from = _searched ? _owner.End : _owner.Start;
            int to = _searched ? _owner.Document.Length : _owner.End;
            _searched = true;
            string hay = _owner.Document.Slice(from, to);
            int i = hay.IndexOf(what, MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
            if (i < 0) return false;
            _owner.Set(from + i, from + i + what.Length);
            if (Document.Given(Replace) && Convert.ToInt32(Replace) == (int)WdReplace.wdReplaceOne)
            {
                _owner.Text = Document.Given(ReplaceWith) ? Convert.ToString(ReplaceWith) : Replacement.Text ?? "";
                // Word marks with its default highlight colour, yellow.
                if (Replacement.Highlight != 0) _owner.HighlightColorIndex = WdColorIndex.wdYellow;
            }
            return true;
        }
    }

    public class Replacement
    {
        public string Text { get; set; } = "";
        public int Highlight { get; set; }
        public void ClearFormatting() { }
    }

    public class InlineShape
    {
        internal InlineShape(Range range, WdInlineShapeType type) { Range = range; Type = type; }
        public Range Range { get; }
        public WdInlineShapeType Type { get; }
    }

    /// <summary>The document's pictures in line with its text, or those inside one range.</summary>
    public class InlineShapes : IEnumerable
    {
        private readonly Document _doc;
        private readonly Range _within;
        private readonly List<InlineShape> _all;

        internal InlineShapes(Document doc, Range within)
        {
            _doc = doc;
            _within = within;
            _all = within == null ? new List<InlineShape>() : doc.InlineShapes._all;
        }

        private IEnumerable<InlineShape> Items()
        {
            foreach (var s in _all)
                if (_within == null || (s.Range.Start >= _within.Start && s.Range.Start < _within.End)) yield return s;
        }

        public int Count { get { int n = 0; foreach (var _ in Items()) n++; return n; } }

        public IEnumerator GetEnumerator() => Items().GetEnumerator();

        /// <summary>A picture at the start of Range (default: the start of the document).</summary>
        public InlineShape AddPicture(string FileName, object LinkToFile = null, object SaveWithDocument = null, object Range = null)
        {
            int at = (Range as Range)?.Start ?? 0;
            bool linked = Document.Given(LinkToFile) && Convert.ToBoolean(LinkToFile);
            var s = new InlineShape(_doc.Range(at, at), linked ? WdInlineShapeType.wdInlineShapeLinkedPicture : WdInlineShapeType.wdInlineShapePicture);
            _all.Add(s);
            return s;
        }
    }

    public class Shape
    {
        internal Shape(Range anchor) { Anchor = anchor; }
        /// <summary>The paragraph the floating shape is anchored to.</summary>
        public Range Anchor { get; }
    }

    /// <summary>The document's floating shapes.</summary>
    public class Shapes : IEnumerable
    {
        private readonly Document _doc;
        private readonly List<Shape> _list = new List<Shape>();
        internal Shapes(Document doc) { _doc = doc; }
        public int Count => _list.Count;
        public IEnumerator GetEnumerator() => _list.GetEnumerator();

        public Shape AddPicture(string FileName, object LinkToFile = null, object SaveWithDocument = null,
            object Left = null, object Top = null, object Width = null, object Height = null, object Anchor = null)
        {
            Range a = (Anchor as Range)?.Duplicate ?? _doc.Range(0, 0);
            var s = new Shape(a);
            _list.Add(s);
            return s;
        }
    }

    /// <summary>A comment: the document text it is on (Scope) and what it says.</summary>
    public class Comment
    {
        internal Comment(Range scope, string text) { Scope = scope; Text = text; }
        public Range Scope { get; }
        public string Text { get; }
    }

    public class Comments : IEnumerable
    {
        private readonly List<Comment> _list = new List<Comment>();
        public int Count => _list.Count;
        /// <summary>1-based, as in Word.</summary>
        public Comment this[int index] => _list[index - 1];
        public IEnumerator GetEnumerator() => _list.GetEnumerator();

        public Comment Add(Range Range, object Text = null)
        {
            var c = new Comment(Range.Duplicate, Convert.ToString(Text) ?? "");
            _list.Add(c);
            return c;
        }
    }
}
