/*
 * Builds a new-user analytics event as a Hashtable mapping server field names to values and adds
 * it to GA_Queue. The three NewUser overloads pass their arguments straight to CreateNewUser,
 * filling the fields they don't take with null. Each field is included only when it carries a
 * value, and an event with no fields is dropped with a warning instead of being queued.
 */
using UnityEngine;
using System.Collections;


public class GA_User
{
	public enum Gender
	{
		Unknown,
		Male,
		Female
	};

	public GA_User ()
	{
	}

	public void NewUser (Gender gender, int? birth_year, int? friend_count)
	{
		// Only gender, birth year and friend count can be given here; device and install fields
		// are all null.
		CreateNewUser (gender, birth_year, friend_count, null, null, null, null, null, null, null, null, null, null, null, null, null);
	}

	public void NewUser (Gender gender, int? birth_year, int? friend_count, string ios_id, string android_id, string platform, string device, string os, string osVersion, string sdk)
	{
		CreateNewUser (gender, birth_year, friend_count, ios_id, android_id, platform, device, os, osVersion, sdk, null, null, null, null, null, null);
	}

	public void NewUser (Gender gender, int? birth_year, int? friend_count, string ios_id, string android_id, string platform, string device, string os, string osVersion, string sdk, string installPublisher, string installSite, string installCampaign, string installAdgroup, string installAd, string installKeyword)
	{
		CreateNewUser (gender, birth_year, friend_count, ios_id, android_id, platform, device, os, osVersion, sdk, installPublisher, installSite, installCampaign, installAdgroup, installAd, installKeyword);
	}

	/// <summary>
	/// Field keys come from GA_ServerFieldTypes.Fields, so the names sent to the server are defined
	/// there, not in this method.
	/// </summary>
	void CreateNewUser (Gender gender, int? birth_year, int? friend_count, string ios_id, string android_id, string platform, string device, string os, string osVersion, string sdk, string installPublisher, string installSite, string installCampaign, string installAdgroup, string installAd, string installKeyword)
	{
		Hashtable fields = new Hashtable ();
   
		// Gender is sent as a single char, M or F; Unknown adds no gender field at all.
		if (gender == Gender.Male) {
			fields.Add (GA_ServerFieldTypes.Fields [GA_ServerFieldTypes.FieldType.Gender], 'M');
		} else if (gender == Gender.Female) {
			fields.Add (GA_ServerFieldTypes.Fields [GA_ServerFieldTypes.FieldType.Gender], 'F');
		}

		// A birth year of 0 counts as missing, the same as null; friend count has no such rule, so
		// 0 friends is still sent.
		if (birth_year != null && birth_year != 0)
			fields.Add (GA_ServerFieldTypes.Fields [GA_ServerFieldTypes.FieldType.Birth_year], birth_year.ToString ());

		if (friend_count != null)
			fields.Add (GA_ServerFieldTypes.Fields [GA_ServerFieldTypes.FieldType.Friend_Count], friend_count.ToString ());

		// Strings are tested only against null, so an empty string is still added.
		if (ios_id != null)
			fields.Add (GA_ServerFieldTypes.Fields [GA_ServerFieldTypes.FieldType.Ios_id], ios_id);

		if (android_id != null)
			fields.Add (GA_ServerFieldTypes.Fields [GA_ServerFieldTypes.FieldType.Android_id], android_id);

		if (platform != null)
			fields.Add (GA_ServerFieldTypes.Fields [GA_ServerFieldTypes.FieldType.Platform], platform);

		if (device != null)
			fields.Add (GA_ServerFieldTypes.Fields [GA_ServerFieldTypes.FieldType.Device], device);

		if (os != null)
			fields.Add (GA_ServerFieldTypes.Fields [GA_ServerFieldTypes.FieldType.Os], os);

		if (osVersion != null)
			fields.Add (GA_ServerFieldTypes.Fields [GA_ServerFieldTypes.FieldType.OsVersion], osVersion);

		if (sdk != null)
			fields.Add (GA_ServerFieldTypes.Fields [GA_ServerFieldTypes.FieldType.Sdk], sdk);

		if (installPublisher != null)
			fields.Add (GA_ServerFieldTypes.Fields [GA_ServerFieldTypes.FieldType.InstallPublisher], installPublisher);

		if (installSite != null)
			fields.Add (GA_ServerFieldTypes.Fields [GA_ServerFieldTypes.FieldType.InstallSite], installSite);

		if (installCampaign != null)
			fields.Add (GA_ServerFieldTypes.Fields [GA_ServerFieldTypes.FieldType.InstallCampaign], installCampaign);

		if (installAdgroup != null)
			fields.Add (GA_ServerFieldTypes.Fields [GA_ServerFieldTypes.FieldType.InstallAdgroup], installAdgroup);

		if (installAd != null)
			fields.Add (GA_ServerFieldTypes.Fields [GA_ServerFieldTypes.FieldType.InstallAd], installAd);

		if (installKeyword != null)
			fields.Add (GA_ServerFieldTypes.Fields [GA_ServerFieldTypes.FieldType.InstallKeyword], installKeyword);

		// Example: NewUser(Gender.Unknown, null, null) leaves fields empty, so nothing is queued.
		if (fields.Count == 0) {
			GA.LogWarning ("GA: No data to send with NewUser event; event will not be added to queue");
			return;
		}

		// Values are strings apart from the gender char; the finished table goes to the queue
		// under the GA_User category.
		GA_Queue.AddItem (fields, GA_Submit.CategoryType.GA_User, false);
	}
	
}
