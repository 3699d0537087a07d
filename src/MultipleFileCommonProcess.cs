/*
 * Provides static helpers shared by several screens. One renders a template side's background and
 * copies its source picture to a fixed path. Two write card and cart rows through the data
 * managers in a required order. Two test whether two rotated four-point shapes overlap, with
 * CollisionCheck passing edge pairs to CollisionCheckBase. One checks user text, shows an alert
 * and returns false at the first rule it breaks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using MinnanoMeishi.Module;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// 複数ファイルで共通する処理を行うメソッドクラス
    /// </summary>
    public class MultipleFileCommonProcess
    {
        /// <summary>
        /// 名刺作成時、初回のみ一時的に表裏の背景画像を作る
        /// </summary>
        /// <param name="frontTemplate">表面テンプレート情報</param>
        /// <param name="backTemplate">裏面テンプレート情報</param>
        /// <param name="meishiWidth">名刺横幅</param>
        /// <param name="meishiHeight">名刺縦幅</param>
        /// <param name="bleedToCutScale">塗り足しと仕上がりの倍率</param>
        /// <returns>失敗ならtrue、作成成功ならfalse</returns>
        public static bool SaveTempBgImage(FrontTemplate frontTemplate, BackTemplate backTemplate, double meishiWidth, double meishiHeight, float bleedToCutScale)
        {
            // Starts as success, and each failing branch below sets it to true, so the result is
            // inverted: true means the background was not prepared.
            bool error = false;

            string BackgroundOriginalPicture;
            // The front template wins when both are passed, and backTemplate is read only when
            // frontTemplate is null, so at least one of them must be non-null.
            if (frontTemplate != null)
            {
                BackgroundOriginalPicture = frontTemplate.BackgroundOriginalPicture;
            }
            else
            {
                BackgroundOriginalPicture = backTemplate.BackgroundOriginalPicture;
            }

            // With no source picture there is nothing to render, and this counts as a failure
            // rather than a skip.
            if (!string.IsNullOrEmpty(BackgroundOriginalPicture))
            {
                bool isSuccess;

                if (frontTemplate != null)
                {
                    // The same side chosen above is rendered here and copied below, so one call
                    // never mixes front and back data.
                    isSuccess = SkiaManager.CreateBgImage(frontTemplate, meishiWidth, meishiHeight);
                }
                else
                {
                    isSuccess = SkiaManager.CreateBgImage(backTemplate, meishiWidth, meishiHeight);
                }
                // The copy runs only after the render succeeds, so a failed render leaves the
                // side's fixed original-image path untouched by this call.
                if (isSuccess)
                {
                    if (frontTemplate != null)
                    {
                        // Each side copies to its own fixed path, so a later call for the same
                        // side writes to the same destination.
                        isSuccess = FileManager.FileCopy(frontTemplate.BackgroundOriginalPicture, Constants.FrontBgOrgImgPath);
                    }
                    else
                    {
                        isSuccess = FileManager.FileCopy(backTemplate.BackgroundOriginalPicture, Constants.BackBgOrgImgPath);
                    }
                    if (!isSuccess)
                    {
                        error = true;
                    }
                }
                else
                {
                    error = true;
                }
            }
            else
            {
                error = true;
            }

            return error;
        }

        /// <summary>
        /// カードをリセット時のデータベースに保存していたデータを削除する
        /// </summary>
        /// <param name="cardManager">cardManager</param>
        /// <param name="cardBaseManager">cardBaseManager</param>
        /// <param name="cardId">カードID</param>
        public static void ResetCardSqliteData(CardManager cardManager, CardBaseManager cardBaseManager, int cardId)
        {
            //Cardテーブルから削除
            cardManager.DeleteItem(cardId);

            //CardBaseテーブルから、cardIdに紐づくデータを削除
            IEnumerable<CardBase> items = cardBaseManager.GetItemsCardId(cardId);
            EditTemplateItemManager editTemplateItemManager = new EditTemplateItemManager();
            // EditTemplateItem rows are found by CardBase ID, so they are removed while the
            // CardBase rows still exist and their IDs can still be read. Deleting CardBase first
            // would leave nothing to find them by.
            foreach (var item in items)
            {
                //CardBase削除前にEditTemplateItemテーブルのCardBaseIdに紐づくデータを全て削除
                editTemplateItemManager.DeleteItemsCardBaseId(item.ID);
            }

            //CardBaseテーブルから削除
            cardBaseManager.DeleteItemsCardId(cardId);
        }

        /// <summary>
        /// カードをカートに入れる
        /// </summary>
        /// <param name="cardId">カードID</param>
        public static void CardAddCart(int cardId)
        {
            //注文保存一次領域
            SetManager setManager = new SetManager();

            //set保存領域取得
            int lastId = setManager.GetLastID();
            // The new set ID is one past the highest stored ID, so a last ID of 7 gives set 8. The
            // SetBase below carries this same value, which links the card to the set.
            int setId = lastId + 1;
            //set保存領域に追加
            setManager.InsertItem(new Set
            {
                ID = setId,
                Order = 1, //セットの管理はしていないため固定
                Size = 1, //名刺サイズなので固定
                Luster = 1 //更紙9pt固定
            });
            // This is saved after the Set row is inserted, so the set it points to already exists.
            SetBase setBase = new SetBase
            {
                SetID = setId,
                CardID = cardId,
                Order = Constants.CardNumberInSet //名刺の部数は40に固定
            };

            SetBaseManager setBaseManager = new SetBaseManager();
            //カートに追加
            setBaseManager.SaveItem(setBase);
        }

        /// <summary>
        /// 衝突判定の基礎（多角形）を作る
        /// </summary>
        /// <param name="p1">中心点を基準に回転した4つの頂点から対角線上にある2つの頂点</param>
        /// <param name="p2">同上</param>
        /// <param name="p3">(p1,p2,p3,p4)と(p1,p2,p4,p3)は組になっており、p1,p2からみて同じ側（上側or下側）に辺を作らなくてはならない。</param>
        /// <param name="p4">同上</param>
        /// <returns>衝突しているか</returns>
        public static bool CollisionCheckBase(Point p1, Point p2, Point p3, Point p4)
        {
            // Each bracketed term is a 2D cross product that tells which side of a line a point
            // lies on. The first product is zero or negative when p3 and p4 lie on opposite sides
            // of line p1–p2, or on it. The second applies the same test to p1 and p2 against line
            // p3–p4. Both together mean the segments cross or touch. Example: p1=(0,0), p2=(2,2),
            // p3=(0,2), p4=(2,0) gives -4×4=-16 and 4×-4=-16, so the result is true.
            if (((p1.X - p2.X) * (p3.Y - p1.Y) + (p1.Y - p2.Y) * (p1.X - p3.X)) * ((p1.X - p2.X) * (p4.Y - p1.Y) + (p1.Y - p2.Y) * (p1.X - p4.X)) <= 0
            && ((p3.X - p4.X) * (p1.Y - p3.Y) + (p3.Y - p4.Y) * (p3.X - p1.X)) * ((p3.X - p4.X) * (p2.Y - p3.Y) + (p3.Y - p4.Y) * (p3.X - p2.X)) <= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 多角形が衝突しているか判定する
        /// </summary>
        /// <param name="checkRotatePoint">多角形（衝突判定される側）の回転後の座標</param>
        /// <param name="rotatePoint">多角形（衝突判定する側）の回転後の座標</param>
        /// <returns>衝突しているか（true:衝突, false:衝突してない）</returns>
        public static bool CollisionCheck(List<Point> checkRotatePoint, List<Point> rotatePoint)
        {
            // Each shape's edges join consecutive points and wrap from index 3 back to 0, so both
            // lists need at least four points. The sixteen edge pairs are tried in turn, and the
            // first crossing ends the testing because each later call is guarded by !result.
            bool result = CollisionCheckBase(checkRotatePoint[0], checkRotatePoint[1], rotatePoint[0], rotatePoint[1]); //対辺
            if (!result)
            {
                result = CollisionCheckBase(checkRotatePoint[0], checkRotatePoint[1], rotatePoint[1], rotatePoint[2]); //対辺
            }
            if (!result)
            {
                result = CollisionCheckBase(checkRotatePoint[0], checkRotatePoint[1], rotatePoint[2], rotatePoint[3]); //対角
            }
            if (!result)
            {
                result = CollisionCheckBase(checkRotatePoint[0], checkRotatePoint[1], rotatePoint[3], rotatePoint[0]); //対角
            }

            if (!result)
            {
                result = CollisionCheckBase(checkRotatePoint[1], checkRotatePoint[2], rotatePoint[0], rotatePoint[1]); //対辺
            }
            if (!result)
            {
                result = CollisionCheckBase(checkRotatePoint[1], checkRotatePoint[2], rotatePoint[1], rotatePoint[2]); //対辺
            }
            if (!result)
            {
                result = CollisionCheckBase(checkRotatePoint[1], checkRotatePoint[2], rotatePoint[2], rotatePoint[3]); //対角
            }
            if (!result)
            {
                result = CollisionCheckBase(checkRotatePoint[1], checkRotatePoint[2], rotatePoint[3], rotatePoint[0]); //対角
            }

            if (!result)
            {
                result = CollisionCheckBase(checkRotatePoint[2], checkRotatePoint[3], rotatePoint[0], rotatePoint[1]); //対角
            }
            if (!result)
            {
                result = CollisionCheckBase(checkRotatePoint[2], checkRotatePoint[3], rotatePoint[1], rotatePoint[2]); //対角
            }
            if (!result)
            {
                result = CollisionCheckBase(checkRotatePoint[2], checkRotatePoint[3], rotatePoint[2], rotatePoint[3]); //対辺
            }
            if (!result)
            {
                result = CollisionCheckBase(checkRotatePoint[2], checkRotatePoint[3], rotatePoint[3], rotatePoint[0]); //対辺
            }

            if (!result)
            {
                result = CollisionCheckBase(checkRotatePoint[3], checkRotatePoint[0], rotatePoint[0], rotatePoint[1]); //対角
            }
            if (!result)
            {
                result = CollisionCheckBase(checkRotatePoint[3], checkRotatePoint[0], rotatePoint[1], rotatePoint[2]); //対角
            }
            if (!result)
            {
                result = CollisionCheckBase(checkRotatePoint[3], checkRotatePoint[0], rotatePoint[2], rotatePoint[3]); //対辺
            }
            if (!result)
            {
                result = CollisionCheckBase(checkRotatePoint[3], checkRotatePoint[0], rotatePoint[3], rotatePoint[0]); //対辺
            }

            // True means at least one edge of the first shape crosses or touches an edge of the
            // second.
            return result;
        }

        /// <summary>
        /// 使用できない文字を含め「吹き出し外テキスト」と「吹き出しテキスト」バリデーション
        /// </summary>
        /// <param name="text">入力テキスト</param>
        /// <returns>true：バリデーションOK、false：バリデーションエラー</returns>
        public static bool ValidateText(string text)
        {
            //空文字の場合はスルー
            if (string.IsNullOrEmpty(text))
            {
                // Null or empty text passes without an alert.
                return true;
            }

            //サロゲート文字のバリデーション
            List<char> s = text.Where(n => char.IsSurrogate(n)).ToList();
            // A surrogate code unit marks a character outside the Basic Multilingual Plane, such
            // as most emoji, and it rejects the whole text. It also means every char that reaches
            // the emoji lookup below is a whole character.
            if (s != null && s.Count > 0)
            {
                // DisplayAlert returns a task that is not awaited, so false is returned at once
                // while the alert is still open. The same holds for each alert below.
                Application.Current.MainPage.DisplayAlert("", "使用できない文字が含まれています", "閉じる");
                return false;
            }

            // 文字列をchar[]で取得
            char[] charText = text.ToCharArray();
            if (charText != null)
            {
                // foreachで1文字ずつ代入
                foreach (char n in charText)
                {
                    // Unicodeカテゴリを取得
                    UnicodeCategory category = Char.GetUnicodeCategory(n);

                    // Combining marks are rejected by category, so a letter followed by a
                    // combining accent fails even though each part is one UTF-16 unit.
                    if (category == UnicodeCategory.NonSpacingMark //結合文字（幅なし）
                        || category == UnicodeCategory.SpacingCombiningMark //結合文字（幅あり）
                        || category == UnicodeCategory.EnclosingMark) //囲み結合文字
                    {
                        //使用できない文字
                        Application.Current.MainPage.DisplayAlert("", "使用できない文字が含まれています", "閉じる");
                        return false;
                    }
                }

                UnicodeEncoding unicodeEncoding = new UnicodeEncoding(bigEndian: true, byteOrderMark: false);
                for (var i = 0; i < text.Length; i++)
                {
                    char[] c = new char[] { text[i] };
                    // Surrogates were rejected earlier, so each char encodes to exactly two
                    // big-endian bytes.
                    byte[] bytes = unicodeEncoding.GetBytes(c); //UTF-16BEのバイト列に変換
                    string u = "U+";
                    for (var j = 0; j < bytes.Length; j++)
                    {
                        // The key is built in lowercase hex: 'A' (0x0041) gives "U+0041" and
                        // U+263A gives "U+263a". The lookup is an exact string match, so list
                        // entries must use this same lowercase four-digit form.
                        u += $"{ bytes[j]:x2}"; //byte⇒16進数文字列に変換
                    }
                    if (EmojiManager.EmojiUnicodeList.Contains(u))
                    {
                        //使用できない文字
                        Application.Current.MainPage.DisplayAlert("", "使用できない文字が含まれています", "閉じる");
                        return false;
                    }
                }
            }

            //文字数バリデーション（CanvesがMAX255文字まで。それ以上はスクロールさせたくないためバリデーションで制約をかける。）
            if (text.Length > 255)
            {
                // Length counts UTF-16 code units and is checked only after all character checks
                // pass. Text that is both too long and holds a rejected character therefore gets
                // the character alert.
                Application.Current.MainPage.DisplayAlert("", "テキストは255文字以下にしてください", "閉じる");
                return false;
            }
            // Reaching this point means the text is non-empty, holds no rejected character and is
            // at most 255 units long.
            return true;
        }
    }
}
