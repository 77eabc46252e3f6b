/*
 * Base achievement whose completion flag lives in Prefs under "Achievement" plus its id;
 * subclasses override Completed to work it out.
 */
using System;
public class Achievement
{
	public string id;

	public Action<Achievement> onCompleted;

	public Achievement(string id)
	{
		this.id = id;
	}

	protected bool completed
	{
		get
		{
			return Prefs.GetBool("Achievement" + id);
		}
		set
		{
			Prefs.SetBool("Achievement" + id, value);
		}
	}

	public virtual bool Completed()
	{
		return completed;
	}
}
