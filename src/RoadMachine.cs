/*
 * Generates an endless run of road tiles from a static table of terrains, tiles and weighted
 * transitions, and dresses tiles with random props and clouds. The static constructor fills the
 * prop sets, wires tile-to-tile transitions and registers each tile with its terrain. An instance
 * keeps only the current terrain, the current tile and a count of tiles since the last terrain
 * change. Each NextTile call advances that state and loads the chosen prefab from Resources.
 * PopulateWithProps and AddClouds work on a GameObject the caller supplies, and AddClouds reads
 * the tile chosen by the most recent NextTile.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoadMachine {

	// Tiles and terrain
	public static readonly int TERRAIN_CHANGE_CHANCE = 40;
	/// <summary>
	/// A random terrain switch needs tilesSinceLastChange to exceed this value, so at least 11
	/// tiles follow each change; the same comparison is passed to Tile.GetTransition.
	/// </summary>
	public static readonly int MIN_TILES_PER_TERRAIN = 10;

	/// <summary>
	/// Sentinel tiles that are never loaded as prefabs. NextTile compares them by reference:
	/// TERRAIN means draw from the current terrain, perhaps after a switch, and NEW_TERRAIN means
	/// switch to a different terrain now.
	/// </summary>
	public static readonly Tile TERRAIN = new Tile("_terrain", 0, null);
	public static readonly Tile NEW_TERRAIN = new Tile("_new_terrain", 0, null);
	
	// Terrains
	private static readonly Terrain TERRAIN_COUNTRY = new Terrain("country",  100, true);
	/// <summary>
	/// Terrain weights add up to 620 (five at 100, two at 60) and set how often each terrain is
	/// picked when NextTile switches.
	/// </summary>
	private static readonly Terrain TERRAIN_CITY = new Terrain("city", 100, true);
	private static readonly Terrain TERRAIN_TUNNEL = new Terrain("tunnel", 60, false);
	private static readonly Terrain TERRAIN_DESERT = new Terrain("desert", 100, true);
	private static readonly Terrain TERRAIN_FARM = new Terrain("farm", 100, true);
	private static readonly Terrain TERRAIN_BRIDGE = new Terrain("bridge", 60, false);
	private static readonly Terrain TERRAIN_CLIFF = new Terrain("cliff", 100, true);
	
	// Forest
	private static readonly Tile TILE_FOREST = new Tile("RoadTiles/RoadTile Forest", 1000, TERRAIN_COUNTRY);
	private static readonly Tile TILE_FOREST_2 = new Tile("RoadTiles/RoadTile Forest 2", 1000, TERRAIN_COUNTRY);
	private static readonly Tile TILE_RURAL_BUILDING = new Tile("RoadTiles/RoadTile Rural Building", 50, TERRAIN_COUNTRY);
	private static readonly Tile TILE_GRASS = new Tile("RoadTiles/RoadTile Grass", 250, TERRAIN_COUNTRY);
	
	// City
	private static readonly Tile TILE_CITY_BLOCK = new Tile("RoadTiles/RoadTile City Block", 1000, TERRAIN_CITY);
	private static readonly Tile TILE_INTERSECTION = new Tile("RoadTiles/RoadTile Intersection", 0, TERRAIN_CITY);
	
	// Tunnel
	private static readonly Tile TILE_TUNNEL_ENTRANCE = new Tile("RoadTiles/RoadTile Tunnel Entrance", 1000, TERRAIN_TUNNEL);
	private static readonly Tile TILE_TUNNEL = new Tile("RoadTiles/RoadTile Tunnel", 0, TERRAIN_TUNNEL);
	private static readonly Tile TILE_TUNNEL_EXIT = new Tile("RoadTiles/RoadTile Tunnel", 0, TERRAIN_TUNNEL);
	
	// Desert
	private static readonly Tile TILE_DESERT = new Tile("RoadTiles/RoadTile Desert", 1000, TERRAIN_DESERT);
	
	// Farm
	private static readonly Tile TILE_FARM = new Tile("RoadTiles/RoadTile Farm", 1000, TERRAIN_FARM);
	private static readonly Tile TILE_BARN_LEFT = new Tile("RoadTiles/RoadTile Barn Left", 200, TERRAIN_FARM);
	private static readonly Tile TILE_BARN_RIGHT = new Tile("RoadTiles/RoadTile Barn Right", 200, TERRAIN_FARM);

	// Bridge
	private static readonly Tile TILE_BRIDGE = new Tile("RoadTiles/RoadTile Bridge", 200, TERRAIN_BRIDGE);

	// Cliff
	private static readonly Tile TILE_CLIFF = new Tile("RoadTiles/RoadTile Cliff", 200, TERRAIN_CLIFF);
	private static readonly Tile TILE_CLIFF_ALT = new Tile("RoadTiles/RoadTile Cliff Alt", 0, TERRAIN_CLIFF);
	private static readonly Tile TILE_LOOKOUT = new Tile("RoadTiles/RoadTile Lookout", 0, TERRAIN_CLIFF);
	private static readonly Tile TILE_CLIFF_END = new Tile("RoadTiles/RoadTile Cliff End", 0, TERRAIN_CLIFF);
	
	// Static tilesets and arrays
	private static readonly Terrain[] TERRAINS = new Terrain[] {TERRAIN_COUNTRY, TERRAIN_CITY, TERRAIN_TUNNEL, TERRAIN_DESERT, TERRAIN_FARM, TERRAIN_BRIDGE, TERRAIN_CLIFF};
	/// <summary>
	/// Order matters: TILES[0] is the starting tile in the constructor, and RandomTile indexes this
	/// array uniformly.
	/// </summary>
	private static readonly Tile[] TILES = new Tile[] {TILE_FOREST, TILE_FOREST_2, TILE_RURAL_BUILDING, TILE_CITY_BLOCK, TILE_INTERSECTION, TILE_GRASS, TILE_TUNNEL_ENTRANCE, TILE_TUNNEL, TILE_TUNNEL_EXIT, TILE_DESERT, TILE_FARM, TILE_BARN_LEFT, TILE_BARN_RIGHT, TILE_BRIDGE, TILE_CLIFF, TILE_CLIFF_ALT, TILE_LOOKOUT, TILE_CLIFF_END};
	
	// Props and sets
	private static readonly string PROP_NONE = null;
	
	/// <summary>
	/// These are prefab paths under a Resources folder, loaded in RandomProp. PROP_NONE is a null
	/// name, so drawing it places nothing.
	/// </summary>
	private static readonly string PROP_TREE_BOXY = "Props/Boxy Tree";
	private static readonly string PROP_TREE_ROUND = "Props/Round Tree";
	private static readonly string PROP_TREE_BIRCH = "Props/Birch Tree";
	private static readonly string PROP_TREE_SPRUCE = "Props/Spruce Tree";
	
	private static readonly string PROP_SHRUB_SMALL_TREE = "Props/Small Tree";
	private static readonly string PROP_SHRUB_ROUND = "Props/Round Shrub";
	
	private static readonly string PROP_APARTMENT_BUILDING = "Props/Apartment Building";
	private static readonly string PROP_GAS_STATION = "Props/Gas Station";
	private static readonly string PROP_FAST_FOOD_RESTAURANT = "Props/Fast Food Restaurant";
	private static readonly string PROP_HIGHWAY_SIGN = "Props/Road Sign Right";
	
	private static readonly string PROP_DESERT_ROCK = "Props/Desert Rock";
	private static readonly string PROP_CACTUS_1 = "Props/Cactus 1";
	private static readonly string PROP_CACTUS_2 = "Props/Cactus 2";
	
	private static readonly string PROP_FIELD_SPROUTS = "Props/Field Sprouts";
	private static readonly string PROP_FIELD_STRAWBERRY = "Props/Field Strawberry";
	private static readonly string PROP_FIELD_SUNFLOWER = "Props/Field Sunflower";
	private static readonly string PROP_FIELD_WHEAT = "Props/Field Wheat";
	
	private static readonly string PROP_FIELD_SIMPLE_SPROUTS = "Props/Field Sprouts Simple";
	private static readonly string PROP_FIELD_SIMPLE_STRAWBERRY = "Props/Field Strawberry Simple";
	private static readonly string PROP_FIELD_SIMPLE_SUNFLOWER = "Props/Field Sunflower Simple";
	private static readonly string PROP_FIELD_SIMPLE_WHEAT = "Props/Field Wheat Simple";
	
	private static readonly string PROP_BARN = "Props/Barn";
	private static readonly string PROP_COW = "Props/Cow";
	private static readonly string PROP_PIG = "Props/Pig";
	private static readonly string PROP_SHEEP = "Props/Sheep";
	
	private static readonly string PROP_CLIFF_TREE = "Props/Cliff Tree";
	private static readonly string PROP_REST_AREA = "Props/Rest Area";
	
	/// <summary>
	/// Each set's name is its key in PROP_SETS and must equal the first word of the template names
	/// PopulateWithProps looks up; a template named "Tree 2" draws from this set.
	/// </summary>
	private static readonly PropSet PROPS_TREES = new PropSet("Tree");
	private static readonly PropSet PROPS_SHRUBS = new PropSet("Shrub");
	private static readonly PropSet PROPS_BUILDINGS = new PropSet("Building");
	private static readonly PropSet PROPS_RURAL_BUILDINGS = new PropSet("RBuilding");
	private static readonly PropSet PROPS_ROAD_SIGNS = new PropSet("Sign");
	private static readonly PropSet PROPS_DESERT = new PropSet("Desert");
	private static readonly PropSet PROPS_FIELDS = new PropSet("Field");
	private static readonly PropSet PROPS_SIMPLE_FIELDS = new PropSet("SimpleField");
	private static readonly PropSet PROPS_BARNS = new PropSet("Barn");
	private static readonly PropSet PROPS_ANIMALS = new PropSet("Animal");
	private static readonly PropSet PROPS_LOOKOUTS = new PropSet("Lookout");
	
	// Clouds!
	private static string[] CLOUD_PREFABS = new string[] {"Clouds/cloud1","Clouds/cloud2","Clouds/cloud3"};
	/// <summary>
	/// Random.Range with ints excludes the maximum, so AddClouds places 1 to 3 clouds per tile.
	/// </summary>
	private const int CLOUDS_MIN_PER_TILE = 1;
	private const int CLOUDS_MAX_PER_TILE = 4;
	private const float CLOUD_X_SPREAD = 40f;
	private const float CLOUD_Y_RANDOM_ADDITIONAL = 10f;
	private const float CLOUD_START_X = 5f;
	private const float CLOUD_START_Y = 6f;
	
	// Dictionary of PropSets
	private static readonly Dictionary<string, PropSet> PROP_SETS = new Dictionary<string, PropSet>();
	
	// Transitions
	private static int cumulativeWeight = 0;

	/// <summary>
	/// Per-instance state, advanced only by NextTile: the terrain being drawn from, the last tile
	/// handed out and the number of tiles since the last terrain change.
	/// </summary>
	private Terrain currentTerrain;
	private Tile currentTile;
	private int tilesSinceLastChange;
	
	/**
	 * Road Machine outputs a new road tile with the next step.
	 */
	static RoadMachine() {
		// Add props to their prop sets
		PROP_SETS.Add(PROPS_TREES.name, PROPS_TREES);
		// Dictionary.Add throws on a repeated key, so every PropSet name must be unique.
		PROP_SETS.Add(PROPS_SHRUBS.name, PROPS_SHRUBS);
		PROP_SETS.Add(PROPS_BUILDINGS.name, PROPS_BUILDINGS);
		PROP_SETS.Add(PROPS_RURAL_BUILDINGS.name, PROPS_RURAL_BUILDINGS);
		PROP_SETS.Add(PROPS_ROAD_SIGNS.name, PROPS_ROAD_SIGNS);
		PROP_SETS.Add(PROPS_DESERT.name, PROPS_DESERT);
		PROP_SETS.Add(PROPS_FIELDS.name, PROPS_FIELDS);
		PROP_SETS.Add(PROPS_SIMPLE_FIELDS.name, PROPS_SIMPLE_FIELDS);
		PROP_SETS.Add(PROPS_BARNS.name, PROPS_BARNS);
		PROP_SETS.Add(PROPS_ANIMALS.name, PROPS_ANIMALS);
		PROP_SETS.Add(PROPS_LOOKOUTS.name, PROPS_LOOKOUTS);
		
		// Forest props
		PROPS_TREES.AddProp(PROP_TREE_BOXY, 1000);
		// Within a set, a prop's chance is its weight over the set's total. Five equal tree
		// entries leave the spot empty one time in five, and road signs appear 20 times in 1000.
		PROPS_TREES.AddProp(PROP_TREE_ROUND, 1000);
		PROPS_TREES.AddProp(PROP_TREE_BIRCH, 1000);
		PROPS_TREES.AddProp(PROP_TREE_SPRUCE, 1000);
		PROPS_TREES.AddProp(PROP_NONE, 1000);
		PROPS_SHRUBS.AddProp(PROP_SHRUB_SMALL_TREE, 1000);
		PROPS_SHRUBS.AddProp(PROP_SHRUB_ROUND, 1000);
		PROPS_SHRUBS.AddProp(PROP_NONE, 500);
		PROPS_BUILDINGS.AddProp(PROP_APARTMENT_BUILDING, 1000);
		PROPS_BUILDINGS.AddProp(PROP_GAS_STATION, 50);
		PROPS_BUILDINGS.AddProp(PROP_FAST_FOOD_RESTAURANT, 50);
		PROPS_RURAL_BUILDINGS.AddProp(PROP_GAS_STATION, 1000);
		PROPS_RURAL_BUILDINGS.AddProp(PROP_FAST_FOOD_RESTAURANT, 1000);
		PROPS_ROAD_SIGNS.AddProp(PROP_HIGHWAY_SIGN, 20);
		PROPS_ROAD_SIGNS.AddProp(PROP_NONE, 980);
		
		// Desert props
		PROPS_DESERT.AddProp(PROP_NONE, 250);
		PROPS_DESERT.AddProp(PROP_DESERT_ROCK, 400);
		PROPS_DESERT.AddProp(PROP_CACTUS_1, 100);
		PROPS_DESERT.AddProp(PROP_CACTUS_2, 250);
		
		// Fields
		PROPS_FIELDS.AddProp(PROP_FIELD_SPROUTS, 2000);
		PROPS_FIELDS.AddProp(PROP_FIELD_STRAWBERRY, 100);
		PROPS_FIELDS.AddProp(PROP_FIELD_SUNFLOWER, 200);
		PROPS_FIELDS.AddProp(PROP_FIELD_WHEAT, 1000);
		PROPS_SIMPLE_FIELDS.AddProp(PROP_FIELD_SIMPLE_SPROUTS, 2000);
		PROPS_SIMPLE_FIELDS.AddProp(PROP_FIELD_SIMPLE_STRAWBERRY, 100);
		PROPS_SIMPLE_FIELDS.AddProp(PROP_FIELD_SIMPLE_SUNFLOWER, 200);
		PROPS_SIMPLE_FIELDS.AddProp(PROP_FIELD_SIMPLE_WHEAT, 1000);
		
		// Barn
		PROPS_BARNS.AddProp(PROP_BARN, 1000);
		
		// Animals
		PROPS_ANIMALS.AddProp(PROP_COW, 1000);
		PROPS_ANIMALS.AddProp(PROP_PIG, 1000);
		PROPS_ANIMALS.AddProp(PROP_SHEEP, 1000);
		PROPS_ANIMALS.AddProp(PROP_NONE, 1000);
		
		// Cliffs
		PROPS_LOOKOUTS.AddProp(PROP_CLIFF_TREE, 550);
		PROPS_LOOKOUTS.AddProp(PROP_REST_AREA, 350);
		// This entry's offset is added in world space when placed, so the sign sits 2.5 units
		// toward negative x from its template.
		PROPS_LOOKOUTS.AddProp(PROP_HIGHWAY_SIGN, 100, new Vector3(-2.5f, 0f, 0f));
		
		// Attach tiles to transition terrain
		TILE_TUNNEL_EXIT.terrainEnding = true;
		TILE_CLIFF_END.alwaysShow = true;
		TILE_CLIFF_END.terrainEnding = true;
		
		// Tiles whose transition is TERRAIN hand control back to NextTile, which either draws from
		// the current terrain or switches terrain. The city block instead goes to an intersection
		// with weight 10 against 90.
		TILE_FOREST.AddTransition(TERRAIN, 100);
		TILE_FOREST_2.AddTransition(TERRAIN, 100);
		TILE_RURAL_BUILDING.AddTransition(TERRAIN, 100);
		TILE_CITY_BLOCK.AddTransition(TERRAIN, 90);
		TILE_CITY_BLOCK.AddTransition(TILE_INTERSECTION, 10);
		TILE_INTERSECTION.AddTransition(TERRAIN, 100);
		TILE_GRASS.AddTransition(TERRAIN, 100);
		TILE_TUNNEL_ENTRANCE.AddTransition(TILE_TUNNEL, 100);
		// Tunnels repeat with weight 960 against 40 for the exit. The exit leads to NEW_TERRAIN,
		// which forces a different terrain after the tunnel.
		TILE_TUNNEL.AddTransition(TILE_TUNNEL, 1000-TERRAIN_CHANGE_CHANCE);
		TILE_TUNNEL.AddTransition(TILE_TUNNEL_EXIT, TERRAIN_CHANGE_CHANCE); // chance to end tunnel
		TILE_TUNNEL_EXIT.AddTransition(NEW_TERRAIN, 100);
		TILE_DESERT.AddTransition(TERRAIN, 100);
		TILE_FARM.AddTransition(TERRAIN, 100);
		TILE_BARN_LEFT.AddTransition(TERRAIN, 100);
		TILE_BARN_RIGHT.AddTransition(TERRAIN, 100);
		TILE_BRIDGE.AddTransition(TERRAIN, 100);
		// Cliff transition weights sum to 1000: 960*3/8 = 360 each for the plain and alt cliff,
		// 960/4 = 240 for the lookout, plus 40 for the cliff end. The alt cliff and the lookout
		// always return to the plain cliff.
		TILE_CLIFF.AddTransition(TILE_CLIFF, (1000-TERRAIN_CHANGE_CHANCE)*3/8);
		TILE_CLIFF.AddTransition(TILE_CLIFF_ALT, (1000-TERRAIN_CHANGE_CHANCE)*3/8);
		TILE_CLIFF.AddTransition(TILE_LOOKOUT, (1000-TERRAIN_CHANGE_CHANCE)/4);
		TILE_CLIFF_ALT.AddTransition(TILE_CLIFF, 1000);
		TILE_LOOKOUT.AddTransition(TILE_CLIFF, 1000);
		TILE_CLIFF.AddTransition(TILE_CLIFF_END, TERRAIN_CHANGE_CHANCE); // chance to end cliff
		TILE_CLIFF_END.AddTransition(NEW_TERRAIN, 100);
		
		// Registers every tile under its own terrain so that a terrain's GetTransition can hand
		// out its tiles. It also totals the terrain weights into cumulativeWeight (620), once for
		// the whole program.
		foreach (Terrain terrain in TERRAINS) {
			cumulativeWeight += terrain.weight;
			foreach(Tile tile in TILES) {
				if (tile.terrain == terrain) {
					terrain.AddTransition(tile);
				}
			}
		}
	}
	
	/**
	 * Make a new road machine.
	 */
	public RoadMachine() {
		// Starts with farm as the terrain but forest (TILES[0]) as the tile. Forest's only
		// transition is TERRAIN, and the counter starts at 0.
		currentTerrain = TERRAIN_FARM;
		currentTile = TILES[0];
	}
	
	/// <summary>
	/// Loads a tile prefab by name without touching the machine's state. The flag that NextTile
	/// fills from alwaysShow is set to false here.
	/// </summary>
	public TileObject PreviousTile(string tileName) {
		GameObject prefab = Resources.Load(tileName) as GameObject;
		TileObject res = new TileObject(prefab, tileName, false);
		return res;
	}
	
	/**
	 * Retrieves the next road tile as a game object, first
	 * changing terrain randomly.
	 */
	public TileObject NextTile() {
		// The flag is true once more than MIN_TILES_PER_TERRAIN tiles have passed since the last
		// change; how the tile uses it is up to Tile.GetTransition.
		Tile possibleTransition = currentTile.GetTransition ((tilesSinceLastChange > MIN_TILES_PER_TERRAIN));
		
		bool ended = false;
		
		// NEW_TERRAIN comes from ending tiles such as the tunnel exit or the cliff end, and it
		// forces a switch whatever the counter says.
		if(possibleTransition == NEW_TERRAIN) {
			
			ended = true;
		}
		
		// With a forced end the switch is certain. With plain TERRAIN it happens with chance 40 in
		// 1000 per tile, and only once the counter exceeds 10. Otherwise the next tile is drawn
		// from the current terrain and the counter grows.
		if(possibleTransition == TERRAIN || ended) {
			// We can change terrain
			if(ended || (UnityEngine.Random.Range(0,1000) < TERRAIN_CHANGE_CHANCE && tilesSinceLastChange > MIN_TILES_PER_TERRAIN)) {
				// Change terrain
				tilesSinceLastChange = 0;
				
				// Check all the terrains
				int rand = ended ? cumulativeWeight - currentTerrain.weight : cumulativeWeight;
				// A forced switch leaves the current terrain's weight out of the range and skips
				// that terrain in the loop. Ending a cliff (100): rand is drawn from 0..519. If it
				// is 350, it drops past country to 250, city to 150 and tunnel (60) to 90, and 90
				// < 100 picks desert. A random switch may pick the same terrain again and still
				// resets the counter.
				rand = UnityEngine.Random.Range(0,rand);
				foreach(Terrain terrain in TERRAINS) {
					if (ended && terrain == currentTerrain) {
						continue;
					}
					
					if(rand < terrain.weight) {
						currentTerrain = terrain;
						break;
					}
					rand -= terrain.weight;
				}
				
				// The first tile of the new terrain comes from the terrain's own list, not from
				// the previous tile's transitions.
				possibleTransition = currentTerrain.GetTransition();
			} else {			
				possibleTransition = currentTerrain.GetTransition ();
				tilesSinceLastChange++;
			}
		} else {
			// A tile reached by a direct transition, such as the next tunnel or cliff piece, still
			// counts toward the terrain's minimum.
			tilesSinceLastChange++;
		}
		
		// Build tile object
		currentTile = possibleTransition;
		
		// Resources.Load only loads the prefab; instantiating it is left to whoever receives the
		// TileObject.
		GameObject prefab = Resources.Load(currentTile.name) as GameObject;
		
		TileObject res = new TileObject(prefab, currentTile.name, currentTile.alwaysShow);
		return res;
	}
	
	/// <summary>
	/// Picks uniformly from TILES, ignoring weights, transitions and the current terrain, so
	/// zero-weight tiles such as the intersection can come back. It does not change the machine's
	/// state.
	/// </summary>
	public GameObject RandomTile() {
		// Randomly generate a tile
		int tileIndex = UnityEngine.Random.Range (0, TILES.Length); 
		
		Tile nextTile = TILES [tileIndex];
		
		return Resources.Load (nextTile.name) as GameObject;
	}
	
	/// <summary>
	/// Replaces placeholder objects with random props. Each object that ApplyToTree hands over for
	/// the "Template" argument is matched to a PropSet by its name up to the first space. It then
	/// gets an instance of the drawn prop as a child and is hidden.
	/// </summary>
	public void PopulateWithProps(GameObject parent) {
		// Look for templates
		Constants.ApplyToTree (parent, (GameObject gameObject) => {
			// Check prop name
			string type = gameObject.name;
			// For example, "Shrub (2)" becomes "Shrub", and a name with no space is used whole.
			int start = type.IndexOf(" ");
			if(start != -1) {
				type = type.Substring(0,start);
			}
			
			Vector3 offset = Vector3.zero;
			// A null prop means the name matched no set or the draw hit an empty entry. The
			// template is still hidden afterwards, which needs a Renderer on it.
			GameObject prop = RandomProp(type, out offset);
			
			if(prop != null) {
				// Transform or move the prop
				GameObject propInstance = GameObject.Instantiate(prop);
				
				// Colliders on scenery are turned off, so props can't be hit.
				Collider collider = propInstance.GetComponent<Collider>();
				if(collider != null) {
					collider.enabled = false;
				}
				
				// Assigning a parent keeps the world rotation and rewrites localRotation, so the
				// prefab's own rotation is saved and restored to make it relative to the template.
				// The world-space offset is applied before parenting.
				Quaternion originalLocalRotation = propInstance.transform.localRotation;
				propInstance.transform.position = gameObject.transform.position +  offset;
				propInstance.transform.parent = gameObject.transform;
				
				propInstance.transform.localRotation = originalLocalRotation;
				
				// The "Prop" tag has to exist in the project's tag list.
				propInstance.tag = "Prop";
			}
			
			// Hide the template
			gameObject.GetComponent<Renderer>().enabled = false;
		}, "Template");
	}

	/// <summary>
	/// Adds cloud instances as children of parent, but only when the terrain of the tile from the
	/// latest NextTile has hasClouds set; call it after NextTile for the same tile.
	/// </summary>
	public void AddClouds(GameObject parent) {
		if(currentTile.terrain.hasClouds) {
			int count = UnityEngine.Random.Range(CLOUDS_MIN_PER_TILE,CLOUDS_MAX_PER_TILE);
			for(int i=0;i<count;i++){
				// Float Range includes both ends, so x in -40..40 and y in 0..10 give local
				// positions from (-35, 6) to (45, 16) at z 0.
				float x = UnityEngine.Random.Range(-CLOUD_X_SPREAD,CLOUD_X_SPREAD);
				float y = UnityEngine.Random.Range(0,CLOUD_Y_RANDOM_ADDITIONAL);
				
				Vector3 pos = new Vector3(CLOUD_START_X + x,CLOUD_START_Y + y,0f);
				int cloudPrefabIndex = UnityEngine.Random.Range(0,CLOUD_PREFABS.Length);
				string cloudPrefab = CLOUD_PREFABS[cloudPrefabIndex];
				
				// Each cloud is instantiated at the origin and positioned locally after parenting,
				// so pos is measured from the tile.
				GameObject newObj = GameObject.Instantiate(Resources.Load<GameObject>(cloudPrefab), Vector3.zero, Quaternion.identity);
				newObj.transform.parent = parent.transform;
				newObj.transform.localPosition = pos;
			}
		}
	}
	
	/// <summary>
	/// Returns an uninstantiated prefab and its offset. Take the desert set (none 250, rock 400,
	/// cactus 1 100, cactus 2 250): a roll of 700 passes none (450 left) and rock (50 left) and
	/// lands on cactus 1.
	/// </summary>
	public GameObject RandomProp(string type, out Vector3 offset) {
		PropSet set = null;
		if(PROP_SETS.ContainsKey(type)) {
			set = PROP_SETS[type];
		}
		if(set == null) {
			// Type can't be found!
			offset = Vector3.zero;
			return null;
		} else {
			Prop prop = set.GetProp();
			// An empty set returns null and a PROP_NONE entry has a null name; both give a null
			// prefab with zero offset.
			if(prop == null || prop.name == null) {
				offset = Vector3.zero;
				return null;
			} else {
				offset = prop.offset;
				return Resources.Load(prop.name) as GameObject;
			}
		}
	}
}
