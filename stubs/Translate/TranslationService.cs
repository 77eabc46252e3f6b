// Stand-in for the online translation service: hands back the text unchanged through the callback.
using System;

namespace Translate
{
	public static class TranslationService
	{
		public static void Translate(string text, string fromCulture, string toCulture, Action<string> onTranslated)
		{
			onTranslated?.Invoke(text);
		}
	}
}
