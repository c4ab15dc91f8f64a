/*
 * Builds the whole game in code. Managers, camera, canvas, both scenes, the popups and the
 * cross-promotion objects are created and their serialized fields filled through Inspector.Set.
 * Start then initializes the managers and opens the title scene. The fields carry what one builder
 * makes and a later step needs: blockPool and shapeGenerator from BuildInGame are reused by the
 * unlock popup, shopPopup is renamed in Start, and the cross-promotion banner and interstitial are
 * passed to the cross-promotion manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using I2.Loc;
using FENLEVIA.Base;
using FENLEVIA.GameScene;
using FENLEVIA.Logic;
using FENLEVIA.Sdb;
using FENLEVIA.Tutorial;
using FENLEVIA.UI;
using FENLEVIA.Util;
using MPGamePackage;
using RWDTools;

namespace FENLEVIA
{
    /// <summary>
    /// The first scene's only object. Awake builds what the scene file would hold and sets the
    /// serialized fields while the scene's roots are inactive, so every Awake finds its fields set,
    /// as in Unity; prefabs sit under an inactive holder and never awaken. Start runs the inits in
    /// the order the managers' comments ask, then shows the title.
    /// </summary>
    public class GameMain : MonoBehaviour
    {
        // Board cells and piece blocks share size and margin, so a dragged piece lines up with the board.
        const float cellSize = 120f;
        const float cellMargin = 4f;
        /// <summary>
        /// Eight cells and the seven gaps between them: 8 × 120 + 7 × 4 = 988 pixels on each side.
        /// </summary>
        const float boardWidth = 8 * cellSize + 7 * cellMargin;

        /// <summary>
        /// Activated in the order they were added, which is why managers are created before the
        /// camera and canvas.
        /// </summary>
        List<GameObject> roots = new List<GameObject>();
        /// <summary>
        /// Templates live under this object; it is never added to roots, so it stays inactive.
        /// </summary>
        Transform prefabs;
        /// <summary>
        /// Set by BuildCanvas and used as the parent by Scene, BuildPopups and BuildCrossPromotion,
        /// so BuildCanvas must run before them.
        /// </summary>
        RectTransform canvas;

        GameDataManager2 dataManager;
        SoundManager soundManager;
        SkinManager skinManager;
        GameSceneManager sceneManager;
        GameServiceManager gameServiceManager;
        InGameController inGameController;
        AdManager adManager;
        BillingManager2 billingManager;
        CrossPromotionManager_new crossPromotion;
        PopupManager popupManager;

        /// <summary>
        /// Set while the scenes are built and read later by BuildPopups, BuildShapeUnlockPopup,
        /// NameShopCells and Start.
        /// </summary>
        ShapeGenerator shapeGenerator;
        DynamicOnBoardBlockPool blockPool;
        ShopPopup shopPopup;
        CrossBanner crossBanner;
        CrossIntersitial crossIntersitial;

        void Awake()
        {
            prefabs = new GameObject("Prefabs").transform;
            prefabs.gameObject.SetActive(false);

            // BuildManagers comes first because BuildCanvas writes into the scene manager and
            // InGameController. BuildScenes must precede BuildPopups because the unlock popup
            // takes shapeGenerator and blockPool from it.
            BuildManagers();
            BuildCanvas();
            BuildScenes();
            BuildPopups();
            BuildCrossPromotion();

            // Managers first, then the camera and the canvas, whose objects reach both on Awake.
            for (int i = 0; i < roots.Count; i++)
                roots[i].SetActive(true);
        }

        void Start()
        {
            // Each init runs once, in this order. NameShopCells follows InitPopupManager and
            // renames only the shop cells that exist at that point. ChangeScene comes last, after
            // InitSceneManager.
            dataManager.InitGameDataManager2();
            soundManager.InitSoundManager();
            skinManager.InitSkinManager();
            gameServiceManager.InitGameServiceManager();
            gameServiceManager.LoginGameService();
            adManager.InitAdManager();
            billingManager.InitBillingManager2();
            inGameController.InitInGameController();
            popupManager.InitPopupManager();
            NameShopCells();
            sceneManager.InitSceneManager();
            // The coroutine runs on the cross-promotion manager's own object and receives the
            // banner and interstitial built in Awake.
            crossPromotion.StartCoroutine(crossPromotion.InitCrossPromotionMgr(true, true, crossBanner, crossIntersitial));
            sceneManager.ChangeScene(SceneType.TitleScene);
        }

        /// <summary>
        /// Going to the background pauses the music and records when the app left; coming back
        /// resumes it.
        /// </summary>
        void OnApplicationPause(bool isPause)
        {
            if (isPause)
            {
                soundManager.PauseBGM();
                // Only leaving records the time. Coming back leaves outDateTime as it was, so it
                // still holds the moment the app left.
                GameDataManager2.adInfo_Cache.outDateTime.val = DateTime.Now;
            }
            else
            {
                soundManager.ResumeBGM();
            }
            // The flag follows the pause state both ways, and AdInfo is saved on every change.
            GameDataManager2.adInfo_Cache.isFocusOuted.val = isPause;
            dataManager.SaveCache(DataType.AdInfo);
        }

        #region Build

        void BuildManagers()
        {
            // Each Manager<T> is a separate inactive root named after its type, e.g. "AdManager".
            dataManager = Manager<GameDataManager2>();
            soundManager = Manager<SoundManager>();
            // Music and effects get two separate AudioSources on the same object, so one can play
            // without interrupting the other.
            Inspector.Set(soundManager, "bgmSource", soundManager.gameObject.AddComponent<AudioSource>());
            Inspector.Set(soundManager, "effSource", soundManager.gameObject.AddComponent<AudioSource>());
            skinManager = Manager<SkinManager>();
            skinManager.skinDic = BuildSkins();
            sceneManager = Manager<GameSceneManager>();
            Manager<BackKeyManager>();
            gameServiceManager = Manager<GameServiceManager>();
            inGameController = Manager<InGameController>();

            // Indexed by BoardParticleType.
            BoardParticlePool particlePool = Manager<BoardParticlePool>();
            // Both particle templates sit under the inactive Prefabs object.
            Inspector.Set(particlePool, "particlePrefabs", new ParticleSystem[] {
                UI<ParticleSystem>("Boom_Effect", prefabs), UI<ParticleSystem>("Layer2_Effect", prefabs) });

            adManager = Manager<AdManager>();
            billingManager = Manager<BillingManager2>();
            // BillingListener lives on the billing manager's object and is set here, before Start
            // calls InitBillingManager2, which subscribes to it.
            billingManager.billingListener = billingManager.gameObject.AddComponent<BillingListener>();
            crossPromotion = Manager<CrossPromotionManager_new>();
        }

        /// <summary>
        /// The Normal skin gets one blank sprite per shape of the skin table for each block kind.
        /// </summary>
        SkinDataDictionary BuildSkins()
        {
            // One sprite per entry of the skin table's ShapeGradient: five gradients would give
            // five boom sprites and five layer sprites, named BoomSkin0 to BoomSkin4 and
            // Layer2Skin0 to Layer2Skin4.
            int count = SdbInstance<TestDefaultSkinData>.Get().ShapeGradient.Length;
            SkinData normal = new SkinData();
            normal.boomSkins = new Sprite[count];
            normal.layer2Skins = new Sprite[count];
            for (int i = 0; i < count; i++)
            {
                normal.boomSkins[i] = BlankSprite("BoomSkin" + i);
                normal.layer2Skins[i] = BlankSprite("Layer2Skin" + i);
            }

            SkinDataDictionary skins = new SkinDataDictionary();
            skins.Add(SkinType.Normal, normal);
            return skins;
        }

        /// <summary>
        /// A screen-space canvas: world units are screen pixels.
        /// </summary>
        void BuildCanvas()
        {
            Root("Main Camera").AddComponent<Camera>();

            canvas = (RectTransform)Root("Canvas").transform;
            // With a 1080 × 1920 size and its centre at (540, 960), the canvas's lower-left corner
            // lies at (0, 0).
            canvas.anchoredPosition = new Vector2(540f, 960f);
            canvas.sizeDelta = new Vector2(1080f, 1920f);
            // InGameController was already made in BuildManagers, so its canvas can be filled in
            // here.
            inGameController.canvas = canvas;

            BackGroundManager bg = UI<BackGroundManager>("BackGround", canvas, 1080f, 1920f);
            // Both gradients fill the whole background; the title one is bluer and lighter, the
            // in-game one darker.
            Inspector.Set(bg, "titleBG", MakeGradient("TitleBG", bg.transform, new Color(0.35f, 0.55f, 0.95f, 1f), new Color(0.15f, 0.2f, 0.5f, 1f)));
            Inspector.Set(bg, "inGameBG", MakeGradient("InGameBG", bg.transform, new Color(0.2f, 0.25f, 0.45f, 1f), new Color(0.08f, 0.1f, 0.2f, 1f)));
            Inspector.Set(sceneManager, "bgManager", bg);
        }

        void BuildScenes()
        {
            // Keyed by the SceneType each scene serves.
            SceneDictionary scenes = new SceneDictionary();
            scenes.Add(SceneType.TitleScene, BuildTitle());
            scenes.Add(SceneType.InGameScene, BuildInGame());
            Inspector.Set(sceneManager, "sceneDic", scenes);
        }

        TitleScene BuildTitle()
        {
            TitleScene titleScene = Scene<TitleScene>("TitleScene");
            Transform t = titleScene.transform;
            titleScene.coinArea = MakeCoinArea("TitleCoinArea", t);

            // No listener is passed in, so that PlayButton's handler can be added first. A
            // UnityEvent calls listeners in the order they were added, so the button's own
            // animation handler runs before the title scene's.
            Button playButton = PlainButton("PlayButton", t, 400f, 400f, 0f, -100f, null);
            PlayButton play = playButton.gameObject.AddComponent<PlayButton>();
            Inspector.Set(play, "buttonImageTrs", UI<Image>("PlayButtonImage", playButton.transform, 400f, 400f).transform);
            playButton.onClick.AddListener(play.OnPressedPlayButton);
            playButton.onClick.AddListener(titleScene.OnPressedPlayButton);
            Inspector.Set(titleScene, "playButton", play);

            // Three buttons in a row 300 pixels apart, at x = -300, 0 and 300.
            MakeButton("SettingButton", t, 160f, 160f, -300f, -500f, titleScene.OnPressedSettingButton);
            MakeButton("ShopButton", t, 160f, 160f, 0f, -500f, titleScene.OnPressedShopButton);
            MakeButton("RankingButton", t, 160f, 160f, 300f, -500f, titleScene.OnPressedRankingButton);

            // CrossBanner adds its own click listener once a banner binds.
            Button bannerButton = PlainButton("CrossBanner", t, 1080f, 240f, 0f, -780f, null);
            crossBanner = bannerButton.gameObject.AddComponent<CrossBanner>();
            Inspector.Set(crossBanner, "bg", bannerButton.GetComponent<Image>());
            Inspector.Set(crossBanner, "appIcon", UI<Image>("CrossBannerIcon", bannerButton.transform, 160f, 160f, 92f));
            Inspector.Set(crossBanner, "button", bannerButton);
            Inspector.Set(titleScene, "crossBanner", crossBanner);
            return titleScene;
        }

        InGameScene BuildInGame()
        {
            InGameScene inGameScene = Scene<InGameScene>("InGameScene");
            Transform t = inGameScene.transform;
            inGameScene.coinArea = MakeCoinArea("InGameCoinArea", t);
            // The button is the same 400 × 120 size as the coin area and sits at its origin, so it
            // covers the whole area.
            MakeButton("CoinButton", inGameScene.coinArea.transform, 400f, 120f, 0f, 0f, inGameScene.OnPressedCoinButton);

            // The pool is made before the board because BuildBoard reads the blockPool field.
            blockPool = BuildBlockPool(t);
            GameBoard board = BuildBoard(t);
            // Placed below the board: the board's centre is at y 150 and the generator's at y
            // -620.
            shapeGenerator = UI<ShapeGenerator>("ShapeGenerator", t, 1080f, 300f, 0f, -620f);
            Inspector.Set(board, "shapeGenerator", shapeGenerator);
            Inspector.Set(shapeGenerator, "shapePrefab", MakeShape("Shape", prefabs));
            Inspector.Set(shapeGenerator, "blockCount", 3);
            Inspector.Set(shapeGenerator, "gameBoard", board);
            Inspector.Set(shapeGenerator, "blockPool", blockPool);

            // The item sits bottom left at x = -380; the continue button mirrors it at x = 380.
            ChangeItem changeItem = UI<ChangeItem>("ChangeItem", t, 200f, 200f, -380f, -880f);
            Button itemButton = MakeButton("ChangeItemButton", changeItem.transform, 200f, 200f, 0f, 0f, inGameController.OnPressedChangeItem);
            Inspector.Set(changeItem, "button", itemButton);
            Inspector.Set(changeItem, "image", itemButton.GetComponent<Image>());
            Inspector.Set(changeItem, "commonCircle", BlankSprite("CommonCircle"));
            Inspector.Set(changeItem, "itemEnableCircle", BlankSprite("ItemEnableCircle"));
            Inspector.Set(changeItem, "iconTrs", UI<Image>("ChangeItemIcon", itemButton.transform, 120f, 120f).transform);
            Inspector.Set(changeItem, "eff_fade", UI<Image>("ChangeItemFade", changeItem.transform, 200f, 200f));
            Inspector.Set(changeItem, "eff_circleParticle", UI<ParticleSystem>("ChangeItemParticle", changeItem.transform));
            Image costArea = UI<Image>("CostArea", changeItem.transform, 160f, 60f, 0f, -110f);
            Text costText = UI<Text>("CostText", costArea.transform, 160f, 60f);
            // The cost background and its text are passed together as one array of graphics.
            Inspector.Set(changeItem, "costAreaGraphics", new Graphic[] { costArea, costText });
            Inspector.Set(changeItem, "costText", costText);

            // Shares the board's centre height of y 150, so the counter appears over the board.
            EndCounter endCounter = UI<EndCounter>("EndCounter", t, 300f, 300f, 0f, 150f);
            Inspector.Set(endCounter, "countText", UI<Text>("EndCountText", endCounter.transform, 300f, 300f));
            InfoToast infoToast = UI<InfoToast>("InfoToast", t, 900f, 120f, 0f, -420f);
            Inspector.Set(infoToast, "infoText", UI<Text>("InfoText", infoToast.transform, 900f, 120f));
            // Each finger lies in the space its caller's positions are in: the pieces' and the item's parent.
            ItemTutorial itemTutorial = UI<ItemTutorial>("ItemTutorial", t);
            // This finger is a child of the piece generator; buttonFinger below is a child of the
            // scene.
            Inspector.Set(itemTutorial, "shapeFinger", UI<Image>("ShapeFinger", shapeGenerator.transform, 120f, 120f).transform);
            Inspector.Set(itemTutorial, "buttonFinger", UI<Image>("ButtonFinger", t, 120f, 120f).transform);
            Inspector.Set(changeItem, "endCounter", endCounter);
            Inspector.Set(changeItem, "itemTutorial", itemTutorial);
            Inspector.Set(changeItem, "infoToast", infoToast);

            MakeButton("ContinueButton", t, 200f, 200f, 380f, -880f, inGameScene.OnPressedContinueButton);
            InGameButtonController buttonController = inGameScene.gameObject.AddComponent<InGameButtonController>();
            // Only the item button is listed; the continue button is not in this array.
            Inspector.Set(buttonController, "ingameButtons", new Button[] { itemButton });

            // InGameController's fields are public and filled directly. They point at the objects
            // this scene was built with.
            inGameController.shapeGenerator = shapeGenerator;
            inGameController.gameBoard = board;
            inGameController.changeItem = changeItem;
            inGameController.buttonController = buttonController;
            inGameController.endCounter = endCounter;
            inGameController.infoToast = infoToast;
            return inGameScene;
        }

        /// <summary>
        /// Three block templates, all cell-sized and under Prefabs: plain, boom and layer.
        /// </summary>
        DynamicOnBoardBlockPool BuildBlockPool(Transform parent)
        {
            DynamicOnBoardBlockPool pool = UI<DynamicOnBoardBlockPool>("BlockPool", parent);
            Inspector.Set(pool, "normalBlockPrefab", BlockPrefab<OnBoardBlock>("NormalBlock"));
            BoomBlock boom = BlockPrefab<BoomBlock>("BoomBlock");
            // The boom block's front and fade images cover the whole 120-pixel cell, while the
            // layer block's front is smaller at 85 pixels.
            boom.frontImage = UI<Image>("Front", boom.transform, cellSize, cellSize);
            boom.blockFade = UI<Image>("Fade", boom.transform, cellSize, cellSize);
            boom.ps = UI<ParticleSystem>("Particle", boom.transform);
            Inspector.Set(pool, "boomBlockPrefab", boom);
            LayerBlock layer = BlockPrefab<LayerBlock>("LayerBlock");
            Inspector.Set(layer, "frontImage", UI<Image>("Front", layer.transform, 85f, 85f));
            Inspector.Set(layer, "blockingCnt", 2);
            Inspector.Set(layer, "particle", UI<ParticleSystem>("Particle", layer.transform));
            Inspector.Set(pool, "layerBlockPrefab", layer);
            return pool;
        }

        GameBoard BuildBoard(Transform parent)
        {
            // A 988 × 988 board centred 150 pixels above the canvas centre.
            GameBoard board = UI<GameBoard>("GameBoard", parent, boardWidth, boardWidth, 0f, 150f);
            Inspector.Set(board, "blockPrefab", Imaged<BoardBlock>("BoardBlock", prefabs, cellSize, cellSize, "blockImage"));
            Inspector.Set(board, "boardBGTrs", UI<Image>("BoardBG", board.transform, boardWidth, boardWidth).transform);
            // Placed blocks go under this container, which is the same size as the board.
            Inspector.Set(board, "onBlockTrs", UI("OnBlocks", board.transform, boardWidth, boardWidth));
            // Eight by eight, matching the eight cells used for boardWidth.
            Inspector.Set(board, "boardSize", new IntVec2(8, 8));
            Inspector.Set(board, "blockMargin", cellMargin);
            Inspector.Set(board, "blockPool", blockPool);
            Inspector.Set(board, "boardInitColor", new Color(0.2f, 0.22f, 0.3f, 1f));
            BoomLaserPool laserPool = UI<BoomLaserPool>("BoomLaserPool", board.transform);
            // A laser spans one full row: 988 pixels long and one 120-pixel cell high.
            BoomLaser laser = Imaged<BoomLaser>("BoomLaser", prefabs, boardWidth, cellSize, "laserImage");
            Inspector.Set(laser, "laserSize", new Vector2(boardWidth, cellSize));
            Inspector.Set(laserPool, "laserPrefab", laser);
            Inspector.Set(board, "boomLaserPool", laserPool);
            // The two particle systems sit at x = -494 and x = 494, the board's left and right
            // edges.
            Inspector.Set(board, "eatingParticles", new ParticleSystem[] {
                UI<ParticleSystem>("EatingParticleLeft", board.transform, 0f, 0f, -boardWidth / 2f),
                UI<ParticleSystem>("EatingParticleRight", board.transform, 0f, 0f, boardWidth / 2f) });
            return board;
        }

        /// <summary>
        /// Popups, their dimmings and the coin layer are siblings under PopupManager, so each can
        /// be drawn above the others by moving it last.
        /// </summary>
        void BuildPopups()
        {
            // One full-screen layer holds every popup, the dimmings and the coin layer.
            RectTransform layer = UI("Popups", canvas, 1080f, 1920f);
            popupManager = layer.gameObject.AddComponent<PopupManager>();
            Inspector.Set(popupManager, "scaler", layer.gameObject.AddComponent<CanvasScaler>());

            PopupDictionary popups = new PopupDictionary();
            popups.Add(PopupType.SettingPopup, BuildSettingPopup(layer));
            popups.Add(PopupType.ShopPopup, BuildShopPopup(layer));
            popups.Add(PopupType.RemoveAdPopup, BuildRemoveAdPopup(layer));
            popups.Add(PopupType.ShapeUnlockPopup, BuildShapeUnlockPopup(layer));
            popups.Add(PopupType.TutorialPopup, BuildTutorialPopup(layer));
            Inspector.Set(popupManager, "popupDic", popups);

            // The loading popup is kept out of popupDic and held in a field of its own.
            PopupBase loading = Popup<PopupBase>("LoadingPopup", layer, 600f, 300f);
            UI<Text>("LoadingText", loading.transform, 600f, 300f).text = "Loading...";
            Inspector.Set(popupManager, "loadingPopup", loading);

            Inspector.Set(popupManager, "dimmingPrefab", Imaged<Dimming>("Dimming", prefabs, 1080f, 1920f, "dimImage"));

            // Made last, so it starts as the layer's last child and is drawn above everything else
            // in the layer.
            popupManager.coinPopupTrs = UI("CoinPopupLayer", layer, 1080f, 1920f);
        }

        SettingPopup BuildSettingPopup(Transform layer)
        {
            SettingPopup setting = Popup<SettingPopup>("SettingPopup", layer, 800f, 900f);
            // A Toggle calls onValueChanged when isOn changes, so setting it from code also
            // reaches the popup's handlers.
            Toggle sfx = UI<Toggle>("SfxToggle", setting.transform, 300f, 120f, 0f, 150f);
            sfx.onValueChanged.AddListener(setting.OnToggleChangedSFX);
            Toggle bgm = UI<Toggle>("BgmToggle", setting.transform, 300f, 120f, 0f, -50f);
            bgm.onValueChanged.AddListener(setting.OnToggleChangedBGM);
            Inspector.Set(setting, "sfxToggle", sfx);
            Inspector.Set(setting, "bgmToggle", bgm);
            Inspector.Set(setting, "versionText", UI<Text>("VersionText", setting.transform, 400f, 80f, 0f, -380f));
            // CloseButton places this in the popup's top-right corner, using the popup's size.
            CloseButton(setting, "SettingCloseButton");
            return setting;
        }

        /// <summary>
        /// The shop grows by eachSizeY per cell it makes from the prefab.
        /// </summary>
        ShopPopup BuildShopPopup(Transform layer)
        {
            // Starts at 900 × 500.
            shopPopup = Popup<ShopPopup>("ShopPopup", layer, 900f, 500f);
            Text title = UI<Text>("ShopTitle", shopPopup.transform, 600f, 100f, 0f, 180f);
            Inspector.Set(shopPopup, "shopTitleLocal", title.gameObject.AddComponent<Localize>());
            Inspector.Set(shopPopup, "shopCellPrefab", BuildShopCellPrefab());
            Inspector.Set(shopPopup, "eachSizeY", 180f);
            // The restore button is passed as a GameObject rather than a Button.
            Button restore = MakeButton("RestoreButton", shopPopup.transform, 300f, 100f, 0f, -180f, shopPopup.OnPressedRestroeButton);
            Inspector.Set(shopPopup, "iosRestoreButton", restore.gameObject);
            CloseButton(shopPopup, "ShopCloseButton");
            return shopPopup;
        }

        /// <summary>
        /// The buy button's listener is copied to each cell the shop instantiates, pointed at that
        /// cell, as Unity does with listeners set in the Inspector.
        /// </summary>
        ShopCell BuildShopCellPrefab()
        {
            // A template under Prefabs.
            ShopCell cell = UI<ShopCell>("ShopCell", prefabs, 800f, 160f);
            Inspector.Set(cell, "iconImage", UI<Image>("Icon", cell.transform, 120f, 120f, -320f));
            Inspector.Set(cell, "productText", UI<Text>("ProductText", cell.transform, 360f, 120f, -60f));
            Button buy = MakeButton("BuyButton", cell.transform, 260f, 120f, 250f, 0f, cell.OnPressedBuyButton);
            Inspector.Set(cell, "button", buy);
            Inspector.Set(cell, "buttonImage", buy.GetComponent<Image>());
            Text price = UI<Text>("PriceText", buy.transform, 240f, 100f);
            Inspector.Set(cell, "priceText", price);
            Inspector.Set(cell, "priceLocalize", price.gameObject.AddComponent<Localize>());
            // The three store sources differ only in theme colour and icon.
            Inspector.Set(cell, "freeCoinSrc", MakeStoreSource(new Color(0.4f, 0.8f, 0.3f, 1f), "FreeCoinIcon"));
            Inspector.Set(cell, "removeAdSrc", MakeStoreSource(new Color(0.9f, 0.3f, 0.3f, 1f), "RemoveAdIcon"));
            Inspector.Set(cell, "coinSrc", MakeStoreSource(new Color(1f, 0.8f, 0.2f, 1f), "CoinIcon"));
            Inspector.Set(cell, "manyCoinSprite", BlankSprite("ManyCoinIcon"));
            return cell;
        }

        RemoveAdPopup BuildRemoveAdPopup(Transform layer)
        {
            RemoveAdPopup removeAd = Popup<RemoveAdPopup>("RemoveAdPopup", layer, 800f, 600f);
            MakeButton("RemoveAdBuyButton", removeAd.transform, 300f, 120f, 0f, -150f, removeAd.OnPressedBuyButton);
            CloseButton(removeAd, "RemoveAdCloseButton");
            return removeAd;
        }

        ShapeUnlockPopup BuildShapeUnlockPopup(Transform layer)
        {
            ShapeUnlockPopup unlock = Popup<ShapeUnlockPopup>("ShapeUnlockPopup", layer, 800f, 800f);
            Inspector.Set(unlock, "shapeGene", shapeGenerator);
            Inspector.Set(unlock, "blockPool", blockPool);
            // Unlike the generator's template, this shape is a child of the popup itself, not of
            // Prefabs.
            Inspector.Set(unlock, "showShape", MakeShape("UnlockShape", unlock.transform));
            Inspector.Set(unlock, "congParticles", new ParticleSystem[] { UI<ParticleSystem>("CongParticle", unlock.transform) });
            CloseButton(unlock, "UnlockCloseButton");
            return unlock;
        }

        /// <summary>
        /// One group per step of Resources/TutorialData; a tap anywhere on the popup skips.
        /// </summary>
        TutorialPopup BuildTutorialPopup(Transform layer)
        {
            TutorialPopup tutorial = Popup<TutorialPopup>("TutorialPopup", layer, 1000f, 300f);
            // Raised to y 760, near the top of the 1920-pixel screen.
            tutorial.transform.localPosition = new Vector3(0f, 760f);
            // The group count comes from the same TutorialData JSON whose steps the groups stand
            // for.
            int stepCount = FastJson.Deserialize<TutorialData>(Resources.Load<TextAsset>("TutorialData").text).steps.Length;
            CanvasGroup[] groups = new CanvasGroup[stepCount];
            for (int i = 0; i < stepCount; i++)
            {
                groups[i] = UI<CanvasGroup>("TutorialStep" + i, tutorial.transform, 1000f, 300f);
                // Each step starts fully transparent.
                groups[i].alpha = 0f;
                UI<Text>("TutorialText" + i, groups[i].transform, 1000f, 300f);
            }
            Inspector.Set(tutorial, "tutoGroups", groups);
            // The button is added after the step groups and spans the whole 1000 × 300 popup, so
            // it is drawn over them and catches every tap.
            PlainButton("TutorialButton", tutorial.transform, 1000f, 300f, 0f, 0f, tutorial.OnPressedTutorialPopup);
            return tutorial;
        }

        /// <summary>
        /// The interstitial covers everything and stays hidden until it shows itself.
        /// </summary>
        void BuildCrossPromotion()
        {
            // Created after the Popups layer, so as the canvas's last child it is drawn above the
            // scenes and the popups.
            crossIntersitial = UI<CrossIntersitial>("CrossIntersitial", canvas, 1080f, 1920f);
            Transform t = crossIntersitial.transform;
            // Both the content and the play button call the same handler.
            Button content = PlainButton("InterContent", t, 900f, 1400f, 0f, 0f, crossIntersitial.OnPressedIntersitial);
            Button play = PlainButton("InterPlayButton", t, 400f, 150f, 0f, -500f, crossIntersitial.OnPressedIntersitial);
            Button close = PlainButton("InterCloseButton", t, 100f, 100f, 400f, 650f, crossIntersitial.OnPressedCloseButton);
            Inspector.Set(crossIntersitial, "contentImg", content.GetComponent<Image>());
            Inspector.Set(crossIntersitial, "playImg", play.GetComponent<Image>());
            Inspector.Set(crossIntersitial, "closeImg", close.GetComponent<Image>());
            Inspector.Set(crossIntersitial, "playAni", play.gameObject.AddComponent<DOTweenAnimation>());
            // Because it is inactive, its Awake does not run when the canvas root is activated; it
            // first runs when the object shows itself.
            crossIntersitial.gameObject.SetActive(false);
        }

        /// <summary>
        /// The shop names its cells' buttons alike; each gets its place in the shop, from the top.
        /// </summary>
        void NameShopCells()
        {
            // Passing true finds cells under inactive objects too. The order from
            // GetComponentsInChildren follows the hierarchy, giving BuyButton0, BuyButton1 and so
            // on.
            ShopCell[] cells = shopPopup.GetComponentsInChildren<ShopCell>(true);
            for (int i = 0; i < cells.Length; i++)
                cells[i].transform.Find("BuyButton").name = "BuyButton" + i;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A root object of the scene, kept inactive until Awake has built everything.
        /// </summary>
        GameObject Root(string name)
        {
            GameObject go = new GameObject(name);
            // Deactivated at once, so nothing added beneath it awakens until Awake activates the
            // roots.
            go.SetActive(false);
            roots.Add(go);
            return go;
        }

        T Manager<T>() where T : Component
        {
            return Root(typeof(T).Name).AddComponent<T>();
        }

        static RectTransform UI(string name, Transform parent, float w = 0f, float h = 0f, float x = 0f, float y = 0f)
        {
            RectTransform rt = (RectTransform)new GameObject(name).transform;
            // Passing false keeps the local values, so size and anchored position are relative to
            // the parent. Omitted arguments leave the object zero-sized at the parent's anchor.
            rt.SetParent(parent, false);
            rt.sizeDelta = new Vector2(w, h);
            rt.anchoredPosition = new Vector2(x, y);
            return rt;
        }

        static T UI<T>(string name, Transform parent, float w = 0f, float h = 0f, float x = 0f, float y = 0f) where T : Component
        {
            return UI(name, parent, w, h, x, y).gameObject.AddComponent<T>();
        }

        /// <summary>
        /// A component on an Image, which it holds in its field imageField.
        /// </summary>
        static T Imaged<T>(string name, Transform parent, float w, float h, string imageField) where T : Component
        {
            Image image = UI<Image>(name, parent, w, h);
            T component = image.gameObject.AddComponent<T>();
            // The component gets the Image it sits on.
            Inspector.Set(component, imageField, image);
            return component;
        }

        static Button PlainButton(string name, Transform parent, float w, float h, float x, float y, UnityAction onClick)
        {
            Button button = UI<Image>(name, parent, w, h, x, y).gameObject.AddComponent<Button>();
            // Null adds no listener, for callers that attach their own afterwards.
            if (onClick != null)
                button.onClick.AddListener(onClick);
            return button;
        }

        /// <summary>
        /// The game's buttons carry ButtonBase for the press animation and the click sound.
        /// </summary>
        static Button MakeButton(string name, Transform parent, float w, float h, float x, float y, UnityAction onClick)
        {
            Button button = PlainButton(name, parent, w, h, x, y, onClick);
            // ButtonBase animates the button's own transform.
            Inspector.Set(button.gameObject.AddComponent<ButtonBase>(), "graphicTrs", button.transform);
            return button;
        }

        T Scene<T>(string name) where T : SceneBase
        {
            // Every scene fills the canvas and carries its own CanvasScaler.
            RectTransform rt = UI(name, canvas, 1080f, 1920f);
            rt.gameObject.AddComponent<CanvasScaler>();
            return rt.gameObject.AddComponent<T>();
        }

        static T Popup<T>(string name, Transform layer, float w, float h) where T : PopupBase
        {
            // The popup's background is the Image on the same object.
            return UI<Image>(name, layer, w, h).gameObject.AddComponent<T>();
        }

        static void CloseButton(PopupBase popup, string name)
        {
            Vector2 size = ((RectTransform)popup.transform).sizeDelta;
            // Placed 70 pixels in from the top-right corner: for an 800 × 900 popup, that is (330,
            // 380).
            MakeButton(name, popup.transform, 100f, 100f, size.x / 2f - 70f, size.y / 2f - 70f, popup.OnPressedCloseButton);
        }

        static CoinArea MakeCoinArea(string name, Transform parent)
        {
            // Top right of the screen, at (300, 860). The text is shifted 40 pixels right inside
            // it.
            CoinArea coinArea = UI<CoinArea>(name, parent, 400f, 120f, 300f, 860f);
            Inspector.Set(coinArea, "coinText", UI<Text>(name + "Text", coinArea.transform, 300f, 100f, 40f));
            return coinArea;
        }

        T BlockPrefab<T>(string name) where T : OnBoardBlock
        {
            // Each block's background Image is cell-sized and stored in its blockBG field.
            return Imaged<T>(name, prefabs, cellSize, cellSize, "blockBG");
        }

        /// <summary>
        /// A piece: its blocks are laid out under Views; the invisible graphic takes the touches.
        /// </summary>
        static Shape MakeShape(string name, Transform parent)
        {
            // Starts at 300 × 300, with Views the same size.
            Shape shape = UI<InvisibleGraphic>(name, parent, 300f, 300f).gameObject.AddComponent<Shape>();
            Inspector.Set(shape, "views", UI("Views", shape.transform, 300f, 300f));
            Inspector.Set(shape, "fingerMargin", 1f);
            Inspector.Set(shape, "shapeMargin", cellMargin);
            return shape;
        }

        static RuntimeGradient MakeGradient(string name, Transform parent, Color startColor, Color endColor)
        {
            GTLinearGradient source = new GTLinearGradient();
            source.startColor = startColor;
            source.endColor = endColor;
            source.angle = 90f;
            RuntimeGradient gradient = UI<RuntimeGradient>(name, parent, 1080f, 1920f);
            Inspector.Set(gradient, "source", source);
            return gradient;
        }

        static StoreSource MakeStoreSource(Color themeColor, string iconName)
        {
            StoreSource source = new StoreSource();
            source.themeColor = themeColor;
            source.iconSource = BlankSprite(iconName);
            return source;
        }

        static Sprite BlankSprite(string name)
        {
            // Each call makes its own 4 × 4 texture. At 100 pixels per unit the sprite is 0.04
            // units wide, with its pivot at the centre.
            Sprite sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f), 100f);
            sprite.name = name;
            return sprite;
        }

        #endregion
    }
}
