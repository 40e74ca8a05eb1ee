/*
 * Runs the reward screen: Start resets the time scale, draws a random reward and shows the coin
 * balance before the reward. The continue click credits the reward and loads scene 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardSceneController : MonoBehaviour {


	public Text coinsText;

	private int rewardAmount;

	// Use this for initialization
	void Start () {
		Time.timeScale = 1;
		rewardAmount = Constants.GetRandomRewardAmount ();
		InitCoins ();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void InitCoins() {
		if(coinsText != null) {
			int value = Constants.GetPlayerCoins ();
			coinsText.text = "$"+value;
		}
	}

	public void onContinueClick() {
		
		Constants.GiveMoney (rewardAmount);
	    Application.LoadLevel (0);
	}
}
