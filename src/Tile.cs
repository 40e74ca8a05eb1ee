/*
 * A road tile of a terrain and its weighted transitions to the tiles that may follow it.
 */
using UnityEngine;
using System.Collections.Generic;

public class Tile {

	public string name;
	public int weight;
	public Terrain terrain;
	public bool alwaysShow;
	/// <summary>
	/// Ends its terrain, so GetTransition leaves it out until the terrain has lasted long enough.
	/// </summary>
	public bool terrainEnding;

	private List<Tile> transitions = new List<Tile>();
	private List<int> transitionWeights = new List<int>();

	public Tile(string name, int weight, Terrain terrain) {
		this.name = name;
		this.weight = weight;
		this.terrain = terrain;
	}

	public void AddTransition(Tile tile, int weight) {
		transitions.Add(tile);
		transitionWeights.Add(weight);
	}

	public Tile GetTransition(bool canEnd) {
		int total = 0;
		for (int i = 0; i < transitions.Count; i++) {
			if (canEnd || !transitions[i].terrainEnding) {
				total += transitionWeights[i];
			}
		}

		int rand = UnityEngine.Random.Range(0, total);
		for (int i = 0; i < transitions.Count; i++) {
			if (!canEnd && transitions[i].terrainEnding) {
				continue;
			}
			if (rand < transitionWeights[i]) {
				return transitions[i];
			}
			rand -= transitionWeights[i];
		}
		return null;
	}
}
