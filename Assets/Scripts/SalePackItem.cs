/*
 * Fills one sale-pack list entry from a pack Hashtable and passes that table to onClick when the
 * entry is clicked. LoadPack maps the entry's hierarchy, then UpdateValues sets the localized name
 * and description and binds the object named Button to Click. It shows the price once ServerData
 * is ready; until then it shows only "$" and subscribes itself to onReceiveSettings, so it runs
 * again when settings arrive.
 */
using UnityEngine;
using System.Collections;

public class SalePackItem : MonoBehaviour {

	public System.Action<Hashtable> onClick;

	public Hashtable pack;
	private ObjectMapper mapper;
	private string hash;
	public string saleId;
    public IUIListObject listObject;

	public void LoadPack(Hashtable pack){
		mapper = new ObjectMapper ();
		mapper.MapAll (gameObject);
        if (pack == null)
        {
            Debug.Log("null pack");
        }
		this.pack = pack;
		saleId = pack["id"].ToString();
		UpdateValues ();
	}
	
	
	private void Click(){
		if (onClick != null) {
			onClick(this.pack);
		}
	}
	
	public void UpdateValues(){
        mapper.texts["Text_PackName"].Text = LocalizerDB.GetInstance().GetTextOrKey(this.pack["name"].ToString());
        // An empty bottomText clears the description instead of passing an empty key to the
        // localizer.
        if (string.IsNullOrEmpty(this.pack["bottomText"].ToString()))
        {
            this.mapper.texts["Text_PackDescription"].Text = string.Empty;
        }
        else
        {
            this.mapper.texts["Text_PackDescription"].Text = LocalizerDB.GetInstance().GetTextOrKey(this.pack["bottomText"].ToString());
        }
        this.mapper.buttons["Button"].scriptWithMethodToInvoke = this;
        this.mapper.buttons["Button"].methodToInvoke = "Click";
        if (ServerData.ready)
        {
            // Unsubscribing here ends the retry started in the else branch, so later settings
            // events do not rerun this.
            ServerData.onReceiveSettings -= UpdateValues;
            this.mapper.texts["Number_Levels"].Text = "$" + this.pack["price"].ToString();
        }
        else
        {
            mapper.texts["Number_Levels"].Text = "$";
            ServerData.onReceiveSettings += UpdateValues;
        }
	}

	void OnDestroy(){
		// Removes the retry subscription, so a destroyed entry is not updated.
		ServerData.onReceiveSettings -= UpdateValues;
	}
}
