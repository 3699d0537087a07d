/*
 * Checks card creation up to the editor. The editor's items are built from the template and the
 * entered details, a text too long for its box is marked, and characters the form refuses keep the
 * user on the form. Going back and changing input changes the items. The tests read the editor's
 * view model straight from the current page's binding context instead of parsing the screen.
 */
using System.IO;
using System.Linq;
using MinnanoMeishi;
using SkiaSharp;
using Xunit;

namespace CardApp.Tests
{
    [Collection("app")]
    public class NewCardTests
    {
        readonly AppFixture app;

        public NewCardTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Fails the test unless the current page is bound to a CardEditPageViewModel, so callers
        /// get a view model only once the editor is open.
        /// </summary>
        static CardEditPageViewModel Editor(StandIn.Host.Phone phone) => Assert.IsType<CardEditPageViewModel>(phone.CurrentPage.BindingContext);

        [Fact]
        public void TemplateAndDetailsMakeTheCardsTextImages()
        {
            app.StartOnTopPage();
            var editor = Editor(app.OpenEditor("鈴木 花子", "株式会社ビジネス", "03-1234-5678"));

            // Type 1 marks text items, and each one is matched to its field through the attribute
            // that Constants.TextAttributeList keys by the CacheInputData property name.
            var texts = editor.ItemsSource.Where(i => i.Type == 1).ToList();
            var name = Assert.Single(texts, i => i.TextAttribute == Constants.TextAttributeList[nameof(CacheInputData.Name)]);
            Assert.Equal("鈴木 花子", name.Text);
            Assert.Equal("03-1234-5678", Assert.Single(texts, i => i.TextAttribute == Constants.TextAttributeList[nameof(CacheInputData.Tel1)]).Text);
            // Fields left empty (FAX, mail, …) leave their items out of the card.
            Assert.All(texts, i => Assert.False(string.IsNullOrEmpty(i.Text)));
            Assert.DoesNotContain(texts, i => i.TextAttribute == Constants.TextAttributeList[nameof(CacheInputData.Fax)]);

            // Each text is an image drawn by the server and kept in the temp folder.
            Assert.StartsWith(ContentsManager.GetContentsPath(AppDataFolders.tempTextImage), name.Image);
            using (var bitmap = SKBitmap.Decode(name.Image))
            {
                // At least one pixel that is not fully transparent shows the image has drawn
                // content rather than a blank canvas.
                Assert.Contains(bitmap.Pixels, p => p.Alpha > 0);
            }
            // The short name fits its box, so no caution mark.
            Assert.False(name.CautionVisible);

            // Back from the editor, a field filled in now gets its item on the next 次へ.
            var phone = app.Phone;
            phone.Do("back");
            phone.Do("type FaxEntry 03-1234-5679");
            phone.Do("tap 次へ");
            editor = Editor(phone);
            Assert.Equal("03-1234-5679", Assert.Single(editor.ItemsSource, i => i.TextAttribute == Constants.TextAttributeList[nameof(CacheInputData.Fax)]).Text);

            // A back design taken without its items leaves the back empty.
            phone.Do("back");
            // Two backs leave the editor and then the details form, returning to the template
            // list, where the first template is taken with the design-only option.
            phone.Do("back");
            phone.Do("item TempList 0");
            phone.Do("tap デザインのみ使用する");
            phone.Do("tap 次へ");
            editor = Editor(phone);
            phone.Do("tap うらを編集");
            Assert.Empty(editor.ItemsSource);
        }

        [Fact]
        public void TextTooLongForItsBoxIsMarked()
        {
            app.StartOnTopPage();
            // Sixty repeated characters for the company make its text overflow the box, yet the
            // editor still opens and only flags the item.
            var editor = Editor(app.OpenEditor("鈴木 花子", new string('長', 60), "03-1234-5678"));

            var company = Assert.Single(editor.ItemsSource, i => i.TextAttribute == Constants.TextAttributeList[nameof(CacheInputData.Group1)]);
            Assert.True(company.CautionVisible);
        }

        [Fact]
        public void UnusableCharactersStayOnTheForm()
        {
            var phone = app.StartOnTopPage();
            phone.Do("tap 作成");
            // Two design choices are confirmed before the details form with NameEntry appears.
            phone.Do("item TempList 2");
            phone.Do("tap このデザインにする");
            phone.Do("item TempList 0");
            phone.Do("tap このデザインにする");
            // The emoji lies outside the Basic Multilingual Plane, so the C# string holds it as a
            // surrogate pair. The form refuses it with a message and stays on InputInfomationPage.
            phone.Do("type NameEntry 鈴木\U0001F600");
            var screen = phone.Do("tap 次へ");

            Assert.Contains("使用できない文字が含まれています", screen);
            Assert.IsType<InputInfomationPage>(phone.CurrentPage);
        }
    }
}
