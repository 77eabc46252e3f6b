/*
 * Cross-promotion variant whose reward is hints. The available count is the inherited rewardsLeft.
 */
using UnityEngine;

public class CrossPromoteMove : CrossPromote
{

    public int hintsForReward
    {
        get
        {
            // Read from the shared settings as a long, then narrowed to int.
            return (int) UVUtil.ToLong(gameSettings["hintsForReward"]);
        }
    }

    public override int GetNumberOfRewardsAvailable()
    {
        return rewardsLeft;
    }

    public override bool GiveReward()
    {
        // Adds hintsForReward hints and refreshes the in-game screen only while it is showing;
        // always reports success.
        ServerData.instance.SetHints(ServerData.instance.GetHints() + hintsForReward);

        if (InGameScreen.GetInstance().isShowing)
            InGameScreen.GetInstance().UpdateVisual();

        return true;
    }
}
