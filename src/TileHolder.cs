/*
 * Sits on each road tile instance: which tile it is, the bounds of its tree, and whether MainGame
 * has shown its scenery yet.
 */
using UnityEngine;

public class TileHolder : MonoBehaviour {

	public string tileName;
	public Bounds bounds;
	public bool alwaysShow;
	public bool activated;
}
