/*
 * Builds the whole main scene in code and hands back handles to its key components. Build fills an
 * inactive Root with three kinds of objects: prefabs made by Prefab, managers and cameras as plain
 * objects, and UI under a canvas RectTransform. It also points the managers' fields at each other
 * and at those objects. Load is the only step that wakes anything. The private helpers keep each
 * kind of object's setup in one place. Add picks a UI or a plain object from its parent's type, so
 * anything added under the canvas, or under a UI child of it, gets a RectTransform.
 */
using System.Collections.Generic;
using GunBreaker.Gameplay.Blocks;
using GunBreaker.Gameplay.Blocks.Modifiers;
using GunBreaker.Gameplay.FX;
using GunBreaker.Gameplay.Player;
using GunBreaker.Gameplay.Weapons;
using GunBreaker.Managers;
using GunBreaker.UI;
using Unify;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part: the game's main scene, built in code the way the engine loads one. Every object is
/// created under an inactive root, its components are added and their fields set, and Load activates the root,
/// so every Awake sees its fields and all Awakes run before the first Start. Art is blank placeholders; prefabs
/// are plain objects marked as assets.
/// </summary>
public class GameScene
{
    public GameObject Root;
    public LevelsManager Levels;
    public BlockLineManager BlockLine;
    public PlayerActionManager Actions;
    public CoinsManager Coins;
    public PowerUpManager PowerUps;
    public SpeedManager Speed;
    public AdManager Ads;
    public CameraManager Cameras;
    public OfflineManager Offline;
    public WeaponManager Weapons;
    public RewardsManager Rewards;
    public Gun Gun;
    public GameObject NormalBlockPrefab, EndBlockPrefab;
    public GBExplodingProjectile BulletPrefab, RagePrefab;
    public LevelUpPopUp LevelUpPopUp;
    public Upgrade PowerCard;
    public TurretCard LeftTurretCard;

    /// <summary>Builds the scene, inactive: fields can still be changed before Load.</summary>
    public static GameScene Build()
    {
        var s = new GameScene();
        s.Root = new GameObject("Scene");
        // This must happen before the first child is created. Otherwise each component added to an
        // active root would run Awake at once, before Build has set its fields.
        s.Root.SetActive(false);
        Transform root = s.Root.transform;
        // The canvas is a RectTransform, so every Add under it, or under any UI object below it,
        // builds a UI object.
        RectTransform canvas = UI("Canvas", root);

        // Prefabs: the block destroy particles, the shots and their explosions, the blocks.
        var blockParticles = Prefab("BlockParticles");
        blockParticles.AddComponent<ParticleSystem>();
        blockParticles.AddComponent<destroyMe>().deathtimer = 1f;

        var explosion = Prefab("Explosion");
        explosion.AddComponent<ParticleSystem>();
        explosion.AddComponent<destroyMe>().deathtimer = 1f;
        // One explosion prefab serves both shot prefabs. The shots keep the ExplosionParticles
        // component, which is what GBExplodingProjectile.Hit instantiates.
        var explosionParticles = explosion.AddComponent<ExplosionParticles>();
        s.BulletPrefab = Projectile("Bullet", explosionParticles);
        s.RagePrefab = Projectile("RageBullet", explosionParticles);

        // Normal blocks get IDType 1 and 10 HP; end blocks get IDType 2 and 20 HP.
        s.NormalBlockPrefab = BlockPrefab("NormalBlock", 1, 10f, blockParticles);
        s.EndBlockPrefab = BlockPrefab("EndBlock", 2, 20f, blockParticles);
        // The modifier is added as a component on the end block's object and also appended to that
        // Block's Modifiers list, so only end blocks carry it.
        s.EndBlockPrefab.GetComponent<Block>().Modifiers.Add(s.EndBlockPrefab.AddComponent<EndBlockModifier>());
        // Both block prefabs are registered under the same resource path, one call each.
        EngineHost.RegisterResource("Prefabs/Blocks", s.NormalBlockPrefab);
        EngineHost.RegisterResource("Prefabs/Blocks", s.EndBlockPrefab);

        // Managers. LevelsManager comes first, so its Awake may wipe the saved progress before others read it.
        s.Levels = Add<LevelsManager>("LevelsManager", root);
        s.BlockLine = Add<BlockLineManager>("BlockLineManager", root);
        s.Ads = Add<AdManager>("AdManager", root);
        s.Coins = Add<CoinsManager>("CoinsManager", root);
        s.Actions = Add<PlayerActionManager>("PlayerActionManager", root);
        s.PowerUps = Add<PowerUpManager>("PowerUpManager", root);
        s.Speed = Add<SpeedManager>("SpeedManager", root);
        s.Cameras = Add<CameraManager>("CameraManager", root);
        s.Offline = Add<OfflineManager>("OfflineManager", root);
        s.Weapons = Add<WeaponManager>("WeaponManager", root);
        s.Rewards = Add<RewardsManager>("RewardsManager", root);
        Add<FBIntegrationManager>("FBIntegrationManager", root);
        var appsFlyer = Add<AppsFlyerManager>("AppsFlyerManager", root);
        appsFlyer.AppsFlyersKey = "DEV_KEY";
        appsFlyer.AndroidPackageName = "com.example.gunbreaker";
        // DeviceManager and SoundManager sit on the Toolbox's own object. GBProjectileActor.Fire
        // reaches DeviceManager through Toolbox.Instance.ResolveComponent.
        var toolbox = Add<Toolbox>("Toolbox", root);
        toolbox.gameObject.AddComponent<DeviceManager>();
        toolbox.gameObject.AddComponent<SoundManager>();

        // Cameras: the third-person rig is the main camera; the circle rig holds its camera in a child.
        var thirdPerson = Add<Camera>("ThirdPersonCamera", root);
        // The MainCamera tag makes this Camera.main, which FloatingText passes to every text it
        // shows.
        thirdPerson.tag = "MainCamera";
        thirdPerson.transform.position = new Vector3(0, 0, -20);
        var circle = Make("CircleCamera", root);
        Add<Camera>("Camera", circle.transform).transform.position = new Vector3(0, 20, -20);
        // The circle rig starts inactive, so only the third-person camera is active when the scene
        // loads.
        circle.SetActive(false);
        s.Cameras.ThirdPersonCamera = thirdPerson.transform;
        s.Cameras.CircleCamera = circle.transform;
        s.Cameras.CameraButtonImage = Add<Image>("CameraButton", canvas);
        s.Cameras.TPCameraButtonSprite = new Sprite();
        s.Cameras.CircleCameraButtonSprite = new Sprite();
        s.Cameras.TapHandWhiteCube = UI("TapHandWhiteCube", canvas);
        s.Cameras.CameraTapHandGO = UI("CameraTapHand", canvas).gameObject;
        // The tap hand starts hidden.
        s.Cameras.CameraTapHandGO.SetActive(false);
        s.Cameras.TapHandDelay = 3f;

        // The block line and its levels.
        s.BlockLine.BlockLineContainer = Make("BlockLine", root).transform;
        s.BlockLine.BlockLineContainer.position = new Vector3(0, 10, 0);
        s.BlockLine.NormalBlockPrefab = s.NormalBlockPrefab;
        s.BlockLine.EndBlockPrefab = s.EndBlockPrefab;
        s.BlockLine.EndBlockColor = Color.yellow;
        // Three levels with 4, 5 and 6 blocks per line (i is 0, 1, 2), each using the same white
        // and green pattern.
        for (int i = 0; i < 3; i++)
        {
            var level = new BlockLineManager.BlockLineLevelMeta { BlocksPerLine = 4 + i };
            level.BlockColorsPattern.Add(Color.white);
            level.BlockColorsPattern.Add(Color.green);
            s.BlockLine.Levels.Add(level);
        }

        // The player's gun, its turrets and the guns the player equips: the first, and one reachable at level 4.
        var shield = Prefab("ForceField");
        shield.AddComponent<MeshRenderer>();
        // Gun.Start equips the gun whose ID matches the saved key, which defaults to 0, so a first
        // run equips Gun0. Gun1 is not kept in a field; Gun tracks it in its own static list. Both
        // guns share one shield prefab.
        s.Gun = MakeGun("Gun0", 0, 0, root, shield);
        MakeGun("Gun1", 1, 4, root, shield);
        // The main gun's shots are 0.25 s apart and the turrets' 0.5 s. Actor halves these for the
        // rage shot, giving 0.125 s and 0.25 s.
        s.Actions.MainProjectileActor = Actor("MainGun", root, new Vector3(0, -10, 0), s.BulletPrefab, s.RagePrefab, 0.25f);
        s.Actions.LeftTurretActor = Actor("LeftTurret", root, new Vector3(-5, -10, 0), s.BulletPrefab, s.RagePrefab, 0.5f);
        s.Actions.RightTurretActor = Actor("RightTurret", root, new Vector3(5, -10, 0), s.BulletPrefab, s.RagePrefab, 0.5f);
        s.Actions.LeftTurretActor.gameObject.SetActive(false); // shown once their upgrade is bought
        s.Actions.RightTurretActor.gameObject.SetActive(false);
        // Only the normal bullet goes on the turret whitelist, not the rage bullet.
        s.Weapons.TurretProjectilesWhitelist.Add(s.BulletPrefab);

        // The shooting ring.
        s.Actions.ShootActionMode = PlayerActionManager.ShootActionModes.FixedShootsWithGunRate;
        s.Actions.TriggerArea = Add<Button>("TriggerArea", canvas);
        s.Actions.RingNeedle = UI("RingNeedle", canvas);
        s.Actions.RingGreenZone = Add<Image>("RingGreenZone", canvas);
        s.Actions.RingRedZone = Add<Image>("RingRedZone", canvas);
        s.Actions.PerfectTimesIndicator = Add<Text>("PerfectTimes", canvas);
        s.Actions.TextIndicatorsPlaceHolder = UI("TextIndicators", canvas);
        var textIndicator = Prefab("TextIndicator");
        // The AnimatedText's Text is a component on the same prefab object.
        textIndicator.AddComponent<AnimatedText>().TextComponent = textIndicator.AddComponent<Text>();
        s.Actions.TextIndicatorPrefab = textIndicator;

        // Levels, coins and the title screen.
        s.Levels.BlockLineManager = s.BlockLine;
        s.Levels.StartProfitPointsFactor = 1f;
        s.Levels.StartCoinsPerFragment = 1;
        s.Levels.ProfitPointsIncrease = 0.1f;
        s.Levels.CoinsPerFragmentIncrease = 0.1f;
        s.Levels.LineSpawnDelay = 1f;
        s.Levels.CurrentLevelText = Add<Text>("LevelText", canvas);
        s.Levels.CurrentLevelTarget = Add<Text>("LevelTarget", canvas);
        s.Levels.CurrentLevelTargetTemplate = "{0} blocks to go";
        s.Levels.LevelUpButton = Add<ButtonPointerDown>("LevelUpButton", canvas);
        s.Levels.LinesProgressFill = UI("LinesProgressFill", canvas);
        s.Levels.LinesProgressFillDuration = 0.3f;
        // The curve rises from 0 at time 0 to 1 at time 1, easing at both ends.
        s.Levels.LinesProgressFillEase = AnimationCurve.EaseInOut(0, 0, 1, 1);
        s.LevelUpPopUp = Add<LevelUpPopUp>("LevelUpPopUp", canvas);
        s.LevelUpPopUp.EarnedText = Add<Text>("Earned", s.LevelUpPopUp.transform);
        s.LevelUpPopUp.CollectText = Add<Text>("Collect", s.LevelUpPopUp.transform);
        s.LevelUpPopUp.CollectX3Text = Add<Text>("CollectX3", s.LevelUpPopUp.transform);
        s.LevelUpPopUp.StartReward = 100;
        s.LevelUpPopUp.DecimalPlaces = 2;
        s.LevelUpPopUp.RewardIncreasePerLevel = 0.1f;
        s.LevelUpPopUp.LineSpawnDelay = 1f;
        // A pop-up deactivated here stays inactive after Load, so its Awake does not run until it
        // is first shown.
        s.LevelUpPopUp.gameObject.SetActive(false);
        s.LevelUpPopUp.NewGunPopUp = Add<NewGunPopUp>("NewGunPopUp", canvas);
        s.LevelUpPopUp.NewGunPopUp.GunImage = Add<Image>("GunImage", s.LevelUpPopUp.NewGunPopUp.transform);
        s.LevelUpPopUp.NewGunPopUp.LineSpawnDelay = 1f;
        s.LevelUpPopUp.NewGunPopUp.gameObject.SetActive(false);
        // The listener is wired at build time, so pressing the level-up button calls
        // LevelUpPopUp.Show directly.
        s.Levels.LevelUpButton.onPressDown.AddListener(s.LevelUpPopUp.Show);
        s.Coins.CurrentCoinsText = Add<Text>("Coins", canvas);
        s.Coins.TotalCoinsText = Add<Text>("TotalCoins", canvas);
        s.Coins.CurrentCoinsDecimalPlaces = 2;
        s.Ads.PreloadingScreen = UI("PreloadingScreen", canvas);
        s.Ads.PreloadingTapToPlay = UI("TapToPlay", s.Ads.PreloadingScreen);
        s.Ads.PreloadingProgress = Add<Image>("PreloadingProgress", s.Ads.PreloadingScreen);
        s.Ads.PreloadingTime = 2f;
        s.Ads.SkipAdCountDownTimer = 5f;
        s.Ads.EnoughForTriggerReviewRequest = 5;
        s.Ads.RatePopUpTitle = "Enjoying the game?";
        s.Ads.RatePopUpMessage = "Please rate it.";
        s.Ads.RatePopUpRateButton = "Rate";
        s.Ads.RatePopUpDeclineButton = "No, thanks";
        s.Ads.RatePopUpRemindButton = "Later";
        s.Ads.NoAdsButtonGO = UI("NoAdsButton", canvas).gameObject;

        // Timed power-ups, their buttons, pop-ups and indicators.
        PowerUpManager p = s.PowerUps;
        p.TapHand = UI("TapHand", canvas);
        var furyPopUp = Add<PowerUpPopUp>("PowerUpPopUp", canvas);
        furyPopUp.CollectText = Add<Text>("Collect", furyPopUp.transform);
        furyPopUp.CollectX3Text = Add<Text>("CollectX3", furyPopUp.transform);
        furyPopUp.gameObject.SetActive(false);
        // PowerUpManager holds its pop-ups as RectTransforms. Program.Play gets their components
        // back with GetComponent.
        p.PowerUpPopUp = furyPopUp.transform as RectTransform;
        var coinPopUp = Add<CoinBurstPopUp>("CoinBurstPopUp", canvas);
        coinPopUp.CollectText = Add<Text>("Collect", coinPopUp.transform);
        coinPopUp.CollectX3Text = Add<Text>("CollectX3", coinPopUp.transform);
        coinPopUp.gameObject.SetActive(false);
        p.CoinsBurstPopUp = coinPopUp.transform as RectTransform;
        p.FuryPowerUpButton = Add<Image>("FuryButton", canvas).rectTransform;
        p.MoneyPowerUpButton = Add<Image>("MoneyButton", canvas).rectTransform;
        // Indicator makes a UI parent with a "Fill" Image child that carries FillPowerUpIndicator.
        p.FuryPowerUpIndicaror = Indicator("FuryIndicator", canvas);
        p.MoneyPowerUpIndicaror = Indicator("MoneyIndicator", canvas);
        // Built like the block particles prefab, with an extra ExplosionParticlesMoneyBonus
        // component. Program's particle collisions look this component up along with
        // ExplosionParticles.
        var moneyParticles = Prefab("MoneyParticles");
        moneyParticles.AddComponent<ParticleSystem>();
        moneyParticles.AddComponent<destroyMe>().deathtimer = 1f;
        moneyParticles.AddComponent<ExplosionParticlesMoneyBonus>();
        p.MoneyParticlesPrefab = moneyParticles;
        p.MoneyParticlesPrefabAnchor = Make("MoneyAnchor", root).transform;
        p.MinSpawnTimer = 10f;
        p.MaxSpawnTimer = 20f;
        p.TapHandCount = 2;
        p.FuryDuration1 = 10f;
        p.FuryDuration2 = 20f;
        p.FurySpawnChance = 0.5f;
        p.FuryFirstStartDelay = 8f;
        p.FuryCountDownTimer = 5;
        p.FireRatePowerUp = 1f;
        p.DamagePowerUp = 1f;
        p.FuryDamageResist = 0.5f;
        p.MoneyDuration1 = 10f;
        p.MoneyDuration2 = 20f;
        p.MoneySpawnChance = 0.5f;
        p.MoneyFirstStartDelay = 15f;
        p.MoneyCountDownTimer = 5;
        p.CoinsPerParticlePowerUp = 5f;
        p.MoneyExplodesEveryXSeconds = 1;

        // Speed boost and offline profit.
        s.Speed.TapToFill = true;
        s.Speed.FillRate = 0.2f;
        s.Speed.ResetSpeed = 0.2f;
        s.Speed.ResetDelay = 1f;
        s.Speed.FilledSpeed = 2f;
        s.Speed.DefaultSpeed = 1f;
        s.Speed.FillImage = Add<Image>("SpeedFill", canvas);
        // The speed fill starts empty.
        s.Speed.FillImage.fillAmount = 0f;
        var offlinePopUp = Add<OfflineProfitPopUp>("OfflineProfitPopUp", canvas);
        offlinePopUp.EarnedText = Add<Text>("Earned", offlinePopUp.transform);
        offlinePopUp.CollectText = Add<Text>("Collect", offlinePopUp.transform);
        offlinePopUp.CollectX3Text = Add<Text>("CollectX3", offlinePopUp.transform);
        offlinePopUp.DecimalPlaces = 2;
        offlinePopUp.gameObject.SetActive(false);
        // The offline pop-up is wired but hidden, as the other pop-ups are.
        s.Offline.OfflineProfitPopUp = offlinePopUp;

        // The shop cards the readers need.
        s.PowerCard = Card<Upgrade>(UpgradeType.Power, 3f, 1f, 50, canvas);
        Card<Upgrade>(UpgradeType.Coins, 0f, 1f, 100, canvas);
        Card<Upgrade>(UpgradeType.Speed, 0f, 0.05f, 100, canvas);
        s.LeftTurretCard = Card<TurretCard>(UpgradeType.LeftTurret, 1f, 1f, 150, canvas);
        Card<TurretCard>(UpgradeType.RightTurret, 1f, 1f, 300, canvas);
        return s;
    }

    /// <summary>Activates the scene: Awake and OnEnable run now, Start on the first frame.</summary>
    public GameScene Load()
    {
        // Returns this so a caller can write Build().Load().
        Root.SetActive(true);
        return this;
    }

    static GameObject Make(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        return go;
    }

    static RectTransform UI(string name, Transform parent)
    {
        // Creating the object with typeof(RectTransform) gives it a RectTransform in place of the
        // plain Transform.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent);
        // This cast cannot fail, because the object was created with a RectTransform.
        return (RectTransform)go.transform;
    }

    /// <summary>A new object with the component: a UI element under the canvas, a plain object elsewhere.</summary>
    public static T Add<T>(string name, Transform parent) where T : Component
    {
        // Only the parent's type decides. For example, Add<Image>("Fill", indicator) makes a UI
        // object, while Add<Camera>("Camera", circle.transform) makes a plain one.
        return (parent is RectTransform ? UI(name, parent).gameObject : Make(name, parent)).AddComponent<T>();
    }

    public static GameObject Prefab(string name)
    {
        var go = new GameObject(name);
        // A prefab gets no parent, so it sits outside Root and Load does not activate it.
        EngineHost.MarkPrefab(go);
        return go;
    }

    static GBExplodingProjectile Projectile(string name, ExplosionParticles explosion)
    {
        // The shot prefab is named after its argument; Actor copies that name into each projectile
        // entry.
        var shot = Prefab(name).AddComponent<GBExplodingProjectile>();
        shot.ExplosionPrefab = explosion;
        return shot;
    }

    /// <summary>
    /// id becomes the block's IDType and hp its InitialHP. Each block created here shares the
    /// destroy particles prefab.
    /// </summary>
    static GameObject BlockPrefab(string name, int id, float hp, GameObject particles)
    {
        var go = Prefab(name);
        go.AddComponent<MeshRenderer>();
        var block = go.AddComponent<Block>();
        block.IDType = id;
        block.InitialHP = hp;
        block.DamageFXThreshold = 0.5f;
        block.DestroyParticlesPrefab = particles;
        // Blocks use the same 0-to-1 ease-in-out movement curve.
        block.MovementEase = AnimationCurve.EaseInOut(0, 0, 1, 1);
        return go;
    }

    /// <summary>A gun with its model, which carries the force field that fury raises.</summary>
    static Gun MakeGun(string name, int id, int unlockLevel, Transform parent, GameObject shield)
    {
        var gun = Make(name, parent).AddComponent<Gun>();
        gun.ID = id;
        gun.UnlockLevel = unlockLevel;
        gun.GunSprite = new Sprite();
        // The model is a child named "Model". Gun.SelectTemporarily shows or hides this object,
        // and ForceField spawns its shield under it, so the shield hides with the model.
        gun.GunObject = Make("Model", gun.transform);
        // Both guns are given the same shield prefab.
        gun.GunObject.AddComponent<ForceField>().ForceFieldPrefab = shield;
        return gun;
    }

    /// <summary>
    /// The actor is placed at position and gets the two-entry list built below; cooldown is the
    /// normal shot's rapid-fire time.
    /// </summary>
    static GBProjectileActor Actor(string name, Transform parent, Vector3 position, GBExplodingProjectile shot, GBExplodingProjectile rage, float cooldown)
    {
        var actor = Make(name, parent).AddComponent<GBProjectileActor>();
        actor.transform.position = position;
        // Entry 0 is the normal shot and entry 1 the rage shot. bombType defaults to 0, so the
        // normal shot fires first.
        actor.bombList = new[]
        {
            new GBProjectileActor.projectile { name = shot.name, bombPrefab = shot, rapidFireCooldown = cooldown },
            new GBProjectileActor.projectile { name = rage.name, bombPrefab = rage, rapidFireCooldown = cooldown / 2 },
        };
        return actor;
    }

    static RectTransform Indicator(string name, Transform parent)
    {
        RectTransform indicator = UI(name, parent);
        // Only the child carries the fill component; the returned parent is what PowerUpManager
        // stores.
        Add<Image>("Fill", indicator).gameObject.AddComponent<FillPowerUpIndicator>();
        return indicator;
    }

    public static T Card<T>(UpgradeType type, float effect, float step, int price, Transform parent) where T : Upgrade
    {
        // The object is named after the enum value plus "Card", for example "PowerCard".
        T card = Add<T>(type + "Card", parent);
        // type, effect, step and price go straight into the card's Type, StartEffect,
        // EffectIncreasePerLevel and StartPrice.
        card.Type = type;
        card.StartEffect = effect;
        card.EffectIncreasePerLevel = step;
        card.StartPrice = price;
        // Every card created here gets the same price step of 0.5.
        card.PriceIncreasePerLevel = 0.5f;
        // The three texts are UI children of the card, since the card itself was built under the
        // canvas.
        card.EffectText = Add<Text>("Effect", card.transform);
        card.LevelText = Add<Text>("Level", card.transform);
        card.PriceText = Add<Text>("Price", card.transform);
        return card;
    }
}
