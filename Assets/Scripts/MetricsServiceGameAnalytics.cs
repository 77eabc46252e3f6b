// Metrics service that queues the game's events for GameAnalytics.
using System.Collections;
using UnityEngine;
using F = GA_ServerFieldTypes.FieldType;

/// <summary>
/// Turns each event into a GameAnalytics design event or, for purchases, a business event, and
/// queues it.
/// </summary>
public class MetricsServiceGameAnalytics : MetricsServiceBase
{
	public override void Init()
	{
		Device d = MetricsManager.GetInstance().device;
		// Registers the player with unknown gender and with the device details that MetricsManager
		// holds.
		new GA_User().NewUser(GA_User.Gender.Unknown, null, null, null, d.udid, d.deviceGroup, d.deviceName, d.deviceGroup, d.osVersion, "unity");
	}

	/// <summary>
	/// The session id goes in the area field.
	/// </summary>
	public override void NotifySessionStart(long sessionId) { Design("Session:Start", sessionId.ToString(), null); }
	public override void NotifySessionEnd() { Design("Session:End", null, null); }
	/// <summary>
	/// The purchase count goes in the area field and the price becomes the amount.
	/// </summary>
	public override void NotifyPurchaseHints(string packId, int numberOfHints, float packPrice, int purchaseNumber) { Business("Purchase:Hints:" + packId, purchaseNumber.ToString(), packPrice); }
	public override void NotifyPurchaseLevelPack(LevelPack pack, float packPrice, int purchaseNumber) { Business("Purchase:Pack:" + (pack == null ? "all" : pack.packId), purchaseNumber.ToString(), packPrice); }
	public override void NotifyShowAd(string agency, string location) { Design("Ad:Show:" + agency, location, null); }
	public override void NotifyClickAd(string agency, string location) { Design("Ad:Click:" + agency, location, null); }
	public override void NotifyLevelStart(LevelPack pack, int level) { Design("Level:Start", Area(pack, level), null); }
	/// <summary>
	/// Level completion is the only event here that carries a value: the stars earned.
	/// </summary>
	public override void NotifyLevelCompleted(LevelPack pack, int level, int stars) { Design("Level:Complete", Area(pack, level), stars); }
	public override void NotifyLevelFail(LevelPack pack, int level) { Design("Level:Fail", Area(pack, level), null); }
	public override void NotifyLevelRestart(LevelPack pack, int level) { Design("Level:Restart", Area(pack, level), null); }
	public override void NotifyLevelUseHint(LevelPack pack, int level) { Design("Level:Hint", Area(pack, level), null); }
	public override void NotifyShowedInviteWindow(LevelPack pack, int level) { Design("Invite:Show", Area(pack, level), null); }
	public override void NotifyInviteMessageSent(LevelPack pack, int level) { Design("Invite:Sent", Area(pack, level), null); }
	public override void NotifyPostFBPhoto(LevelPack pack, int level) { Design("Post:Photo", Area(pack, level), null); }
	public override void NotifyPostFBFeed(LevelPack pack, int level) { Design("Post:Feed", Area(pack, level), null); }
	public override void NotifyCrossPromoteInstall(string gameName) { Design("CrossPromote:Install:" + gameName, null, null); }

	static string Area(LevelPack pack, int level)
	{
		// "pack:level", e.g. pack p1 at level 4 gives "p1:4"; with no pack, "board:4".
		return (pack == null ? "board" : pack.packId) + ":" + level;
	}

	static void Design(string eventId, string area, float? value)
	{
		Hashtable fields = new Hashtable();
		fields[GA_ServerFieldTypes.Fields[F.EventID]] = eventId;
		// Area and value are added only when given, so a null leaves the field out of the event.
		if (area != null) fields[GA_ServerFieldTypes.Fields[F.Area]] = area;
		if (value.HasValue) fields[GA_ServerFieldTypes.Fields[F.Value]] = value.Value.ToString();
		GA_Queue.AddItem(fields, GA_Submit.CategoryType.GA_Event, false);
	}

	static void Business(string eventId, string area, float price)
	{
		Hashtable fields = new Hashtable();
		fields[GA_ServerFieldTypes.Fields[F.EventID]] = eventId;
		fields[GA_ServerFieldTypes.Fields[F.Area]] = area;
		fields[GA_ServerFieldTypes.Fields[F.Currency]] = "USD";
		// The price is sent in whole cents, rounded: 0.99 becomes 99, always in USD.
		fields[GA_ServerFieldTypes.Fields[F.Amount]] = Mathf.RoundToInt(price * 100).ToString();
		GA_Queue.AddItem(fields, GA_Submit.CategoryType.GA_Purchase, false);
	}
}
