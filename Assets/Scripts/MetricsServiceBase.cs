// Base of the metrics services that MetricsManager forwards each game event to.
using UnityEngine;

public abstract class MetricsServiceBase : MonoBehaviour
{
	/// <summary>
	/// Init is the only member a service must implement; every notify method does nothing by
	/// default, so a service overrides just the events it reports.
	/// </summary>
	public abstract void Init();
	public virtual void NotifySessionStart(long sessionId) {}
	public virtual void NotifySessionEnd() {}
	public virtual void NotifyPurchaseHints(string packId, int numberOfHints, float packPrice, int purchaseNumber) {}
	/// <summary>
	/// pack may be null; the GameAnalytics service reports a null pack as "all".
	/// </summary>
	public virtual void NotifyPurchaseLevelPack(LevelPack pack, float packPrice, int purchaseNumber) {}
	public virtual void NotifyShowAd(string agency, string location) {}
	public virtual void NotifyClickAd(string agency, string location) {}
	public virtual void NotifyLevelStart(LevelPack pack, int level) {}
	public virtual void NotifyLevelCompleted(LevelPack pack, int level, int stars) {}
	public virtual void NotifyLevelFail(LevelPack pack, int level) {}
	public virtual void NotifyLevelRestart(LevelPack pack, int level) {}
	public virtual void NotifyLevelUseHint(LevelPack pack, int level) {}
	public virtual void NotifyShowedInviteWindow(LevelPack pack, int level) {}
	public virtual void NotifyInviteMessageSent(LevelPack pack, int level) {}
	public virtual void NotifyPostFBPhoto(LevelPack pack, int level) {}
	public virtual void NotifyPostFBFeed(LevelPack pack, int level) {}
	public virtual void NotifyCrossPromoteInstall(string gameName) {}
}
