// Posts to Facebook for the level end: a feed post with a picture URL, or a photo from the game's data folder.
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class FacebookUtil
{
	/// <summary>
	/// Shared by every post of its kind: whatever is assigned last receives each result, true on
	/// success.
	/// </summary>
	public static Action<bool> onPostFeedFinished;
	public static Action<bool> onPostPhotoFinished;

	public static void showPostToFeed(Hashtable ht, string imageUrl)
	{
		FB.Feed(link: Field(ht, "link"), linkName: Field(ht, "name"), linkCaption: Field(ht, "caption"),
			linkDescription: Field(ht, "description"), picture: imageUrl, callback: result => Finished(onPostFeedFinished, result));
	}

	public static void showPostImage(string caption, string imagePath, string link)
	{
		WWWForm form = new WWWForm();
		// Reads the whole file synchronously from the persistent data folder; imagePath is also
		// sent as the file name.
		form.AddBinaryData("image", File.ReadAllBytes(Application.persistentDataPath + "/" + imagePath), imagePath);
		form.AddField("message", caption + " " + link);
		FB.API("/me/photos", HttpMethod.POST, result => Finished(onPostPhotoFinished, result), form);
	}

	static void Finished(Action<bool> onFinished, FBResult result)
	{
		// A post counts as done only with a result, no error, and reply text that does not mention
		// "cancelled".
		bool success = result != null && string.IsNullOrEmpty(result.Error) && !(result.Text ?? string.Empty).Contains("cancelled");
		if (onFinished != null) onFinished(success);
	}

	static string Field(Hashtable ht, string key)
	{
		// A missing key becomes an empty string rather than a null.
		return ht.ContainsKey(key) ? ht[key].ToString() : string.Empty;
	}
}
