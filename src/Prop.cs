/*
 * Holds one prop prefab path, its draw weight and a world-space placement offset, zero by default.
 */
using UnityEngine;

public class Prop {

	public string name;
	public int weight;
	public Vector3 offset = Vector3.zero;
	
	public Prop(string name, int weight) {
		this.name = name;
		this.weight = weight;
	}

	public Prop(string name, int weight, Vector3 offset) {
		this.name = name;
		this.weight = weight;
		this.offset = offset;
	}
}
