/*
 * Picker subclass adding a public ShowPicker action field for callers to assign.
 */
using System;
using Xamarin.Forms;

namespace MinnanoMeishi
{
	public class CustomPicker : Picker
	{
		public Action ShowPicker;
		public CustomPicker()
		{
		}
	}
}
