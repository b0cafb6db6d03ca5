/* Stand-in for Mono.Android's Android.Text, Android.Text.Method and Android.Text.Style (the host,
 * not rebuilt): spanned text from HTML (kept as its plain text plus the spans found), the text
 * change event arguments, movement and transformation methods. */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Android.Runtime;

namespace Android.Text
{
    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
        ModeCompact = 63
    }

    public interface ISpanned : Java.Lang.ICharSequence
    {
        /// <summary>The span objects attached (stand-in: all of them, whatever the range or type asked).</summary>
        Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class type);
    }

    public interface IEditable : Java.Lang.ICharSequence
    {
    }

    /// <summary>Text with spans: the plain text and, for each span, its object and range.</summary>
    public class SpannedString : Java.Lang.Object, ISpanned, IEditable
    {
        private readonly string _text;

        public SpannedString(string text)
        {
            _text = text ?? string.Empty;
        }

        public List<Tuple<Java.Lang.Object, int, int>> Spans { get; } = new List<Tuple<Java.Lang.Object, int, int>>();

        public int Length() => _text.Length;

        public char CharAt(int index) => _text[index];

        public Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class type)
        {
            return Spans.ConvertAll(s => s.Item1).ToArray();
        }

        public override string ToString() => _text;
    }

    public static class Html
    {
        public static ISpanned FromHtml(string source)
        {
            return FromHtml(source, FromHtmlOptions.ModeLegacy);
        }

        /// <summary>Tags are dropped (br and p become line breaks); u, a and b spans are kept with their ranges.</summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            // The flags are ignored, so compact mode gives the same text as legacy mode. On
            // Android, legacy mode ends a paragraph with two line breaks and compact mode with
            // one; here a closing p gives one line break in both.
            source = source ?? string.Empty;
            var text = new System.Text.StringBuilder();
            var open = new Stack<Tuple<string, int, string>>();
            var spans = new List<Tuple<Java.Lang.Object, int, int>>();
            var position = 0;
            foreach (Match m in Regex.Matches(source, "<(/?)([a-zA-Z0-9]+)([^>]*)>"))
            {
                text.Append(WebUtility.HtmlDecode(source.Substring(position, m.Index - position)));
                position = m.Index + m.Length;
                var closing = m.Groups[1].Value == "/";
                var tag = m.Groups[2].Value.ToLowerInvariant();
                if (tag == "br" || (tag == "p" && closing && text.Length > 0))
                {
                    text.Append('\n');
                    continue;
                }

                if (!closing)
                {
                    var href = Regex.Match(m.Groups[3].Value, "href\\s*=\\s*\"([^\"]*)\"").Groups[1].Value;
                    open.Push(Tuple.Create(tag, text.Length, href));
                }
                else if (open.Count > 0)
                {
                    var start = open.Pop();
                    Java.Lang.Object span = null;
                    switch (start.Item1)
                    {
                        case "u":
                            span = new Android.Text.Style.UnderlineSpan();
                            break;
                        case "a":
                            span = new Android.Text.Style.URLSpan(start.Item3);
                            break;
                        case "b":
                        case "strong":
                            // This StyleSpan carries no style, so bold cannot be told apart from
                            // other styles. Android's StyleSpan holds a Typeface style, which is
                            // bold for b and strong.
                            span = new Android.Text.Style.StyleSpan();
                            break;
                    }

                    if (span != null)
                    {
                        spans.Add(Tuple.Create(span, start.Item2, text.Length));
                    }
                }
            }

            text.Append(WebUtility.HtmlDecode(source.Substring(position)));
            var result = new SpannedString(text.ToString());
            result.Spans.AddRange(spans);
            return result;
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public IEnumerable<char> Text { get; }

        public int Start { get; }

        public int BeforeCount { get; }

        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable)
        {
            Editable = editable;
        }

        public IEditable Editable { get; }
    }
}

namespace Android.Text.Style
{
    public class UnderlineSpan : Java.Lang.Object
    {
    }

    public class StyleSpan : Java.Lang.Object
    {
    }

    public class URLSpan : Java.Lang.Object
    {
        public URLSpan(string url)
        {
            URL = url;
        }

        public string URL { get; }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod : IJavaObject
    {
    }

    public interface ITransformationMethod : IJavaObject
    {
    }

    /// <summary>Makes the URL spans of a text view's text followable (the host driver may tap them).</summary>
    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }

    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
    }
}

namespace Java.Lang
{
    public sealed class Class : Object
    {
        public Class(System.Type type)
        {
            Type = type;
        }

        public System.Type Type { get; }
    }
}
