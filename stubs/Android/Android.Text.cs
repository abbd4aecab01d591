// Stand-in for Mono.Android: Android.Text (TextPaint, TextUtils.TruncateAt, input filters, a
// SpannableString that keeps its spans) and Android.Text.Style.MetricAffectingSpan.
using System.Collections.Generic;
using System.Linq;

namespace Android.Text
{
    public class TextPaint : Android.Graphics.Paint { }

    public static class TextUtils
    {
        public enum TruncateAt
        {
            Start = 0,
            Middle = 1,
            End = 2,
        }
    }

    public interface IInputFilter { }

    public class InputFilterAllCaps : Java.Lang.Object, IInputFilter { }

    public enum SpanTypes { }

    public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
    {
        sealed class Span
        {
            public Java.Lang.Object What;
            public int Start, End;
            public SpanTypes Flags;
        }

        readonly string text;
        readonly List<Span> spans = new List<Span>();

        public SpannableString(Java.Lang.ICharSequence source)
        {
            text = source?.ToString() ?? "";
            if (source is SpannableString other) spans.AddRange(other.spans.Select(s => new Span { What = s.What, Start = s.Start, End = s.End, Flags = s.Flags }));
        }

        public Java.Lang.Object[] GetSpans(int queryStart, int queryEnd, Java.Lang.Class kind) =>
            spans.Where(s => s.Start <= queryEnd && s.End >= queryStart && kind.Type.IsInstanceOfType(s.What))
                 .Select(s => s.What).ToArray();

        public int GetSpanStart(Java.Lang.Object tag) => spans.FirstOrDefault(s => s.What == tag)?.Start ?? -1;

        public int GetSpanEnd(Java.Lang.Object tag) => spans.FirstOrDefault(s => s.What == tag)?.End ?? -1;

        public SpanTypes GetSpanFlags(Java.Lang.Object tag) => spans.FirstOrDefault(s => s.What == tag)?.Flags ?? 0;

        public void RemoveSpan(Java.Lang.Object what) => spans.RemoveAll(s => s.What == what);

        /// <summary>
        /// This stub stores any start and end, while Android throws IndexOutOfBoundsException when
        /// either lies outside the text or end comes before start.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            RemoveSpan(what);
            spans.Add(new Span { What = what, Start = start, End = end, Flags = flags });
        }

        public override string ToString() => text;
    }
}

namespace Android.Text.Style
{
    public abstract class CharacterStyle : Java.Lang.Object
    {
        public abstract void UpdateDrawState(TextPaint tp);
    }

    public abstract class MetricAffectingSpan : CharacterStyle
    {
        public abstract void UpdateMeasureState(TextPaint textPaint);
    }
}
