/*
 * Shows one cross-promoted game entry. LoadGame stores the game's Hashtable and builds an
 * ObjectMapper over this GameObject. It then asks the CrossPromote singleton for the game's image,
 * fills the title and description, and sets up two buttons. If a reward is available, Button_1 is
 * brought forward and wired to OnRewardClick; otherwise Button_2 is wired to OnInstallClick.
 * Either handler passes the game table to its matching callback. LoadGame must run first, because
 * every other method reads mapper and game.
 */
using UnityEngine;
using System.Collections;

public class CrossPromoteGameItem : MonoBehaviour
{

    ObjectMapper mapper;

    public Hashtable game;

    public System.Action<Hashtable> onRewardClick;
    public System.Action<Hashtable> onInstallClick;
    public System.Action onClose;

    public void LoadGame(Hashtable game)
    {
        this.game = game;
        // The mapper is built before the image request, so OnImageLoad can use it even if the
        // callback fires immediately.
        mapper = new ObjectMapper(gameObject);

        CrossPromote.GetInstance().GetImageForGame(game, OnImageLoad);

        FillTexts();

        UpdateButtons();
    }


    void OnImageLoad(Texture texture)
    {
        // Clamp makes the area outside the 0..1 UV range repeat edge pixels instead of tiling the
        // picture.
        texture.wrapMode = TextureWrapMode.Clamp;

        mapper.sprites["GamePic"].renderer.material.mainTexture = texture;
        // A scale of 1.07 spreads UVs over 0..1.07, so the image fills about 93% of the quad and
        // clamped edge pixels cover the rest.
        mapper.sprites["GamePic"].renderer.material.mainTextureScale = new UnityEngine.Vector2(1.07f,1.07f);
    }

    void FillTexts()
    {
        mapper.texts["Game_Name"].Text = game["title"].ToString();
        mapper.texts["Game_Description"].Text = game["description"].ToString();
    }

    void UpdateButtons()
    {
        Transform btn1 = mapper.buttons["Button_1"].transform;
        Transform btn2 = mapper.buttons["Button_2"].transform;

        // The reward layout needs both conditions: this game must qualify and the shared reward
        // count must be above zero.
        if (CrossPromote.GetInstance().CanGameBeRewarded(game) 
            && CrossPromote.GetInstance().GetNumberOfRewardsAvailable() > 0)
        {
            // Both buttons end up at Button_1's x/y; only z separates them, -5 for the active
            // button and -1 for the other.
            btn1.localPosition = new Vector3(btn1.localPosition.x,btn1.localPosition.y,-5); 
            btn2.localPosition = new Vector3(btn1.localPosition.x,btn1.localPosition.y,-1);

            Hashtable ht = CrossPromote.GetInstance().gameSettings["rewardButton"] as Hashtable;
            // The settings table supplies keys, which are run through the localizer before
            // display.
            mapper.texts["Text_Earn"].Text = LocalizerDB.GetInstance().GetTextOrKey(ht["text1"].ToString());
            mapper.texts["Text_reward"].Text = LocalizerDB.GetInstance().GetTextOrKey(ht["text2"].ToString());

            mapper.buttons["Button_1"].scriptWithMethodToInvoke = this;
            mapper.buttons["Button_1"].methodToInvoke = "OnRewardClick";
            // Clearing the other button's target removes this item as its receiver.
            mapper.buttons["Button_2"].scriptWithMethodToInvoke = null;
        }
        else
        {
            Hashtable ht = CrossPromote.GetInstance().gameSettings["noRewardButton"] as Hashtable;

            btn2.localPosition = new Vector3(btn1.localPosition.x,btn1.localPosition.y,-5);
            btn1.localPosition = new Vector3(btn1.localPosition.x,btn1.localPosition.y,-1);

            mapper.texts["Text_Install"].Text = LocalizerDB.GetInstance().GetTextOrKey(ht["text1"].ToString());

            mapper.buttons["Button_2"].scriptWithMethodToInvoke = this;
            mapper.buttons["Button_2"].methodToInvoke = "OnInstallClick";
            mapper.buttons["Button_1"].scriptWithMethodToInvoke = null;
        }

    }

    void OnRewardClick()
    {
        // The log uses the "name" key, while the display uses "title".
        if(ServerData.debugLog)
            Debug.Log("Reward Click "+game["name"].ToString());

        // Callbacks are optional; with none assigned, a click only logs.
        if (onRewardClick != null)
            onRewardClick(game);
    }

    void OnInstallClick()
    {
        if(ServerData.debugLog)
            Debug.Log("Install Click "+game["name"].ToString());

        if (onInstallClick != null)
            onInstallClick(game);
    }
}
