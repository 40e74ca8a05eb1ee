/*
 * Builds every prefab the game's scripts expect as plain GameObjects, wiring in only the children,
 * components, tags and field values those scripts read, and hands them to Engine. Register builds
 * them only on its first call and keeps them in a static dictionary keyed by resource path, so
 * every later call registers the same objects again after an Engine.Reset. Road tiles, cars and
 * hazards are reached by path through that dictionary. The nine loose prefabs are reached through
 * the public static fields, which stay null until Register has run once. Scenes reuses the Obj,
 * Shape, Clip and Wheels helpers.
 */
using System.Collections.Generic;
using UnityEngine;

// The prefab assets: blank shapes with just the children, components, tags and field values the scripts look up.
public static class Prefabs
{
    /// <summary>
    /// Filled by Make and read by Scenes as prefab references, so scenes must be built only after
    /// Register has run.
    /// </summary>
    public static GameObject Coin, Skid, BikeSkid, RouteMarker, HighScoreMarker, RoadTile, ParkingTile, Selector, CarName;

    /// <summary>
    /// Null until the first Make; it is never cleared, so each later Register call reuses the same
    /// GameObjects rather than building new ones.
    /// </summary>
    static Dictionary<string, GameObject> resources;

    // Tile name, tag, then the prop templates its terrain uses (RoadMachine matches a template's first word to a prop set).
    static readonly string[][] TILES = {
        new[] { "Forest", null, "Tree 1", "Tree 2", "Shrub 1", "Sign 1" },
        new[] { "Forest 2", null, "Tree 1", "Shrub 1", "Tree 2", "Shrub 2" },
        new[] { "Rural Building", null, "RBuilding 1", "Tree 1" },
        new[] { "Grass", null, "Shrub 1", "Sign 1" },
        new[] { "City Block", null, "Building 1", "Building 2" },
        new[] { "Intersection", null, "Building 1" },
        new[] { "Tunnel Entrance", "Dark" },
        new[] { "Tunnel", "Dark" },
        new[] { "Desert", null, "Desert 1", "Desert 2" },
        new[] { "Farm", null, "Field 1", "Animal 1" },
        new[] { "Barn Left", null, "Barn 1", "Field 1" },
        new[] { "Barn Right", null, "Field 1", "Barn 1" },
        new[] { "Bridge", "Fog" },
        new[] { "Cliff", null, "Tree 1" },
        new[] { "Cliff Alt", null, "Tree 1" },
        new[] { "Lookout", null, "Lookout 1" },
        new[] { "Cliff End", null, "Tree 1" },
    };

    // Made once, as Unity's assets are (Constants keeps the cars it loaded), and registered again after each Engine.Reset.
    public static void Register()
    {
        if (resources == null) Make();
        // Keys are resource-style paths such as "RoadTiles/RoadTile Forest", "Cars/Sedan" or
        // "Hazards/Traffic Cones".
        foreach (var r in resources) Engine.RegisterAsset(r.Key, r.Value);
    }

    static void Make()
    {
        resources = new Dictionary<string, GameObject>();
        // Each key adds the tile name to the GameObject name Tile gives, so "Forest" becomes
        // "RoadTiles/RoadTile Forest".
        foreach (string[] t in TILES) resources["RoadTiles/RoadTile " + t[0]] = Tile(t);

        // These arrays run in parallel with Constants.CAR_PREFAB_NAMES by index, so that array
        // must hold no more than seven names or the loop runs past their ends.
        float[] frequencies = { 3f, 3f, 2f, 2f, 1f, 1f, 1f };
        Vector3[] sizes = { new Vector3(1f, 0.9f, 2f), new Vector3(1.1f, 0.9f, 2.4f), new Vector3(1.2f, 1.1f, 2.8f),
            new Vector3(1.2f, 1.3f, 2.6f), new Vector3(1.1f, 0.9f, 2.4f), new Vector3(0.5f, 0.9f, 1.4f), new Vector3(1.3f, 1.6f, 5f) };
        for (int i = 0; i < Constants.CAR_PREFAB_NAMES.Length; i++)
            resources["Cars/" + Constants.CAR_PREFAB_NAMES[i]] = Car(Constants.CAR_PREFAB_NAMES[i], frequencies[i], sizes[i]);
        // The dictionary indexer throws if any of these six names is missing from
        // Constants.CAR_PREFAB_NAMES, so they must all be built above first.
        Extras(resources["Cars/Sedan"], resources["Cars/Pickup Truck"], resources["Cars/Van"], resources["Cars/Police Car"],
            resources["Cars/Motorbike"], resources["Cars/Bus"]);

        // Arguments are frequency, length along the road, and number of pieces; Traffic Cones puts
        // 3 pieces over 4 units.
        resources["Hazards/Traffic Cones"] = Hazard("Traffic Cones", 2f, 4f, 3);
        resources["Hazards/Road Barrier"] = Hazard("Road Barrier", 1f, 1f, 1);
        resources["Hazards/Hay Bales"] = Hazard("Hay Bales", 1f, 3f, 2);

        Coin = Shape("Coin", null, Vector3.zero, new Vector3(0.5f, 0.5f, 0.1f));
        Coin.tag = "Coin";
        // A trigger collider, so the player passes through the coin instead of striking it.
        Coin.AddComponent<BoxCollider>().isTrigger = true;
        Coin.AddComponent<CoinController>();
        Coin.AddComponent<CoinSpin>();

        // The two skid prefabs differ only in their names.
        Skid = new GameObject("Skid");
        Skid.AddComponent<SkidController>();
        BikeSkid = new GameObject("Bike Skid");
        BikeSkid.AddComponent<SkidController>();

        RouteMarker = new GameObject("Route Marker");
        RouteMarker.transform.localScale = new Vector3(0.2f, 0.01f, 1f);

        HighScoreMarker = Shape("High Score Marker", null, Vector3.zero, new Vector3(9f, 2f, 0.2f));
        HighScoreMarker.AddComponent<AudioSource>().clip = Clip("High Score");
        GameObject confetti = Obj("Confetti", HighScoreMarker);
        confetti.AddComponent<ParticleSystem>().maxParticles = 100;
        confetti.AddComponent<HighScoreConfettiScript>();

        RoadTile = new GameObject("Road Tile");
        RoadTile.transform.localScale = new Vector3(9f, 1f, 16f);

        ParkingTile = Shape("Parking Tile", null, Vector3.zero, new Vector3(9f, 0.1f, 16f));

        Selector = new GameObject("Selector");
        Selector.AddComponent<BoxCollider>();

        CarName = new GameObject("Car Name");
        CarName.AddComponent<VoxelFont>();
        CarName.AddComponent<FloatScript>();

        // These nine are not in the resources dictionary, so Register never registers them by
        // path; they are handed to Engine here once, when they are built.
        foreach (GameObject go in new[] { Coin, Skid, BikeSkid, RouteMarker, HighScoreMarker, RoadTile, ParkingTile, Selector, CarName })
            Engine.MakeAsset(go);
    }

    public static GameObject Obj(string name, GameObject parent)
    {
        var go = new GameObject(name);
        // Passing false keeps the child's local transform as it is, so the positions and scales
        // set by callers stay relative to the parent.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }

    // A blank shape: a unit-cube mesh placed and scaled.
    public static GameObject Shape(string name, GameObject parent, Vector3 localPosition, Vector3 localScale)
    {
        GameObject go = Obj(name, parent);
        go.transform.localPosition = localPosition;
        go.transform.localScale = localScale;
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>();
        return go;
    }

    /// <summary>
    /// Clips load from a "Sounds/" folder under Resources; a missing name gives a null clip rather
    /// than an error.
    /// </summary>
    public static AudioClip Clip(string name) { return Resources.Load<AudioClip>("Sounds/" + name); }

    // A tile's child 0 is its body, whose child 0 is the road surface.
    static GameObject Tile(string[] t)
    {
        var tile = new GameObject("RoadTile " + t[0]);
        // A null tag entry leaves the tile's default tag; only the tunnels ("Dark") and the bridge
        // ("Fog") set one.
        if (t[1] != null) tile.tag = t[1];
        GameObject body = Obj("Body", tile);
        // Centred at x 4.5 with width 9, the surface spans x 0 to 9, has its top at y 0 (centre
        // -0.05, height 0.1), and runs z -8 to 8.
        GameObject road = Shape("Road", body, new Vector3(4.5f, -0.05f, 0f), new Vector3(9f, 0.1f, 16f));
        road.tag = "Ground";
        road.AddComponent<BoxCollider>();
        // Templates alternate sides: even i goes left at x -3, odd i goes right at x 12, and z is
        // (i-3)*4. For Forest that gives Tree 1 at (-3,1,-4), Tree 2 at (12,1,0), Shrub 1 at
        // (-3,1,4) and Sign 1 at (12,1,8). Tiles with only two entries get no templates.
        for (int i = 2; i < t.Length; i++)
            Shape(t[i], body, new Vector3(i % 2 == 0 ? -3f : 12f, 1f, (i - 3) * 4f), Vector3.one).tag = "Template";
        // Only the City Block tile gets a parking strip, left of the road at x -2.5, that
        // PlaceCarsScript works on.
        if (t[0] == "City Block") Shape("Parking", body, new Vector3(-2.5f, 0f, 0f), new Vector3(3f, 0.05f, 12f)).AddComponent<PlaceCarsScript>();
        return tile;
    }

    static GameObject Car(string name, float frequency, Vector3 size)
    {
        GameObject car = Shape(name, null, Vector3.zero, size);
        car.AddComponent<BoxCollider>();
        // The Rigidbody has to exist before Extras, which connects joints to it.
        car.AddComponent<Rigidbody>().mass = 1000f;
        AudioSource engine = car.AddComponent<AudioSource>();
        engine.clip = Clip(name + " Engine");
        engine.loop = true;
        NonPlayerCar npc = car.AddComponent<NonPlayerCar>();
        npc.carName = name;
        npc.velocity = 1f;
        npc.frequency = frequency;
        npc.handling = 1f;
        npc.damping = 4000f;
        // Relies on Wheels adding Front Left before Front Right, so the children come back in that
        // order.
        WheelCollider[] wheels = Wheels(car).GetComponentsInChildren<WheelCollider>();
        npc.frontLeft = wheels[0];
        npc.frontRight = wheels[1];
        return car;
    }

    public static GameObject Wheels(GameObject car)
    {
        GameObject wheels = Obj("Wheels", car);
        // Wheel positions are local to the Wheels child of the scaled car, so the car's size
        // scales them in the world.
        Obj("Front Left", wheels).AddComponent<WheelCollider>().transform.localPosition = new Vector3(-0.4f, -0.3f, 0.35f);
        Obj("Front Right", wheels).AddComponent<WheelCollider>().transform.localPosition = new Vector3(0.4f, -0.3f, 0.35f);
        return wheels;
    }

    // The parts some cars carry: skid smoke, stuff on the truck bed, a load inside, a light bar, riders and a second collider.
    static void Extras(GameObject sedan, GameObject pickup, GameObject van, GameObject police, GameObject bike, GameObject bus)
    {
        // Only the sedan gets skid particles.
        sedan.GetComponent<NonPlayerCar>().skidParticles = Obj("Skid Particles", sedan).AddComponent<ParticleSystem>();

        GameObject stuff = Obj("Stuff", pickup);
        GameObject box = Shape("Box", stuff, new Vector3(0f, 0.6f, -0.25f), new Vector3(0.5f, 0.3f, 0.2f));
        box.AddComponent<BoxCollider>();
        box.AddComponent<Rigidbody>().mass = 50f;
        // The box hangs off the pickup's body by a fixed joint, so it rides along until the joint
        // breaks.
        box.AddComponent<FixedJoint>().connectedBody = pickup.GetComponent<Rigidbody>();
        box.AddComponent<JointBreakScript>();
        box.AddComponent<CollisionSound>().crashSoundClips = new[] { Clip("Box Crash") };
        pickup.GetComponent<NonPlayerCar>().stuffOnTruckParent = stuff;

        GameObject inside = Shape("Inside", van, Vector3.zero, new Vector3(0.6f, 0.5f, 0.4f));
        inside.AddComponent<BoxCollider>();
        inside.AddComponent<Rigidbody>().mass = 50f;
        ConfigurableJoint joint = inside.AddComponent<ConfigurableJoint>();
        joint.connectedBody = van.GetComponent<Rigidbody>();
        // The load may slide up to 0.3 units, and the z drive springs it back toward its rest
        // place.
        joint.linearLimit = new SoftJointLimit { limit = 0.3f };
        joint.zDrive = new JointDrive { positionSpring = 100f, positionDamper = 10f };
        inside.AddComponent<InsideCar>();
        van.GetComponent<NonPlayerCar>().insideCarObject = inside;

        Shape("Light Bar", police, new Vector3(0f, 0.55f, 0f), new Vector3(0.6f, 0.1f, 0.1f)).AddComponent<FlashingLight>();

        bike.GetComponent<NonPlayerCar>().bike = true;
        // The bike and the bus each carry one rider, held in an array of one.
        bike.GetComponent<NonPlayerCar>().people = new[] { Person(bike) };
        bus.GetComponent<NonPlayerCar>().people = new[] { Person(bus) };
        bus.GetComponent<NonPlayerCar>().cameraAdjust = 1f;
        GameObject rear = Obj("Rear", bus);
        // The extra collider sits 0.4 units back along local z, on a child that
        // ChildColliderToParent is added to.
        rear.AddComponent<BoxCollider>().center = new Vector3(0f, 0f, -0.4f);
        rear.AddComponent<ChildColliderToParent>();
    }

    static GameObject Person(GameObject car)
    {
        GameObject person = Shape("Person", car, new Vector3(0f, 0.6f, 0f), new Vector3(0.3f, 0.5f, 0.15f));
        person.AddComponent<BoxCollider>();
        // Kinematic, so the rider is not pushed about by physics while it rides.
        person.AddComponent<Rigidbody>().isKinematic = true;
        person.AddComponent<Person>();
        return person;
    }

    // Pieces tagged "Car" (the player crashes only into cars) that RoadHazard sets free when hit.
    static GameObject Hazard(string name, float frequency, float length, int pieces)
    {
        var hazard = new GameObject(name);
        RoadHazard rh = hazard.AddComponent<RoadHazard>();
        rh.hazardName = name;
        rh.frequency = frequency;
        rh.length = length;
        for (int i = 0; i < pieces; i++) {
            // Pieces step backward along z by length/pieces: Traffic Cones at 0, -1.33 and -2.67;
            // Hay Bales at 0 and -1.5; Road Barrier at 0 alone.
            GameObject piece = Shape("Piece", hazard, new Vector3(0f, 0.4f, -i * length / pieces), new Vector3(0.8f, 0.8f, 0.8f));
            piece.tag = "Car";
            piece.AddComponent<BoxCollider>();
            // Kinematic pieces stay put until hit.
            piece.AddComponent<Rigidbody>().isKinematic = true;
            piece.AddComponent<HazardProp>();
        }
        return hazard;
    }
}
