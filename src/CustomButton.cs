using Xamarin.Forms;

namespace MinnanoMeishi
{
	/// <summary>
	/// カスタムボタン
	/// </summary>
	public class CustomButton : Button
	{
		/// <summary>
		///  position of the text within the button.
		/// </summary>
		public enum GravityFlags
		{
			/// <summary>
			/// left-top
			/// </summary>
			Left_Top = 0,
			/// <summary>
			/// right-top
			/// </summary>
			Right_Top = 1,
			/// <summary>
			/// center-top
			/// </summary>
			Center_Top = 2,
			/// <summary>
			/// left-center
			/// </summary>
			Left_Center = 3,
			/// <summary>
			/// right-center
			/// </summary>
			Right_Center = 4,
			/// <summary>
			/// center-center
			/// </summary>
			Center_Center = 5,
			/// <summary>
			/// left-bottom
			/// </summary>
			Left_Bottom = 6,
			/// <summary>
			/// right-bottom
			/// </summary>
			Right_Bottom = 7,
			/// <summary>
			/// center-bottom
			/// </summary>
			Center_Bottom = 8,
		}

		/// <summary>
		/// テキストマージンの定義
		/// </summary>
		public static readonly BindableProperty TextPaddingProperty =
			BindableProperty.Create(nameof(TextPadding), typeof(Thickness), typeof(CustomButton),
			new Thickness(0), BindingMode.TwoWay, null, (bindable, oldValue, newValue) => {
				// Runs after the stored value changes. The cast holds because the property is
				// declared on CustomButton.
				var ctrl = (CustomButton)bindable;
				ctrl.TextPadding = (Thickness)newValue;
			});
			
		/// <summary>
		///　disabled属性にした際のボタンの文字色定義
		/// </summary>
		public static readonly BindableProperty DisabledTextColorProperty =
			BindableProperty.Create(nameof(DisabledTextColor), typeof(Color), typeof(CustomButton),
			Color.LightGray, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => {
				var ctrl = (CustomButton)bindable;
				ctrl.DisabledTextColor = (Color)newValue;
			});
		
		/// <summary>
		///　テキストの表示位置の定義
		/// </summary>
		public static readonly BindableProperty GravityProperty =
			BindableProperty.Create(nameof(Gravity), typeof(GravityFlags), typeof(CustomButton),
			GravityFlags.Center_Center, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => {
				var ctrl = (CustomButton)bindable;
				ctrl.Gravity = (GravityFlags)newValue;
			});

		/// <summary>
		///　テキストのコンテンツ間の余白
		/// </summary>
		public Thickness TextPadding
		{
			// Defaults to Thickness(0), so unset padding adds no space on any side.
			get { return (Thickness)GetValue(TextPaddingProperty); }
			set { SetValue(TextPaddingProperty, value); }
		}
			
		/// <summary>
		///　disabled属性にした際のボタンの文字色定義
		/// </summary>
		public Color DisabledTextColor
		{
			// Defaults to Color.LightGray when nothing sets it.
			get { return (Color)GetValue(DisabledTextColorProperty); }
			set { SetValue(DisabledTextColorProperty, value); }
		}

		/// <summary>
		/// 文言の表示位置を定義する
		/// </summary>
		public GravityFlags Gravity
		{
			// Defaults to Center_Center. Values 0–8 come in rows of three, top to bottom, each row
			// ordered left, right, center.
			get { return (GravityFlags)GetValue(GravityProperty); }
			set { SetValue(GravityProperty, value); }
		}
	}

}
