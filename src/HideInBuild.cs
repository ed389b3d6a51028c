/*
 * Deactivates its GameObject in Awake when the current build configuration matches the one chosen
 * in hideInBuild.
 */
using UnityEngine;
using WelneNo;

public class HideInBuild : MonoBehaviour {

    public GameState.eBuildConfig hideInBuild;

    public void Awake()
    {
        if (GameState.GetBuildConfig() == hideInBuild)
        {
            this.gameObject.SetActive(false);
            return;
        }
    }
}
