/*
 * Runs whole jobs of the game end to end, each through GameTest: a seeded Setup or StartRoad,
 * script lines that wait frames, click buttons, press or hold keys and send messages, then checks
 * on positions, shown texts, PlayerPrefs and printed output. Most later tests reach the crash
 * screen through DriveToCrash, so they rely on the swerve ending the run within its frame budget.
 * Money and unlocks that a scene must see are written after Setup and before Engine.LoadScene.
 * Scene indices are read from Application.loadedLevel: 0 for the road, 1 for choosing a car, 2 for
 * unlocking one and 3 after a watched ad.
 */
using UnityEngine;
using Xunit;

// One test a job, through the host's scenes, script commands and frames.
public class JobTests : GameTest
{
    static float PanelY()
    {
        // The tests read 0 here as the panel shown on the title and crash screens, and a value
        // below 0 as the panel moved away during a run.
        return GameObject.Find("Buttons").GetComponent<RectTransform>().anchoredPosition.y;
    }

    [Fact]
    public void TitleWaitsAndPlayStartsTheRun()
    {
        // Each test has its own seed, so its random road is the same on every run.
        StartRoad(1);
        Do("wait 120");
        // Exact equality: during the title the player has not moved from its starting z of -5,
        // even after 120 frames.
        Assert.Equal(-5f, PlayerPosition().z);
        Assert.Equal("0", Shown("Score"));
        Assert.Equal(0f, PanelY());

        // Only Play starts the drive, so the player passes z 10 and the panel leaves within the
        // next 120 frames.
        Do("click Play", "wait 120");
        Assert.True(PlayerPosition().z > 10f);
        Assert.True(PanelY() < 0f);
    }

    [Fact]
    public void SteeringMovesOneLanePerKeyPress()
    {
        StartRoad(2);
        Do("click Play", "wait 60");
        // The run starts in lane 3, which RuleTests puts at x 5.25; the 0.1 tolerance allows for a
        // car still settling.
        Assert.Equal(Constants.GetXPositionForLane(3), PlayerPosition().x, 0.1);

        // One key press moves exactly one lane, and 60 frames are enough for the car to finish the
        // change.
        Do("key right", "wait 60");
        Assert.Equal(Constants.GetXPositionForLane(4), PlayerPosition().x, 0.1);

        Do("key left", "wait 60");
        Assert.Equal(Constants.GetXPositionForLane(3), PlayerPosition().x, 0.1);
    }

    [Fact]
    public void CoinPickedUpRaisesCoinsShownAndStored()
    {
        StartRoad(3);
        Do("click Play", "wait 60");
        // A coin in the player's lane ahead, as MainGame puts one.
        GameObject player = GameObject.Find("Player");
        // The coin is placed 20 units ahead of the player on the same x, so driving straight for
        // 60 frames runs through it.
        GameObject coin = Object.Instantiate(Prefabs.Coin, PlayerPosition() + new Vector3(0f, 0f, 20f), Quaternion.identity);
        coin.GetComponent<CoinController>().player = player;
        coin.GetComponent<CoinController>().mainGame = Road();

        Do("wait 60");
        // The test expects the picked-up coin to compare equal to null, that is, to have been
        // destroyed.
        Assert.True(coin == null);
        Assert.Equal("$1", Shown("Coins"));
        // The count is stored under the key "Coins" as well as shown as "$1".
        Assert.Equal(1, PlayerPrefs.GetInt("Coins"));
    }

    [Fact]
    public void ScoreCountsMilesAndNewHighScoreIsStored()
    {
        StartRoad(4);
        Do("click Play", "wait 300");
        // Miles are floor(z / 32.1868); for example z 100 gives 3.1, so 3, and the shown score is
        // that whole number as text.
        int miles = Mathf.FloorToInt(PlayerPosition().z / 32.1868f);
        Assert.True(miles > 0);
        Assert.Equal("" + miles, Shown("Score"));

        Crash();
        string score = Shown("Score");
        // The car keeps driving between the read and the crash, so the final score can only be the
        // same or higher.
        Assert.True(int.Parse(score) >= miles);
        // PlayerPrefs start empty for each test, so the first score is always a new high score and
        // is stored under "HighScoreMiles".
        Assert.Equal(int.Parse(score), PlayerPrefs.GetInt("HighScoreMiles"));
        Assert.Equal(score, Shown("High Score"));
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void CrashEndsTheRunAndShowsTheButtons(bool hundredCoins, bool noFrontWheels)
    {
        StartRoad(5);
        // The bonus arrives after one frame and gives 100 coins, which is what switches the crash
        // screen from Watch Ad to Unlock Car.
        if (hundredCoins) Do("wait 1", "send \"Main Game\" OnCoinsBonus 100");
        // A car without front wheel colliders, which the crash allows.
        if (noFrontWheels) GameObject.Find("Player").GetComponent<PlayerCar>().frontLeft = null;
        DriveToCrash();
        string score = Shown("Score");
        // A further 120 frames after the crash must not change the score.
        Do("wait 120");
        Assert.Equal(score, Shown("Score"));
        Assert.Equal(0f, PanelY());
        Assert.True(Showing("Play"));
        // Exactly one of the two offers shows, chosen by whether the player has 100 coins.
        Assert.Equal(hundredCoins, Showing("Unlock Car"));
        Assert.Equal(!hundredCoins, Showing("Watch Ad"));
    }

    [Fact]
    public void PlayAgainReloadsTheRoadWithoutTheTitle()
    {
        StartRoad(6);
        // The first road's MainGame is kept so the reload can be shown to make a new one.
        MainGame first = Road();
        Assert.NotNull(GameObject.Find("Title"));
        DriveToCrash();

        Do("click Play", "wait 60");
        Assert.NotSame(first, Road());
        Assert.Null(GameObject.Find("Title"));
        Assert.Equal("0", Shown("Score"));
        float z = PlayerPosition().z;
        Do("wait 30");
        // Gaining more than 10 units in 30 frames means the replayed run starts driving at once,
        // with no title wait.
        Assert.True(PlayerPosition().z > z + 10f);
        // Signed in again, the game loads the achievement the first run reported.
        Assert.Contains("Got 1 achievements", output.ToString());
    }

    [Fact]
    public void ReplayPlaysAfterCrashAndCloseResumesPhysics()
    {
        StartRoad(7);
        DriveToCrash();
        // The replay object exists only after Replay is clicked.
        Assert.Null(GameObject.Find("Replay Video"));

        Do("click Replay", "wait 60");
        Assert.NotNull(GameObject.Find("Replay Video"));
        Assert.True(Showing("Replay Close"));
        // While the replay plays, physics steps are pushed out with float.MaxValue and audio is
        // paused; closing it restores the 0.02 step and audio.
        Assert.Equal(float.MaxValue, Time.fixedDeltaTime);
        Assert.True(AudioListener.pause);

        Do("click \"Replay Close\"", "wait 60");
        Assert.Null(GameObject.Find("Replay Video"));
        Assert.Equal(0.02f, Time.fixedDeltaTime);
        Assert.False(AudioListener.pause);
    }

    [Fact]
    public void ShareHandsTheVideoAndMessageToTheShareSheet()
    {
        StartRoad(8);
        DriveToCrash();
        string score = Shown("Score");
        Do("click Replay", "wait 60", "click \"Replay Share\"");
        Assert.Matches("Share sheet: \"[^\"]* " + score + " miles then (I )?hit a [^\"]+\\.[^\"]*\" files: \\S+\\.mp4",
            output.ToString());
    }

    [Fact]
    public void RankingsShowsTheReportedScore()
    {
        // The Rankings button is checked on the iPhone platform, where it shows after 5 frames.
        StartRoad(9, RuntimePlatform.IPhonePlayer);
        Do("wait 5");
        Assert.True(Showing("Rankings"));
        DriveToCrash();
        string score = Shown("Score");
        Do("click Rankings");
        // The printed leaderboard line carries exactly the score shown after the crash.
        Assert.Contains("Leaderboard leaderboard_hatchback: " + score, output.ToString());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ChoosingACarDrivesItAwayUnlessLocked(bool unlocked)
    {
        StartRoad(10);
        // Sedan is unlocked after the road loads but before the car chooser opens.
        if (unlocked) Constants.SetCarUnlocked("Sedan");
        Do("wait 5", "click \"Choose Car\"", "wait 60");
        Assert.Equal(1, Application.loadedLevel);

        // One press right moves the selection to car 1, which is also child 1 of "Cars".
        Do("key right", "wait 60", "click Choose");
        Transform sedan = GameObject.Find("Cars").transform.GetChild(1).GetChild(0);
        Vector3 parked = sedan.position;
        // After 40 frames a chosen unlocked car has driven more than 1 unit from where it was
        // parked.
        Do("wait 40");
        // A locked car neither moves nor changes the scene, and the selection stays at car 0.
        if (!unlocked) {
            Do("wait 120");
            Assert.Equal(1, Application.loadedLevel);
            Assert.Equal(parked, sedan.position);
            Assert.Equal(0, Constants.GetCurrentSelectedCar());
            return;
        }
        Assert.True(Vector3.Distance(parked, sedan.position) > 1f);
        Do("wait 120");
        Assert.Equal(0, Application.loadedLevel);
        Assert.Equal(1, Constants.GetCurrentSelectedCar());
        // The next road's player takes car 1's prefab scale.
        Assert.Equal(Constants.carPrefabs[1].transform.localScale, GameObject.Find("Player").transform.localScale);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void BuyUnlocksANewCarOrSaysTryAgain(bool allUnlocked)
    {
        Setup(11);
        // Coins and unlocks are written after Setup clears the prefs and before LoadScene, so the
        // first scene already sees 100 coins and shows Unlock Car.
        Constants.GiveMoney(100);
        if (allUnlocked) foreach (string name in Constants.CAR_PREFAB_NAMES) Constants.SetCarUnlocked(name);
        Engine.LoadScene(0);
        Do("wait 5", "click \"Unlock Car\"", "wait 60");
        Assert.Equal(2, Application.loadedLevel);
        Assert.Equal("$100", Shown("Coins"));
        string car = Find<VoxelFont>("Name").text;
        Assert.Contains(car, Constants.CAR_PREFAB_NAMES);

        Do("click Buy", "wait 60");
        // Buying costs all 100 coins, 100 - 100 = 0, even when every car is already unlocked.
        Assert.Equal("$0", Shown("Coins"));
        Assert.Equal(0, Constants.GetPlayerCoins());
        Assert.True(Constants.IsCarUnlocked(car));
        // With every car unlocked the bought car is one already owned, so the screen says "Try
        // Again".
        Assert.Equal(allUnlocked ? "Try Again" : "New Car!", Find<VoxelFont>("Unlock Text").text);
    }

    [Fact]
    public void WatchedAdLeadsToCoinsScreenWhichCreditsTheReward()
    {
        StartRoad(12);
        DriveToCrash();
        Assert.Equal("$0", Shown("Coins"));
        Do("click \"Watch Ad\"", "wait 240");
        Assert.Equal(3, Application.loadedLevel);
        int reward = Constants.GetPlayerCoins();
        // The ad reward lies in the same 10 to 30 range that RuleTests checks for
        // GetRandomRewardAmount.
        Assert.InRange(reward, 10, 30);
        Assert.Equal("$" + reward, Shown("Coins"));
        // The coins still needed count up to 100; a reward of 20, for example, shows "$80 TO GO".
        Assert.Equal("$" + (100 - reward) + " TO GO", Shown("To Go"));
    }

    [Fact]
    public void CoinsBonusNotificationCreditsItsCoins()
    {
        StartRoad(13);
        // From zero coins, a bonus of 25 is both shown and stored as 25.
        Do("wait 5", "send \"Main Game\" OnCoinsBonus 25");
        Assert.Equal("$25", Shown("Coins"));
        Assert.Equal(25, Constants.GetPlayerCoins());
    }
}
