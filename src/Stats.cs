/*
 * Analytics: each call sends one custom event, named after the call, with its arguments as values.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;

/// <summary>
/// Every public method goes through Send, which turns alternating key and value arguments into the
/// dictionary that Analytics.CustomEvent takes. Enum and status-code arguments are sent as their
/// names through ToString, and ints as numbers. Calls with no arguments send an event with an empty
/// dictionary.
/// </summary>
public static class Stats {

	public enum RewardType { DRIVING, VIDEO }

	// Road
	public static void GameStart() {
		Send("GameStart");
	}

	public static void GameEnd(int score) {
		Send("GameEnd", "score", score);
	}

	public static void ShowLeaderboard() {
		Send("ShowLeaderboard");
	}

	public static void GotCoins(RewardType type, int amount) {
		// The type is sent as its name, such as "DRIVING" or "VIDEO".
		Send("GotCoins", "type", type.ToString(), "amount", amount);
	}

	// Replay
	public static void ReplayShow() {
		Send("ReplayShow");
	}

	public static void ReplayShare() {
		Send("ReplayShare");
	}

	public static void ReplayClose() {
		Send("ReplayClose");
	}

	public static void GeneralVideoEncodeError(iVidCapPro.SessionStatusCode code) {
		// The status code is sent as its enum name, not as its number.
		Send("GeneralVideoEncodeError", "code", code.ToString());
	}

	public static void AndroidVideoEncodeError(string message) {
		Send("AndroidVideoEncodeError", "message", message);
	}

	// Choose a car
	public static void ChooseCarEnter() {
		Send("ChooseCarEnter");
	}

	public static void ChooseCarExit() {
		Send("ChooseCarExit");
	}

	public static void ChooseCarSelected(string name) {
		Send("ChooseCarSelected", "name", name);
	}

	public static void ChooseCarPressCancel() {
		Send("ChooseCarPressCancel");
	}

	// Coins for a watched ad
	public static void WatchdAd() {
		Send("WatchdAd");
	}

	public static void GetCoinsShow() {
		Send("GetCoinsShow");
	}

	public static void GetCoinsExit() {
		Send("GetCoinsExit");
	}

	public static void GetCoinsPressPlay() {
		Send("GetCoinsPressPlay");
	}

	public static void GetCoinsPressWinCar() {
		Send("GetCoinsPressWinCar");
	}

	// Win a new car
	public static void NewCarEnter() {
		Send("NewCarEnter");
	}

	public static void NewCarExit() {
		Send("NewCarExit");
	}

	public static void NewCarPressPayMoney() {
		Send("NewCarPressPayMoney");
	}

	public static void NewCarPressPlay() {
		Send("NewCarPressPlay");
	}

	public static void UnlockedCar(string name) {
		Send("UnlockedCar", "name", name);
	}

	public static void UnlockedCarAgain(string name) {
		Send("UnlockedCarAgain", "name", name);
	}

	// Values come in key, value pairs.
	private static void Send(string eventName, params object[] keysAndValues) {
		Dictionary<string, object> values = new Dictionary<string, object>();
		// The index steps by two: position i is a key and i+1 is its value. An odd argument count
		// makes i+1 go out of range, and a repeated key makes Dictionary.Add throw.
		for (int i = 0; i < keysAndValues.Length; i += 2) {
			// Keys must be strings, or the cast throws.
			values.Add((string) keysAndValues[i], keysAndValues[i + 1]);
		}
		Analytics.CustomEvent(eventName, values);
	}
}
