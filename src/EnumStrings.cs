using static MinnanoMeishi.AndroidTouchEventType;

namespace MinnanoMeishi
{
    /// <summary>
    /// アプリデータ格納フォルダ指定用
    /// </summary>
    public enum AppDataFolders
    {
        /// <summary>
        /// /QRCode   QRコード画像データフォルダ
        /// </summary>
        QrCodeImage,

        /// <summary>
        /// /temp　一時格納フォルダ
        /// </summary>
        temp,

        /// <summary>
        /// /ImageMaterialTemp　画像貼り付けデータ一時フォルダ
        /// </summary>
        tempImageMaterial,

        /// <summary>
        /// /textImageTemp　テキストイメージ一時フォルダ
        /// </summary>
        tempTextImage,

        /// <summary>
        /// /ImageMaterialTempOrgImg　画像貼り付けデータOrg一時フォルダ
        /// </summary>
        tempImageMaterialOrgImg,

        /// <summary>
        /// /qrCodeImageTempデータフォルダ
        /// </summary>
        tempQrCodeImage,

        /// <summary>
        /// /ImageMaterial  画像貼り付けデータフォルダ
        /// </summary>
        ImageMaterial,

        /// <summary>
        /// /ImageMaterialOrgImg    画像貼り付けデータ原本フォルダ
        /// </summary>
        ImageMaterialOrgImg,

        /// <summary>
        /// BgImage 背景画像格納フォルダ
        /// </summary>
        BgImage,

        /// <summary>
        /// BgOrgImag   背景画像オリジナル格納フォルダ
        /// </summary>
        BgOrgImage,

        /// <summary>
        /// TextImage テキストイメージフォルダ
        /// </summary>
        TextImage,

        /// <summary>
        /// FrontThumbnailImage 表面サムネイル画像データフォルダ
        /// </summary>
        FrontThumbnailImage,

        /// <summary>
        /// BackThumbnailImage 裏面サムネイル画像データフォルダ
        /// </summary>
        BackThumbnailImage,
    }

    /// <summary>
    /// カード編集モード
    /// </summary>
    public enum CardEditMode
    {
        /// <summary>
        /// テンプレートモード
        /// </summary>
        Template,

        /// <summary>
        /// カードモード
        /// </summary>
        Card,
    }

    /// <summary>
    /// カード向き
    /// </summary>
    public enum CardOrientation
    {
        /// <summary>
        /// 縦向き
        /// </summary>
        Vertical,

        /// <summary>
        /// 横向き
        /// </summary>
        Horizontal,
    }

    /// <summary>
    /// 選択されてるタブ
    /// </summary>
    public enum SelectedTabs
    {
        /// <summary>
        /// 表面
        /// </summary>
        Front,   //! オーダーは変えれない

        /// <summary>
        /// 裏面
        /// </summary>
        Back,    //! オーダーは変えれない
    }

    /// <summary>
    /// テンプレートデザインタブ
    /// </summary>
    public enum TemplateDesignType
    {
        /// <summary>
        /// 背景色・背景画像タブ
        /// </summary>
        BackGround,  //! オーダーは変えれない

        /// <summary>
        /// 枠線タブ
        /// </summary>
        Frame,  //! オーダーは変えれない
    }

    /// <summary>
    /// メインページタブ。自分の名刺/カートへの追加
    /// </summary>
    public enum TabType
    {
        /// <summary>
        /// 自分の名刺
        /// </summary>
        MyCard,  //! オーダーは変えれない

        /// <summary>
        /// カートへの追加
        /// </summary>
        Cart,  //! オーダーは変えれない
    }

    /// <summary>
    /// 写真設定ページタブ。写真あり/写真なし
    /// </summary>
    public enum PictureSetTabs
    {
        /// <summary>
        /// 写真あり
        /// </summary>
        HavePicture,  //! オーダーは変えれない

        /// <summary>
        /// 写真なし
        /// </summary>
        HaveNotPicture,  //! オーダーは変えれない
    }

    /// <summary>
    /// Android:ViewのTouchイベントの種類
    /// ※NTrancFrameで取得するHorizontalEventType型はFromTouchTypeメソッドでHorizontalEventTypeに変換しているので、
    /// 互換性を保つためにメンバーの追加はもちろんのこと、順序を変更しないこと。
    /// </summary>
    public enum AndroidTouchEventType
    {
        /// <summary>
        /// Tapイベントなし
        /// </summary>
        None,  //! 前と後に続けたければ値の変更、追加はできない。

        /// <summary>
        /// TapUpdateイベント
        /// </summary>
        TapUpdate,  //! 前と後に続けたければ値の変更、追加はできない。

        /// <summary>
        /// PanUpdateイベント
        /// </summary>
        PanUpdate,  //! 前と後に続けたければ値の変更、追加はできない。

        /// <summary>
        /// PinchUpdateイベント
        /// </summary>
        PinchUpdate,  //! 前と後に続けたければ値の変更、追加はできない。

        /// <summary>
        /// RotationUpdateイベント
        /// </summary>
        RotationUpdate,  //! 保留。

        /// <summary>
        /// CancelTapDoubleTap用
        /// </summary>
        Cancel  //! 前と後に続けたければ値の変更、追加はできない。
    }
}
