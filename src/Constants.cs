/*
 * Shared game data and helpers: lane geometry and speeds, colours, the car and hazard prefabs,
 * the player's progress in PlayerPrefs, and walks over object trees.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps shared game data in static fields and lazy caches. Prefab lists load from Resources on
/// first access and then stay for the session. The player and MainGame lookups search the scene
/// once and search again only when the cached object is gone or has been cleared. Coins, the
/// selected car, unlocks, miles and the last ad time persist in PlayerPrefs under fixed keys, and
/// each setter reads the stored int and writes it back. The lane helpers convert between lane index
/// and x using one shared offset and width, so the two conversions agree.
/// </summary>
public static class Constants {

	// Lanes 0..2 carry oncoming traffic, lanes 3..5 go the player's way.
	private const int NUM_LANES = 6;
	private const float FIRST_LANE_X = 0.75f;
	private const float LANE_WIDTH = 1.5f;

	/// <summary>
	/// Indexed by lane 0..5; the negative values move toward -z, so lanes 0..2 travel against lanes
	/// 3..5.
	/// </summary>
	public static readonly float[] DEFAULT_LANE_VELOCITIES = new float[] {-14f, -18f, -22f, 20f, 16f, 12f};
	public static readonly float[] TIME_LANE_SPACING_AFTER_CRASH = new float[] {1f, 1f, 1f, 2f, 2f, 2f};
	/// <summary>
	/// Frames of travel a car looks ahead for the player before it honks.
	/// </summary>
	public static readonly float[] HORN_LOOKAHEAD_DISTANCES = new float[] {40f, 40f, 40f, 60f, 60f, 60f};

	public static readonly Color COLOR_DARK_AMBIENT = new Color(0.15f, 0.15f, 0.2f);
	public static readonly Color COLOR_LIGHT_AMBIENT = new Color(0.75f, 0.75f, 0.75f);
	public static readonly Color32 FOG_COLOR = new Color32(190, 195, 200, 255);
	public static readonly Color32 SKY_COLOR = new Color32(140, 200, 240, 255);

	/// <summary>
	/// Prefabs under Resources "Cars/"; the first is the car every player starts with.
	/// </summary>
	public static readonly string[] CAR_PREFAB_NAMES = new string[] {
		"Hatchback", "Sedan", "Pickup Truck", "Van", "Police Car", "Motorbike", "Bus"
	};
	private static readonly string[] HAZARD_PREFAB_NAMES = new string[] {
		"Traffic Cones", "Road Barrier", "Hay Bales"
	};

	private const string COINS_KEY = "Coins";
	private const string SELECTED_CAR_KEY = "SelectedCar";
	private const string CAR_UNLOCKED_KEY_PREFIX = "CarUnlocked ";
	private const string MILES_DRIVEN_KEY = "MilesDriven";
	private const string LAST_AD_TIME_KEY = "LastAdTime";

	private const int AD_INTERVAL_SECONDS = 180;
	private const int MIN_REWARD = 10;
	private const int MAX_REWARD = 30;

	/// <summary>
	/// Null until carPrefabs or hazardPrefabs is first read; an entry is null where Resources.Load
	/// finds no prefab of that name.
	/// </summary>
	private static List<GameObject> cars;
	private static List<GameObject> hazards;

	private static GameObject player;
	private static MainGame mainGame;

	public static List<GameObject> carPrefabs {
		get {
			if (cars == null) {
				cars = LoadPrefabs("Cars/", CAR_PREFAB_NAMES);
			}
			return cars;
		}
	}

	public static List<GameObject> hazardPrefabs {
		get {
			if (hazards == null) {
				hazards = LoadPrefabs("Hazards/", HAZARD_PREFAB_NAMES);
			}
			return hazards;
		}
	}

	private static List<GameObject> LoadPrefabs(string folder, string[] names) {
		List<GameObject> prefabs = new List<GameObject>();
		foreach (string name in names) {
			prefabs.Add(Resources.Load<GameObject>(folder + name));
		}
		return prefabs;
	}

	public static GameObject InstantiateCarFromPrefab(int index) {
		// The index must lie within CAR_PREFAB_NAMES, or the list indexer throws.
		return GameObject.Instantiate(carPrefabs[index]);
	}

	/// <summary>
	/// Any car but the first, whether it is unlocked already or not.
	/// </summary>
	public static int GetNextUnlockIndex() {
		// The int overload of Random.Range excludes its maximum, so with seven names this gives
		// 1..6 and never 0.
		return Random.Range(1, CAR_PREFAB_NAMES.Length);
	}

	// Lanes
	public static float GetXPositionForLane(int lane) {
		// Lane 0 is at x 0.75 and each lane adds 1.5; for example, lane 3 is at 0.75 + 4.5 = 5.25.
		return FIRST_LANE_X + LANE_WIDTH * lane;
	}

	public static int GetClosestLaneForPosition(float x) {
		// Rounds to the nearest lane centre and then clamps. For example, x 5.0 gives (5.0 - 0.75)
		// / 1.5 = 2.83, which is lane 3, and any x beyond the road becomes lane 0 or lane 5.
		int lane = Mathf.RoundToInt((x - FIRST_LANE_X) / LANE_WIDTH);
		return Mathf.Clamp(lane, 0, NUM_LANES - 1);
	}

	public static int GetCoinLane() {
		return Random.Range(0, NUM_LANES);
	}

	// Coins
	public static int GetPlayerCoins() {
		// A key that was never written reads as 0.
		return PlayerPrefs.GetInt(COINS_KEY);
	}

	public static void GiveMoney(int amount) {
		PlayerPrefs.SetInt(COINS_KEY, GetPlayerCoins() + amount);
	}

	public static void ChargeMoney(int amount) {
		// The amount is subtracted with no floor, so the caller has to check the balance first.
		PlayerPrefs.SetInt(COINS_KEY, GetPlayerCoins() - amount);
	}

	public static int GetRandomRewardAmount() {
		// The upper bound gets +1 because int Range excludes it, so rewards run from 10 to 30
		// inclusive.
		return Random.Range(MIN_REWARD, MAX_REWARD + 1);
	}

	// Cars
	public static int GetCurrentSelectedCar() {
		// -1 means no car has been chosen yet.
		return PlayerPrefs.GetInt(SELECTED_CAR_KEY, -1);
	}

	public static void SetCurrentSelectedCar(int index) {
		PlayerPrefs.SetInt(SELECTED_CAR_KEY, index);
	}

	public static bool IsCarUnlocked(string prefabName) {
		// Only a stored 1 counts as unlocked; a missing key reads 0, so a car stays locked until
		// SetCarUnlocked runs.
		return PlayerPrefs.GetInt(CAR_UNLOCKED_KEY_PREFIX + prefabName) == 1;
	}

	public static void SetCarUnlocked(string prefabName) {
		PlayerPrefs.SetInt(CAR_UNLOCKED_KEY_PREFIX + prefabName, 1);
	}

	public static string GetCurrentSelectedCarLeaderboardId() {
		// Max maps the unset -1 to the first car. The id is the lowercased name with spaces
		// replaced by underscores, so "Pickup Truck" gives "leaderboard_pickup_truck".
		int car = Mathf.Max(GetCurrentSelectedCar(), 0);
		return "leaderboard_" + CAR_PREFAB_NAMES[car].ToLower().Replace(' ', '_');
	}

	public static void AddMilesDriven(int miles) {
		PlayerPrefs.SetInt(MILES_DRIVEN_KEY, PlayerPrefs.GetInt(MILES_DRIVEN_KEY) + miles);
	}

	// Ads
	public static void AdWatched() {
		PlayerPrefs.SetInt(LAST_AD_TIME_KEY, NowInSeconds());
	}

	public static bool ShouldShowAd() {
		// A missing key reads 0, so an ad is due at once if none was ever watched; after
		// AdWatched, the next one is due 180 seconds later.
		return NowInSeconds() - PlayerPrefs.GetInt(LAST_AD_TIME_KEY) >= AD_INTERVAL_SECONDS;
	}

	private static int NowInSeconds() {
		return (int) System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	// Object trees
	public static void ApplyToTree(GameObject root, System.Action<GameObject> action, string tag = null) {
		// A null tag applies the action to every node. With a tag, only matching nodes get the
		// action, but the walk still descends through nodes that don't match.
		if (tag == null || root.CompareTag(tag)) {
			action(root);
		}
		// By index, so that children the action adds do not upset the walk.
		for (int i = 0; i < root.transform.childCount; i++) {
			ApplyToTree(root.transform.GetChild(i).gameObject, action, tag);
		}
	}

	public static Bounds GetBoundsOfTree(GameObject root) {
		Renderer[] renderers = root.GetComponentsInChildren<Renderer>();
		if (renderers.Length == 0) {
			// With no renderers in the tree, the result is a zero-size box at the root's position.
			return new Bounds(root.transform.position, Vector3.zero);
		}

		// Seeding from the first renderer, rather than a default Bounds, keeps the world origin
		// out of the box.
		Bounds bounds = renderers[0].bounds;
		for (int i = 1; i < renderers.Length; i++) {
			bounds.Encapsulate(renderers[i].bounds);
		}
		return bounds;
	}

	public static Vector3 SizeOfObjectTree(GameObject root) {
		return GetBoundsOfTree(root).size;
	}

	public static bool IsChild(GameObject child, GameObject parent) {
		// The walk starts at child itself, so an object counts as a child of itself.
		for (Transform t = child.transform; t != null; t = t.parent) {
			if (t == parent.transform) {
				return true;
			}
		}
		return false;
	}

	// Scene lookups, kept until their object goes
	public static GameObject FindPlayer() {
		if (player == null) {
			player = GameObject.FindWithTag("Player");
		}
		return player;
	}

	/// <summary>
	/// The next FindPlayer searches by tag again, even if the cached object still exists.
	/// </summary>
	public static void ClearPlayer() {
		player = null;
	}

	public static MainGame FindMainGame() {
		if (mainGame == null) {
			mainGame = GameObject.FindObjectOfType<MainGame>();
		}
		return mainGame;
	}

	public static void ClearMainGame() {
		mainGame = null;
	}
}
