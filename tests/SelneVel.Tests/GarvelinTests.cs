/*
 * Exercises the shared Garvelin library one fact at a time: writing to the log file, collection
 * helpers and caches, byte-array views, number parsing and rounding, date and time-span
 * formatting, string conversion and reversible encryption, shape geometry, stacking of overlapping
 * items, background dispatch and reference counting. Each fact builds small inputs and checks the
 * exact results. The logging and dispatch facts both read the same log file and find their own
 * lines by a fresh GUID marker.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Garvelin.Common;
using Garvelin.Common.Helpers;
using Garvelin.Geometry.Deconfliction;
using Garvelin.iOS.Common;
using Garvelin.Shapes;
using Garvelin.Threading;
using Xunit;

namespace SelneVel.Tests
{
    /// <summary>
    /// In the Settings collection because the app's tests delete the log file these tests read.
    /// </summary>
    [Collection("Settings")]
    public class GarvelinTests
    {
        /// <summary>
        /// xunit builds a new instance for every fact, so Platform.Init runs before each test, not
        /// once per class.
        /// </summary>
        public GarvelinTests() => Platform.Init();

        [Fact]
        public void Logging_AppendsTimestampedLines()
        {
            // The log file is shared with earlier runs and other tests, so a fresh GUID marks the
            // lines this test wrote.
            var marker = Guid.NewGuid().ToString();
            Logging.Instance.LogInformation("first {0}", marker);
            Logging.Instance.LogError("second " + marker, new InvalidOperationException("boom"));

            // Lines are tab-separated with the timestamp first. The checks below expect the level
            // somewhere in the line, the message at its end, and the exception message as its own
            // tab-delimited field.
            var lines = File.ReadAllLines(Logging.Instance.LogFilePath).Where(l => l.Contains(marker) || l.Contains("boom")).ToList();
            Assert.Contains(lines, l => l.Contains("Information") && l.EndsWith("first " + marker));
            Assert.Contains(lines, l => l.Contains("Error") && l.EndsWith("second " + marker));
            Assert.Contains(lines, l => l.Contains("\tboom\t"));
            // Every kept line must start with text that parses as a date before its first tab.
            Assert.All(lines, l => Assert.True(DateTime.TryParse(l.Split('\t')[0], out _)));
        }

        [Fact]
        public void CollectionHelpers_ExtensionsAndCache()
        {
            var numbers = new List<int> { 1, 2, 3, 4 };
            Assert.Equal(new[] { "1", "2", "3", "4" }, numbers.Convert(n => n.ToString()));
            // The cast is needed because List<int> has its own Find method, which takes precedence
            // over an extension method. It reaches the IList extension, which returns 3, the first
            // item above 2.
            Assert.Equal(3, ((IList<int>)numbers).Find(n => n > 2));
            Assert.True(numbers.ContainsMatch(n => n == 4));
            Assert.False(numbers.ContainsMatch(n => n == 5));
            // Items keep their order within a group, so "even" holds 2 then 4.
            var groups = numbers.Group(n => n % 2 == 0 ? "even" : "odd");
            Assert.Equal(new[] { 2, 4 }, groups["even"]);
            // First gives the default for an empty sequence instead of throwing.
            Assert.Null(Garvelin.Common.CollectionExtensions.First(new object[0]));

            // With a capacity of 2, enqueuing 1, 2 and 3 drops the oldest item, leaving 2 and 3.
            var queue = new FixedSizedQueue<int>(2);
            queue.Enqueue(1); queue.Enqueue(2); queue.Enqueue(3);
            Assert.Equal(new[] { 2, 3 }, queue.ToArray());

            // RemoveAt on an array returns the items other than index 1.
            Assert.Equal(new[] { 'a', 'c' }, new[] { 'a', 'b', 'c' }.RemoveAt(1));

            var enumerator = new ListEnumerator<int>(new[] { 7, 8 });
            Assert.True(enumerator.MoveNext()); Assert.Equal(7, enumerator.Current);
            Assert.True(enumerator.MoveNext()); Assert.False(enumerator.MoveNext());
            // Reset rewinds the enumerator, so the next MoveNext yields 7 again.
            enumerator.Reset(); Assert.True(enumerator.MoveNext()); Assert.Equal(7, enumerator.Current);

            // Shrinking a full cache keeps the newest items and disposes only the evicted one.
            var streams = new[] { new MemoryStream(), new MemoryStream(), new MemoryStream() };
            var cache = new BubbleCache<int, MemoryStream>(3);
            for (int i = 0; i < 3; i++) cache.Add(i, streams[i]);
            // Lowering MaxItems from 3 to 2 on a full cache evicts key 0, the oldest entry.
            cache.MaxItems = 2;
            Assert.Equal(2, cache.Count);
            Assert.True(cache.ContainsKey(1) && cache.ContainsKey(2));
            // A MemoryStream reports CanRead as false once disposed, which is how this check sees
            // which stream was disposed.
            Assert.Equal(new[] { false, true, true }, streams.Select(s => s.CanRead));

            // A key added twice is held once, so pushing it out later evicts it once.
            var repeated = new BubbleCache<int, string>(2);
            // Key 1 is added twice and then 2 and 3 follow with a capacity of 2. Key 1 is pushed
            // out once, which leaves exactly 2 and 3.
            repeated.Add(1, "a"); repeated.Add(1, "b"); repeated.Add(2, "c"); repeated.Add(3, "d");
            Assert.Equal(2, repeated.Count);
            Assert.True(repeated.ContainsKey(2) && repeated.ContainsKey(3));
        }

        [Fact]
        public void ArrayView_ViewsPartOfAnArray()
        {
            var bytes = Encoding.ASCII.GetBytes("hello world");
            // The view covers offset 6 for 5 bytes, which is "world".
            var view = new ArrayView(bytes, 6, 5);
            Assert.Equal("world", view.GetString(Encoding.ASCII));
            // SubSet(1) starts at "orld", so its index 3 is 'd'. SubSet(1, 2) is "or". Equals
            // compares the viewed bytes with a whole array.
            Assert.Equal((byte)'d', view.SubSet(1)[3]);
            Assert.True(view.Equals(Encoding.ASCII.GetBytes("world")));
            Assert.Equal(Encoding.ASCII.GetBytes("or"), view.SubSet(1, 2).GetArray());
        }

        [Fact]
        public void FastMaths_ParsesAndConverts()
        {
            // The arguments are string, start and length: "x-42" from index 1 for 3 characters
            // reads "-42".
            Assert.Equal(-42, FastMaths.ParseInt("x-42", 1, 3));
            Assert.Equal(12.345f, FastMaths.ParseSingle("12.345", 0, 6), 4);
            // A length of 1 reads only the "7", so the fraction is never seen.
            Assert.Equal(7, FastMaths.ParseSingle("7.5", 0, 1));
            Assert.Equal(-1.25, FastMaths.ParseDouble("-1.25", 0, 5), 6);
            // Values with a zero integer part must still keep their minus sign.
            Assert.Equal(-0.5f, FastMaths.ParseSingle("-0.5", 0, 4), 4);
            Assert.Equal(-0.5, FastMaths.ParseDouble("-0.5", 0, 4), 6);
            Assert.Equal(9, FastMaths.Pow(3, 2));
            Assert.Equal(1000, FastMaths.Pow(10, 3));
            // RoundUp acts as a ceiling: 2.0 stays at 2 and 2.1 goes to 3.
            Assert.Equal(2, FastMaths.RoundUp(2.0f));
            Assert.Equal(3, FastMaths.RoundUp(2.1f));
            Assert.Equal(180f, FastMaths.ToDegrees(FastMaths.PI), 3);
            Assert.True(FastMaths.IsPowerOfTwo(8));
            // Zero does not count as a power of two.
            Assert.False(FastMaths.IsPowerOfTwo(0));
            Assert.Equal(1024, FastMaths.Pow2(10));
            Assert.Equal(2, FastMaths.Smallest(5, 2, 9));
            Assert.Equal(9, FastMaths.Largest(5, 2, 9));
            // For -1.5, RoundDown gives -2 and RoundUp gives -1, so they floor and ceil rather
            // than round away from zero.
            Assert.Equal(-2, FastMaths.RoundDown(-1.5f));
            Assert.Equal(-1, FastMaths.RoundUp(-1.5f));
        }

        [Fact]
        public void DatesFormatRelativeToToday()
        {
            // Expected strings are built from DateTime.Now. A same-day time shows only HH:mm, the
            // day before adds "Yesterday", three days back gives the weekday and " at ", and ten
            // days back gives day-month and time.
            var now = DateTime.Now;
            Assert.Equal(now.ToString("HH:mm"), FancyDateFormatter.GetFormattedDate1(now));
            Assert.Equal("Yesterday " + now.ToString("HH:mm"), FancyDateFormatter.GetFormattedDate1(now.AddDays(-1)));
            Assert.Equal(now.AddDays(-3).DayOfWeek + " at " + now.ToString("HH:mm"), FancyDateFormatter.GetFormattedDate2(now.AddDays(-3), false));
            Assert.Equal(now.AddDays(-10).ToString("dd-MM HH:mm"), FancyDateFormatter.GetFormattedDate1(now.AddDays(-10)));

            // The span is 1 day, 2 h, 3 min and 4 s. The expected text holds only the hours,
            // minutes and seconds.
            Assert.Equal("2:03:04", DateTimeHelper.FormattedTimeSpan(new TimeSpan(1, 2, 3, 4)));
            // -307 s is 5 min 7 s, shown with a sign and padded minutes. Passing true as the
            // second argument on the next line puts "+" on a positive span.
            Assert.Equal("-05:07", TimeSpan.FromSeconds(-307).ToFormattedString(false));
            Assert.Equal("+1:00:00", TimeSpan.FromHours(1).ToFormattedString(false, true));
            Assert.Equal("-1:30:00", TimeSpan.FromMinutes(-90).ToFormattedString(false));
            Assert.Equal(TimeSpan.FromSeconds(4), TimeSpan.FromSeconds(3.5).RoundSeconds());
            // 10:00:59.600 rounds up to 10:01:00, carrying into the minutes.
            var rounded = new DateTime(2020, 1, 1, 10, 0, 59, 600, DateTimeKind.Utc).RoundSeconds();
            Assert.Equal(new DateTime(2020, 1, 1, 10, 1, 0), rounded);
            // DateTime equality ignores Kind, so Utc being kept must be checked separately.
            Assert.Equal(DateTimeKind.Utc, rounded.Kind);
        }

        [Fact]
        public void SimpleEncryption_RoundTripsAndStringsConvert()
        {
            // The round trip must survive a non-ASCII character, and Decrypt(null) gives an empty
            // string.
            var secret = SimpleEncyption.Encrypt("pässword");
            Assert.NotEqual("pässword", secret);
            Assert.Equal("pässword", SimpleEncyption.Decrypt(secret));
            Assert.Equal("", SimpleEncyption.Decrypt(null));

            // Accents are stripped and the base letters are kept. RemoveNonAFTNChars here drops
            // '-', '/', '(' and ')'.
            Assert.Equal("Creme brulee", "Crème brûlée".RemoveDiacritics());
            Assert.Equal("A1B2", "A-1/(B2)".RemoveNonAFTNChars());
            Assert.Equal("Yes", true.ToYesNoString());
            Assert.Equal("No", false.ToYesNoString());
        }

        [Fact]
        public void Shapes_ComputeTheirGeometry()
        {
            // The two points are ends of a diameter. Their distance of 10 gives radius 5, centre
            // (3, 4) and circumference 10π.
            var circle = Circle.BetweenPoints(new PointF(0, 0), new PointF(6, 8));
            Assert.Equal(new PointF(3, 4), circle.CentrePoint);
            Assert.Equal(5, circle.Radius);
            Assert.Equal(10 * Math.PI, circle.Circumference, 3);
            // The four vertices lie on the circle, and the first is (3, 9), the radius straight up
            // in +Y from the centre.
            var square = circle.ToPolygon(4);
            Assert.Equal(4, square.Points.Count);
            Assert.Equal(3, square[0].X, 3); Assert.Equal(9, square[0].Y, 3);
            Assert.True(square.ContainsPoint(new PointF(3, 4)));
            Assert.False(square.ContainsPoint(new PointF(8, 9)));

            var box = new Polygon(new PointF(0, 0), new PointF(0, 2), new PointF(2, 2), new PointF(2, 0));
            // This segment crosses the box's left edge. The next one lies wholly outside it.
            Assert.True(box.IntersectsLine(new List<PointF> { new PointF(-1, 1), new PointF(1, 1) }));
            Assert.False(box.IntersectsLine(new List<PointF> { new PointF(3, 3), new PointF(4, 4) }));
            // Crosses only the closing edge, from (2,0) back to (0,0).
            Assert.True(box.IntersectsLine(new List<PointF> { new PointF(1, -1), new PointF(1, 1) }));
            // This segment lies wholly inside the box and crosses no edge, yet it still counts.
            Assert.True(box.IntersectsOrContainsLine(new List<PointF> { new PointF(0.5f, 0.5f), new PointF(1, 1) }));
            // The squares overlap between (1, 1) and (2, 2). The second pair are apart.
            Assert.True(box.IntersectsWith(new Polygon(new PointF(1, 1), new PointF(1, 3), new PointF(3, 3), new PointF(3, 1))));
            Assert.False(box.IntersectsWith(new Polygon(new PointF(5, 5), new PointF(5, 6), new PointF(6, 6), new PointF(6, 5))));

            // The hypotenuse runs along x + y = 4, so (1, 1) is inside and (3, 3) is outside.
            Assert.True(new Triangle(new PointF(0, 0), new PointF(4, 0), new PointF(0, 4)).IsInside(new PointF(1, 1)));
            Assert.False(new Triangle(new PointF(0, 0), new PointF(4, 0), new PointF(0, 4)).IsInside(new PointF(3, 3)));

            // The gradient is 4 / 2 = 2, and the two directions along the line differ by π.
            var line = new Line(new PointF(0, 0), new PointF(2, 4));
            Assert.Equal(2, line.Gradient);
            Assert.Equal(Math.PI, Math.Abs(line.AToBAngle - line.BToAAngle), 3);
        }

        [Fact]
        public void Deconfliction_StacksOverlappingItems()
        {
            // The 10 by 10 shapes at (0, 0) and (3, 3) overlap and stack into one group in the
            // order they were added. The one at (100, 100) forms its own group. An empty context
            // gives no groups.
            var context = new DeconflictionContext<DeconflictableShape<string>>(10, 10);
            context.AddItem(new DeconflictableShape<string>("a", new PointF(0, 0), 10, 10));
            context.AddItem(new DeconflictableShape<string>("b", new PointF(3, 3), 10, 10));
            context.AddItem(new DeconflictableShape<string>("c", new PointF(100, 100), 10, 10));

            var groups = context.DeconflictByStacking();
            Assert.Equal(2, groups.Count);
            Assert.Equal(new[] { "a", "b" }, groups[0].Items.Select(i => i.Tag));
            Assert.Equal("c", groups[1].Items.Single().Tag);
            Assert.Empty(new DeconflictionContext<DeconflictableShape<string>>(1, 1).DeconflictByStacking());
        }

        [Fact]
        public void PlatformDispatch_RunsTheActionAndLogsAThrow()
        {
            using var ran = new ManualResetEventSlim();
            // The action signals the event, which proves it ran within 5 s.
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Default, () => ran.Set());
            Assert.True(ran.Wait(5000));

            var marker = Guid.NewGuid().ToString();
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () => throw new Exception(marker));
            // The exception thrown by the action must reach the log file, polled for up to 5 s for
            // the marker.
            Assert.True(SpinWait.SpinUntil(() => File.ReadAllText(Logging.Instance.LogFilePath).Contains(marker), 5000));
        }

        [Fact]
        public void ReferenceCountedDisposable_DisposesAtTheLastRelease()
        {
            var stream = new MemoryStream();
            var counted = new ReferenceCountedDisposable<MemoryStream>(stream);
            // After two Retains and one Release the stream is still open. The second Release
            // disposes it and clears Value to null.
            counted.Retain(); counted.Retain();
            counted.Release();
            Assert.False(counted.IsDisposed);
            Assert.True(stream.CanRead);
            counted.Release();
            Assert.True(counted.IsDisposed);
            Assert.False(stream.CanRead);
            Assert.Null(counted.Value);
        }
    }
}
