/*
 * Makes an Image tappable: the constructor attaches a tap recognizer whose handler fades the image
 * back in and runs the bindable ImageTapCommand with an empty-string parameter.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MinnanoMeishi
{
	public class ImageButton : Image
	{

		/// <summary>
		/// Bindable so the command can come from a binding; the default null means taps only
		/// animate.
		/// </summary>
		public static readonly BindableProperty ImageTapCommandProperty = BindableProperty.Create(
		propertyName: nameof(ImageTapCommand),
		returnType: typeof(Command),
		declaringType: typeof(ImageButton),
		defaultValue: null,
		propertyChanged: (bindable, oldValue, newValue) =>
		{
			((ImageButton)bindable).ImageTapCommand = (Xamarin.Forms.Command)newValue;
		});


		public Command ImageTapCommand
		{
			get { return (Command)GetValue(ImageTapCommandProperty); }
			set { SetValue(ImageTapCommandProperty, value); }
		}

		public ImageButton()
		{
			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += OnClicked;
			GestureRecognizers.Add(tapGestureRecognizer);
		}

		void OnClicked(object sender, EventArgs e)
		{
			var btn = sender as ImageButton;

			// Hides the image at once, then fades it back to full opacity over 800 ms, on the main
			// thread.
			Device.BeginInvokeOnMainThread(() =>
			{
				if(btn!=null)
				{
		        	btn.Opacity = 0;
					btn.FadeTo(1,800);
				}
			});
			// Runs without waiting for the queued fade; a null command or a false CanExecute skips
			// it.
			if (ImageTapCommand != null && ImageTapCommand.CanExecute(""))
			{
				ImageTapCommand.Execute("");
			}

		}

	}
}
