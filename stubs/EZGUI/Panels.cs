// Stand-in for EZGUI's panels: a bistate panel is shown and hidden by activating its object, and remembers the order panels were brought in.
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

	public bool IsShowing => gameObject.activeInHierarchy;

	void Awake() { if (shownOrder == 0) Track(); }

	void Track()
	{
		shownOrder = ++counter;
		shown.RemoveAll(p => !p || p == this);
		shown.Add(this);
	}

	public void BringIn()
	{
		gameObject.SetActive(true);
		Track();
	}

	public void Dismiss() { gameObject.SetActive(false); }
}
