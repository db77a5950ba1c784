/*
 * Checks the shared lens catalogue against its bundled data. The tests cover how mounts group
 * categories, which focal lengths each mount offers, and how matching records are ordered and
 * filtered. They also cover how numbers are read from text and which aperture stops follow a given
 * one. The expected names and counts are tied to that data and change with it.
 */
using System.Linq;
using LM2RF_adapter;
using Xunit;

namespace CyneTor.Tests
{
    public class LensCatalogTests
    {
        private readonly LensCatalog catalog = LensCatalog.Shared;

        [Fact]
        public void Leica_M_groups_its_four_categories_and_other_mounts_stand_alone()
        {
            // The grouped mount returns four categories in this order, which is also the order
            // matching records use after the aperture.
            Assert.Equal(new[] { "Leica M", "Zeiss ZM", "Voigtlander VM", "Other M" },
                catalog.RecordsForMount("Leica M").Select(r => r.Category).Distinct());
            Assert.Equal(new[] { "Leica R" }, catalog.RecordsForMount("Leica R").Select(r => r.Category).Distinct());
            // Every mount offered in the window must have at least one lens.
            foreach (string mount in LensCatalog.MountOptions)
                Assert.NotEmpty(catalog.RecordsForMount(mount));
        }

        [Fact]
        public void Focal_length_options_are_distinct_sorted_and_fall_back_to_the_whole_catalogue()
        {
            Assert.Equal(new[] { "28", "50" }, catalog.FocalLengthOptions("Leica R"));
            // An unknown mount yields the focal lengths of every record, distinct and in numeric
            // order.
            Assert.Equal(new[] { "28", "35", "40", "50", "58", "90" }, catalog.FocalLengthOptions("No such mount"));
        }

        [Fact]
        public void Matching_records_put_the_aperture_first_then_category_order_brand_and_name()
        {
            // Records whose aperture matches 1.4 come first, then the rest by category order,
            // brand and name; a null search text applies no filter.
            Assert.Equal(new[]
            {
                "Leica 50 Summilux-M ASPH.", "TTArtisan 50mm f/1.4 ASPH",
                "Leica 50 Noctilux-M ASPH.", "Leica 50 Summicron-M",
                "Zeiss C Sonnar T* 1.5/50 ZM", "Zeiss Planar T* 2/50 ZM",
                "Voigtlander APO-Lanthar 50mm F2 Aspherical VM", "Voigtlander Nokton 50mm F1.2 Aspherical VM",
                "7Artisans 50mm F1.1"
            }, catalog.MatchingRecords("Leica M", "50", "1.4", null).Select(r => r.OfficialName));
            // An unknown focal length matches nothing.
            Assert.Empty(catalog.MatchingRecords("Leica M", "no focal length", "1.4", null));
        }

        [Fact]
        public void A_name_filter_that_matches_nothing_is_ignored()
        {
            Assert.Equal(new[] { "Leica 50 Summilux-M ASPH." },
                catalog.MatchingRecords("Leica M", "50", null, "summilux 50").Select(r => r.OfficialName));
            // A search text matching none of the nine records at this focal length leaves all nine
            // in place.
            Assert.Equal(9, catalog.MatchingRecords("Leica M", "50", null, "Hexanon").Count);
        }

        [Fact]
        public void NumberIn_reads_a_ratio_denominator_and_a_range_lower_end()
        {
            Assert.Equal(1.4, LensCatalog.NumberIn("1:1.4"));
            // For a range only the lower end is read, and for a ratio only the part after the
            // colon.
            Assert.Equal(2.8, LensCatalog.NumberIn("1:2.8-4.5"));
            Assert.Equal(28, LensCatalog.NumberIn("28-90mm"));
            Assert.Null(LensCatalog.NumberIn("mm"));
        }

        [Fact]
        public void NextThreeStops_skips_the_current_stop_and_stops_at_the_top()
        {
            // Only stops above the given one count, so 2.8 itself is skipped. A value of 1.7,
            // which is not a stop, continues from the next stop above it.
            Assert.Equal(new[] { 4, 5.6, 8 }, ApertureLadder.NextThreeStops(2.8));
            Assert.Equal(new[] { 2, 2.8, 4 }, ApertureLadder.NextThreeStops(1.7));
            // Near the top fewer than three stops remain, and at 64 none remain.
            Assert.Equal(new double[] { 64 }, ApertureLadder.NextThreeStops(45));
            Assert.Empty(ApertureLadder.NextThreeStops(64));
        }
    }
}
