using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.Generic;
using Xamarin.Forms.Internals;
using ImageSource = Xamarin.Forms.ImageSource;

namespace MinnanoMeishi
{
	/// <summary>
	/// WebViewのカスタマイズ
	/// </summary>
	public class CustomWebView : WebView
	{
		public event EventHandler<WebNavigatingEventArgs> NavigatingReceived;
		public void OnNavigating(object obj, WebNavigatingEventArgs args)
		{
			NavigatingReceived?.Invoke(obj, args);
		}

		public event EventHandler<WebNavigatedEventArgs> NavigatedReceived;
		public void OnNavigated(object obj, WebNavigatedEventArgs args)
		{
			NavigatedReceived?.Invoke(obj, args);
		}

		public event EvaluateJavaScriptDelegate CustomEvaluateJavaScriptRequested;
		public async Task<string> CustomEvaluateJavaScriptAsync(string script)
		{
			EvaluateJavaScriptDelegate del = this.CustomEvaluateJavaScriptRequested;

			if(script == null)
			{
				return null;
			}

			// Off Android the script is wrapped so its result returns as JSON text, and an
			// exception yields the text null.
			if (Device.RuntimePlatform != Device.Android)
			{
				script = EscapeJsString(script);
				script = "try{JSON.stringify(eval('" + script + "'))}catch(e){'null'};";
			}

			var result = await (del?.Invoke(script)); //スクリプト実行

			// A JavaScript null and a failed eval both arrive as the text null and become C# null.
			// A JSON string is decoded to its text.
			if (result == "null")
			{
				result = null;
			}
			else if (result != null && result.StartsWith("\""))
			{
				result = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(result);
			}

			return result;
		}

		private static string EscapeJsString(string js)
		{
			if (js == null)
				return null;

			// Backslashes that are not before a quote are doubled and line breaks escaped, so the
			// literal holds the script unchanged.
			js = Regex.Replace(js, "\\\\+(?![\\\\\'])", m => m.Value + m.Value).Replace("\r", "\\r").Replace("\n", "\\n");

			if (!js.Contains("\'"))
				return js;

			// Each match is a quote plus any run of backslashes just before it.
			var matchesColl = Regex.Matches(js, "(\\\\*?)\'");

			var matches = new List<string>();
			for (int i = 0; i < matchesColl.Count; i++)
			{
				string captureValue = matchesColl[i].Captures[0].Value;
				if (!matches.Contains(captureValue))
				{
					matches.Add(captureValue);
				}
			}
			matches.Sort((x, y) => y.Length.CompareTo(x.Length));

			for (int i = 0; i < matches.Count; i++)
			{
				var match = matches[i];
				// Example: \' has 1 backslash and becomes three backslashes and the quote. A bare
				// ' becomes \'.
				var numBackslashes = match.Length - 1;
				var numCharsToReplace = numBackslashes * 2 + 1;
				var totalRepl = "\'".PadLeft(numCharsToReplace + 1, '\\');
				js = Regex.Replace(js, "(?<![\\\\])" + Regex.Escape(match), totalRepl);
			}

			return js;
		}


	}

}
