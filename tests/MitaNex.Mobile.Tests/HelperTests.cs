/*
 * Unit tests for small helpers: natural ordering of names, conversion of degrees, minutes and
 * seconds to decimal degrees, EXIF reads in both byte orders, merging of show and hide lists, and
 * sync progress reporting.
 */
using MitaNex.Mobile.Comparers;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Helpers.ExifReader;
using MitaNex.Mobile.Sync;

namespace MitaNex.Mobile.Tests;

public class HelperTests
{
    [Fact]
    public void AlphanumericComparer_orders_numbers_by_value_inside_text()
    {
        var names = new List<string> { "Site 10", "Site 2", "Site 1b", "Site 1", "Area" };

        // Numbers inside the text compare by value, so "Site 2" comes before "Site 10" and "Site
        // 1" before "Site 1b".
        names.Sort(new AlphanumericComparer());

        Assert.Equal(new[] { "Area", "Site 1", "Site 1b", "Site 2", "Site 10" }, names);
    }

    [Theory]
    [InlineData(51, 30, 36, "N", 51.51)]
    [InlineData(0, 7, 39.6, "W", -0.1277)]
    [InlineData(33, 52, 4.8, "S", -33.868)]
    public void LocationHelper_converts_degrees_minutes_seconds_with_direction(double d, double m, double s, string dir, double expected)
    {
        // 51 + 30/60 + 36/3600 = 51.51, and W or S makes the result negative; values are compared
        // to three decimal places.
        Assert.Equal(expected, LocationHelper.ConvertDMS2Decimal(d, m, s, dir), 3);
    }

    [Fact]
    public void LocationHelper_rejects_coordinates_out_of_range()
    {
        // A latitude of 91 and a minutes value of 60 are out of range and give NaN, while 179 east
        // is accepted.
        Assert.True(double.IsNaN(LocationHelper.ConvertDMS2Decimal(91, 0, 0, "N")));
        Assert.True(double.IsNaN(LocationHelper.ConvertDMS2Decimal(10, 60, 0, "E")));
        Assert.False(double.IsNaN(LocationHelper.ConvertDMS2Decimal(179, 0, 0, "E")));
    }

    [Fact]
    public void ExifIO_reads_both_byte_orders()
    {
        // An EXIF TIFF header in Motorola (big endian) and Intel (little endian) order: tag 0x0112 (Orientation), count 0x00000001.
        var bigEndian = new byte[] { 0x01, 0x12, 0x00, 0x00, 0x00, 0x01 };
        var littleEndian = new byte[] { 0x12, 0x01, 0x01, 0x00, 0x00, 0x00 };

        Assert.Equal((ushort)ExifId.Orientation, ExifIO.ReadUShort(bigEndian, 0, false));
        Assert.Equal((ushort)ExifId.Orientation, ExifIO.ReadUShort(littleEndian, 0, true));
        Assert.Equal(1u, ExifIO.ReadUInt(bigEndian, 2, false));
        Assert.Equal(1, ExifIO.ReadInt(littleEndian, 2, true));
    }

    [Fact]
    public void BranchingEvaluationResult_showing_wins_over_an_earlier_hide()
    {
        var result = new BranchingEvaluationResult();

        result.HideSections(new[] { "s1", "s2" });
        // Showing s2 after hiding it takes s2 off the hide list, and the same holds for fields.
        result.ShowSections(new[] { "s2" });
        result.HideFields(new[] { "f1" });
        result.ShowFields(new[] { "f1" });

        Assert.Equal(new[] { "s1" }, result.SectionsToHide);
        Assert.Contains("s2", result.SectionsToShow);
        Assert.Empty(result.FieldsToHide);
    }

    [Fact]
    public void SyncProgressTracker_reports_fraction_done_and_zero_when_all_done()
    {
        var reported = new List<double>();
        var tracker = new SyncProgressTracker();
        // Each progress value is passed to this callback.
        tracker.SetViewModelCallBack(reported.Add);

        tracker.IncrementTaskCount(4);
        tracker.DecrementTaskCount();
        tracker.DecrementTaskCount();
        tracker.DecrementTaskCount();
        tracker.DecrementTaskCount();

        // Every call reports once: 0 when four tasks are added, then 1/4, 2/4 and 3/4 done, and 0
        // rather than 1 once the last task finishes.
        Assert.Equal(new[] { 0, 0.25, 0.5, 0.75, 0 }, reported);
    }
}
