// Stand-in for Prime31's Etcetera plugin: native alerts, prompts and the e-mail composer are printed; the host answers them.
using System;

public static class EtceteraAndroidManager
{
	public static Action<string> alertButtonClickedEvent;
	public static Action promptCancelledEvent;
	public static Action<string> promptFinishedWithTextEvent;
}

public static class EtceteraAndroid
{
	public static string[] AlertButtons;
	public static bool PromptShowing;

	public static void showAlert(string title, string message, string positiveButton)
	{
		// No dialog opens, and the click event fires only when HostPressAlertButton is called,
		// whereas with the plugin the user presses a button.
		AlertButtons = new[] { positiveButton };
		Console.WriteLine("[alert] " + title + ": " + message + " [" + positiveButton + "]");
	}

	public static void showAlertPrompt(string title, string message, string promptHint, string promptText, string positiveButton, string negativeButton)
	{
		PromptShowing = true;
		Console.WriteLine("[prompt] " + title + ": " + message + " (" + promptHint + ") [" + positiveButton + "|" + negativeButton + "]");
	}

	public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML)
	{
		Console.WriteLine("[email] to " + toAddress + ": " + subject + (string.IsNullOrEmpty(text) ? "" : " - " + text));
	}

	public static bool HostPressAlertButton(string button)
	{
		if (AlertButtons == null) return false;
		AlertButtons = null;
		EtceteraAndroidManager.alertButtonClickedEvent?.Invoke(button);
		return true;
	}

	public static bool HostAnswerPrompt(string text)
	{
		if (!PromptShowing) return false;
		PromptShowing = false;
		EtceteraAndroidManager.promptFinishedWithTextEvent?.Invoke(text);
		return true;
	}

	public static bool HostCancelPrompt()
	{
		if (!PromptShowing) return false;
		PromptShowing = false;
		EtceteraAndroidManager.promptCancelledEvent?.Invoke();
		return true;
	}
}
