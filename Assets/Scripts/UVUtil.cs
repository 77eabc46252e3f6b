/*
 * Static helpers for a Unity game: number and countdown formatting for display, Hashtable merging
 * and conversion, parsing a URI query into a Hashtable, loose conversion of boxed numbers, and
 * recording the last clicked button by its hierarchy path. Two static fields carry state between
 * calls: ticks, which LogTime reads and then resets to measure the time between calls, and
 * lastButtonClick, written by SetLastButtonClick and read by GetLastButtonClick. The file also
 * declares small enums and the ad and translator interfaces.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class UVUtil
{

    /// <summary>
    /// Starts at -1, so the first LogTime with a message reports the full current tick count rather
    /// than an interval.
    /// </summary>
    static long ticks = -1;
	public static bool inActivity = false;
	static string lastButtonClick = "none";
	

	
	public static string ToShortNumber(long num)
	{
		return ToShortNumber(num,2);
	}

	/// <summary>
	/// Rounds after scaling, so 1234567 at precision 2 gives "1.23M" and 1500 gives "1.5K";
	/// negative numbers fall through to plain ToString.
	/// </summary>
	public static  string ToShortNumber(long num, int precision)
	{
		float snum = (float)num;
		if(num >= 1000000)
		{
			snum/=1000000f;
			return System.Math.Round((double)snum, precision)+"M";
		}
		else if(num>=1000)
		{
			snum/=1000f;
			return System.Math.Round((double)snum, precision)+"K";
		}
		else if(num==0)
		{
			return "0";
		}
		return num.ToString();
		
	}

	public static  string ToCommaMoney(long num)
	{
		if(num==0)
		{
			return "0";
		}
		if(num<1000)
		{
			return num.ToString();
		}
		
		// Below this limit the format adds group separators, so 1234567 becomes "1,234,567";
		// 2000000000 goes to ToShortNumber and becomes "2000M", because M is its largest suffix.
		if(num<999999999)
		{
			return string.Format("{0:0,0}", num);
		}
		return ToShortNumber(num);
	}
	
	public static  void AddToHashtable(Hashtable joinHT, Hashtable newHT)
	{
		if(joinHT == null)
		{
			joinHT = new Hashtable();
		}
		// Entries from newHT overwrite any existing value under the same key.
		foreach(DictionaryEntry entry in newHT)
		{
			joinHT[entry.Key] = entry.Value;
		}
	}
	
	public static  Hashtable CombineHashtables(Hashtable oldHT, Hashtable newHT)
	{
		// The clone is shallow, so oldHT keeps its entries while both tables share the same value
		// objects.
		Hashtable combos = (Hashtable)oldHT.Clone();
		AddToHashtable(combos, newHT);
		return combos;
		
	}

	public static string ToRemainingTime(long seconds)
	{
		string output = string.Empty;
		
		long days = seconds/(60*60*24);
		bool isAgo = false;
		
		// Two or more whole days are read as past time and re-measured from a three-day mark:
		// 200000 seconds gives 259200-200000=59200 seconds, which prints as "16 hours ago ".
		if(days > 1)
		{
			isAgo = true;
			seconds = (60*60*24)*3-seconds;
			days = seconds/(60*60*24);
		}
		if(days > 0)
		{
			output += days.ToString() + " days";
		}
		else
		{
			
			
			// Only the largest nonzero unit is shown, floored, so 7199 seconds prints "1 hours
			// left".
			long hours = seconds/(60*60);
			if(hours > 0)
			{			
				output += hours.ToString() + " hours";
			}	
			else
			{
				
				long minutes = seconds/(60);
				if(minutes > 0)
				{			
					output += minutes.ToString() + " minutes";
				}	
				else if(seconds > 0)
				{
					output = seconds.ToString() + " seconds";
				}	
				else
				{
					// Zero or negative input reaches this branch.
					output = "Timeout";					
				}
			}
		}
		
		
		return output  + (isAgo ? " ago " : " left");
	}

	public static void LogTime(string message)
	{
		// An empty message only resets the mark below, without logging.
		if(message!= string.Empty)
		{
			long timeTicks = System.DateTime.Now.Ticks-ticks;
			if(ServerData.debugLog)
			{
				Debug.Log(message +  
			          " Time : " + timeTicks +
			          " ticks = " + timeTicks/(10000000.0) + " secs");
			}
		}
		ticks = System.DateTime.Now.Ticks;
	}

	public static GameObject GetGameObjectInChildren(GameObject papa, string child)
	{
		// Searches direct children only and returns the first name match.
		foreach(Transform t in papa.transform)
		{
			if(t.name == child)
			{
				return t.gameObject;
			}
		}
		
		return null;
	}


	public static Hashtable getHashtableFromURI(string uriString)
	{
		if(ServerData.debugLog)Debug.Log("getHashtableFromURI " + uriString);

		Hashtable ht = new Hashtable();
		// The whole string is unescaped before splitting, so encoded '?', '&' or '=' inside values
		// become separators.
		uriString = WWW.UnEscapeURL(uriString);
		string[] split = uriString.Split('?');
		string queryString = string.Empty;

		ht.Add("_path", split[0]);

        if (split.Length < 2)
        {
            if(ServerData.debugLog)Debug.Log("parsing");
            // With no '?', the whole string is both the "_path" entry and the query.
            queryString = uriString;
        }
        else
        {
		    queryString = split[1];
        }

		string[] queries = queryString.Split(new char[] {'&'});
		
		// An empty query returns only "_path".
		if(queryString.Length == 0)
		{
			return ht;
		}
		foreach(string queryData  in queries)
		{
			// A value holding a further '=' keeps only the part before it.
			string[] values = queryData.Split(new char[] {'='});
			string[] vars = values[0].Split(new char[] {'['});
			if(values.Length < 2)
			{
				continue;	
			}
			else
			{
				if(ServerData.debugLog)Debug.Log(values[0] + "=" + values[1]);
			}

			if(vars[0].Equals(values[0]))
			{
				// Uses Add, so a repeated plain key, or one named "_path", throws
				// ArgumentException.
				ht.Add(values[0], values[1]);
			}
			else
			{
				// Bracketed keys collect into a list: "t[]=a&t[]=b" stores t as ["a","b"].
				if(!ht.Contains(vars[0]))
				{
					ht[vars[0]] = new List<string>();	
				}
				(ht[vars[0]] as List<string>).Add(values[1]);
			}	
		}	
		
		return ht;
	}

	public static Dictionary<string, string> HashtableToStringDictionary(Hashtable table)
	{
		Dictionary<string, string> dict = new Dictionary<string, string>();
		foreach(DictionaryEntry de in table)
		{
			// Throws if a value is null or two keys share the same ToString text.
			dict.Add(de.Key.ToString(), de.Value.ToString());
		}
		return dict;
	}

	public static SortedDictionary<K,V> HashtableToSortedDictionary<K,V>(Hashtable table)
	{
		SortedDictionary<K,V> dict = new SortedDictionary<K,V>();
		foreach(DictionaryEntry entry in table)
		{
			// Each entry is cast directly, so a key or value of another type throws
			// InvalidCastException.
			dict.Add((K)entry.Key, (V)entry.Value);			
		}
		return dict;
	}


	public static string GetName(Transform transform)
	{
		if (transform.parent == null)
			return transform.gameObject.name;
		// Builds the path from the root down, for example "Root/Panel/Button".
		return GetName(transform.parent) + "/" + transform.gameObject.name;
	}
	
	public static void SetLastButtonClick(GameObject gameObject)
	{
		lastButtonClick = GetName(gameObject.transform);
	}

	public static void SetLastButtonClick(GameObject gameObject, string command)
	{
		SetLastButtonClick(gameObject);
		// Gives a path such as "Root/Panel/Button>buy".
		lastButtonClick += ">" + command;
		
	}
	
	public static string GetLastButtonClick()
	{
		return lastButtonClick;
	}
	
	public static int AgeFromBirthday(DateTime bday)
	{
		DateTime today = DateTime.Today;
		int age = today.Year - bday.Year;
		// Subtracts one when this year's birthday is still ahead, so someone born in December and
		// checked in June gets the year difference minus one.
		if(bday > today.AddYears(-age))
		{
			age--;
		}
		return age;
	}
	
	public static Rect BoundsToScreenRect(Bounds bounds, Camera cam)
	{
		// Get mesh origin and farthest extent (this works best with simple convex meshes)
		Vector3 origin = cam.WorldToScreenPoint(new Vector3(bounds.min.x, bounds.min.y, 50));
		// Both corners are projected at a fixed depth of 50 instead of the bounds' own depth.
		Vector3 extent = cam.WorldToScreenPoint(new Vector3(bounds.max.x, bounds.max.y, 50));
		
		// Create rect in screen space and return - does not account for camera perspective
		float width = extent.x - origin.x;
		float height = extent.y - origin.y;
		// Screen points count y from the bottom, but this Rect counts from the top, hence
		// Screen.height minus y; the 0.01 offsets and the 0.98 scale leave a 1% margin on each
		// side.
		return new Rect(origin.x + width * 0.01f , Screen.height - origin.y - height + (height * 0.01f), width * 0.98f, height * 0.98f);
	}
	
	public static DateTime JavaTimeStampToDateTime( long javaTimeStamp )
	{
		// Java timestamp is millisecods past epoch
		DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
		// Integer division drops the milliseconds before they are added as seconds.
		dtDateTime = dtDateTime.AddSeconds( javaTimeStamp/1000 );
		return dtDateTime;
	}


    public static double ToDouble(object obj)
    {
        if (obj == null)
        {
            Debug.LogWarning("Null to Double");
            return 0;
        }
        else if (obj is double)
        {
            return (double)obj;
        }
        else if (obj is long)
        {
            return (long)obj;
        }
        else if (obj is int)
        {
            return (int)obj;
        }
        else if (obj is string)
        {
            // double.Parse throws on text that is not a number; other unlisted types log a warning
            // and return 0.
            return double.Parse (obj as string);
        }
        Debug.LogWarning("Cant Parse :" + obj.GetType().ToString() + " to Long");
        return 0;
    }


    public static long ToLong(object obj)
    {
        if (obj == null)
        {
            Debug.LogWarning("Null to Long");
            return 0;
        }
        else if (obj is long)
        {
            return (long)obj;
        }
        else if (obj is int)
        {
            return (int)obj;
        }
        else if (obj is double)
        {
            // The cast truncates toward zero, so 2.9 becomes 2.
            return (long)(double)obj;
        }
        else if (obj is string)
        {
            return long.Parse (obj as string);
        }
        Debug.LogWarning("cant cast from " + obj.GetType().ToString());
        return 0;
    }
        
    public static byte[] GetBytes(string str)
    {
        // Copies raw UTF-16 code units, two bytes per char in the machine's byte order, so "abc"
        // gives 6 bytes; GetString reverses this.
        byte[] bytes = new byte[str.Length * sizeof(char)];
        System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
        return bytes;
    }

    public static string GetString(byte[] bytes)
    {
        // An odd trailing byte is dropped.
        char[] chars = new char[bytes.Length / sizeof(char)];
        System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
        return new string(chars);
    }

    public static void ShowAlert(string title, string message, string positiveButton)
    {
        EtceteraAndroid.showAlert(title, message, positiveButton);
    }


    public static double Epoch()
    {
        var epochStart = new System.DateTime(1970, 1, 1);
        // Returns fractional seconds since the Unix epoch.
        return (System.DateTime.UtcNow - epochStart).TotalSeconds;
    }

}

struct ABCDStruct
{
    public uint A;
    public uint B;
    public uint C;
    public uint D;
}
public enum AdType
{
    Banner = 0,
    Interstitial = 1,
    Video = 2,
    V4C = 3
}
public enum Colors
{
    aqua, black, blue, brown, cyan, darkblue, fuchsia, green, grey, lightblue, lime, magenta, maroon, navy, olive, purple, red, silver, teal, white, yellow
}

public enum GameType { Move, Trios }
public interface IAdSystem
{
    string service { get; }
    bool Showing(AdType adType);
    void Init(System.Collections.Hashtable settings);
    /// <summary>
    /// Completion is reported through onComplete with a string rather than a return value.
    /// </summary>
    void Show(AdType adType, Dictionary<string, object> parameters, Action<string> onComplete);
    void Hide(AdType adType);
    bool HasAdInCache(AdType adType, Dictionary<string, object> parameters = null);
    void CacheAd(AdType adType, Dictionary<string, object> parameters = null);
}
public interface ITranslator
{
    /// <summary>
    /// Translation results arrive as a Hashtable through this callback rather than as return values
    /// of the Translate methods.
    /// </summary>
    System.Action<Hashtable> onComplete { get;set; }
    bool replaceAll { get;set; }
    void Translate(string sourceText, SystemLanguage fromLanguage, SystemLanguage toLanguage);
    void TranslateHT(Hashtable ht, SystemLanguage fromLanguage, SystemLanguage toLanguage);
}
