/*
 * Extends a lane route from the end of the last segment until it reaches target. Each step is a
 * lane change spanning two car lengths with chance 0.4, otherwise a straight of 2.5 car lengths.
 * The last segment may overshoot target, and carLength must be positive for the loop to end.
 */
using UnityEngine;
using System.Collections.Generic;

public class RouteMaker {

	public RouteMaker() {
	}
	
	public const float CHANCE_FOR_SPLIT = 0.4f;
	public const float CHANCE_FOR_SPLIT_RIGHT = 0.5f;
	public const float CHANCE_FOR_EXTRA_LONG_LANE_CHANGE = 1.0f;
	
	public static List<RouteSegment> MakeRoute(RouteSegment last, float target, float carLength) {
		List<RouteSegment> route = new List<RouteSegment>();
		
		int lane = last.lane;
		float pos = last.start + last.distance;
		
		while(pos < target) {
			if(Random.value < CHANCE_FOR_SPLIT) {
				// Change lane
				int newLane = Random.value < CHANCE_FOR_SPLIT_RIGHT ? lane - 1 : lane + 1;
				
				// Lanes stay within 0..5: a step below 0 bounces to 1, and a step above 5 bounces
				// to 4.
				if(newLane == -1) {
					// Bump outwards!
					newLane = 1;
				} else if (newLane == 6) {
					// Bump outwards!
					newLane = 4;
				} else if (lane == 3 && newLane < lane && Random.value >= CHANCE_FOR_EXTRA_LONG_LANE_CHANGE) {
					// Ensure lane changes are sometimes long ways
					newLane += 2;
				} // else use it
				
				float distance = 2f * carLength;
				
				route.Add(new RouteSegment(pos, lane, newLane, distance));
				
				pos += distance;
				lane = newLane;
			} else {
				// Filler
				float distance = 2.5f * carLength;
				
				route.Add(new RouteSegment(pos, lane, distance));
				pos += distance;
			}
		}
		
		return route;
	}
}
