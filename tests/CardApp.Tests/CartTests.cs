/*
 * Cart tests that drive the app through the shared fixture's phone from a fresh install, and check
 * both the screen text each Do returns and the sets stored in the database. A set is a SetManager
 * cart item; its card rows, one per card with that card's count in Order, come from SetBaseManager
 * by the set's ID.
 */
using System.Linq;
using MinnanoMeishi;
using Xunit;

namespace CardApp.Tests
{
    [Collection("app")]
    public class CartTests
    {
        readonly AppFixture app;

        /// <summary>
        /// xUnit passes in the AppFixture shared by the "app" collection, whose tests run one at a
        /// time.
        /// </summary>
        public CartTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Two saved cards, each put in the cart as a set of its own; the cart tab is open.
        /// </summary>
        StandIn.Host.Phone TwoSingleSets()
        {
            var phone = app.TwoCardsAndTheCart();
            app.AddOneCardSet(0);
            app.AddOneCardSet(1);
            return phone;
        }

        [Fact]
        public void OneCardSetGoesInTheCartAtTheServersPrice()
        {
            var screen = TwoSingleSets().Screen();

            var sets = new SetManager().GetCartItems().ToList();
            Assert.Equal(2, sets.Count);
            // Each one-card set has exactly one card row, and that row's Order holds the full set
            // count, Constants.CardNumberInSet.
            Assert.All(sets, s => Assert.Equal(Constants.CardNumberInSet, Assert.Single(new SetBaseManager().GetItemsSetId(s.ID)).Order));
            Assert.Contains("合計 2セット", screen);
            // Two sets come to 2,200円, so one set is priced at 1,100円 here.
            Assert.Contains("2,200円", screen);
        }

        [Fact]
        public void MixedSetIsSavedOnlyAtFortyCards()
        {
            var phone = app.TwoCardsAndTheCart();
            app.ChooseMixedSet();
            // Lowering one of the two counts from 20 to 10 leaves the set short of 40 cards, so
            // saving is refused and the cart stays empty.
            phone.Do("pick 枚数 10");
            var screen = phone.Do("tap 保存");
            Assert.Contains("セットが完成していません", screen);
            Assert.Empty(new SetManager().GetCartItems());

            phone.Do("answer 閉じる");
            // Back at 20 each, the set makes 40 and saves as one cart item with two rows.
            phone.Do("pick 枚数 20");
            phone.Do("tap 保存");

            var set = Assert.Single(new SetManager().GetCartItems());
            Assert.Equal(new[] { 20, 20 }, new SetBaseManager().GetItemsSetId(set.ID).Select(b => b.Order));
        }

        [Fact]
        public void EditingASetSavesItBack()
        {
            var phone = app.TwoCardsAndTheCart();
            app.ChooseMixedSet();
            phone.Do("tap 保存");

            phone.Do("item CartList 0");
            Assert.Contains("合計 40枚", phone.Do("tap EditBtn"));
            // The last row's card is the one expected to remain once the first count is set to 0
            // and its removal is confirmed.
            int kept = new SetBaseManager().GetItemsSetId(new SetManager().GetCartItems().Single().ID).Last().CardID;
            phone.Do("pick 枚数 0");
            phone.Do("answer はい");
            // The card picker starts with the cards left on the edit screen, their counts kept.
            phone.Do("tap 名刺を選び直す");
            Assert.Contains("合計 20枚", phone.Do("tap 決定"));
            phone.Do("pick 枚数 40");
            phone.Do("tap 保存");

            var set = Assert.Single(new SetManager().GetCartItems());
            var row = Assert.Single(new SetBaseManager().GetItemsSetId(set.ID));
            Assert.Equal((kept, 40), (row.CardID, row.Order));
        }

        [Fact]
        public void QuantitySizeAndGlossAreKeptAndTheLimitHolds()
        {
            var phone = TwoSingleSets();
            // The first set's Order ends at 5, so this pick stands for five sets; with the other
            // set's one, that makes 6 sets at 1,100円, hence 6,600円.
            phone.Do("pick QuantityPicker 4");
            Assert.Contains("6,600円", phone.Screen());

            // 9 more than the 1 in the other set passes the server's limit of 10.
            var screen = phone.Do("pick QuantityPicker 9");
            Assert.Contains("[閉じる]", screen);
            phone.Do("answer 閉じる");

            phone.Do("tap SizePickerBtn");
            phone.Do("tap 今後表示しない");
            phone.Do("tap OK");
            phone.Do("answer スモール");
            phone.Do("pick LusterPicker 0");

            var set = new SetManager().GetCartItems().First();
            Assert.Equal(5, set.Order);
            Assert.Equal(2, set.Size);
            Assert.Equal(0, set.Luster);
        }

        [Fact]
        public void SetAboveTheServersLimitStaysInTheCart()
        {
            var phone = app.StartOnTopPage();
            app.MakeCard("鈴木 花子");
            phone.Do("tap カート");
            app.AddOneCardSet(0);
            // Stored while the limit was higher than the server's 10 now.
            var manager = new SetManager();
            var set = manager.GetCartItems().Single();
            // Order is written straight to the database, which skips the cart screen's own limit
            // check.
            set.Order = 12;
            manager.UpdateItem(set);
            phone.Do("tap マイ名刺");

            // Leaving the cart tab and coming back reloads it; the stored 12 is shown and left
            // unchanged rather than cut down to the limit.
            Assert.Contains("合計 12セット", phone.Do("tap カート"));
            Assert.Equal(12, manager.GetCartItems().Single().Order);
        }

        [Fact]
        public void PreviewShowsEachSideAndRemovingASetAsksFirst()
        {
            var phone = TwoSingleSets();
            phone.Do("item CartList 0");
            var screen = phone.Do("tap CenterBtn");
            // Read while the preview is open; First is still the set in row 0.
            var firstSet = new SetManager().GetCartItems().First();
            Assert.Contains("1/1", screen);
            Assert.Contains("FrontThumbnailImage", screen);
            Assert.Contains("BackThumbnailImage", phone.Do("tap BackBtn"));
            phone.Do("tap CloseBtn");

            // The set stays selected behind the preview.
            Assert.Contains("[削除]", phone.Do("tap DelBtn"));
            phone.Do("answer 削除");

            Assert.DoesNotContain(new SetManager().GetCartItems(), s => s.ID == firstSet.ID);
            Assert.Single(new SetManager().GetCartItems());
        }
    }
}
