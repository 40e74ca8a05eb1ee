/*
 * Runs a car-unlock screen. Start instantiates the next car to unlock, sizes its voxel-font name
 * to fit, parents the car under carHolder with its sounds muted, and shows the player's coins.
 * BuyCar charges 100, sets carIsNew from whether the car was already unlocked, plays a sound, and
 * starts two coroutines: one unmutes the car after 1.5 s, the other counts the displayed coins
 * down. ReactToCar reads carIsNew, so it depends on BuyCar having run first. Close and Play both
 * reset time scale before returning to scene 0.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class NewCarController : MonoBehaviour {
	public GameObject carHolder;
	public GameObject carNameHolder;
	public VoxelFont voxelFont;

	public AudioSource newCarSound;
	public AudioClip tryAgainClip;

	private const float COIN_TIME = 0.65f;
	/// <summary>
	/// The twelve steps sum to 100, the amount BuyCar charges, so ChargeMoney lowers the display by
	/// exactly that. The larger middle steps make the count speed up and then slow down.
	/// </summary>
	private static int [] COIN_AMOUNTS = new int[] {1, 2, 4, 8,13, 22, 22, 13, 8,4,2,1};

	private GameObject carUnlocked;
	private int indexUnlocked;

	public VoxelFont unlockText;
	
	private SpringWalker [] walkers;
	private WatchCar [] watchers;

	private int coins;
	public Text coinsText;

	private bool carIsNew;

	public GameObject scene;

	private void Start() {
		// Animators stay off until BuyCar calls EnableAnimations(true).
		EnableAnimations(false);

		Time.timeScale = 1;
		
		indexUnlocked = Constants.GetNextUnlockIndex();
		carUnlocked = Constants.InstantiateCarFromPrefab(indexUnlocked);

		voxelFont.ChangeText(carUnlocked.GetComponent<NonPlayerCar>().carName);

		int maxNonScaledCharsInline = 8;

		print ("Voxel font num lines: " + voxelFont.GetNumLines());

		// A single line shorter than 8 characters grows by 4/3, and more than two lines shrinks to
		// 2/3.
		if(voxelFont.GetNumLines() < 2 && voxelFont.GetMaxLineLength() < maxNonScaledCharsInline) {
			// Scale up
			carNameHolder.transform.localScale *= (4f / 3f);
		} else if(voxelFont.GetNumLines() > 2) {
			// Scale down
			carNameHolder.transform.localScale *= (2f / 3f);
		}
		
		// Fit to size
		if(voxelFont.GetMaxLineLength() > maxNonScaledCharsInline) {
			// Each character past 8 removes a tenth of the current scale. A 10-character line is 2
			// over, so the scale is multiplied by 0.8.
			int numCharsTooBig = voxelFont.GetMaxLineLength() - maxNonScaledCharsInline;
			carNameHolder.transform.localScale *= 1f - (numCharsTooBig / 10f);
		}

		CarsLoader.RemoveUnecessaryComponents (carUnlocked);

		carUnlocked.transform.parent = carHolder.transform;
		carUnlocked.transform.localPosition = Vector3.zero;

		// These stay muted until PlayNewCarSound unmutes them after a purchase.
		AudioSource [] sounds = carUnlocked.GetComponents<AudioSource>();
		foreach(AudioSource sound in sounds) {
			sound.mute = true;
		}

		walkers = scene.GetComponentsInChildren<SpringWalker>();
		watchers = scene.GetComponentsInChildren<WatchCar>();
		coins = Constants.GetPlayerCoins();

		UpdateCoins();
		print ("Done NewCarController start");

		Stats.NewCarEnter();
	}

	private void OnDestroy() {
		Stats.NewCarExit();
	}

	private void Update() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			Close();
		}
	}

	public void Close() {
		Time.timeScale = 1;

		Application.LoadLevel(0);
	}

	public void ReactToCar() {
		if(carIsNew) {
			foreach(SpringWalker walker in walkers) {
				walker.StartWalking();
			}
		} else {
			foreach(WatchCar watcher in watchers) {
				watcher.GetSad();
			}
		}
	}

	/// <summary>
	/// Enabling turns on every Animator in the scene, then switches those under scene back off.
	/// </summary>
	private void EnableAnimations(bool enable) {
		Animator [] anims = FindObjectsOfType<Animator>();
		foreach(Animator anim in anims) {
			anim.enabled = enable;
		}

		if(enable) {
			Animator [] animsChoosen = scene.GetComponentsInChildren<Animator>();
			foreach(Animator anim in animsChoosen) {
				anim.enabled = false;
			}
		}
	}

	public void BuyCar() {
		EnableAnimations(true);

		Constants.ChargeMoney(100);

		string carPrefabName = Constants.CAR_PREFAB_NAMES[indexUnlocked];
		// An already-unlocked car gives the "Try Again" text, clip and sad reaction, but the 100
		// is still charged.
		if(Constants.IsCarUnlocked(carPrefabName)) {
			// Set into try again state
			unlockText.ChangeText("Try Again");
			
			// Handle audio
			newCarSound.clip = tryAgainClip;

			carIsNew = false;

			Stats.UnlockedCarAgain(carPrefabName);
		} else {
			Constants.SetCarUnlocked(carPrefabName);

			// Reactions to buying
			carIsNew = true;

			Stats.UnlockedCar(carPrefabName);
		}
		
		newCarSound.Play();

		StartCoroutine(PlayNewCarSound());
		StartCoroutine(ChargeMoney());

		Stats.NewCarPressPayMoney();
	}

	private void UpdateCoins() {
		// coins is a copy read in Start and lowered only by ChargeMoney, so it drives the display
		// alone.
		coinsText.text = "$" + coins;
	}

	IEnumerator ChargeMoney() {

		int n = COIN_AMOUNTS.Length;
		// dt is 0.65 / 12, about 0.054 s per step, in scaled time, which Start and the exit paths
		// keep at 1.
		float dt = COIN_TIME / n;

		for(int i = 0; i < n; i++) {
			coins -= COIN_AMOUNTS[i];
			UpdateCoins();
			yield return new WaitForSeconds(dt);
		}
	}

	IEnumerator PlayNewCarSound() {
		yield return new WaitForSeconds(1.5f);

		AudioSource [] sounds = carUnlocked.GetComponents<AudioSource>();
		foreach(AudioSource sound in sounds) {
			sound.mute = false;
		}
	}

	public void Play() {
		Time.timeScale = 1;

		// Select the car
		Constants.SetCurrentSelectedCar(indexUnlocked);

		GetComponent<SceneFader>().LoadLevel(0);
		Stats.NewCarPressPlay();
	}
}
