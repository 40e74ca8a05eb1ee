/*
 * A kind of landscape and its tiles; a terrain starts with one of its tiles drawn by weight.
 */
using UnityEngine;
using System.Collections.Generic;

public class Terrain {

	public string name;
	public int weight;
	public bool hasClouds;

	private List<Tile> tiles = new List<Tile>();
	private int cumulativeWeight;

	public Terrain(string name, int weight, bool hasClouds) {
		this.name = name;
		this.weight = weight;
		this.hasClouds = hasClouds;
	}

	public void AddTransition(Tile tile) {
		tiles.Add(tile);
		cumulativeWeight += tile.weight;
	}

	public Tile GetTransition() {
		int rand = UnityEngine.Random.Range(0, cumulativeWeight);
		foreach (Tile tile in tiles) {
			if (rand < tile.weight) {
				return tile;
			}
			rand -= tile.weight;
		}
		return null;
	}
}
