/*
 * Groups props under a name and draws one at random, with each prop's chance proportional to its
 * weight. AddProp keeps cumulativeWeight equal to the sum of all weights, and GetProp depends on
 * that total; with no props the loop never runs and GetProp returns null.
 */
using UnityEngine;
using System.Collections.Generic;

public class PropSet {

	public string name;
	public List<Prop> props;
	public int cumulativeWeight;
	
	public PropSet(string name) {
		this.name = name;
		props = new List<Prop>();
		cumulativeWeight = 0;
	}

	public void AddProp(string propName, int weight) {
		Prop p = new Prop(propName, weight);
		props.Add (p);

		cumulativeWeight += p.weight;
	}

	public void AddProp(string propName, int weight, Vector3 offset) {
		Prop p = new Prop(propName, weight, offset);
		props.Add (p);

		cumulativeWeight += p.weight;
	}

	public Prop GetProp() {
		int rand = UnityEngine.Random.Range(0, cumulativeWeight);
		foreach (Prop p in props) {
			if (rand < p.weight) {
				return p;
			}
			rand -= p.weight;
		}
		return null;
	}
}
