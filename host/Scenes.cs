/*
 * Builds the four game scenes in code; Game.Setup registers them as build indices 0 to 3. Each
 * builder creates the scene's GameObjects, adds the behaviours and assigns their public fields
 * from the Prefabs helpers and static prefab fields, imported with using static. Small helpers
 * make the tagged main camera, the fade overlay, RectTransform UI objects, and buttons whose
 * onClick goes to a controller method. Each scene gets a SceneFader, and Road also hands the
 * MainGame the prefabs Register made.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Prefabs;

// The scene builders, one per build index: the objects each scene holds, wired as the scene file would wire them.
public static class Scenes
{
    // 0: the road, with the title, the game and the end-of-game buttons.
    public static void Road()
    {
        var main = new GameObject("Main Game");
        MainGame game = main.AddComponent<MainGame>();
        main.AddComponent<AudioSource>().clip = Clip("Coin");
        // Adds a SceneFader whose overlay is a root "Fade" object with a CanvasGroup.
        Fader(main);

        // The player starts at (5.25, 0.025, -5), right of centre on a road spanning x 0 to 9,
        // with the same size as the smallest car.
        GameObject player = Shape("Player", null, new Vector3(5.25f, 0.025f, -5f), new Vector3(1f, 0.9f, 2f));
        player.tag = "Player";
        player.AddComponent<BoxCollider>();
        Rigidbody body = player.AddComponent<Rigidbody>();
        body.mass = 1000f;
        AudioSource engine = player.AddComponent<AudioSource>();
        engine.clip = Clip("Engine");
        engine.loop = true;
        // Not played on awake, so the engine sound waits until PlayerCar starts it.
        engine.playOnAwake = false;
        PlayerCar car = player.AddComponent<PlayerCar>();
        // The camera comes after the player, so that the recorder on it still runs while the player goes at a scene change.
        Camera camera = MainCamera(new Vector3(4.5f, 2.5f, -12f), new Vector3(5f, 0f, 0f));
        car.cameraController = camera.gameObject.AddComponent<CameraController>();
        camera.gameObject.AddComponent<PinchZoom>();
        car.videoRecorder = camera.gameObject.AddComponent<iVidCapPro>();
        car.wheelParent = Wheels(player);
        // As with other cars, the first two colliders are front left and front right, in the order
        // Wheels adds them.
        WheelCollider[] wheels = car.wheelParent.GetComponentsInChildren<WheelCollider>();
        car.frontLeft = wheels[0];
        car.frontRight = wheels[1];
        // A floor matching a road surface's size lies under the player's start, at the same z of
        // -5.
        car.floor = Shape("Floor", null, new Vector3(4.5f, -0.05f, -5f), new Vector3(9f, 0.1f, 16f));
        car.mainGameObject = game;
        car.squealClip = Clip("Squeal");
        car.skidPrefab = Skid;
        car.bikeSkidPrefab = BikeSkid;
        car.playerController = new GameObject("Player Controller");
        // Placed at the player so the spring joint starts at rest, with no jolt on the first
        // frame.
        car.playerController.transform.position = player.transform.position;
        car.playerControllerRigidBody = car.playerController.AddComponent<Rigidbody>();
        car.playerControllerRigidBody.isKinematic = true;
        car.playerControllerSpringJoint = car.playerController.AddComponent<SpringJoint>();
        car.playerControllerSpringJoint.connectedBody = body;
        // A stiff spring and damper join the kinematic controller to the player's body, so moving
        // the controller drags the car.
        car.playerControllerSpringJoint.spring = 25000f;
        car.playerControllerSpringJoint.damper = 4000f;

        GameObject panel = UI("Buttons", null);
        panel.AddComponent<Animator>();
        game.playAgainButton = MakeButton("Play", panel, game.PlayAgain);
        game.chooseCarButton = MakeButton("Choose Car", panel, game.ChooseCar);
        game.unlockCarButton = MakeButton("Unlock Car", panel, game.UnlockCar);
        // Only the unlock button gets the Image and FlashButtonScript, and both the unlock and ad
        // buttons get a CanvasGroup.
        game.unlockCarButton.gameObject.AddComponent<CanvasGroup>();
        game.unlockCarButton.gameObject.AddComponent<Image>();
        game.unlockCarButton.gameObject.AddComponent<FlashButtonScript>();
        game.watchAdButton = MakeButton("Watch Ad", panel, game.ShowRewardedAd);
        game.watchAdButton.gameObject.AddComponent<CanvasGroup>();
        // Both show only when MainGame decides they may (at the title and at the end of a drive).
        game.unlockCarButton.enabled = false;
        game.watchAdButton.enabled = false;
        game.rankingsButton = MakeButton("Rankings", panel, game.ShowLeaderboard).gameObject;
        // The rankings button starts inactive.
        game.rankingsButton.SetActive(false);
        // The Replay button is not kept in any field; it is only wired to ShareGif.
        MakeButton("Replay", panel, car.ShareGif);
        game.buttonPanel = panel;

        car.replayTexture = UI("Replay Video", null);
        car.replayTexture.AddComponent<RawImage>();
        car.mediaPlayerCtrl = car.replayTexture.AddComponent<MediaPlayerCtrl>();
        car.replayButtons = new[] {
            MakeButton("Replay Share", car.replayTexture, car.ClickButtonReplayShare).gameObject,
            MakeButton("Replay Close", car.replayTexture, car.ClickButtonReplayClose).gameObject };
        // The share and close buttons and the video surface itself all start inactive.
        foreach (GameObject b in car.replayButtons) b.SetActive(false);
        car.replayTexture.SetActive(false);

        car.gifPreview = new GameObject("GifPreview").AddComponent<GifPreview>();
        car.gifPreview.parentPanel = UI("Gif Panel", null);
        car.gifPreview.previewRawImage = UI("Gif Image", car.gifPreview.parentPanel).AddComponent<RawImage>();
        car.gifPreview.mainGame = game;
        // The gif preview is given the button panel as the object whose inset it matches.
        car.gifPreview.matchInsetOfObject = panel;

        // Score and coins texts sit at the root; the high-score box starts hidden, while the to-go
        // box stays active.
        game.scoreText = MakeText("Score", null);
        game.coinsText = MakeText("Coins", null);
        game.highScoreContainer = UI("High Score Box", null);
        game.highScoreContainer.AddComponent<Animator>();
        game.highScoreText = MakeText("High Score", game.highScoreContainer);
        game.highScoreContainer.SetActive(false);
        game.toGoContainer = UI("To Go Box", null);
        game.toGoContainer.AddComponent<Animator>();
        game.toGoText = MakeText("To Go", game.toGoContainer);

        // A copy at build time, so cars added to Constants.carPrefabs later show only after the
        // scene is built again.
        game.carPrefabs = Constants.carPrefabs.ToArray();
        game.player = player;
        game.playerCar = car;
        game.roadTilePrefab = RoadTile;
        game.initialRoad = new GameObject("Initial Road");
        game.routeMarkerPrefab = RouteMarker;
        game.highScorePrefab = HighScoreMarker;
        game.coinPrefab = Coin;
        game.titleObject = new GameObject("Title");
        game.gameCamera = camera.gameObject;
        game.mainCamera = camera;
        game.light = new GameObject("Light").AddComponent<Light>();
        // Three horn clips for MainGame to choose among.
        game.hornHonks = new[] { Clip("Horn 1"), Clip("Horn 2"), Clip("Horn 3") };
        game.titleMusicClip = Clip("Title Music");
    }

    // 1: choose a car from a row of parked cars.
    public static void Chooser()
    {
        var chooser = new GameObject("Car Chooser");
        CarChooserController c = chooser.AddComponent<CarChooserController>();
        Fader(chooser);
        // The camera at (6, 0.75, 0) is turned -90 degrees about y, facing -x along the row of
        // cars, and the Scroller on it is what moves it.
        c.scroller = MainCamera(new Vector3(6f, 0.75f, 0f), new Vector3(0f, -90f, 0f)).gameObject.AddComponent<Scroller>();
        c.parkingTilePrefab = ParkingTile;
        c.carsHolder = new GameObject("Cars");
        c.carNamePrefab = CarName;
        c.selectorPrefab = Selector;
        c.toGoParent = UI("To Go Box", null);
        c.toGoText = MakeText("To Go", c.toGoParent);
        c.titleMusicClip = Clip("Title Music");
        c.pullAwayClip = Clip("Pull Away");
        // Choose and Cancel are root buttons, not kept in fields.
        MakeButton("Choose", null, c.ChooseCar);
        MakeButton("Cancel", null, c.CancelChoosing);
    }

    // 2: win a new car for 100 coins, watched by walkers and onlookers.
    public static void NewCar()
    {
        var go = new GameObject("New Car");
        NewCarController n = go.AddComponent<NewCarController>();
        Fader(go);
        // This camera is not handed to the controller.
        MainCamera(new Vector3(0f, 2f, -6f), new Vector3(10f, 0f, 0f));
        n.newCarSound = go.AddComponent<AudioSource>();
        n.newCarSound.playOnAwake = false;
        n.newCarSound.clip = Clip("New Car");
        n.tryAgainClip = Clip("Try Again");
        n.carHolder = new GameObject("Car Holder");
        n.carNameHolder = new GameObject("Car Name");
        // The name font is a child of the "Car Name" holder.
        n.voxelFont = Obj("Name", n.carNameHolder).AddComponent<VoxelFont>();
        n.unlockText = new GameObject("Unlock Text").AddComponent<VoxelFont>();
        n.unlockText.text = "New Car!";
        n.coinsText = MakeText("Coins", null);
        n.scene = new GameObject("Stage");
        for (int i = 0; i < 2; i++) {
            // With i of 0 and 1, walkers stand at x -2 and 2, and onlookers at x -2.5 and 1.5, one
            // unit further back in z.
            GameObject walker = Shape("Walker", n.scene, new Vector3(i * 4f - 2f, 0f, 2f), new Vector3(0.4f, 1.6f, 0.4f));
            Rigidbody body = walker.AddComponent<Rigidbody>();
            SpringWalker springWalker = walker.AddComponent<SpringWalker>();
            GameObject spring = Obj("Spring", walker);
            // The Spring child joins to its own walker's body, and PersonSpring is told which
            // SpringWalker it belongs to.
            spring.AddComponent<SpringJoint>().connectedBody = body;
            spring.AddComponent<PersonSpring>().springWalker = springWalker;

            GameObject onlooker = Shape("Onlooker", n.scene, new Vector3(i * 4f - 2.5f, 0f, 3f), new Vector3(0.4f, 1.6f, 0.4f));
            // The head is a child placed 0.6 up in the onlooker's local space, squashed to a
            // quarter height.
            onlooker.AddComponent<WatchCar>().head = Shape("Head", onlooker, new Vector3(0f, 0.6f, 0f), new Vector3(1f, 0.25f, 1f)).transform;
            // Each onlooker follows the walker made in the same pass of the loop.
            onlooker.AddComponent<DudeFollower>().dude = walker;
        }
        MakeButton("Buy", null, n.BuyCar);
        MakeButton("Play", null, n.Play);
        MakeButton("Close", null, n.Close);
    }

    // 3: coins for a watched ad: a truck drives into a parked car and the coins burst out.
    public static void Coins()
    {
        var go = new GameObject("Get Coins");
        GetCoinsController g = go.AddComponent<GetCoinsController>();
        Fader(go);
        MainCamera(new Vector3(6f, 3f, 6f), new Vector3(20f, -90f, 0f));
        // The truck starts at the origin; the parked car, tagged "Car", stands 10 units along z,
        // and the coins wait at z 9, just in front of it.
        g.truck = Shape("Truck", null, new Vector3(0f, 0.6f, 0f), new Vector3(1.2f, 1.2f, 3f));
        g.truck.AddComponent<BoxCollider>();
        g.truck.AddComponent<Rigidbody>();
        g.truck.AddComponent<JustDrive>().speed = 5f;
        g.crate = Obj("Crate", g.truck).AddComponent<Rigidbody>();
        // Crate and door start kinematic, so they stay fixed to the truck.
        g.crate.isKinematic = true;
        g.door = Obj("Door", g.truck).AddComponent<Rigidbody>();
        g.door.isKinematic = true;
        GameObject parked = Shape("Parked Car", null, new Vector3(0f, 0.5f, 10f), new Vector3(1f, 1f, 2f));
        parked.tag = "Car";
        parked.AddComponent<BoxCollider>();

        GameObject exploding = new GameObject("Exploding Coins");
        exploding.transform.position = new Vector3(0f, 0.5f, 9f);
        CoinsExplosion explosion = exploding.AddComponent<CoinsExplosion>();
        explosion.controller = g;
        // The explosion and the controller share the same Coins object.
        explosion.coins = g.coins = Obj("Coins", exploding);
        // Five coins, each with its own body and CoinKicker.
        for (int i = 0; i < 5; i++) {
            GameObject coin = Obj("Coin", g.coins);
            coin.AddComponent<Rigidbody>();
            coin.AddComponent<CoinKicker>();
        }

        g.amountText = new GameObject("Amount");
        g.amountText.AddComponent<VoxelFont>();
        g.buttonPanel = UI("Buttons", null);
        g.playButton = MakeButton("Play", g.buttonPanel, g.Play).gameObject;
        g.winCarButton = MakeButton("Win Car", g.buttonPanel, g.UnlockCar).gameObject;
        g.coinsText = MakeText("Coins", null);
        g.toGoContainer = UI("To Go Box", null);
        g.toGoContainer.AddComponent<Animator>();
        g.toGoText = MakeText("To Go", g.toGoContainer);
    }

    static Camera MainCamera(Vector3 position, Vector3 euler)
    {
        var go = new GameObject("Main Camera");
        // The "MainCamera" tag is what lets Camera.main find it.
        go.tag = "MainCamera";
        go.transform.position = position;
        go.transform.rotation = Quaternion.Euler(euler);
        return go.AddComponent<Camera>();
    }

    static void Fader(GameObject go)
    {
        go.AddComponent<SceneFader>().overlay = UI("Fade", null).AddComponent<CanvasGroup>();
    }

    static GameObject UI(string name, GameObject parent)
    {
        GameObject go = Obj(name, parent);
        // Gives the object a RectTransform, so it is laid out as UI.
        go.AddComponent<RectTransform>();
        return go;
    }

    static Button MakeButton(string name, GameObject parent, UnityAction onClick)
    {
        Button button = UI(name, parent).AddComponent<Button>();
        // Each button calls only the one method it is given.
        button.onClick.AddListener(onClick);
        return button;
    }

    static Text MakeText(string name, GameObject parent) { return UI(name, parent).AddComponent<Text>(); }
}
