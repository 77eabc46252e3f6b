// Facebook invites: the invite dialog with the server's invite texts, and the free-hints offer for an invite.
using System;
using System.Collections;
using UnityEngine;

public class InvitesManager
{
	static readonly int FREE_HINTS = 3;
	static InvitesManager instance;

	public Action onInvited;
	public Action onCanceled;

	public static InvitesManager GetInstance()
	{
		if (instance == null) instance = new InvitesManager();
		return instance;
	}

	public bool receivedFreeHints
	{
		get { return Prefs.GetBool("ReceivedFreeHints"); }
		set { Prefs.SetBool("ReceivedFreeHints", value); }
	}

	public void ShowInviteWindow()
	{
		ShowInviteWindow(null);
	}

	void ShowInviteWindow(Action<bool> done)
	{
		// A bad or empty inviteJSON falls back to an empty table; the next line then takes the
		// sub-table for the current culture if one exists, or else keeps the top table, so both a
		// flat and a per-culture layout work.
		Hashtable texts = MiniJSON.jsonDecode(ServerData.instance.inviteJSON) as Hashtable ?? new Hashtable();
		texts = texts[LocalizerDB.GetCulture(LocalizerDB.GetInstance().language)] as Hashtable ?? texts;
		Game game = Game.anInstance;
		// Pack and level are read when the dialog opens, so the sent metric reports the same level
		// even if play has moved on by the callback.
		LevelPack pack = game != null ? game.pack : null;
		int level = game != null ? game.level : 0;
		MetricsManager.GetInstance().NotifyShowedInviteWindow(pack, level);
		FB.AppRequest(Field(texts, "message"), title: Field(texts, "title"), callback: result => {
			// Counts as sent only when the reply carries no error and its text contains "request".
			bool sent = result != null && string.IsNullOrEmpty(result.Error) && (result.Text ?? string.Empty).Contains("request");
			if (sent) MetricsManager.GetInstance().NotifyInviteMessageSent(pack, level);
			if (done != null) done(sent);
		});
	}

	public void ShowInvitesPopupNew()
	{
		LocalizerDB db = LocalizerDB.GetInstance();
		// AlertPopup clears its listeners after any press; the removal in OnOfferButton also
		// covers a listener left over from a press.
		AlertPopup.GetInstance().onButton += OnOfferButton;
		AlertPopup.GetInstance().Show(db.GetTextOrKey("FreeHintsTitle"), db.GetTextOrKey("FreeHintsBody"),
			new string[] { db.GetTextOrKey("Invite"), db.GetTextOrKey("Cancel") });
	}

	void OnOfferButton(string button)
	{
		AlertPopup.GetInstance().onButton -= OnOfferButton;
		// Buttons are matched by their localized text; Cancel and the back key, which presses the
		// last button, both count as a cancel.
		if (button != LocalizerDB.GetInstance().GetTextOrKey("Invite"))
		{
			if (onCanceled != null) onCanceled();
			return;
		}
		ShowInviteWindow(sent => {
			if (!sent)
			{
				if (onCanceled != null) onCanceled();
				return;
			}
			// The free hints are granted once per install via a saved flag; later successful
			// invites only raise onInvited.
			if (!receivedFreeHints)
			{
				receivedFreeHints = true;
				ServerData.instance.SetHints(ServerData.instance.GetHints() + FREE_HINTS);
			}
			if (onInvited != null) onInvited();
		});
	}

	static string Field(Hashtable ht, string key)
	{
		return ht.ContainsKey(key) ? ht[key].ToString() : string.Empty;
	}
}
