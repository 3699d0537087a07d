/*
 * Card editor tests that make a card from a fresh install, act on it through the fixture's phone,
 * and then read it back from the database. Side finds a side of the first stored card by its Type,
 * 1 for the front and 2 for the back. Item finds one text item on a side by its TextAttribute, and
 * both throw unless exactly one matches. Gesture tests select an item with a touch and a tapview
 * at one point, then touch again where a pan starts; live positions come from the editor's view
 * model.
 */
using System.IO;
using System.Linq;
using MinnanoMeishi;
using SkiaSharp;
using Xunit;

namespace CardApp.Tests
{
    [Collection("app")]
    public class EditCardTests
    {
        readonly AppFixture app;

        public EditCardTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// A saved card, opened in the editor with "このまま編集する".
        /// </summary>
        StandIn.Host.Phone EditSavedCard()
        {
            var phone = app.StartOnTopPage();
            app.MakeCard("鈴木 花子");
            phone.Do("item MyCardList 0");
            phone.Do("tap EditBtn");
            phone.Do("answer このまま編集する");
            // Opening the editor is not immediate, so the phone is polled until CardEditPage shows
            // before the caller acts on it.
            app.WaitForPage<CardEditPage>();
            return phone;
        }

        /// <summary>
        /// Reads the first card in the database, so its result is only meaningful while a single
        /// card exists.
        /// </summary>
        static CardBase Side(int type) => new CardBaseManager().GetItemsCardId(new CardManager().GetItems().First().ID).Single(b => b.Type == type);

        static EditTemplateItem Item(int type, int attribute) => new EditTemplateItemManager().GetItemsCardBaseId(Side(type).ID).Single(i => i.TextAttribute == attribute);

        [Fact]
        public void EditedCardReplacesItsThumbnail()
        {
            app.StartOnTopPage();
            app.MakeCard("鈴木 花子");
            // This is the path saved before editing; saving again writes a new thumbnail under a
            // different path and removes this file.
            string before = Side(1).ThumbnailImagePath;
            var phone = app.Phone;
            phone.Do("item MyCardList 0");
            phone.Do("tap EditBtn");
            phone.Do("answer このまま編集する");
            app.WaitForPage<CardEditPage>();
            phone.Do("tap 保存");

            Assert.IsType<TopPage>(phone.CurrentPage);
            Assert.NotEqual(before, Side(1).ThumbnailImagePath);
            Assert.False(File.Exists(before));
            Assert.True(File.Exists(Side(1).ThumbnailImagePath));
        }

        [Fact]
        public void CardInTheCartIsNotEditedOrDeleted()
        {
            var phone = app.StartOnTopPage();
            app.MakeCard("鈴木 花子");
            phone.Do("tap カート");
            app.AddOneCardSet(0);
            phone.Do("tap マイ名刺");
            phone.Do("item MyCardList 0");

            // A card in the cart is locked: editing is refused with a notice, and deleting it
            // leaves it stored even after the delete is confirmed.
            Assert.Contains("カートに入っているため編集できません", phone.Do("tap EditBtn"));
            phone.Do("answer 閉じる");
            phone.Do("tap DelBtn");
            phone.Do("answer 削除");
            Assert.Single(new CardManager().GetItems());
        }

        [Fact]
        public void ReselectedFrontTemplateReplacesThatSide()
        {
            var phone = app.StartOnTopPage();
            app.MakeCard("鈴木 花子");
            // MakeCard takes template row 2 for the front, so choosing row 0 here gives the front
            // another template while the back keeps its own.
            int frontTemplate = Side(1).TemplateID;
            int backTemplate = Side(2).TemplateID;
            phone.Do("item MyCardList 0");
            phone.Do("tap EditBtn");
            phone.Do("answer 表面のテンプレート変更");
            phone.Do("answer はい");
            app.WaitForPage<TemplateSelectPage>();
            phone.Do("item TempList 0");
            phone.Do("tap このデザインにする");
            phone.Do("tap 保存");

            Assert.NotEqual(frontTemplate, Side(1).TemplateID);
            Assert.Equal(backTemplate, Side(2).TemplateID);
        }

        [Fact]
        public void ItemsMoveWithinTheDesignLineUnlessTheBleedLineIsUsed()
        {
            var phone = EditSavedCard();
            int company = Constants.TextAttributeList[nameof(CacheInputData.Group1)];
            // A touch and a tapview at 100 25 select the company item; a second touch at the same
            // point starts the pan that moves it right and down.
            phone.Do("touch GestureView 100 25");
            phone.Do("tapview MeishiView");
            phone.Do("touch GestureView 100 25");
            phone.Do("pan MeishiView 30 20");
            // Dragged far left, the name stops at the design line; with the bleed line in use it goes
            // further.
            var editor = (CardEditPageViewModel)phone.CurrentPage.BindingContext;
            int name = Constants.TextAttributeList[nameof(CacheInputData.Name)];
            phone.Do("touch GestureView 80 65");
            phone.Do("tapview MeishiView");
            phone.Do("touch GestureView 80 65");
            phone.Do("pan MeishiView -25 0");
            // The name's X after the drag; the design line is expected to stop it between 3.5 and
            // 5.
            double atDesignLine = editor.ItemsSource.Single(i => i.TextAttribute == name).X;
            // The name stays selected after its move, so it is dragged again without a tap.
            phone.Do("tap BleedLineSwitch");
            phone.Do("touch GestureView 30 65");
            phone.Do("pan MeishiView -8 0");
            // With the bleed line on, the further drag ends at least 1 to the left of where the
            // design line stopped it.
            double atBleedLine = editor.ItemsSource.Single(i => i.TextAttribute == name).X;
            phone.Do("tap 保存");

            var moved = Item(1, company);
            Assert.True(moved.X > 10 && moved.Y > 6);
            Assert.InRange(atDesignLine, 3.5, 5);
            Assert.InRange(atBleedLine, 0, atDesignLine - 1);
        }

        [Fact]
        public void ItemTurnedAQuarterIsHitAllOver()
        {
            var phone = EditSavedCard();
            var editor = (CardEditPageViewModel)phone.CurrentPage.BindingContext;
            int group = Constants.TextAttributeList[nameof(CacheInputData.Group1)];
            phone.Do("touch GestureView 100 25");
            phone.Do("tapview MeishiView");
            // The company item, selected at 100 25, is turned by -90 with the angle slider.
            phone.Do("slide AngleSlider -90");
            var company = editor.ItemsSource.Single(i => i.TextAttribute == group);
            // The centre of the item's box in view points is its stored centre times DisplayScale.
            // For example, X 10 and Width 60 at scale 3 give (10 + 30) × 3 = 120, and the touch
            // command gets this rounded to a whole number.
            double centreX = (company.X + company.Width / 2) * company.DisplayScale;
            double centreY = (company.Y + company.Height / 2) * company.DisplayScale;
            // A tap at the centre leaves nothing selected; one above it, inside the turned item, selects it.
            phone.Do($"touch GestureView {centreX:0} {centreY:0}");
            phone.Do("tapview MeishiView");
            Assert.DoesNotContain(editor.ItemsSource, i => i.IsSelected);
            phone.Do($"touch GestureView {centreX:0} {centreY - 10:0}");
            phone.Do("tapview MeishiView");

            Assert.True(editor.ItemsSource.Single(i => i.TextAttribute == group).IsSelected);
        }

        [Fact]
        public void ResizedTextIsDrawnAgainAtItsNewSize()
        {
            var phone = EditSavedCard();
            int company = Constants.TextAttributeList[nameof(CacheInputData.Group1)];
            phone.Do("touch GestureView 100 25");
            phone.Do("tapview MeishiView");
            // A drag started at 228 31, away from the point used to select the item, changes its
            // size rather than its place: after the pan of -60, the saved Width is below 60.
            phone.Do("touch GestureView 228 31");
            phone.Do("pan MeishiView -60 8");
            phone.Do("tap 保存");

            var resized = Item(1, company);
            Assert.True(resized.Width < 60);
            using (var image = SKBitmap.Decode(Path.Combine(ContentsManager.GetContentsPath(AppDataFolders.TextImage), resized.ImageName)))
            {
                // The text image is redrawn at ten pixels per unit of Width, compared after
                // rounding to whole numbers; a Width of 42.3 expects an image 423 pixels wide.
                Assert.Equal(resized.Width * 10, image.Width, 0);
            }
        }

        [Fact]
        public void NewTextIsAddedToTheCard()
        {
            var phone = EditSavedCard();
            int before = new EditTemplateItemManager().GetItemsCardBaseId(Side(1).ID).Count();
            phone.Do("tap TextEditBtn");
            // This gives the text editor time to open before anything is typed into it.
            phone.Do("wait 1500");
            phone.Do("type TextEntry 新しいテキスト");
            phone.Do("item TextColorList 4");
            phone.Do("tap 完了");
            phone.Do("tap 保存");

            var items = new EditTemplateItemManager().GetItemsCardBaseId(Side(1).ID).ToList();
            Assert.Equal(before + 1, items.Count);
            // The count goes up by exactly one, and the new item has Type 1 and the typed text.
            Assert.Contains(items, i => i.Type == 1 && i.Text == "新しいテキスト");
        }

        [Fact]
        public void BackgroundPhotoGoesIntoTheCard()
        {
            string photo = AppFixture.Photo(SKColors.OrangeRed);
            // A text file saved under a .png name next to the photo, for the picker to refuse.
            string notPicture = Path.Combine(Path.GetDirectoryName(photo), "note.png");
            File.WriteAllText(notPicture, "not a picture");
            var phone = EditSavedCard();
            // A file that is no picture is refused with a notice.
            phone.Do("tap BgImgBtn");
            Assert.Contains("画像が読み込めませんでした", phone.Do("photo " + notPicture));
            phone.Do("answer 閉じる");
            // Leaves the picker after the refusal, so BgImgBtn opens it afresh.
            phone.Do("back");
            phone.Do("tap BgImgBtn");
            phone.Do("photo " + photo);
            phone.Do("pan StaticMeishiView 0 -5");
            phone.Do("tap 完了");
            phone.Do("tap 保存");

            var front = Side(1);
            Assert.True(File.Exists(front.BackgroundPicturePath));
            Assert.True(File.Exists(front.BackgroundPictureOrgImgPath));
            using (var thumbnail = SKBitmap.Decode(front.ThumbnailImagePath))
            {
                // Photo fills its image with OrangeRed, so a pixel with high red and low green and
                // blue in the saved thumbnail shows that the photo reached the card.
                Assert.Contains(thumbnail.Pixels, p => p.Red > 200 && p.Green < 120 && p.Blue < 80);
            }
        }

        [Fact]
        public void CardWhoseTemplateIsWithdrawnIsRefusedWithAnError()
        {
            var phone = app.StartOnTopPage();
            app.MakeCard("鈴木 花子");
            var front = Side(1);
            // The template ID is rewritten straight in the database, bypassing the editor's
            // template choice.
            front.TemplateID = 999;
            new CardBaseManager().SaveItem(front);

            // Editing it shows the error and leaves the next tap free.
            phone.Do("item MyCardList 0");
            phone.Do("tap EditBtn");
            phone.Do("answer このまま編集する");
            // The error appears only after time passes, so it is read from the result of a wait.
            Assert.Contains("エラーが発生しました", phone.Do("wait 1000"));
            phone.Do("answer 閉じる");
            // After the error is closed, EditBtn still brings up the edit choices, so the failed
            // opening leaves nothing blocking the page.
            Assert.Contains("このまま編集する", phone.Do("tap EditBtn"));
            phone.Do("answer キャンセル");

            // Ordering it fails the send.
            phone.Do("tap カート");
            app.AddOneCardSet(0);
            phone.Do("tap 注文へ進む");
            Assert.Contains("データの送信に失敗しました", phone.Do("tap データを送信"));
            phone.Do("answer 閉じる");
            // After the failed send, the order page with its send button is still shown.
            Assert.Contains("#DataSendBtn", phone.Screen());
        }

        [Fact]
        public void CardIsCopiedAndDeletedWithItsFiles()
        {
            var phone = app.StartOnTopPage();
            app.MakeCard("鈴木 花子");
            phone.Do("item MyCardList 0");
            // CenterBtn on a selected card copies it; the copy takes the name with _copy added,
            // and each of its sides' thumbnail files exists.
            Assert.Contains("鈴木 花子_copy", phone.Do("tap CenterBtn"));

            var copy = new CardManager().GetItems().Single(c => c.Name == "鈴木 花子_copy");
            var files = new CardBaseManager().GetItemsCardId(copy.ID).Select(b => b.ThumbnailImagePath).ToList();
            Assert.All(files, f => Assert.True(File.Exists(f)));
            // The copy is in the second row of My cards.
            phone.Do("item MyCardList 1");
            phone.Do("tap DelBtn");
            phone.Do("answer 削除");

            Assert.DoesNotContain(new CardManager().GetItems(), c => c.ID == copy.ID);
            // Deleting the copy removes its record and every one of its thumbnail files.
            Assert.All(files, f => Assert.False(File.Exists(f)));
        }
    }
}
