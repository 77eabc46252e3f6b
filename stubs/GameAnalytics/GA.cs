// Stand-in for the GameAnalytics SDK: queued items are kept in GA_Queue.Items and printed; nothing is sent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

public static class GA
{
	public static void LogWarning(string message) => UnityEngine.Debug.LogWarning(message);
}

public static class GA_Submit
{
	public enum CategoryType { GA_User, GA_Event, GA_Log, GA_Purchase, GA_Error }
}

public static class GA_ServerFieldTypes
{
	public enum FieldType
	{
		UserID, SessionID, Build, EventID, Area, X, Y, Z, Value, Message, Severity, Amount, Currency, Gender, Birth_year,
		Friend_Count, Platform, Device, Os, OsVersion, Sdk, Ios_id, Android_id, InstallPublisher, InstallSite,
		InstallCampaign, InstallAdgroup, InstallAd, InstallKeyword
	}

	public static readonly Dictionary<FieldType, string> Fields = Enum.GetValues<FieldType>()
		.ToDictionary(f => f, f => Regex.Replace(f.ToString(), "(?<=[a-z])([A-Z])", "_$1").ToLowerInvariant());
}

public static class GA_Queue
{
	public static readonly List<(GA_Submit.CategoryType category, Hashtable fields)> Items = new List<(GA_Submit.CategoryType, Hashtable)>();

	public static void AddItem(Hashtable parameters, GA_Submit.CategoryType type, bool stack)
	{
		// The stack flag is ignored and nothing is sent, whereas the GameAnalytics SDK batches
		// queued items to its server.
		Items.Add((type, parameters));
		Console.WriteLine("[analytics] " + type + " " + string.Join(" ", parameters.Keys.Cast<object>().Select(k => k + "=" + parameters[k]).OrderBy(s => s)));
	}
}
