/*
 * The rules the seed tools rest on: route text, seed text, the item pool, spawn side labels, route
 * validation against the holes, and the search's results.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace MatchSeed.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Each route names exactly one hole, which Single() enforces. Formatting a hole must give
        /// back the expected text: in the last case, the lower-case letters after / come back in
        /// upper case.
        /// </summary>
        [Theory]
        [InlineData("1LLa", "1LLa")]
        [InlineData("1LLBo", "1LLBo")]
        [InlineData("1La", "1La")]
        [InlineData("2RRa?Co/z?r", "2RRa?Co/Z?R")]
        [InlineData("3", "3")]
        public void RoutesReadSidesItemsAndSpins(string route, string formatted)
        {
            Assert.True(RouteSpec.TryParse(route, out RouteSpec spec, out string error), error);
            HoleWish hole = spec.Holes.Single();
            Assert.Equal(formatted, RouteSpec.FormatHole(hole.HoleIndex, hole.Side, hole.Items, hole.Spins));
        }

        /// <summary>
        /// "1Bo?Co??/?Z?": the items Bo ? Co ? ? end their wishes at Co, so 3 item draws are
        /// needed; the spins ? Z ? end at Z, so 2. "2L" counts as constrained by its side alone,
        /// while "3??/?" holds only wildcards and asks for nothing.
        /// </summary>
        [Fact]
        public void RouteDrawCountsStopAtTheLastWish()
        {
            RouteSpec.TryParse("1Bo?Co??/?Z?,2L", out RouteSpec spec, out _);
            Assert.Equal(3, spec.Holes[0].ItemDrawCount);
            Assert.Equal(2, spec.Holes[0].SpinDrawCount);
            Assert.True(spec.Holes[1].IsConstrained);
            RouteSpec.TryParse("3??/?", out spec, out _);
            Assert.False(spec.Holes[0].IsConstrained);
        }

        /// <summary>
        /// Holes must be 1 to 81, and a hole may appear only once even across the "," and ";"
        /// separators. After / there must be 1 to 8 swings, so nine Z fail. The long run of Co goes
        /// past the 32-pickup limit. In "1Lco" the lower-case c forms the unknown code 'Lc'.
        /// </summary>
        [Theory]
        [InlineData(" ", "Route is empty.")]
        [InlineData("L1", "Bad entry 'L1'. Start with the hole number 1-81")]
        [InlineData("82Co", "Bad entry '82Co'")]
        [InlineData("1Co,2Bo;1R", "Hole 1 appears twice.")]
        [InlineData("1Lco", "Entry '1Lco': 'Lc' is not an item code.")]
        [InlineData("1L/", "Entry '1L/': after / give 1 to 8 overcharged swings")]
        [InlineData("1/ZZZZZZZZZ", "after / give 1 to 8")]
        [InlineData("1/Zx", "'X' after / is not Z")]
        [InlineData("1CoCoCoCoCoCoCoCoCoCoCoCoCoCoCoCoCoCoCoCoCoCoCoCoCoCoCoCoCoCoCoCoCo", "give at most 32 pickups.")]
        public void BadRoutesSayWhy(string route, string message)
        {
            Assert.False(RouteSpec.TryParse(route, out _, out string error));
            Assert.Contains(message, error);
        }

        /// <summary>
        /// The text is trimmed and eight hex digits parse in either case, then format back in upper
        /// case with leading zeros. Any other text is hashed case-insensitively: "Apple" and
        /// "APPLE" give the hash of "apple", and the six-digit "C0FFEE" is hashed as the word
        /// "c0ffee". Text that is only whitespace fails.
        /// </summary>
        [Fact]
        public void SeedTextIsEightHexDigitsOrAHashedWord()
        {
            Assert.True(SeedCodec.TryParse(" 00c0ffee ", out uint hex));
            Assert.Equal(0x00C0FFEEu, hex);
            Assert.Equal("00C0FFEE", SeedCodec.Format(hex));

            SeedCodec.TryParse("Apple", out uint word);
            SeedCodec.TryParse("APPLE", out uint upper);
            SeedCodec.TryParse("C0FFEE", out uint shortHex);
            Assert.Equal(SeedCodec.HashWord("apple"), word);
            Assert.Equal(word, upper);
            Assert.Equal(SeedCodec.HashWord("c0ffee"), shortHex);
            Assert.False(SeedCodec.TryParse("  ", out _));
        }

        /// <summary>
        /// Weights 2, 1, 1 over a total of 4 give cumulative shares of 0.5, 0.75 and 1. So 0.49
        /// picks Coffee, 0.6 picks SpringBoots, 0.75 falls on the boundary and picks Landmine, and
        /// 1.5 lies past the end and still gets the last item. Coffee's share is 2/4 = 0.5, and an
        /// item absent from the pool has share 0. Doubling every weight and adding a zero-weight
        /// Railgun keeps the pools equivalent. The same shares in another order are not equivalent,
        /// since Pick walks the items in order.
        /// </summary>
        [Fact]
        public void ThePoolPicksByCumulativeWeightAndComparesShares()
        {
            var pool = new ItemPoolData(new[] { "Coffee", "SpringBoots", "Landmine" }, new[] { 2f, 1f, 1f }, 4f);
            Assert.Equal("Coffee", pool.Pick(0.49f));
            Assert.Equal("SpringBoots", pool.Pick(0.6f));
            Assert.Equal("Landmine", pool.Pick(0.75f));
            Assert.Equal("Landmine", pool.Pick(1.5f));
            Assert.Equal(0.5f, pool.ShareOf("Coffee"));
            Assert.Equal(0f, pool.ShareOf("Railgun"));

            var doubled = new ItemPoolData(new[] { "Coffee", "Railgun", "SpringBoots", "Landmine" }, new[] { 4f, 0f, 2f, 2f }, 8f);
            var reordered = new ItemPoolData(new[] { "SpringBoots", "Coffee", "Landmine" }, new[] { 1f, 2f, 1f }, 4f);
            Assert.True(pool.IsEquivalentTo(doubled));
            Assert.False(pool.IsEquivalentTo(reordered));
        }

        /// <summary>
        /// Swapping the rules' first item pool for a one-item pool turns the prediction note to
        /// "approximate".
        /// </summary>
        [Fact]
        public void PredictionsSayWhenTheRulesPoolsDiffer()
        {
            Game.Fresh();
            Assert.DoesNotContain("approximate", Game.Run("seedPredict 1 1"));

            var other = new ItemPool();
            other.SpawnChances.Add(new ItemPool.ItemSpawnChance { item = ItemType.Coffee, spawnChanceWeight = 1f });
            MatchSetupRules.Instance.mobilityItemSpawnerSettings.ItemPools[0].pool = other;
            Assert.Contains("item predictions are approximate", Game.Run("seedPredict 1 1"));
        }

        /// <summary>
        /// Each label follows the position projected onto the first platform's right axis. With a
        /// right axis of (0,-1), z=9 projects to -9 and lies left of z=5, so the labels are R then
        /// L. Along (1,0) the x values -9, -1, 3, 9 become LL, L, R, RR, and they are returned in
        /// input order. Three platforms get empty labels.
        /// </summary>
        [Fact]
        public void SidesRunLeftToRightAlongTheFirstPlatformsRightAxis()
        {
            Assert.Equal(new[] { "R", "L" }, SpawnPredictor.GetSideLabels(new[] { Tee(0f, 5f, 0f, -1f), Tee(0f, 9f, 0f, -1f) }));
            Assert.Equal(new[] { "L", "RR", "LL", "R" },
                SpawnPredictor.GetSideLabels(new[] { Tee(-1f, 0f, 1f, 0f), Tee(9f, 0f, 1f, 0f), Tee(-9f, 0f, 1f, 0f), Tee(3f, 0f, 1f, 0f) }));
            Assert.Equal(new[] { "", "", "" }, SpawnPredictor.GetSideLabels(new[] { Tee(0f, 0f, 1f, 0f), Tee(1f, 0f, 1f, 0f), Tee(2f, 0f, 1f, 0f) }));
        }

        /// <summary>
        /// Meadow's third tee needs three players, so the one-player model sees only L and R.
        /// Canyon has no tee data, Railgun has zero weight, and the last model has no pool at all.
        /// </summary>
        [Fact]
        public void ValidationNamesTheFirstProblem()
        {
            var holes = new List<HoleSetup>
            {
                new HoleSetup("Meadow", new[] { Tee(0f, 0f, 1f, 0f), Tee(4f, 0f, 1f, 0f), Tee(8f, 0f, 1f, 0f, 3) }),
                new HoleSetup("Canyon", null),
            };
            var pool = new ItemPoolData(new[] { "Coffee", "Railgun" }, new[] { 1f, 0f }, 1f);
            var model = new HoleModel(holes, pool, 1, SpinRule.DEFAULT_ZERO_THRESHOLD);

            // The route passes although Canyon has no tee data, because "2?" asks for nothing.
            Assert.Null(Validate(model, "1R?Co/Z,2?"));
            Assert.Equal("Hole 3 is not in the current hole list (2 holes). Set the holes in Match Setup first.", Validate(model, "3Co"));
            Assert.Equal("Hole 1 (Meadow) has no 'LL' platform for one player; it has: L R.", Validate(model, "1LL"));
            Assert.StartsWith("Hole 2 (Canyon) has no tee platform data yet.", Validate(model, "2R"));
            Assert.StartsWith("Hole 1: Ra (Railgun) can never come out of the item boxes", Validate(model, "1Ra"));
            Assert.StartsWith("The current rules have no item pool", Validate(new HoleModel(holes, null, 1, 0.1f), "1Co"));
        }

        /// <summary>
        /// EveryFourth accepts multiples of four. From 10, seeds 10 and 11 fail, and results come
        /// back in order from 12, stopping at five of them.
        /// </summary>
        [Fact]
        public void SearchResultsAreTheNearestMatchesToTheStartSeed()
        {
            RouteSpec.TryParse("1Co", out RouteSpec spec, out _);
            var every = new SearchJob(spec, new EveryFourth(), () => new UnityRandom(), 10u, 100, 5);
            Assert.Equal(new uint[] { 12, 16, 20, 24, 28 }, every.RunToCompletion());

            // From uint.MaxValue - 2 the remaining seeds leave 1, 2 and 3 modulo 4. The first
            // match is 0, so the search wraps past uint.MaxValue.
            var wrapped = new SearchJob(spec, new EveryFourth(), () => new UnityRandom(), uint.MaxValue - 2, 20000, 0);
            Assert.Equal(new uint[] { 0 }, wrapped.RunToCompletion());
        }

        /// <summary>
        /// The helper returns null when the route is valid, as the first check in
        /// ValidationNamesTheFirstProblem expects. The parse result is ignored.
        /// </summary>
        private static string Validate(HoleModel model, string route)
        {
            RouteSpec.TryParse(route, out RouteSpec spec, out _);
            model.Validate(spec, out string error);
            return error;
        }

        /// <summary>
        /// The arguments are the x and z position, the platform's right axis, and the fewest
        /// players needed for the tee to be used, which is one by default.
        /// </summary>
        private static TeePlatformInfo Tee(float x, float z, float rightX, float rightZ, int minPlayers = 1)
        {
            return new TeePlatformInfo("tee", x, z, rightX, rightZ, minPlayers);
        }

        /// <summary>
        /// This model ignores the wish and the random source, so search order and wrap-around are
        /// tested without any hole data.
        /// </summary>
        private sealed class EveryFourth : IHoleModel
        {
            public bool Satisfies(uint seed, HoleWish wish, IRandomSource random) => seed % 4 == 0;
        }
    }
}
