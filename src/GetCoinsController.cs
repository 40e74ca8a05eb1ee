/*
 * Grants a random coin reward and animates it on screen. Start picks the reward and copies the
 * player's current balance into money for display. It then credits the full reward through
 * Constants and reports stats, so the stored total is updated before anything is shown. ShowMoney
 * later runs GiveMoney, which counts the displayed balance up, shows the shortfall from 100, and
 * slides in the button panel whose position Start recorded. Play and UnlockCar fade to scenes 0
 * and 2.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GetCoinsController : MonoBehaviour
{
  /// <summary>
  /// Total seconds the count-up takes, split evenly across the coin steps.
  /// </summary>
  private const float COIN_TIME = 0.65f;
  /// <summary>
  /// Amount added to the displayed balance on each step of the count-up.
  /// </summary>
  private const int COIN_DENOMINATION = 3;

  public Rigidbody crate;
  public Rigidbody door;
  public GameObject coins;
  public GameObject truck;
  public GameObject amountText;
  public GameObject buttonPanel;
  public GameObject playButton;
  public GameObject winCarButton;
  public Text coinsText;
  public GameObject toGoContainer;
  public Text toGoText;
  private Animator toGoAnimator;

  private int amountOfCoinsToGet;

  private float amountTextEndX = 0.15f;
  private float amountTextStartX = -1.0f;
  private float startTime = -1.0f;
  private float pauseTime = 0.5f;
  private float movementAmount = 6.4f;
  private Vector3 startPosition = Vector3.zero;
  private float driveTime = 2.0f;
  private float amountTime = 4.0f;
  private bool done;

  private UIAnimator animator = new UIAnimator();

  /// <summary>
  /// Balance shown in coinsText; it lags the stored total until GiveMoney catches it up.
  /// </summary>
  private int money;

	void Start()
  {
    // When a level starts, reset Time.timeScale
    Time.timeScale = 1;

    toGoAnimator = toGoContainer.GetComponent<Animator>();
    // Kept off until GiveMoney finds the player short of 100, so the to-go animation doesn't play
    // early.
    toGoAnimator.enabled = false;

		// Tell the text what to say
    amountOfCoinsToGet = Constants.GetRandomRewardAmount();
    amountText.GetComponent<VoxelFont>().ChangeText("" + amountOfCoinsToGet);

    // Show coins stuff
    money = Constants.GetPlayerCoins();
    // money is read before GiveMoney below, so the display starts from the old balance and the
    // count-up has room to run.
    UpdateCoins();

    // Get the additional coins
    Constants.GiveMoney(amountOfCoinsToGet);

		// Checked after the reward is credited, so the button hides only when the new total is
		// still under 100.
		if(Constants.GetPlayerCoins() < 100) {
			winCarButton.SetActive(false);
		}
    Debug.Log("Play button: " + playButton);
    animator.RecordStartPosition(buttonPanel, true);

    // Stats failures are printed and rethrown, so an exception here ends Start.
    try
    {
        Stats.GotCoins(Stats.RewardType.VIDEO, amountOfCoinsToGet);
        Stats.WatchdAd();
        Stats.GetCoinsShow();
    }
    catch (Exception e)
    {
        Console.WriteLine(e);
        throw;
    }

  }

  void OnDestroy()
  {
      Stats.GetCoinsExit();
  }

  void DISABLED_Update()
  {
    if(done == false)
    {
      float time = Time.fixedTime;
      if (startTime == -1.0f)
      {
        startTime = time;
        startPosition = truck.transform.position;
      }

      time -= startTime + pauseTime;
      if (time < 0)
      {
        time = 0;
      }

      if (time >= driveTime + 0.5f)
      {
        EnablePhysics(true);
      }
      if (time >= amountTime)
      {
        done = true;
        playButton.gameObject.SetActive(true);
      }

      float xValue = MathUtils.ClampedMap(time, driveTime, amountTime, amountTextStartX, amountTextEndX, MathUtils.CircInOutInterpolator);
      amountText.transform.position = new Vector3(xValue, amountText.transform.position.y, amountText.transform.position.z);

      if(time >= driveTime)
      {
        time = driveTime;
      }

      float zValue = Mathf.Pow((time) / driveTime, 0.25f) * movementAmount;
      truck.transform.position = new Vector3(startPosition.x, startPosition.y, startPosition.z + zValue);
    }
  }

  private void EnablePhysics(bool enabled)
  {
    door.isKinematic = !enabled;
    if (enabled)
    {
      door.AddForce(new Vector3(0, 0, 30.0f));
    }

    // Turn the physics on on all the coins
    Constants.ApplyToTree(coins,
      delegate (GameObject gameObject)
      {
        Rigidbody body = gameObject.GetComponent<Rigidbody>();
        if (body != null)
        {
          body.isKinematic = !enabled;
          body.AddForce(new Vector3(0, 0, 1.0f));
        }
      }, null);
  }

  public void ShowMoney()
  {
    StartCoroutine(GiveMoney(amountOfCoinsToGet));
  }

  // Give some amount of money to the player (in visible form)
  private IEnumerator GiveMoney(int amount)
  {
    int startMoney = money;
    // Integer division drops the remainder: a reward of 10 gives 3 steps of 3, each about 0.217 s,
    // and the final assignment adds the last 1. A reward under 3 gives zero steps, so the loop is
    // skipped.
    int numCoins = amount / COIN_DENOMINATION;
    float timePerCoin = COIN_TIME / numCoins;

    for(int i = 0; i < numCoins; i++)
    {
      money += COIN_DENOMINATION;
      UpdateCoins();
      yield return new WaitForSeconds(timePerCoin);
    }

    // Just to be safe
    money = startMoney + amount;
    UpdateCoins();
    // Example: a balance of 85 shows "$15 TO GO"; at 100 or more nothing is shown.
    int toGo = 100 - money;
    if(toGo > 0)
    {
      toGoText.text = "$" + toGo + " TO GO";
      toGoAnimator.enabled = true;
      toGoAnimator.Play("ToGoAnimateIn");
    }
    animator.SlideIn(this, buttonPanel);
  }

  private void UpdateCoins()
  {
    coinsText.text = "$" + money;
  }

  public void Play()
  {
    GetComponent<SceneFader>().LoadLevel(0);
    Stats.GetCoinsPressPlay();
  }

  public void UnlockCar()
  {
    GetComponent<SceneFader>().LoadLevel(2);
    Stats.GetCoinsPressWinCar();
  }
}
