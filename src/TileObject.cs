/*
 * A road tile prefab as RoadMachine hands it out, with the tile's name and whether its scenery
 * shows at once.
 */
using UnityEngine;

public class TileObject {

	public GameObject gameObject;
	public string tileName;
	public bool alwaysShow;

	public TileObject(GameObject gameObject, string tileName, bool alwaysShow) {
		this.gameObject = gameObject;
		this.tileName = tileName;
		this.alwaysShow = alwaysShow;
	}
}
