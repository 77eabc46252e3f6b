// Stand-in for the AppTurbo (app of the day) plugin: nothing is ever unlockable.
public static class AppTurbo
{
	public static bool isAppTurboUnlockable() => false;
}
