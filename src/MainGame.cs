/*
 * Runs one round of an endless driving game and its title screen. Start builds weighted spawn
 * tables, lays the first road tiles and seeds a safe lane route. FixedUpdate then spawns traffic,
 * hazards and coins ahead of the player and rejects spawns that would block that route. It also
 * recycles 16-unit road tiles between the rear and the front and bends distant tiles downward into
 * a curved horizon. Update tracks distance score and blends light and fog. GameOver records the
 * result and slides in a button panel whose buttons restart, change car, unlock a car or show a
 * rewarded ad.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using Random = UnityEngine.Random;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class MainGame : MonoBehaviour {
	
	// Title
	public static bool haveShownTitle;

	/// <summary>
	/// True while the title screen is up; PlayAgain uses it to choose between starting in place and
	/// reloading, and UpdateButtonVisibility hides the ad button while it is set.
	/// </summary>
	public bool showingTitle = false;

	// Road
	public GameObject[] carPrefabs;
	public GameObject player;
	public PlayerCar playerCar;
	public GameObject roadTilePrefab;
	public GameObject initialRoad;

	public GameObject routeMarkerPrefab;

	public GameObject highScorePrefab;
	/// <summary>
	/// Both of these are taken from the high score marker in Start.
	/// </summary>
	ParticleSystem highScoreParticles;
	AudioSource highScoreSound;

	public GameObject coinPrefab;

	public GameObject titleObject;

	public GameObject gameCamera;

	public GameObject buttonPanel;
	public Button playAgainButton;
	public Button unlockCarButton;
	public Button chooseCarButton;
	public Button watchAdButton;

	public Text scoreText;
	public Text highScoreText;
	public Text toGoText;

	public GameObject highScoreContainer;
	public GameObject toGoContainer;

	public GameObject rankingsButton;

	Animator highScoreAnimator;
	Animator toGoAnimator;

	public Text coinsText;

	/// <summary>
	/// Whole distance units driven (player z divided by 32.1868, floored); it only ever increases
	/// within a run.
	/// </summary>
	int score;
	int highScore;
	/// <summary>
	/// Set only by GameOver when this run beat the stored high score.
	/// </summary>
	bool didSetHighScore;
	/// <summary>
	/// Keeps the high score sound and particles to a single play per run.
	/// </summary>
	bool haveTriggeredHighScoreEffects;
	int coins;

	/// <summary>
	/// Placed at z = 32.1868 * (highScore + 1) and kept hidden until the player is within 96 units
	/// of it.
	/// </summary>
	GameObject highScoreMarker;

	float highScoreMarkerLength;

	/// <summary>
	/// Ordered from rear (First) to front (Last); AddTile and PutTileBack keep neighbouring tiles
	/// 16 units apart.
	/// </summary>
	LinkedList<GameObject> tiles;

	/// <summary>
	/// Lane segments the player can drive without being boxed in. FindNearestRouteToPoint
	/// binary-searches this list, so segments must stay ordered by start, which holds because new
	/// ones are only appended at the front end.
	/// </summary>
	List<RouteSegment> safeRoute;

	public bool gameOver;
	bool isDark;
	bool isFog;

	public Light light;
	public Camera mainCamera;

	/// <summary>
	/// The player's own renderer length, used as the player length in every route check.
	/// </summary>
	float carLength;

	/// <summary>
	/// Reusable probe for BinarySearch; only its start field is changed per query.
	/// </summary>
	RouteSegment searchSegment;

	/// <summary>
	/// Static so that the static GetRandom methods can read them; each Start rebuilds them, and
	/// they are empty until Start has run.
	/// </summary>
	static List<CarProbability> carProbs;
	static List<CarProbability> hazardProbs;

	public AudioClip[] hornHonks;

	RoadMachine roadMachine;

	Animator buttonPanelAnimator;

	public AudioClip titleMusicClip;
	AudioLooper titleMusicLoop;
	AudioSource titleAudioSource;

	/// <summary>
	/// Vector2.negativeInfinity marks a position that has not yet been captured from the panel.
	/// </summary>
	private Vector2 buttonPanelStartPos = Vector2.negativeInfinity;
	private Vector2 buttonPanelOffScreenPos = Vector2.negativeInfinity;

	
	/// <summary>
	/// Upper bound on how many dropped tile names are remembered for PutTileBack.
	/// </summary>
	static readonly int TILE_STACK_SIZE = 20;

	/// <summary>
	/// Names of tiles dropped behind the player, newest last, so that PutTileBack can rebuild them
	/// in reverse order.
	/// </summary>
	List<string> stack = new List<string>();
	
	/// <summary>
	/// One weighted entry in the car or hazard table. Example: weights 1 and 3 give normalized
	/// values 0.25 and 0.75 and cumulative values 0.25 and 1.0.
	/// </summary>
	class CarProbability {
		public float freq;
		public float normalizedFreq;
		public float cumulativeFreq;

		public GameObject carPrefab;

		public CarProbability(GameObject carPrefab, float freq) {
			this.carPrefab = carPrefab;
			this.freq = freq;
		}
	}

	#region COINS
	/// <summary>
	/// The bonus arrives as text and int.Parse throws on anything non-numeric. The amount is added
	/// both to this run's count and to the saved total.
	/// </summary>
	void OnCoinsBonus(string coins) {
		int coinsBonus = int.Parse(coins);
		this.coins += coinsBonus;
		Constants.GiveMoney(coinsBonus);
		UpdateCoins();
	}

	/** schedules a notification to be pushed with the given delay, 
     * title and message 
     */
	public void sendCoinsBonusNotification(long delay, int coinsBonus) {
		// The bonus amount is passed both inside the message text and as the last argument.
		MobileNative.ScheduleNotification(delay, "RoadTrip",  coinsBonus + " free coins!", coinsBonus);
	}
	#endregion

	// Use this for initialization
	void Awake() {
		int deviceScreenWidthMax = 720;

		print("Device screen width: " + Screen.width);
		if (Screen.width > deviceScreenWidthMax) {
			float ratio = deviceScreenWidthMax / (float) Screen.width;
			int newWidth = (int) (Mathf.Ceil (Screen.width * ratio));

			print ("Device screen width it " + Screen.width + ", scaling down to width of " + newWidth);

			Screen.SetResolution(
				newWidth,
				(int) (Mathf.Ceil (Screen.height * ratio)),
				true);
		}

		print("GPU Ram: " + SystemInfo.graphicsMemorySize);
		print("GPU max texture size: " + SystemInfo.maxTextureSize);
		print("CPU type: " + SystemInfo.processorType);
		print("CPU Frequency: " + SystemInfo.processorFrequency);
		print("CPU memory: " + SystemInfo.systemMemorySize);

		// If the device lacks sufficient power, disable shadows.
		if (SystemInfo.graphicsMemorySize < 1024 || 
			SystemInfo.processorFrequency < 1000 || 
			SystemInfo.maxTextureSize < 8192 ) {
			print ("Disabling shadows.");
			light.shadows = LightShadows.None;
		}
		
	}


	void Start () {
		
		// Time.timeScale is global and persists across scene loads, and the title screen and
		// ShowRewardedAd both set it to 0, so each round starts by restoring it.
		Time.timeScale = 1.0f;
		// A value of -1 leaves the frame rate at the platform default.
		Application.targetFrameRate=-1;

		// The panel's resting position is recorded, and the panel is then pushed below it by its
		// own height so that the slide-in coroutines can move between the two positions.
		if (buttonPanel != null) {
			buttonPanelAnimator = buttonPanel.GetComponent<Animator> ();
			buttonPanelAnimator.enabled = false;

			// Retrieve starting position
			if (buttonPanelStartPos.Equals (Vector2.negativeInfinity)) {
				
				RectTransform panelRect = buttonPanel.GetComponent<RectTransform>();
				
				buttonPanelStartPos = panelRect.anchoredPosition;
				buttonPanelOffScreenPos = new Vector2(
					buttonPanelStartPos.x,
					-panelRect.rect.size.y );
				
				panelRect.anchoredPosition = buttonPanelOffScreenPos;
				
				Debug.Log ("Button panel start pos: " + buttonPanelStartPos);
				Debug.Log ("Button panel offscreen pos: " + buttonPanelOffScreenPos);
				
			}
		}

		// These animators stay disabled until ShowHighScore or ShowToGoAmount enables them, so
		// they do not play on load.
		if (highScoreContainer != null) {
			highScoreAnimator = highScoreContainer.GetComponent<Animator>();
			highScoreAnimator.enabled = false;
		}

		if (toGoContainer != null) {
			toGoAnimator = toGoContainer.GetComponent<Animator> ();
			toGoAnimator.enabled = false;
		}

		// The higher this is, the more common the prefab is.
		float totalCarFreq = 0f;

		// Weights come from the frequency field of each prefab's NonPlayerCar or RoadHazard
		// component; a larger weight makes that prefab more likely.
		carProbs = new List<CarProbability>();
		foreach (GameObject carPrefab in Constants.carPrefabs) {
			NonPlayerCar npc = carPrefab.GetComponent<NonPlayerCar>();
			totalCarFreq += npc.frequency;
			carProbs.Add(new CarProbability(carPrefab, npc.frequency));
		}

		// The higher this is, the more common the prefab is.
		float totalHazardFreq = 0f;
		hazardProbs = new List<CarProbability>();
		foreach (GameObject hazardPrefab in Constants.hazardPrefabs) {
			RoadHazard hazard = hazardPrefab.GetComponent<RoadHazard>();
			totalHazardFreq += hazard.frequency;
			hazardProbs.Add(new CarProbability(hazardPrefab, hazard.frequency));
		}

		// Turns the weights into running sums that end at 1, which GetRandomCarPrefab and
		// GetRandomHazardPrefab walk through.
		float cumulativeTotal = 0f;
		foreach (CarProbability cp in carProbs) {
			cp.normalizedFreq = cp.freq / totalCarFreq;
			cumulativeTotal += cp.normalizedFreq;
			cp.cumulativeFreq = cumulativeTotal;
		}

		float cumulativeHazardTotal = 0f;
		foreach (CarProbability cp in hazardProbs) {
			cp.normalizedFreq = cp.freq / totalHazardFreq;
			cumulativeHazardTotal += cp.normalizedFreq;
			cp.cumulativeFreq = cumulativeHazardTotal;
		}

		roadMachine = new RoadMachine();


		gameCamera.transform.position = new Vector3(5.25f, gameCamera.transform.position.y, gameCamera.transform.position.z);
		playerCar = player.GetComponent<PlayerCar>();
		// The player starts in lane 3 at z = -5.
		player.transform.position = new Vector3(Constants.GetXPositionForLane(3), 0.025f, -5f);


		tiles = new LinkedList<GameObject>();

		
		Destroy(initialRoad);
		
		// With the list empty, the first tile goes at z = -16 and each later one 16 further on, so
		// these 13 tiles span z = -16 to 176.
		for (int i = 1; i < 14; i++) {
			AddTile();
		}


		scoreText.text = "0";

		// A value of -1 means a lane has never had a spawn; all six lanes start that way.
		for (int i = 0; i < 6; i++) {
			lastCarAddTimes[i] = -1f;
		}

		this.coins = Constants.GetPlayerCoins();

		// GetInt returns 0 when the key is missing, so on a first run the high score container
		// stays hidden and the marker sits at z = 32.1868.
		highScore = PlayerPrefs.GetInt("HighScoreMiles");
		
		highScoreMarker = Instantiate(highScorePrefab, 
		                              new Vector3(4.5f, 0, 
		            32.1868f * (highScore+1)),
		            Quaternion.Euler(0f, 180f, 0f));
		highScoreMarkerLength = highScoreMarker.GetComponent<Renderer>().bounds.size.z;
		
		highScoreMarker.SetActive(false);
		highScoreParticles = highScoreMarker.GetComponentInChildren<ParticleSystem>();
		// The particles are paused until UpdateScore sees the player pass the old high score.
		highScoreParticles.Pause();

		highScoreSound = highScoreMarker.GetComponent<AudioSource>();

		if (highScore > 0) {
			highScoreContainer.SetActive(true);
		}

		UpdateCoins();
		UpdateHighScore();
		
		// UpdateToGoAmount returns false once the player has 100 or more coins, so the "to go" box
		// is hidden.
		if (!UpdateToGoAmount()) {
			toGoContainer.SetActive(false);
		}

		safeRoute = new List<RouteSegment>();
		carLength = player.GetComponent<Renderer>().bounds.size.z;
		// Seeds the route with a lane 3 segment at z 0 that is 2.5 car lengths long;
		// ExtendSafeRoute then continues it to 300 units ahead of the player.
		safeRoute.Add(new RouteSegment(0f, 3, carLength * 2.5f));
		ExtendSafeRoute();
		
		searchSegment = new RouteSegment(0f, 0, 0f);


		// First load: the title is shown with time frozen. The button panel still slides in
		// because SlideButtonPanelTo uses unscaled time, and the title music loops through
		// AudioLooper.
		if (!haveShownTitle) {
			showingTitle = true;
			haveShownTitle = true;

			UpdateButtonVisibility();
			SlideInButtonPanel();

			// Android has its own built-in GooglePlay UI
			if (Application.platform != RuntimePlatform.Android) {
				rankingsButton.SetActive(true);
			}
		
			Time.timeScale = 0f;
			
			titleAudioSource = gameObject.AddComponent<AudioSource>();
			print("Title music length: " + titleMusicClip.length);
			// Second argument is the length in seconds of the intro.  We'll cut it a little
			// for safety.
			titleMusicLoop = new AudioLooper(titleMusicClip, 0.01f, 
				titleMusicClip.length - 0.04f, 
				TitleMusicStopCallback);
			titleMusicLoop.Prepare(titleAudioSource);
			titleAudioSource.Play();
		}
		else {
			Destroy(titleObject);
			gameCamera.GetComponent<CameraController>().SkipToGameMode();

			ShowHighScore(false);
			ShowToGoAmount(false);
			
			player.GetComponent<PlayerCar>().OnGameStart();

			rankingsButton.SetActive(false);
			
		}

		print("About to authenticate social.");
		// Social sign-in is skipped in the editor.
		if (!Application.isEditor) {
			Social.localUser.Authenticate(ProcessAuthentication);
		}

		// This runs after both branches above, so on Android the rankings button ends up hidden in
		// every case.
		if (Application.platform == RuntimePlatform.Android) {
			print ("On android, removing leaderboardbutton.");
			rankingsButton.SetActive(false);
		}

		// Records the physics step so that UnPausePhysics can restore it after PausePhysics has
		// stretched it.
		if (origFixedDeltaTime < 0) {
			origFixedDeltaTime = Time.fixedDeltaTime;
		}

	}

	void ProcessAuthentication (bool success) {
		if (success) {
			Debug.Log ("Authenticated, checking achievements");
			Social.LoadAchievements (ProcessLoadedAchievements);
		}
		else {
			Debug.Log ("Failed to authenticate");
		}
	}

	/// <summary>
	/// The achievement progress report is sent whenever loading finishes, even when the loaded list
	/// is empty.
	/// </summary>
	void ProcessLoadedAchievements (IAchievement[] achievements) {
		if (achievements.Length == 0) {
			Debug.Log ("Error: no achievements found");
		}
		else {
			Debug.Log ("Got " + achievements.Length + " achievements");
		}

		Social.ReportProgress ("Achievement01", 100.0f, (result) => {
			if (result) {
				Debug.Log ("Successfully reported achievement progress");
			}
			else {
				Debug.Log ("Failed to report achievement");
			}
		});
	}

	/// <summary>
	/// Returns the first entry whose cumulative value exceeds Random.value. The check against
	/// lastOne always passes when it is reached, because an earlier entry would already have
	/// returned. Example: cumulative values 0.25 and 1.0 with rand 0.4 pick the second prefab. If
	/// no entry matches, such as rand equal to 1, the last prefab is returned. With an empty table,
	/// lastOne stays null when the last line runs.
	/// </summary>
	public static GameObject GetRandomCarPrefab() {
		float rand = Random.value;
		CarProbability lastOne = null;
		foreach (CarProbability cp in carProbs) {
			if (lastOne == null && rand < cp.cumulativeFreq)
				return cp.carPrefab;
			
			if (lastOne != null && rand < cp.cumulativeFreq && rand >= lastOne.cumulativeFreq)
				return cp.carPrefab;

			lastOne = cp;
		}

		return lastOne.carPrefab;
	}

	/// <summary>
	/// Same cumulative walk as GetRandomCarPrefab, applied to the hazard table.
	/// </summary>
	public static GameObject GetRandomHazardPrefab() {
		float rand = Random.value;
		CarProbability lastOne = null;
		foreach (CarProbability cp in hazardProbs) {
			if (lastOne == null && rand < cp.cumulativeFreq)
				return cp.carPrefab;
			
			if (lastOne != null && rand < cp.cumulativeFreq && rand >= lastOne.cumulativeFreq)
				return cp.carPrefab;
			
			lastOne = cp;
		}
		
		return lastOne.carPrefab;
	}

	/// <summary>
	/// Time of the last successful spawn in any lane; it limits spawn attempts to one every 0.05
	/// seconds.
	/// </summary>
	float lastCarAddTime = -1f;
	/// <summary>
	/// Time of the last spawn in each of the six lanes, used for per-lane spacing.
	/// </summary>
	float[] lastCarAddTimes = new float[6];
	/// <summary>
	/// Set by GameOver; traffic keeps spawning for 6 seconds after it.
	/// </summary>
	float gameOverTime = -1f;
	int lastHazardLane = -1;

	void FixedUpdate () {
		float now = Time.time;


		// After a 0.05 second gap, each physics step has a 7.5% chance to spawn a vehicle.
		// Otherwise, while the run is still going, it has a 0.8% chance to place a coin.
		if (!gameOver ||
		    now - gameOverTime < 6f) {

			if (now - lastCarAddTime > 0.05f) {

			    if (Random.value < 0.075f) {
				
				    int lane = Random.Range(0, 6);
				    int tries = 0;
				    // While driving, the lane is rerolled if it had a spawn in the last 0.5
				    // seconds. After a crash, it is rerolled while the lane is within its
				    // TIME_LANE_SPACING_AFTER_CRASH spacing. After 20 failed rerolls, nothing
				    // spawns this step.
				    while ((gameOver || ((now - lastCarAddTimes[lane] < 0.5f))) && 
				           tries < 20 &&
				           (!gameOver || (now - lastCarAddTimes[lane] < Constants.TIME_LANE_SPACING_AFTER_CRASH[lane]))) {
					    lane = Random.Range(0, 6);
					    tries++;
				    }

				
				    if (tries < 20) {
					
					    bool addedHazard = false;

					    // Hazards appear only in the outer lanes and only while driving: 5% in
					    // lane 0, and 20% in lane 5 if that lane has had no spawn for 2 seconds.
					    if (lane == 0 || lane == 5) {
						    if (!gameOver) {
							    if ((lane == 0 && Random.value < 0.05f) ||
							    
							        (lane == 5 && Random.value < 0.2f &&
							         now - lastCarAddTimes[lane] > 2f)) {
							
								    GameObject carPrefab = GetRandomHazardPrefab();							
								    GameObject car = Instantiate(carPrefab,
								                                 new Vector3(),
								                                 Quaternion.identity);
								
								    RoadHazard rh = car.GetComponent<RoadHazard>();

								    float length = rh.length;


								    // Snaps the spawn point 100 units ahead to the centre of a
								    // 16-unit bucket. Example: player z 37 gives 137, bucket 8,
								    // and z = 136.
								    float z = player.transform.position.z + 100f;
								    int bucket = (int) (z / 16f);
								    z = (bucket + 0.5f) * 16f;

							    	// Make sure the hazard does not occupy a position on our safe route.
							    	if (!HazardOnSafeRoute(lane, z, carLength, length)) {

							    		lastCarAddTimes[lane] = now;

									    // Lanes 0 to 2 face the player, and that lane's timer is
									    // pushed 2 seconds into the future to space out the next
									    // spawn. Hazards in lanes 3 to 5 are flagged as being on
									    // the opposing side instead.
									    if (lane < 3) {
										    car.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
										    lastCarAddTimes[lane] += 2f;
									    }
									    else {
										    rh.opposingSide = true;
									    }

									    rh.SetupForLane(lane, player.transform.position, z);

									    lastCarAddTime = now;

									    addedHazard = true;

							    	}
							    	else {
							    		Debug.Log ("Hazard was on safe route.");
							    		Destroy(car);
							    	}
							    }
						    	}
					    }
					
					    // Also reached for middle lanes, after a failed hazard roll, or when the
					    // hazard was rejected.
					    if (!addedHazard) {
						
						    GameObject carPrefab = GetRandomCarPrefab();
						
						    GameObject car = Instantiate(carPrefab,
						                                 new Vector3(),
						                                 Quaternion.identity);
						    float length = car.GetComponent<Renderer>().bounds.size.z;

						    // After a crash the safe route no longer matters, so any lane is
						    // accepted.
						    if (gameOver || !CarOnSafeRoute (lane, player.transform.position.z + 100f, carLength, length)) {

							    lastCarAddTimes[lane] = now;

							    if (lane < 3)
								    car.transform.rotation = Quaternion.Euler(0f, 180f, 0f);

							    car.tag = "Car";
							    NonPlayerCar npc = car.GetComponent<NonPlayerCar>();
							    npc.SetupForLane(lane, player.transform.position, gameOver);

							    lastCarAddTime = now;
						    }
						    else {
						    	Destroy (car);
						    }
					    }
				    }
			    }
			    else if (!gameOver && Random.value < 0.008f) {
				    // Put a coin in one of the lanes.
				    int lane = Constants.GetCoinLane();
				
				    Vector3 position = new Vector3(
					    Constants.GetXPositionForLane(lane),
					    0.025f,
					    player.transform.position.z + 100f);
				    GameObject coin = Instantiate(coinPrefab, position, Quaternion.identity);
				    CoinController cc = coin.GetComponent<CoinController>();
				    cc.player = player;
				    cc.mainGame = this;
			    }
			}
		}

		LinkedListNode<GameObject> first = tiles.First;

		// Tiles further than 32 units behind the player (48 after a crash) are moved to the front.
		// Each move stores the tile's name and extends the safe route. Example: player at 50 and
		// rear tile at 16 gives a gap of 34, so one tile moves and the new rear tile at 32 is 18
		// behind.
		float cutoff = gameOver ? 48f : 32f;

		// This block of code moves the road tiles around in front and behind the player.
		while (first != null && player.transform.position.z - first.Value.transform.position.z > cutoff) {
			AddTile();
			tiles.RemoveFirst();

			TileHolder tile = first.Value.GetComponent<TileHolder>();
			stack.Add(tile.tileName);

			// Drops the oldest name so that at most TILE_STACK_SIZE names are kept.
			if (stack.Count > TILE_STACK_SIZE)
				stack.RemoveAt(0);

			Destroy(first.Value);

			first = tiles.First;

			// We'll extend the road ahead, too, so we have a defined safe route.
			ExtendSafeRoute();
			
		}

		// If the rear tile is less than 16 units behind the player (32 after a crash), a tile is
		// rebuilt behind it and the front tile is removed, which keeps the tile count constant.
		cutoff = gameOver ? 32f : 16f;

		while (player.transform.position.z - first.Value.transform.position.z < cutoff) {
			PutTileBack();
			
			LinkedListNode<GameObject> last = tiles.Last;
			tiles.RemoveLast();
			
			Destroy(last.Value);
			first = tiles.First;
		}

		// Now, we lower each road tile so that they get to their proper heights along
		// our pseudo-spline.
		GameObject previousTile = null;
		// Runs from rear to front because each tile's height is derived from the final position of
		// the tile behind it.
		foreach (GameObject tile in tiles) {
			
			SetRoadTileHeight(tile, previousTile);
			
			previousTile = tile;
		}

		float highScoreMarkerZ = highScoreMarker.transform.position.z;
		// The marker shows up once it is within 96 units. It then takes the road's pitch and
		// height at its z from GetRoadTransform, with the pitch negated.
		if (highScoreMarkerZ - player.transform.position.z < 96f && highScore > 0) {
			
			if (!highScoreMarker.activeSelf) {
				highScoreMarker.SetActive(true);
			}
			
			Vector2 panelRot = GetRoadTransform(highScoreMarkerZ,
			                                    highScoreMarkerLength);
			
			highScoreMarker.transform.rotation = Quaternion.Euler(-panelRot.x,
			                                                      highScoreMarker.transform.eulerAngles.y,
			                                                      highScoreMarker.transform.eulerAngles.z);
			
			highScoreMarker.transform.position = new Vector3(highScoreMarker.transform.position.x, 
			                                                 panelRot.y, highScoreMarker.transform.position.z);
		}
	}

	/// <summary>
	/// Pitches and lowers one tile so the road curves downward away from the player. The rearmost
	/// tile is always flat at height 0. Every other tile's pitch is eased from 0 to 16 degrees as
	/// its distance ahead goes from 32 to 96 units.
	/// </summary>
	private void SetRoadTileHeight(GameObject roadTile, GameObject previousTile) {
		
		GameObject surface = roadTile.transform.GetChild(0).GetChild(0).gameObject;
		Collider c = surface.GetComponent<Collider>();

		float distFromPlayer = roadTile.transform.position.z -
				player.transform.position.z;
		
		float height;
		
		if (previousTile == null) {
			
			roadTile.transform.rotation = Quaternion.identity;
			height = 0f;
			c.enabled = false;
		}
		else {
			
			float currentAngle = roadTile.transform.rotation.x;
			
			float newAngle = MathUtils.ClampedMap(distFromPlayer, 
			                                      32f, 96f, 
			                                      0f, 16f,
			                                      MathUtils.QuarticInterpolator);


			if (currentAngle != newAngle) {
				roadTile.transform.rotation = Quaternion.Euler(newAngle, 0f, 0f);
			}
			
			// Flat tiles are at height 0 with the surface collider off. After a crash, the rest of
			// their colliders are turned on and their rigidbodies made non-kinematic. The child
			// named "Road" stays off only when the tile's span lies within the player floor's
			// span.
			if (newAngle == 0f) {
				
				height = 0f;
				c.enabled = false;

				if (gameOver) {
					GameObject playerFloor = playerCar.floor;
					
					float playerZ = playerFloor.transform.position.z;
					float playerLength = playerFloor.GetComponent<Renderer>().bounds.size.z;
					
					float minPlayerZ = playerZ - playerLength / 2f;
					float maxPlayerZ = playerZ + playerLength / 2f;
					
					float tileZ = roadTile.transform.position.z;
					float min = tileZ - roadTilePrefab.transform.localScale.z / 2f;
					float max = tileZ + roadTilePrefab.transform.localScale.z / 2f;
					
					bool enableRoad = min < minPlayerZ || max > maxPlayerZ;
					
					Collider[] allColliders = roadTile.GetComponentsInChildren<Collider>();
					
					foreach (Collider tileCollider in allColliders) {
						if ("Road".Equals(tileCollider.gameObject.name)) {
							tileCollider.enabled = enableRoad;
						}
						else {
							tileCollider.enabled = true;
						}
					}
					
					Rigidbody[] bodies = roadTile.GetComponentsInChildren<Rigidbody>();
					foreach (Rigidbody rb in bodies) {
						rb.isKinematic = false;
					}
				}
			}
			else {
				
				// Chains the tiles together: the front edge of the previous tile sits sin(angle)
				// times half a tile length below its centre (plus 0.01). This tile's centre goes
				// the same distance, using its own angle, below that edge, so the two edges meet.
				float previousTileRightY = previousTile.transform.position.y 
					- Mathf.Sin(Mathf.Deg2Rad * previousTile.transform.eulerAngles.x) * roadTilePrefab.transform.localScale.z / 2f
					+ 0.01f;
				
				float myY = Mathf.Sin(Mathf.Deg2Rad * newAngle) * roadTilePrefab.transform.localScale.z / 2f;
				height = previousTileRightY - myY;
				
				if (gameOver) {
					Collider[] allColliders = roadTile.GetComponentsInChildren<Collider>();
					
					foreach (Collider tileCollider in allColliders) {
						tileCollider.enabled = true;
					}
				}
			}
			
		}

		float y = roadTile.transform.position.y;
		// Every tile ends up 0.01 below its computed height; the position is written only when it
		// changes.
		float newY = height - 0.01f;
		if (y != newY)
			roadTile.transform.position = new Vector3(roadTile.transform.position.x, newY, roadTile.transform.position.z);

		CheckProps(roadTile);
	}

	/// <summary>
	/// Returns the name of the third tile from the rear, or of the last tile if there are fewer
	/// than three. GameOver and CheckLight use it for their tunnel checks.
	/// </summary>
	string GetCurrentTile() {
		LinkedListNode<GameObject> node = tiles.First;
		for (int i = 0; i < 2; i++) {
			LinkedListNode<GameObject> next = node.Next;
			if (next != null) {
				node = next;
			}
			else
				break;

		}
		
		string tileName = node.Value.GetComponent<TileHolder>().tileName;

		return tileName;
	}

	/// <summary>
	/// AddTile hides the scenery child. It is shown once, and never hidden again, when the top of
	/// the tile's bounds lies at or above y = -1 after the tile's pitch is applied.
	/// </summary>
	void CheckProps(GameObject roadTile) {
		TileHolder tile = roadTile.GetComponent<TileHolder>();
		
		if (!tile.activated) {
			
			// Checks to see if any part of the bounding box is above the view after
			// the angles are applied with respect to the road tiles height.
			float y = roadTile.transform.position.y;
			float angle = roadTile.transform.eulerAngles.x * Mathf.Deg2Rad;
			float max = tile.bounds.max.y;
			
			float looking = 8f;
			
			float theta = Mathf.Atan2(max, looking);
			
			float roadAngle = Mathf.PI/2f - angle - theta;
			
			float hypotenuse = Mathf.Sqrt( max * max + looking * looking );
			
			// Works out to max·cos(angle) + 8·sin(angle). Example: a flat tile gives finalMax =
			// max.
			float finalMax = hypotenuse * Mathf.Cos(roadAngle);
			
			if (y + finalMax >= -1f || tile.alwaysShow) {
				tile.activated = true;
				roadTile.transform.GetChild(0).gameObject.SetActive(true);
			}
		}	
		
	}

	/// <summary>
	/// Returns (pitch in degrees, y) for an object of the given length centred at centerZ on the
	/// road. It finds the first tile, treated as 16 units long, whose front end passes the object's
	/// rear. If the object crosses into the next tile, pitch and height are blended by the share
	/// that lies in the first tile. It returns (-1, 0) if the object lies beyond every tile.
	/// </summary>
	public Vector2 GetRoadTransform(float centerZ, float carLength) {
		
		float minZ = centerZ - carLength / 2f;
		float maxZ = centerZ + carLength / 2f;
		
		LinkedListNode<GameObject> tileNode = tiles.First;
		while (tileNode != null) {
			
			
			GameObject tile = tileNode.Value;
			
			float min = tile.transform.position.z - 8f;
			float max = tile.transform.position.z + 8f;
			
			if (minZ < max) {
				if (maxZ > max && tileNode.Next != null) {
					
					GameObject tileNext = tileNode.Next.Value;
					
					// Example: length 4 with the rear at 6 and the tile ending at 8 gives a ratio
					// of 0.5, so the result lies midway between the two tiles' values.
					float ratio = (max - minZ) / carLength;
					
					
					float startX, endX, startY, endY;
					
					float start = max - carLength;
					float s = tile.transform.position.z - start;
					startX = tile.transform.eulerAngles.x;
					startY = s * Mathf.Sin(Mathf.Deg2Rad * startX) 
						+ tile.transform.position.y
						+ 0.01f;
					
					
					float end = max;
					float e = tileNext.transform.position.z - end;
					endX = tileNext.transform.eulerAngles.x;
					endY = e * Mathf.Sin(Mathf.Deg2Rad * endX)
						+ tileNext.transform.position.y
						+ 0.01f;
					
					float rotX = MathUtils.Map(ratio, 
					                           0f, 1f, 
					                           endX, startX);
					
					float rotY = MathUtils.Map(ratio, 
					                           0f, 1f, 
					                           endY, startY);
					
					
					return new Vector2(rotX, rotY);
				}
				else {
					float start = tile.transform.position.z - minZ;
					float x = tile.transform.eulerAngles.x;
					float y = start * Mathf.Sin(Mathf.Deg2Rad * x)
						+ tile.transform.position.y
						+ 0.01f;
					return new Vector2(x, y);
				}
			}

			tileNode = tileNode.Next;
			
		}
		
		return new Vector2(-1f, 0f);
		
	}

	void Update () {
		if (!gameOver)
			UpdateScore();


		CheckLight ();
	}

	/// <summary>
	/// Estimates where the hazard will be while the player drives past it, using only the player's
	/// speed for the timing. The hazard's span from pos minus its length up to pos is moved along
	/// at the lane's default speed. The method then asks whether that range overlaps the safe route
	/// in this lane.
	/// </summary>
	bool HazardOnSafeRoute(int lane, float pos, float playerLength, float hazardLength) {
		
		// Compute the position we estimate the hazard will be when the player is
		// at the given position.
		
		float rearZ, frontZ;
		
		float playerFront = player.transform.position.z + playerLength / 2f;
		float hazardRear = pos - hazardLength;
		
		// See how long it will take the collider to make up the distance.
		float t0 = (hazardRear - playerFront) / playerCar.velocity;
		
		// Find future position of rear of collider.
		rearZ = hazardRear + Constants.DEFAULT_LANE_VELOCITIES[lane] * t0;
		
		float playerRear = player.transform.position.z - playerLength / 2f;
		float t1 = (pos - playerRear) / playerCar.velocity;
		
		// Find future position of car position
		frontZ = pos + Constants.DEFAULT_LANE_VELOCITIES[lane] * t1;

		return RangeOnSafeRoute(lane, rearZ, frontZ);
	}

	/// <summary>
	/// Like HazardOnSafeRoute, but the car is centred on pos and the timing uses the closing speed.
	/// Example: player speed 20, lane speed 10 and a 50-unit gap give t0 = 5 s and push rearZ 50
	/// further ahead.
	/// </summary>
	bool CarOnSafeRoute(int lane, float pos, float playerLength, float carLength) {
		
		// Compute the position we estimate the hazard will be when the player is
		// at the given position.
		float rearZ, frontZ;
		
		float playerFront = player.transform.position.z + playerLength / 2f;
		float carRear = pos - carLength / 2f;

		// See how long it will take the collider to make up the distance.
		float t0 = (carRear - playerFront) / 
			(playerCar.velocity - Constants.DEFAULT_LANE_VELOCITIES[lane]);

		// Find future position of rear of collider.
		rearZ = carRear + Constants.DEFAULT_LANE_VELOCITIES[lane] * t0;

		float playerRear = player.transform.position.z - playerLength / 2f;
		float carFront = pos + carLength / 2f;
		
		float t1 = (carFront - playerRear) / 
			(playerCar.velocity - Constants.DEFAULT_LANE_VELOCITIES[lane]);
		
		// Find future position of front of collider.
		frontZ = carFront + Constants.DEFAULT_LANE_VELOCITIES[lane] * t1;
		
		return RangeOnSafeRoute(lane, rearZ, frontZ);
	}

	/// <summary>
	/// A segment counts as a hit if either its lane or its target lane matches, so a lane change
	/// blocks both lanes. An index of -1 (a point before the first segment) is skipped by the
	/// bounds check.
	/// </summary>
	bool RangeOnSafeRoute(int lane, float z1, float z2) {
		
		if (z1 > z2) {
			float temp = z1;
			z1 = z2;
			z2 = temp;
		}
		
		int start = FindNearestRouteToPoint(z1);
		int end = FindNearestRouteToPoint(z2);
		
		for (int i = start; i <= end; i++) {
			if (i < safeRoute.Count && i >= 0) {
				if (safeRoute[i].lane == lane || safeRoute[i].targetLane == lane) {
					return true;
				}
			}
		}
		
		return false;
	}

	/// <summary>
	/// BinarySearch returns the bitwise complement of the insertion index on a miss, so ~i - 1 is
	/// the last segment starting before z. Example: starts 0, 10 and 20 with z = 15 give ~2, so the
	/// result is 1.
	/// </summary>
	int FindNearestRouteToPoint(float z) {
		searchSegment.start = z;
		int i = safeRoute.BinarySearch(searchSegment);
		
		if (i < 0) { // No exact match, return the first one less than this
			i = ~i - 1; // Bitwise complement operator...
		}
		
		return i;
	}

	/// <summary>
	/// Generates segments from the last one up to 300 units ahead of the player and gives each
	/// segment a marker stretched over its length. It then drops leading segments that start more
	/// than 100 units behind, stopping at the first one it keeps.
	/// </summary>
	void ExtendSafeRoute() {
		
		float toZ = player.transform.position.z + 300f;
		
		List<RouteSegment> newRoute = RouteMaker.MakeRoute(safeRoute[safeRoute.Count-1],
		                                                   toZ,
		                                                   carLength);
		
		// Add the marker object
		
		for (int i = 0; i < newRoute.Count; i++) {
			RouteSegment rs = newRoute[i];
			
			float sz = rs.start + rs.distance / 2f;
			
			Vector3 scale = new Vector3(routeMarkerPrefab.transform.localScale.x,
			                            routeMarkerPrefab.transform.localScale.y,
			                            rs.distance);
			
			Vector3 pos = new Vector3(Constants.GetXPositionForLane(rs.lane),
			                          routeMarkerPrefab.transform.position.y,
			                          sz);
			GameObject go = Instantiate(routeMarkerPrefab, pos, Quaternion.identity);
			go.transform.localScale = scale;
			
			rs.marker = go;
		}
		
		int removeCount = 0;
		for (int i = 0; i < safeRoute.Count; i++) {
			RouteSegment rs = safeRoute[i];
			
			if (rs.start < player.transform.position.z - 100f) {
				if (rs.marker != null)
					Destroy(rs.marker);
				
				removeCount++;
			}
			else {
				break;
			}
		}
		
		
		if (removeCount > 0)
			safeRoute.RemoveRange(0, removeCount);
		
		safeRoute.AddRange(newRoute);
	}
	
	/// <summary>
	/// The shake strength is the size of the relative collision velocity. The camera's end-game
	/// move is skipped inside a tunnel. The score is added to the distance total, reported outside
	/// the editor, and saved to PlayerPrefs only when it beats the high score.
	/// </summary>
	public void GameOver(Vector3 relativeCollisionVelocity) {

		gameCamera.GetComponent<CameraController>().Shake(relativeCollisionVelocity.magnitude);

		string tileName = GetCurrentTile();
		
		if (!tileName.Contains("Tunnel")) {
			gameCamera.GetComponent<CameraController>().EndGame();
		}

		gameOver = true;
		gameOverTime = Time.time;
		
		Constants.AddMilesDriven(score);

		if (!Application.isEditor) {
			Social.ReportScore(score, Constants.GetCurrentSelectedCarLeaderboardId(), 
		                       LeaderboardCallback);
		}

		UpdateButtonVisibility();
		SlideInButtonPanel();

		if (score > highScore) {
			didSetHighScore = true;
			highScore = score;
			if (highScore > 0) {
				highScoreContainer.SetActive(true);
			}
			PlayerPrefs.SetInt("HighScoreMiles", highScore);
			UpdateHighScore();
		}

		Stats.GameEnd(score);

		ShowHighScore(true);
		ShowToGoAmount(true);
	}

	/// <summary>
	/// With 100 or more coins the unlock button is shown and the ad button hidden. Otherwise the ad
	/// button is shown only if an ad is ready, Constants allows an ad, and the title screen is not
	/// up.
	/// </summary>
	void UpdateButtonVisibility() {
		
		if (coins >= 100) {
			unlockCarButton.enabled = true;
			unlockCarButton.GetComponent<CanvasGroup>().alpha = 1.0f;
			
			watchAdButton.gameObject.SetActive(false);
			watchAdButton.enabled = false;
			watchAdButton.GetComponent<CanvasGroup>().alpha = 0f;
		}
		else {
			unlockCarButton.enabled = false;
			unlockCarButton.GetComponent<CanvasGroup>().alpha = 0f;
			
			// See of ad is ready
			if (Advertisement.IsReady("rewardedVideo") && 
			    Constants.ShouldShowAd() &&
			    !showingTitle) {
				
				watchAdButton.gameObject.SetActive(true);
				watchAdButton.enabled = true;
				watchAdButton.GetComponent<CanvasGroup>().alpha = 1.0f;
			}
			else {
				watchAdButton.enabled = false;
				watchAdButton.GetComponent<CanvasGroup>().alpha = 0f;
			}
		}
	}

	
	public void SlideInButtonPanel() {
		print ("Sliding in button panel");
		StartCoroutine(SlideButtonPanelTo(buttonPanelStartPos));
	}

	public void SlideOutButtonPanel() {
		print ("Sliding out button panel");
		StartCoroutine(SlideButtonPanelTo(buttonPanelOffScreenPos));
	}

	/// <summary>
	/// Moves the panel's y from where it is now to the target over one second of unscaled time, so
	/// it also runs while time is frozen. The last step clamps to 1, so the panel ends exactly on
	/// the target.
	/// </summary>
	IEnumerator SlideButtonPanelTo(Vector2 pos) {
		// To prevent it from messing up, wait until end of frame to start.
		yield return new WaitForEndOfFrame();
		
		RectTransform rectTransform = buttonPanel.GetComponent<RectTransform>();
		
		float startY = rectTransform.anchoredPosition.y;
		
		float totalTime = 0f;
		while (totalTime < 1.0f) {
			totalTime = Math.Min(1.0f, (totalTime + Time.unscaledDeltaTime));
			
			print ("New totalTime " + totalTime);
			
			Vector2 newPos = new Vector2(rectTransform.anchoredPosition.x, 
			                             Mathf.Lerp(startY, pos.y, totalTime));
			rectTransform.anchoredPosition = newPos;
			
			yield return null; 
		}
	}

	/// <summary>
	/// On the title screen, the run starts in place and the music fades over 2 seconds. Otherwise
	/// the current scene is reloaded through SceneFader.
	/// </summary>
	public void PlayAgain() {
		
		if (showingTitle) {
			showingTitle = false;
			gameCamera.GetComponent<CameraController>().StartGame();
			SlideOutButtonPanel();
			ShowHighScore(false);
			ShowToGoAmount(false);

			StartCoroutine(FadeOutAudio(titleAudioSource, 2f));

			player.GetComponent<PlayerCar>().OnGameStart();

		} else {
			player.GetComponent<PlayerCar>().OnGameAboutToRestart();

			GetComponent<SceneFader>().LoadLevel(Application.loadedLevel);
		}

		Stats.GameStart();
	}

	/// <summary>
	/// Loads scene index 1; UnlockCar loads 2 and a finished ad loads 3.
	/// </summary>
	public void ChooseCar() {
		GetComponent<SceneFader>().LoadLevel(1);
	}

	public void ShowLeaderboard() {
		Social.ShowLeaderboardUI();
		Stats.ShowLeaderboard();
	}

	public void UnlockCar() {
		GetComponent<SceneFader>().LoadLevel(2);
	}

	/// <summary>
	/// Example: with a high score of 3, the effects fire once the distance passes 3.5, which is z
	/// of about 112.65. With a high score of 0 they fire at a distance of 0.5.
	/// </summary>
	void UpdateScore() {
		float dist = player.transform.position.z / 32.1868f;
		
		int roundedDist = Mathf.FloorToInt(dist);
		
		if (roundedDist > score) {
			score = roundedDist;
			scoreText.text = string.Empty + score;
		}
		
		if (dist > highScore + 0.5f && !haveTriggeredHighScoreEffects) {
			print ("New score achieved");
			highScoreSound.Play();
			highScoreParticles.Play();
			
			haveTriggeredHighScoreEffects = true;
		}
	}

	void LeaderboardCallback(bool result) {
		print ("Leaderboard post result: " + result);
	}

	/// <summary>
	/// After a crash, the buttons are refreshed because this coin may make unlocking affordable.
	/// </summary>
	public void GotCoin() {
		coins++;
		Constants.GiveMoney(1);
		Stats.GotCoins(Stats.RewardType.DRIVING, 1);
		UpdateCoins();
		gameObject.GetComponent<AudioSource>().Play();
		
		if (gameOver) {
			UpdateButtonVisibility();
		}
	}

	void UpdateCoins() {
		coinsText.text = "$" + coins;
	}

	/// <summary>
	/// Enables the animator before playing, because Start left it disabled.
	/// </summary>
	void ShowHighScore(bool enabled) {
		highScoreAnimator.enabled = true;
		if (enabled) {
			highScoreAnimator.Play("TopScoreSlideIn");
			if (Application.platform != RuntimePlatform.Android) {
				rankingsButton.SetActive(true);
			}
		}
		else {
			highScoreAnimator.Play("TopScoreSlideOut");
		}
	}

	/// <summary>
	/// Returns whether the player is still short of 100 coins; the text is only updated in that
	/// case. Example: 37 coins gives "$63 TO GO".
	/// </summary>
	bool UpdateToGoAmount() {
		int toGo = 100 - coins;
		
		if (toGo > 0) {
			toGoText.text = "$" + toGo + " TO GO";
			return true;
		}

		return false;
	}

	/// <summary>
	/// The container is reactivated because Start may have turned it off.
	/// </summary>
	void ShowToGoAmount(bool enabled) {
		if (enabled) {
			if (UpdateToGoAmount()) {
				toGoContainer.SetActive(true);
				toGoAnimator.enabled = true;
				Debug.Log ("Playing ToGo animate in.");
				toGoAnimator.Play("ToGoAnimateIn");
			}
		}
		else {
			toGoAnimator.enabled = true;
			toGoAnimator.Play("ToGoAnimateOut");
		}

	}

	void UpdateHighScore() {
		highScoreText.text = string.Empty  + highScore;
	}

	/// <summary>
	/// Places the next tile 16 units past the current front tile, or at z = -16 if the list is
	/// empty. Its colliders and scenery child start off; SetRoadTileHeight and CheckProps turn them
	/// on later.
	/// </summary>
	void AddTile() {
		float startZ = -32f;
		
		LinkedListNode<GameObject> node = tiles.Last;
		if (node != null) {
			startZ = node.Value.transform.position.z;
		}
		
		TileObject to = roadMachine.NextTile();
		GameObject tilePrefab = to.gameObject;
		
		GameObject roadTile = Instantiate(tilePrefab,
		                                  new Vector3(0, 0, startZ + 16f),
		                                  Quaternion.identity);
		
		roadMachine.PopulateWithProps(roadTile);
		
		
		TileHolder th = roadTile.GetComponent<TileHolder>();
		if (th == null)
			th = roadTile.AddComponent<TileHolder>();
		
		th.tileName = to.tileName;
		
		th.bounds = Constants.GetBoundsOfTree(roadTile);
		
		th.alwaysShow = to.alwaysShow;
		
		roadMachine.AddClouds(roadTile);
		
		Collider[] colliders = roadTile.GetComponentsInChildren<Collider>();
		foreach (Collider collider in colliders) {
			collider.enabled = false;
		}
		
		roadTile.transform.GetChild(0).gameObject.SetActive(false);
		
		tiles.AddLast(roadTile);
	}

	/// <summary>
	/// Rebuilds the most recently dropped tile 16 units behind the rear tile. If none are
	/// remembered, a newly generated tile is placed there instead.
	/// </summary>
	void PutTileBack() {
		LinkedListNode<GameObject> node = tiles.First;
		if (node != null) {
			
			float startZ = node.Value.transform.position.z;

			GameObject tilePrefab;
			string tileName;
			bool alwaysShow = false;
			if (stack.Count > 0) {
				tileName = stack[stack.Count - 1];
				stack.RemoveAt(stack.Count - 1);
				TileObject to = roadMachine.PreviousTile(tileName);

				tilePrefab = to.gameObject;
				alwaysShow = to.alwaysShow;
			}
			else {
				TileObject to = roadMachine.NextTile();
				tileName = to.tileName;

				tilePrefab = to.gameObject;
				alwaysShow = to.alwaysShow;
			}
			
			GameObject roadTile = Instantiate(tilePrefab,
			                                  new Vector3(0, 0, startZ - 16f),
			                                  Quaternion.identity);
			
			TileHolder th = roadTile.GetComponent<TileHolder>();
			if (th == null)
				th = roadTile.AddComponent<TileHolder>();
			
			th.tileName = tileName;
			th.alwaysShow = alwaysShow;
			
			roadMachine.PopulateWithProps(roadTile);
			
			tiles.AddFirst(roadTile);
		}
	}

	/// <summary>
	/// Freezes time while the ad runs. Time resumes if the ad is not ready, is skipped or fails;
	/// when it finishes, time is left at 0 as scene 3 loads.
	/// </summary>
	public void ShowRewardedAd () {
		Time.timeScale = 0f;
		if (Advertisement.IsReady("rewardedVideo")) {
			var options = new ShowOptions { resultCallback = HandleShowResult };
			Advertisement.Show("rewardedVideo", options);
		} else {
			print ("Ad not ready.");
			Time.timeScale = 1f;
		}
	}
	
	private void HandleShowResult (ShowResult result) {
		switch (result) {
		case ShowResult.Finished:
			Debug.Log ("The ad was successfully shown.");
			Constants.AdWatched();
			GetComponent<SceneFader>().LoadLevel(3);
			break;
		case ShowResult.Skipped:
			Debug.Log ("The ad was skipped before reaching the end.");
			Time.timeScale = 1f;
			break;
		case ShowResult.Failed:
			Debug.LogError ("The ad failed to be shown.");
			Time.timeScale = 1f;
			break;
		}
	}

	public void TitleMusicStopCallback() {
		print ("Stop title music callback.");
	}

	/// <summary>
	/// Fades linearly over the given seconds of unscaled time, so it works while paused. Mathf.Lerp
	/// clamps its input, so the volume reaches 0 and the loop ends. Example: time 2 gives half
	/// volume after 1 second.
	/// </summary>
	public static IEnumerator FadeOutAudio(AudioSource audioSource, float time) {
		float startVol = audioSource.volume;
		float startTime = Time.unscaledTime;
		
		while (audioSource.volume > 0f) {
			float newVol = Mathf.Lerp(startVol, 0f, 
			                          (Time.unscaledTime - startTime) / time);
			audioSource.volume = newVol;
			yield return null;
		}
	}

	/// <summary>
	/// Rises from 0 to endVolume; the loop ends once the volume reaches endVolume.
	/// </summary>
	public static IEnumerator FadeInAudio(AudioSource audioSource, float time, float endVolume) {
		float startTime = Time.unscaledTime;
		
		while (audioSource.volume < endVolume) {
			float newVol = Mathf.Lerp(0f, endVolume, 
				(Time.unscaledTime - startTime) / time);
			audioSource.volume = newVol;
			yield return null;
		}
	}


	/// <summary>
	/// Looks at the third and fourth tiles from the rear. While driving, the scene is dark only if
	/// both are tagged Dark; after a crash, darkness follows whether the current tile is a tunnel.
	/// A transition starts only when the state changes.
	/// </summary>
	void CheckLight() {
		LinkedListNode<GameObject> first = tiles.First;
		if (first == null)
			return;

		first = first.Next;

		if (first == null)
			return;

		first = first.Next;

		if (first == null)
			return;

		GameObject tile2 = first.Value;
		GameObject tile3 = first.Next.Value;

		bool dark;

		if (gameOver) {
			string tileName = GetCurrentTile();
			
			if (!tileName.Contains("Tunnel")) {
				dark = false;
			}
			else {
				dark = true;
			}
		}
		else {
			dark = tile2.CompareTag("Dark") && tile3.CompareTag("Dark"); 
		}

		if (dark != this.isDark) {
			StartCoroutine(ChangeLights(dark));
			this.isDark = dark;
		}

		bool fog = tile2.CompareTag("Fog") && tile3.CompareTag("Fog");
		if (fog != this.isFog) {
			StartCoroutine(ChangeFog(fog));
			this.isFog = fog;
		}
	}


	/// <summary>
	/// Runs on scaled time, so it stalls while timeScale is 0. Darkening takes 0.55 seconds and
	/// lightening takes 1 second. The ambient colour and the directional intensity (0.625 to 1) are
	/// blended, and one frame past the end applies the clamped final values.
	/// </summary>
	IEnumerator ChangeLights(bool getDark) {
		float startTime = Time.time;
		float endTime = startTime + (getDark ? 0.55f : 1.0f);
		float t = Time.time;
		while (true) {
			t = Time.time;
			
			float ambient, directional, p;
			
			if (!getDark) {
				ambient = MathUtils.ClampedMap (t, startTime, endTime, 0f, 0.9f);
				directional = MathUtils.ClampedMap(t, startTime, endTime, 0.625f, 1f);
				p = MathUtils.ClampedMap(t, startTime, endTime, 0f, 1f);
			}
			else {
				ambient = MathUtils.ClampedMap (t, startTime, endTime, 0.9f, 0f);
				directional = MathUtils.ClampedMap(t, startTime, endTime, 1f, 0.625f);
				p = MathUtils.ClampedMap(t, startTime, endTime, 1f, 0f);
			}
			
			Color ambientLight = Color.Lerp(Constants.COLOR_DARK_AMBIENT, 
			                                Constants.COLOR_LIGHT_AMBIENT, 
			                                p);
			
			RenderSettings.ambientLight = ambientLight;
			light.intensity = directional;
			
			if (t > endTime) {
				break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Over 2 seconds the fog end distance moves between 65 and 1000 with circular easing, and the
	/// background colour moves between the sky and fog colours. Color32.Lerp clamps p, so the last
	/// frame lands exactly on the end colour.
	/// </summary>
	IEnumerator ChangeFog(bool fog) {
		float startTime = Time.time;
		float endTime = startTime + 2f;
		float t = Time.time;
		while (true) {
			t = Time.time;

			float p = (t - startTime) / (endTime - startTime);

			float distance;

			Color c;

			if (!fog) {
				distance = MathUtils.ClampedMap (t, startTime, endTime, 65f, 1000f, MathUtils.CircInInterpolator);
				c = Color32.Lerp (Constants.FOG_COLOR, Constants.SKY_COLOR, p);
			}
			else {
				distance = MathUtils.ClampedMap (t, startTime, endTime, 1000f, 65f, MathUtils.CircOutInterpolator);
				c = Color32.Lerp(Constants.SKY_COLOR, Constants.FOG_COLOR, p);
			}

			RenderSettings.fogEndDistance = distance;

			mainCamera.backgroundColor = c;

			if (t > endTime) {
				break;
			}
			yield return null;
		}
	}

	public int GetScore() {
		return score;
	}

	public bool DidSetHighScore() {
		return didSetHighScore;
	}

	void OnDestroy() {
		Constants.ClearMainGame ();
	}

	public void PauseGameAudio() {
		AudioListener.pause = true;
	}

	public void UnPauseGameAudio() {
		AudioListener.pause = false;
	}

	const float DEFAULT_FIXED_DELTA = 0.02f;
	/// <summary>
	/// Sets the physics step to float.MaxValue; UnPausePhysics restores the value captured in
	/// Start, or 0.02 if none was captured.
	/// </summary>
	public void PausePhysics() {
		Time.fixedDeltaTime = float.MaxValue;
	}

	float origFixedDeltaTime = -1f;
	public void UnPausePhysics() {
		if (origFixedDeltaTime > 0) {
			Time.fixedDeltaTime = origFixedDeltaTime;
		}
		else {
			print ("Warning: delta time not set properly.");
			Time.fixedDeltaTime = DEFAULT_FIXED_DELTA;
		}
	}

	const bool checkFrameRate = false;
	float m_refreshTime = 0.5f;

	int m_frameCounter = 0;
	float m_timeCounter = 0.0f;

	float m_lastFramerate = 0.0f;
}
