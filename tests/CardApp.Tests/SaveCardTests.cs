/*
 * Saves one card and checks the result in the database managers, on disk and on screen. The card
 * gets two bases, of Type 1 and 2, the text images move from the temp folder into the card's
 * folder, and tapping the card in the list toggles its delete button.
 */
using System.IO;
using System.Linq;
using MinnanoMeishi;
using SkiaSharp;
using Xunit;

namespace CardApp.Tests
{
    [Collection("app")]
    public class SaveCardTests
    {
        readonly AppFixture app;

        public SaveCardTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void SavedCardIsListedWithItsThumbnailAndCanBeSelected()
        {
            var phone = app.StartOnTopPage();
            var screen = app.MakeCard("鈴木 花子").Screen();

            Assert.IsType<TopPage>(phone.CurrentPage);
            Assert.Contains("鈴木 花子", screen);
            var card = Assert.Single(new CardManager().GetItems());
            // Sorting by Type makes bases[0] the Type 1 base, whose thumbnail is the one shown in
            // the list.
            var bases = new CardBaseManager().GetItemsCardId(card.ID).OrderBy(b => b.Type).ToList();
            Assert.Equal(new[] { 1, 2 }, bases.Select(b => b.Type));
            Assert.Contains(bases[0].ThumbnailImagePath, screen);
            foreach (var side in bases)
            {
                using (var thumbnail = SKBitmap.Decode(side.ThumbnailImagePath))
                {
                    // Each side's thumbnail must be wider than it is tall, that is, landscape.
                    Assert.True(thumbnail.Width > thumbnail.Height);
                }
            }

            // Both sides' text images moved from the temp folder into the card's own folder.
            var items = bases.SelectMany(b => new EditTemplateItemManager().GetItemsCardBaseId(b.ID)).ToList();
            Assert.Contains(items, i => i.Kind == 2);
            Assert.All(items.Where(i => i.Type == 1), i => Assert.True(File.Exists(Path.Combine(ContentsManager.GetContentsPath(AppDataFolders.TextImage), i.ImageName))));
            // Nothing may stay behind in the temp folder once the card is saved.
            Assert.Empty(Directory.GetFiles(ContentsManager.GetContentsPath(AppDataFolders.tempTextImage)));

            // The first tap selects the card and shows the delete button; a second tap on the same
            // item hides it again.
            Assert.Contains("#DelBtn", phone.Do("item MyCardList 0"));
            Assert.DoesNotContain("#DelBtn", phone.Do("item MyCardList 0"));
        }
    }
}
