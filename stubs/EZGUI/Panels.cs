// Stand-in for EZGUI's panels: a bistate panel starts dismissed, BringIn shows it (activating its object) and Dismiss hides it; the order panels were brought in is kept.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIPanel : MonoBehaviour { }

public class UIBistateInteractivePanel : MonoBehaviour
{
	static readonly List<UIBistateInteractivePanel> shown = new List<UIBistateInteractivePanel>();
	static long counter;
	public long shownOrder;

	public static IList<UIBistateInteractivePanel> ShowingInOrder => shown.Where(p => p && p.IsShowing).OrderBy(p => p.shownOrder).ToList();
	public static UIBistateInteractivePanel LastShown => ShowingInOrder.LastOrDefault();

	bool showing;
	public bool IsShowing => showing && gameObject.activeInHierarchy;

	void Track()
	{
		shownOrder = ++counter;
		shown.RemoveAll(p => !p || p == this);
		shown.Add(this);
	}

	public void BringIn()
	{
		showing = true;
		gameObject.SetActive(true);
		Track();
	}

	public void Dismiss() { showing = false; }
}
