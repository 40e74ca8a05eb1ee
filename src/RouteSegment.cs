/*
 * Describes one step of a route, from start over distance. A straight keeps targetLane equal to
 * lane, and a turn moves from lane to targetLane. Segments sort by start, and marker is not set
 * here.
 */
using UnityEngine;

public class RouteSegment : System.IComparable<RouteSegment> {
	public const int TYPE_STRAIGHT = 0;
	public const int TYPE_TURN = 1;
	
	public float start;
	
	public int type;
	
	public int lane;
	public int targetLane;
	
	public float distance;
	
	public GameObject marker;
	
	public RouteSegment(float start, int lane, float distance) {
		type = TYPE_STRAIGHT;
		this.start = start;
		this.lane = lane;
		this.targetLane = lane;
		this.distance = distance;
	}
	
	public RouteSegment(float start, int lane, int targetLane, float distance) {
		type = TYPE_TURN;
		this.start = start;
		this.lane = lane;
		this.targetLane = targetLane;
		this.distance = distance;
	}
	
	public int CompareTo(RouteSegment other) {
		return this.start.CompareTo(other.start);
	}
}
