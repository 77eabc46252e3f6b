// Stand-in for EZGUI's scroll list: its items are its children with a list-object component; no scrolling is drawn.
using System.Collections.Generic;
using UnityEngine;

public interface IUIListObject
{
	GameObject gameObject { get; }
	Transform transform { get; }
}

public class UIListItem : MonoBehaviour, IUIListObject { }

public class UIListItemContainer : MonoBehaviour, IUIListObject { }

public class UIScrollList : MonoBehaviour
{
	List<IUIListObject> list;
	public int scrollIndex;

	public List<IUIListObject> items
	{
		get
		{
			if (list == null)
			{
				list = new List<IUIListObject>();
				foreach (Transform t in transform)
				{
					IUIListObject o = Of(t.gameObject, false);
					if (o != null) list.Add(o);
				}
			}
			list.RemoveAll(o => !(o as Object));
			return list;
		}
	}

	public int Count => items.Count;
	public IUIListObject GetItem(int index) => index >= 0 && index < Count ? items[index] : null;

	static IUIListObject Of(GameObject go, bool add)
	{
		IUIListObject o = go.GetComponent<UIListItemContainer>();
		if (o == null) o = go.GetComponent<UIListItem>();
		if (o == null && add) o = go.AddComponent<UIListItemContainer>();
		return o;
	}

	public IUIListObject CreateItem(GameObject prefab)
	{
		GameObject go = (GameObject)Instantiate(prefab);
		AddItem(go);
		return Of(go, true);
	}

	public void AddItem(GameObject go) => AddItem(Of(go, true));

	public void AddItem(IUIListObject item)
	{
		List<IUIListObject> l = items;
		// Only reparents the item, whereas EZGUI's list also lays items out and clips them to its
		// viewable area.
		item.transform.parent = transform;
		if (!l.Contains(item)) l.Add(item);
	}

	public void RemoveItem(int index, bool destroy)
	{
		IUIListObject item = GetItem(index);
		if (item != null) RemoveItem(item, destroy);
	}

	public void RemoveItem(IUIListObject item, bool destroy)
	{
		items.Remove(item);
		if (!(item as Object)) return;
		if (destroy) Destroy(item.gameObject);
		else item.transform.parent = null;
	}

	public void ClearList(bool destroy)
	{
		foreach (IUIListObject item in items.ToArray()) RemoveItem(item, destroy);
	}

	/// <summary>
	/// Only records the index, whereas EZGUI's list scrolls to the item over scrollTime seconds.
	/// </summary>
	public void ScrollToItem(int index, float scrollTime) { scrollIndex = index; }
}
