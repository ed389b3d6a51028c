/*
 * PlayMaker action that, on entering its state, copies the local Steam persona name and ID into
 * FSM variables. If Steam isn't initialized it logs a warning instead, and either way it finishes
 * at once.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Steamworks;


public class GetSteamUser : FsmStateAction
{
    [HutongGames.PlayMaker.Tooltip("Put a string variable here to store the user's persona (profile) name.")]
    public FsmString SteamUserName;

    [HutongGames.PlayMaker.Tooltip("Put an int variable here to store the user's unique ID.")]
    public FsmInt SteamID;

    public override void OnEnter()
    {
        if (SteamManager.Initialized)
        {
            CSteamID userSteamID = SteamUser.GetSteamID();
            SteamUserName.Value = SteamFriends.GetPersonaName();
            // In the default unchecked context, casting the 64-bit ID to int keeps only its low 32
            // bits.
            SteamID.Value = (int)userSteamID.m_SteamID;

        }
        else
        {
            Debug.LogWarning("SteamManager not initialised. Make sure that SteamManager is running in the scene, and that a user is logged into Steam.");
        }

        Finish();
    }

}
