/*
 * Runs the game's menu canvas. Start wires every button, then the handlers switch which panels are
 * active and change one GameData value that holds coins, lives, clues, levels, sound and music
 * settings, gift timing and per-level times. Nearly every change is written to mm.dat under the
 * persistent data path by Save and shown again by UpdateGameDataUI. PlayCode reports results
 * through Win and Lost, which set up the level-number animation or the out-of-lives offer. Update
 * steps that animation, counts down the gift timer, ends the splash and handles Escape. Store
 * purchases and rewarded ads arrive as events from IAPManager and GoogleMobileAdsScript and become
 * GameData changes here.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Pointer releases on the canvas reach OnPointerUp through these interfaces. OnPointerDown and
/// OnDrag are empty, but Unity's event system sends pointer-up only to an object that also handles
/// pointer-down.
/// </summary>
public class CanvasUICode : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    [SerializeField]
    public GameObject pnlSplash;

    [SerializeField]
    public GameObject pnlMain;

    [SerializeField]
    public GameObject pnlSettings;

    [SerializeField]
    public GameObject pnlGift;

    [SerializeField]
    public GameObject pnlLevel;

    [SerializeField]
    public GameObject pnlOutOfLives;

    [SerializeField]
    public GameObject pnlBurger;

    [SerializeField]
    public GameObject pnlShop;

    [SerializeField]
    public GameObject pnlPowerUp;

    [SerializeField]
    public GameObject pnlLevelsScreen;

    [SerializeField]
    public GameObject pnlRateUs;

    [SerializeField]
    public GameObject pnlGame;

    [SerializeField]
    public PlayCode playCode;

    [SerializeField]
    public Text lblError;

    [SerializeField]
    public Text lblLevelMain;

    [SerializeField]
    public Button btWheel;

    [SerializeField]
    public Button btLevels;

    [SerializeField]
    public Button btGift;

    [SerializeField]
    public Button btClaim;

    [SerializeField]
    public Text lblMainMessage;

    [SerializeField]
    public Button btShop;

    [SerializeField]
    public Button btPowerUp;

    [SerializeField]
    public Button btShare;

    [SerializeField]
    public Button btRateUs;

    [SerializeField]
    public Text lblClueMain;

    [SerializeField]
    public Text lblCoinMain;

    [SerializeField]
    public Text lblLiveMain;

    [SerializeField]
    public Text lblGiftTime;

    [SerializeField]
    public Button btSoundOn;

    [SerializeField]
    public Button btSoundOff;

    [SerializeField]
    public Button btMusicOn;

    [SerializeField]
    public Button btMusicOff;

    [SerializeField]
    public Button btBackSetting;

    [SerializeField]
    public Button btPlay;

    [SerializeField]
    public Button btHomeLevel;

    [SerializeField]
    public Button btContinueLevel;

    [SerializeField]
    public Text lblLevel;

    [SerializeField]
    public Text lblLevelPrevious;

    [SerializeField]
    public Text lblLevelNext;

    [SerializeField]
    public Text lblLevelMessage;

    [SerializeField]
    public Button btWatchVideoOutOfLives;

    [SerializeField]
    public Button btBuyLivesOutOfLives;

    [SerializeField]
    public Button btNoThanksOutOfLives;

    [SerializeField]
    public List<Image> listHeart;

    [SerializeField]
    public Button btImageBurgerButton;

    [SerializeField]
    public Text lblLevelCountDisplay;

    [SerializeField]
    public Text lblLiveGame;

    [SerializeField]
    public Text lblClueGame;

    [SerializeField]
    public Button btClueGame;

    [SerializeField]
    public Button btBurgerHome;

    [SerializeField]
    public Button btBurgerLevels;

    [SerializeField]
    public Button btBurgerPowerUp;

    [SerializeField]
    public Button btBurgerShop;

    [SerializeField]
    public Button btBackShop;

    [SerializeField]
    public Text lblCoinShop;

    [SerializeField]
    public Button btClueShop1;

    [SerializeField]
    public Button btRemoveAdsShop;

    [SerializeField]
    public Button btGiftSettingsShop;

    [SerializeField]
    public Button btClueShop2;

    [SerializeField]
    public Button btClueShop3;

    [SerializeField]
    public Button btClueShop4;

    [SerializeField]
    public Button btClueShop5;

    [SerializeField]
    public Button btClueShop6;

    [SerializeField]
    public Button btBackPowerUp;

    [SerializeField]
    public Button btGiftSettingsPowerUp;

    [SerializeField]
    public Text lblClueMainPU;

    [SerializeField]
    public Text lblCoinMainPU;

    [SerializeField]
    public Text lblLiveMainPU;

    [SerializeField]
    public Button btLivePowerUp1;

    [SerializeField]
    public Button btLivePowerUp2;

    [SerializeField]
    public Button btLivePowerUp3;

    [SerializeField]
    public Button btLivePowerUp4;

    [SerializeField]
    public Button btCluePowerUp1;

    [SerializeField]
    public Button btCluePowerUp2;

    [SerializeField]
    public Button btCluePowerUp3;

    [SerializeField]
    public Button btCluePowerUp4;

    [SerializeField]
    public Button btRateUsOk;

    [SerializeField]
    public Button btRateUsLater;

    /// <summary>
    /// Eight level slots reused on every page: the level with zero-based index i is drawn in slot i
    /// % 8. The number in each slot's child Text decides which level a click starts.
    /// </summary>
    [SerializeField]
    public List<Button> listLevelsScreenButton;

    /// <summary>
    /// Time labels parallel to listLevelsScreenButton: entry i % 8 shows the stored seconds for
    /// level index i, or "-:--".
    /// </summary>
    [SerializeField]
    public List<Text> listLevelsScreenText;

    [SerializeField]
    public Sprite spriteLockLevelsScreen;

    [SerializeField]
    public Sprite spriteCommingSoonLevelsScreen;

    [SerializeField]
    public Sprite spriteNonLevelsScreen;

    [SerializeField]
    public Button btBackLevelsScreen;

    [SerializeField]
    public Sprite spriteActiveLevelsScreen;

    [SerializeField]
    public Sprite spritePasiveLevelsScreen;

    /// <summary>
    /// Page indicator images: SetLevelsPages makes them all passive, then marks the current page
    /// active.
    /// </summary>
    [SerializeField]
    public List<Image> listLevelsPages;

    [SerializeField]
    public Button btBackScreenForLevels;

    [SerializeField]
    public Button btNextScreenForLevels;

    /// <summary>
    /// Hidden while a level is played and shown again by OnClickHome.
    /// </summary>
    [SerializeField]
    public GameObject backgound;

    /// <summary>
    /// Time the splash started. It becomes null once Update closes the splash, and the level-number
    /// animation in Update only runs after that.
    /// </summary>
    private DateTime? dtStart;

    [SerializeField]
    public IAPManager iapManager;

    /// <summary>
    /// The single game state used by every handler. Load may replace it with the saved copy, so
    /// Start calls Load before anything reads it.
    /// </summary>
    private GameData gameData = new GameData();

    [SerializeField]
    public GoogleMobileAdsScript googleMobileAdsScript;

    /// <summary>
    /// Levels page currently shown, eight levels per page. OnClickLevelsScreen sets it and the
    /// next/back buttons move it by one.
    /// </summary>
    private int currentPageIndex;

    /// <summary>
    /// True only after Lost has moved activeLevel and maxLevel back by five. A rewarded video then
    /// restores the levels, and OnClickNoThanks animates the drop instead.
    /// </summary>
    private bool isLostFor5Previous;

    /// <summary>
    /// End value of the level-number animation. It is null together with currentLevelIndex and
    /// dtTargetLevel whenever no animation runs.
    /// </summary>
    private int? targetLevelIndex;

    /// <summary>
    /// Number the animation currently shows. Update moves it one step toward targetLevelIndex.
    /// </summary>
    private int? currentLevelIndex;

    /// <summary>
    /// Time of the last animation step. Update takes another step once 0.6 seconds have passed
    /// since it.
    /// </summary>
    private DateTime? dtTargetLevel;

    private void Start()
    {
        try
        {
            // Each handler is removed before it is added, so it stays attached at most once even
            // if the manager already held it.
            this.iapManager.OnInitializedIAP -= this.IapManager_OnInitializedIAP;
            this.iapManager.OnInitializedIAP += this.IapManager_OnInitializedIAP;
            this.iapManager.OnInitializeFailedIAP -= this.IapManager_OnInitializeFailedIAP;
            this.iapManager.OnInitializeFailedIAP += this.IapManager_OnInitializeFailedIAP;
            this.iapManager.OnPurchaseFailedIAP -= this.IapManager_OnPurchaseFailedIAP;
            this.iapManager.OnPurchaseFailedIAP += this.IapManager_OnPurchaseFailedIAP;
            this.iapManager.OnProcessPurchaseIAP -= this.IapManager_OnProcessPurchaseIAP;
            this.iapManager.OnProcessPurchaseIAP += this.IapManager_OnProcessPurchaseIAP;

            // Starts the splash timer that Update checks.
            dtStart = DateTime.Now;
            // Must come before UpdateGameDataUI and the ad setup below, because both read the
            // loaded flags and counts.
            Load();
            this.btWheel.onClick.AddListener(this.OnClickWheel);
            this.btSoundOn.onClick.AddListener(this.OnClickSoundOn);
            this.btSoundOff.onClick.AddListener(this.OnClickSoundOff);
            this.btMusicOn.onClick.AddListener(this.OnClickMusicOn);
            this.btMusicOff.onClick.AddListener(this.OnClickMusicOff);
            this.btBackSetting.onClick.AddListener(this.OnClickHome);
            this.btPlay.onClick.AddListener(() => { this.OnClickPlay(); });
            this.btGift.onClick.AddListener(this.OnClickGift);
            this.btContinueLevel.onClick.AddListener(() => { this.OnClickPlay(); });
            this.btHomeLevel.onClick.AddListener(this.OnClickHome);
            this.btNoThanksOutOfLives.onClick.AddListener(this.OnClickNoThanks);
            this.btBurgerHome.onClick.AddListener(this.OnClickHome);
            this.btBurgerShop.onClick.AddListener(this.OnClickShop);
            this.btShop.onClick.AddListener(this.OnClickShop);
            this.btBackShop.onClick.AddListener(this.OnClickHome);
            this.btBurgerPowerUp.onClick.AddListener(this.OnClickPowerUp);
            this.btPowerUp.onClick.AddListener(this.OnClickPowerUp);
            this.btBackPowerUp.onClick.AddListener(this.OnClickHome);
            this.btLevels.onClick.AddListener(this.OnClickLevelsScreen);
            this.btBurgerLevels.onClick.AddListener(this.OnClickLevelsScreen);
            this.btBackLevelsScreen.onClick.AddListener(this.OnClickHome);
            this.btRateUs.onClick.AddListener(this.OnClickRateUs);
            this.btRateUsOk.onClick.AddListener(this.OnClickRateUsOK);
            this.btImageBurgerButton.onClick.AddListener(this.OnClickBurgerButton);
            this.btWatchVideoOutOfLives.onClick.AddListener(this.OnClickWatchVideoOutOfLives);
            this.btRateUsLater.onClick.AddListener(this.OnClickRateUsLater);
            this.btShare.onClick.AddListener(() =>
            {
                new NativeShare().SetText("https://play.google.com/store/apps/details?id=com.example.puzzlegame").Share();
            });
            this.btNextScreenForLevels.onClick.AddListener(OnClickNextPage);
            this.btBackScreenForLevels.onClick.AddListener(OnClickBackPage);
            this.btClueGame.onClick.AddListener(OnClickClueGame);
            this.btClaim.onClick.AddListener(OnClickClaim);
            // Live packs pass (coin cost, lives gained): 10 coins for 5 lives, up to 80 coins for
            // 100 lives.
            this.btLivePowerUp1.onClick.AddListener(() =>
            {
                OnClickLivePowerUp(10, 5);
            });
            this.btLivePowerUp2.onClick.AddListener(() =>
            {
                OnClickLivePowerUp(20, 15);
            });
            this.btLivePowerUp3.onClick.AddListener(() =>
            {
                OnClickLivePowerUp(50, 50);
            });
            this.btLivePowerUp4.onClick.AddListener(() =>
            {
                OnClickLivePowerUp(80, 100);
            });
            // Clue packs pass (coin cost, clues gained) the same way, from 20 coins for 5 clues up
            // to 150 coins for 100 clues.
            this.btCluePowerUp1.onClick.AddListener(() =>
            {
                OnClickCluePowerUp(20, 5);
            });
            this.btCluePowerUp2.onClick.AddListener(() =>
            {
                OnClickCluePowerUp(40, 15);
            });
            this.btCluePowerUp3.onClick.AddListener(() =>
            {
                OnClickCluePowerUp(100, 50);
            });
            this.btCluePowerUp4.onClick.AddListener(() =>
            {
                OnClickCluePowerUp(150, 100);
            });

            // These ids must match the catalogue registered below and the ids compared in
            // IapManager_OnProcessPurchaseIAP. Otherwise a purchase cannot be started or gets no
            // effect.
            this.btRemoveAdsShop.onClick.AddListener(() =>
            {
                OnClickPurchase("removeads_0.99");
            });
            this.btGiftSettingsShop.onClick.AddListener(() =>
            {
                OnClickPurchase("combooption_9.99");
            });
            this.btClueShop1.onClick.AddListener(() =>
            {
                OnClickPurchase("20coins_0.99");
            });
            this.btClueShop2.onClick.AddListener(() =>
            {
                OnClickPurchase("50coins_1.99");
            });
            this.btClueShop3.onClick.AddListener(() =>
            {
                OnClickPurchase("125coins_4.99");
            });
            this.btClueShop4.onClick.AddListener(() =>
            {
                OnClickPurchase("300coins_9.99");
            });
            this.btClueShop5.onClick.AddListener(() =>
            {
                OnClickPurchase("600coins_14.99");
            });
            this.btClueShop6.onClick.AddListener(() =>
            {
                OnClickPurchase("1000coins_19.99");
            });
            this.btGiftSettingsPowerUp.onClick.AddListener(OnClickGift300Coin);
            googleMobileAdsScript.OnRewardedVideo += GoogleMobileAdsScript_OnRewardedVideo;

            // Each slot reads its own label at click time, so a slot shows the number for the page
            // on view when it is clicked. SetLevelsPages empties the label of locked and
            // coming-soon slots, and an empty label makes the click do nothing.
            foreach (var btLevelsScreen in listLevelsScreenButton)
            {
                btLevelsScreen.onClick.AddListener(() =>
                {
                    var btLevelsScreenText = btLevelsScreen.GetComponentInChildren<Text>().text;
                    if (!string.IsNullOrEmpty(btLevelsScreenText))
                    {
                        pnlLevelsScreen.SetActive(false);
                        // The label holds the one-based level number (index + 1), so activeLevel
                        // stays one-based.
                        this.gameData.activeLevel = int.Parse(btLevelsScreenText);
                        OnClickPlay();
                    }
                });
            }

            UpdateGameDataUI();
            // Catalogue sent to the store. Remove-ads and combo are NonConsumable, so their
            // receipts can be found again in IapManager_OnInitializedIAP. The coin packs are
            // Consumable.
            var ltProductsInfo = new List<ProductInfo>();
            ltProductsInfo.Add(new ProductInfo { productId = "removeads_0.99", productType = UnityEngine.Purchasing.ProductType.NonConsumable });
            ltProductsInfo.Add(new ProductInfo { productId = "combooption_9.99", productType = UnityEngine.Purchasing.ProductType.NonConsumable });
            ltProductsInfo.Add(new ProductInfo { productId = "20coins_0.99", productType = UnityEngine.Purchasing.ProductType.Consumable });
            ltProductsInfo.Add(new ProductInfo { productId = "50coins_1.99", productType = UnityEngine.Purchasing.ProductType.Consumable });
            ltProductsInfo.Add(new ProductInfo { productId = "125coins_4.99", productType = UnityEngine.Purchasing.ProductType.Consumable });
            ltProductsInfo.Add(new ProductInfo { productId = "300coins_9.99", productType = UnityEngine.Purchasing.ProductType.Consumable });
            ltProductsInfo.Add(new ProductInfo { productId = "600coins_14.99", productType = UnityEngine.Purchasing.ProductType.Consumable });
            ltProductsInfo.Add(new ProductInfo { productId = "1000coins_19.99", productType = UnityEngine.Purchasing.ProductType.Consumable });

            this.iapManager.FireInitializePurchasing(ltProductsInfo);

            googleMobileAdsScript.OnSuccessfull += GoogleMobileAdsScript_OnSuccessfull;
            // The first ad decision uses the saved flag. The IAP callbacks repeat it once the
            // store has answered.
            if (gameData.isRemoveAds)
            {
                googleMobileAdsScript.SetRemoveAds();
            }
            else
            {
                googleMobileAdsScript.RequestBanner();
            }
        }
        catch (Exception)
        {
        }

        // Runs outside the try, so music and the button states are set even if the setup above
        // threw. The button for the current state stays visible, and pressing it switches to the
        // other state.
        if (!gameData.isMusicOff)
        {
            GetComponent<AudioSource>().Play();
            this.btMusicOff.gameObject.SetActive(false);
            this.btMusicOn.gameObject.SetActive(true);
        }
        else
        {
            this.btMusicOff.gameObject.SetActive(true);
            this.btMusicOn.gameObject.SetActive(false);
        }
        if (gameData.isSoundOff)
        {
            this.btSoundOff.gameObject.SetActive(true);
            this.btSoundOn.gameObject.SetActive(false);
        }
        else
        {
            this.btSoundOff.gameObject.SetActive(false);
            this.btSoundOn.gameObject.SetActive(true);
        }
    }

    private void GoogleMobileAdsScript_OnSuccessfull(object sender, string message)
    {

    }

    /// <summary>
    /// btSoundOn is visible while sound is on. Pressing it sets isSoundOff, shows btSoundOff
    /// instead and saves the setting.
    /// </summary>
    private void OnClickSoundOn()
    {
        this.btSoundOn.gameObject.SetActive(false);
        this.btSoundOff.gameObject.SetActive(true);
        this.gameData.isSoundOff = true;
        Save(this.gameData);
    }

    /// <summary>
    /// Turns music off: stores isMusicOff, swaps the buttons, saves, then stops the AudioSource on
    /// this object.
    /// </summary>
    private void OnClickMusicOn()
    {
        this.btMusicOn.gameObject.SetActive(false);
        this.btMusicOff.gameObject.SetActive(true);
        this.gameData.isMusicOff = true;
        Save(this.gameData);
        GetComponent<AudioSource>().Stop();
    }

    /// <summary>
    /// Turns sound back on and saves.
    /// </summary>
    private void OnClickSoundOff()
    {
        this.btSoundOn.gameObject.SetActive(true);
        this.btSoundOff.gameObject.SetActive(false);
        this.gameData.isSoundOff = false;
        Save(this.gameData);
    }
    /// <summary>
    /// Turns music back on, saves and restarts the AudioSource.
    /// </summary>
    private void OnClickMusicOff()
    {
        this.btMusicOn.gameObject.SetActive(true);
        this.btMusicOff.gameObject.SetActive(false);
        this.gameData.isMusicOff = false;
        Save(this.gameData);
        GetComponent<AudioSource>().Play();
    }

    private void OnClickRateUsLater()
    {
        this.pnlRateUs.SetActive(false);
    }

    /// <summary>
    /// Does nothing until the gift is ready. A claim adds 5 coins and stamps dtGiftTime with the
    /// current time, which restarts the 24-hour countdown in Update.
    /// </summary>
    private void OnClickClaim()
    {
        if (this.gameData.isWinGift)
        {
            this.gameData.coinCount += 5;
            this.gameData.dtGiftTime = DateTime.Now;
            this.gameData.isWinGift = false;

            Save(this.gameData);
            UpdateGameDataUI();
            this.pnlGift.SetActive(false);
        }
    }

    /// <summary>
    /// Raised by the ads script once a rewarded video is done. If Lost had moved the levels back,
    /// they are restored. For example, levels 12/12 become 7/7 on Lost and 12/12 again here. The
    /// game panel then reappears without a new StartGame call.
    /// </summary>
    private void GoogleMobileAdsScript_OnRewardedVideo(object sender)
    {
        if (isLostFor5Previous)
        {
            isLostFor5Previous = false;
            gameData.activeLevel += 5;
            gameData.maxLevel += 5;
            Save(this.gameData);
            UpdateGameDataUI();
        }

        this.pnlOutOfLives.SetActive(false);
        this.pnlGame.SetActive(true);
        playCode.gameObject.SetActive(true);
    }

    /// <summary>
    /// The button stays disabled until Lost enables it again, so only one video can be requested
    /// per visit to the out-of-lives panel.
    /// </summary>
    private void OnClickWatchVideoOutOfLives()
    {
        btWatchVideoOutOfLives.interactable = false;
        googleMobileAdsScript.RequestRewardedVideo();
    }

    /// <summary>
    /// The result comes back through IapManager_OnProcessPurchaseIAP or
    /// IapManager_OnPurchaseFailedIAP.
    /// </summary>
    private void OnClickPurchase(string productId)
    {
        this.iapManager.BuyProductId(productId);
    }

    /// <summary>
    /// Spends 300 coins for 100 lives and 100 clues. With fewer coins nothing changes, but the
    /// labels are refreshed and the data saved anyway.
    /// </summary>
    private void OnClickGift300Coin()
    {
        if (this.gameData.coinCount >= 300)
        {
            this.gameData.coinCount -= 300;
            this.gameData.liveCount += 100;
            this.gameData.clueCount += 100;
        }

        UpdateGameDataUI();
        Save(this.gameData);
    }

    /// <summary>
    /// Buys lives only if the player has enough coins. For example, (20, 15) with 25 coins leaves 5
    /// coins and adds 15 lives, while with 19 coins nothing changes.
    /// </summary>
    private void OnClickLivePowerUp(int coin, int live)
    {
        if (this.gameData.coinCount >= coin)
        {
            this.gameData.coinCount -= coin;
            this.gameData.liveCount += live;
        }
        Save(this.gameData);
        UpdateGameDataUI();
    }

    /// <summary>
    /// Same rule as OnClickLivePowerUp but for clues. The counts are never driven below zero here
    /// because the coins are checked first.
    /// </summary>
    private void OnClickCluePowerUp(int coin, int clue)
    {
        if (this.gameData.coinCount >= coin)
        {
            this.gameData.coinCount -= coin;
            this.gameData.clueCount += clue;
        }
        UpdateGameDataUI();
        Save(this.gameData);
    }

    /// <summary>
    /// PlayCode handles the clue first. Saving and refreshing afterwards persists and shows any
    /// count it changed.
    /// </summary>
    private void OnClickClueGame()
    {
        this.playCode.OnClickClueGame();
        Save(this.gameData);
        UpdateGameDataUI();
    }

    /// <summary>
    /// Matches the purchased id against the catalogue. An id with no match changes nothing but is
    /// still followed by the save and refresh at the end. The combo pack calls SetRemoveAds without
    /// setting isRemoveAds. That flag follows from the combo receipt the next time
    /// IapManager_OnInitializedIAP runs.
    /// </summary>
    private void IapManager_OnProcessPurchaseIAP(object sender, UnityEngine.Purchasing.PurchaseEventArgs e)
    {
        if (e.purchasedProduct.definition.id == "removeads_0.99")
        {
            this.gameData.isRemoveAds = true;
            Save(this.gameData);
            this.googleMobileAdsScript.SetRemoveAds();
        }
        else if (e.purchasedProduct.definition.id == "combooption_9.99")
        {
            this.gameData.liveCount += 100;
            this.gameData.clueCount += 100;
            Save(this.gameData);
            this.googleMobileAdsScript.SetRemoveAds();
        }
        else if (e.purchasedProduct.definition.id == "20coins_0.99")
        {
            // Coin packs only add coins. The Save after the chain persists them.
            this.gameData.coinCount += 20;
        }
        else if (e.purchasedProduct.definition.id == "50coins_1.99")
        {
            this.gameData.coinCount += 50;
        }
        else if (e.purchasedProduct.definition.id == "125coins_4.99")
        {
            this.gameData.coinCount += 125;
        }
        else if (e.purchasedProduct.definition.id == "300coins_9.99")
        {
            this.gameData.coinCount += 300;
        }
        else if (e.purchasedProduct.definition.id == "600coins_14.99")
        {
            this.gameData.coinCount += 600;
        }
        else if (e.purchasedProduct.definition.id == "1000coins_19.99")
        {
            this.gameData.coinCount += 1000;
        }
        Save(this.gameData);
        UpdateGameDataUI();
    }

    /// <summary>
    /// Chained assignments copy each count to every panel showing it: clues to three labels, coins
    /// to three, lives to three. The main level label shows maxLevel, not activeLevel.
    /// </summary>
    internal void UpdateGameDataUI()
    {
        lblClueMainPU.text = lblClueMain.text = this.lblClueGame.text = this.gameData.clueCount + string.Empty;
        lblCoinMainPU.text = lblCoinMain.text = this.gameData.coinCount + string.Empty;
        lblLiveMainPU.text = lblLiveMain.text = this.lblLiveGame.text = this.gameData.liveCount + string.Empty;
        this.lblLevelMain.text = "LEVEL " + gameData.maxLevel;
        this.lblCoinShop.text = this.gameData.coinCount + string.Empty;
    }

    /// <summary>
    /// The reason is appended and never cleared here, so repeated failures pile up in the label.
    /// </summary>
    private void IapManager_OnPurchaseFailedIAP(object sender, UnityEngine.Purchasing.Product product, UnityEngine.Purchasing.PurchaseFailureReason reason)
    {
        this.lblError.text += reason.ToString();
    }

    /// <summary>
    /// With no store answer, the saved isRemoveAds flag alone decides between suppressing ads and
    /// requesting a banner.
    /// </summary>
    private void IapManager_OnInitializeFailedIAP(object sender, UnityEngine.Purchasing.InitializationFailureReason error)
    {
        this.lblError.text += error.ToString();

        if (gameData.isRemoveAds)
        {
            googleMobileAdsScript.SetRemoveAds();
        }
        else
        {
            googleMobileAdsScript.RequestBanner();
        }
    }

    /// <summary>
    /// The store receipts decide isRemoveAds: it is true if the remove-ads or the combo product has
    /// a receipt, and false otherwise. Saving happens only when the flag actually changes. For
    /// example, a saved true with no receipts becomes false and is saved, and a banner is
    /// requested.
    /// </summary>
    private void IapManager_OnInitializedIAP(object sender, UnityEngine.Purchasing.IStoreController controller)
    {
        bool isRemoveAdsAlready = false;
        foreach (var product in controller.products.all)
        {
            if (product.definition.id == "removeads_0.99")
            {
                isRemoveAdsAlready |= product.hasReceipt;
            }
            else if (product.definition.id == "combooption_9.99")
            {
                isRemoveAdsAlready |= product.hasReceipt;
            }
        }
        if (isRemoveAdsAlready)
        {
            if (!gameData.isRemoveAds)
            {
                gameData.isRemoveAds = true;
                Save(this.gameData);
            }
        }
        else
        {
            if (gameData.isRemoveAds)
            {
                gameData.isRemoveAds = false;
                Save(this.gameData);
            }
        }

        if (gameData.isRemoveAds)
        {
            googleMobileAdsScript.SetRemoveAds();
        }
        else
        {
            googleMobileAdsScript.RequestBanner();
        }
    }

    private void OnClickRateUsOK()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.puzzlegame");
        this.pnlRateUs.SetActive(false);
    }

    private void OnClickWheel()
    {
        this.pnlMain.SetActive(false);
        this.pnlSettings.SetActive(true);
    }

    /// <summary>
    /// OnClickHome first resets every panel, and it shows the banner, so BannerHide has to come
    /// after it for the shop to open without a banner.
    /// </summary>
    private void OnClickShop()
    {
        OnClickHome();
        this.pnlMain.SetActive(false);
        this.pnlShop.SetActive(true);
        UpdateGameDataUI();
        googleMobileAdsScript.BannerHide();
    }

    /// <summary>
    /// Same order as OnClickShop: reset to home, swap to the power-up panel, refresh counts, then
    /// hide the banner that OnClickHome showed.
    /// </summary>
    private void OnClickPowerUp()
    {
        OnClickHome();
        this.pnlMain.SetActive(false);
        this.pnlPowerUp.SetActive(true);
        UpdateGameDataUI();
        googleMobileAdsScript.BannerHide();
    }

    /// <summary>
    /// Opens on the page holding the furthest unlocked level, eight per page. maxLevel 1–8 gives
    /// page 0, 9 gives page 1, 17 gives page 2.
    /// </summary>
    private void OnClickLevelsScreen()
    {
        OnClickHome();
        currentPageIndex = (this.gameData.maxLevel - 1) / 8;
        this.pnlMain.SetActive(false);
        this.pnlLevelsScreen.SetActive(true);
        SetLevelsPages(currentPageIndex);
        googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_LEVELS");
    }

    /// <summary>
    /// Slots are shared by all pages, so every indicator and time label is reset first. Otherwise
    /// values from the previous page would stay visible.
    /// </summary>
    private void SetLevelsPages(int pageIndex)
    {
        foreach (var img in listLevelsPages)
        {
            img.sprite = spritePasiveLevelsScreen;
        }

        foreach (var text in listLevelsScreenText)
        {
            text.text = "-:--";
        }

        // Guards the indicator list, so a page without an image keeps all indicators passive
        // instead of throwing.
        if (pageIndex < listLevelsPages.Count)
        {
            listLevelsPages[pageIndex].sprite = spriteActiveLevelsScreen;
        }

        this.btBackScreenForLevels.gameObject.SetActive(true);
        this.btNextScreenForLevels.gameObject.SetActive(true);
        // Back is hidden on page 0 and Next on page 6, which keeps paging inside pages 0–6.
        if (pageIndex == 0)
        {
            this.btBackScreenForLevels.gameObject.SetActive(false);
        }

        if (pageIndex == 6)
        {
            this.btNextScreenForLevels.gameObject.SetActive(false);
        }

        // i is the zero-based level index. Each slot is coming soon past LevelCount, locked at or
        // beyond maxLevel, and playable otherwise. For example, page 1 with maxLevel 10 and
        // LevelCount 12: indexes 8 and 9 show "9" and "10", 10 and 11 are locked, 12–15 are coming
        // soon.
        for (int i = (pageIndex * 8); i < (pageIndex * 8) + 8; i++)
        {
            var btLevelsScreen = listLevelsScreenButton[i % 8];
            var txtLevelsScreen = listLevelsScreenText[i % 8];
            if (i >= playCode.LevelCount)
            {
                btLevelsScreen.image.sprite = spriteCommingSoonLevelsScreen;
                btLevelsScreen.GetComponentInChildren<Text>().text = string.Empty;
            }
            else if (this.gameData.maxLevel <= i)
            {
                btLevelsScreen.image.sprite = spriteLockLevelsScreen;
                btLevelsScreen.GetComponentInChildren<Text>().text = string.Empty;
            }
            else
            {
                btLevelsScreen.image.sprite = spriteNonLevelsScreen;
                btLevelsScreen.GetComponentInChildren<Text>().text = (i + 1) + string.Empty;
                if (this.gameData.dictionary.ContainsKey(i))
                {
                    // The dictionary maps a zero-based level index to seconds. For example, 125
                    // seconds prints as "02:05".
                    txtLevelsScreen.text = string.Format("{0:D2}:{1:D2}", this.gameData.dictionary[i] / 60, (this.gameData.dictionary[i] % 60));
                }
            }
        }
    }

    /// <summary>
    /// No bounds check here. The next button is hidden on the last page, and that keeps the index
    /// in range.
    /// </summary>
    private void OnClickNextPage()
    {
        currentPageIndex++;
        SetLevelsPages(currentPageIndex);
    }

    /// <summary>
    /// Likewise relies on the back button being hidden on page 0.
    /// </summary>
    private void OnClickBackPage()
    {
        currentPageIndex--;
        SetLevelsPages(currentPageIndex);
    }

    /// <summary>
    /// activeLevel is one-based and may equal LevelCount. With 50 levels, activeLevel 51 shows the
    /// message and starts nothing. StopGame runs before StartGame so any earlier run ends first.
    /// Clearing isLostFor5Previous means a later rewarded video no longer restores the five levels.
    /// </summary>
    private void OnClickPlay()
    {
        if (this.gameData.activeLevel > playCode.LevelCount)
        {
            lblLevelMessage.text = "No More Level";
            lblMainMessage.text = "No More Level";
        }
        else
        {
            isLostFor5Previous = false;
            playCode.StopGame();
            this.backgound.SetActive(false);
            this.pnlMain.SetActive(false);
            this.pnlLevel.SetActive(false);
            this.pnlGame.SetActive(true);
            this.playCode.gameObject.SetActive(true);
            playCode.StartGame(gameData);
        }
    }

    /// <summary>
    /// After a five-level rollback, the level panel counts down from the old level to the new one.
    /// For example, activeLevel 7 starts at 12 and Update lowers it by one every 0.6 seconds until
    /// 7. Lost changed the levels without saving, so this Save persists the rollback.
    /// </summary>
    private void OnClickNoThanks()
    {
        if (isLostFor5Previous)
        {
            isLostFor5Previous = false;
            pnlOutOfLives.SetActive(false);
            this.pnlLevel.SetActive(true);
            currentLevelIndex = gameData.activeLevel + 5;
            targetLevelIndex = gameData.activeLevel;
            this.dtTargetLevel = DateTime.Now;
            Save(gameData);
            SetLevelText((int)currentLevelIndex);
        }
        else
        {
            OnClickHome();
        }
    }

    /// <summary>
    /// Returns to the main menu: the banner comes back, the game stops and every panel except main
    /// is hidden. The gift and rate-us panels are not touched.
    /// </summary>
    private void OnClickHome()
    {
        googleMobileAdsScript.BannerShow();
        this.playCode.StopGame();
        this.pnlSettings.SetActive(false);
        this.backgound.SetActive(true);
        this.pnlMain.SetActive(true);
        this.pnlLevel.SetActive(false);
        this.pnlOutOfLives.SetActive(false);
        this.pnlBurger.SetActive(false);
        playCode.StopGame();
        this.pnlGame.SetActive(false);
        this.playCode.gameObject.SetActive(false);
        this.pnlShop.SetActive(false);
        this.pnlPowerUp.SetActive(false);
        this.pnlLevelsScreen.SetActive(false);
    }

    /// <summary>
    /// The gift panel only opens when the gift is ready. Alpha is set to 0 before activation.
    /// </summary>
    private void OnClickGift()
    {
        if (this.gameData.isWinGift)
        {
            this.pnlGift.GetComponent<GiftPanelCode>().SetAlpha(0);
            this.pnlGift.SetActive(true);
        }
    }

    /// <summary>
    /// Opens the rate-us panel with the same alpha reset as the gift panel.
    /// </summary>
    private void OnClickRateUs()
    {
        this.pnlRateUs.GetComponent<GiftPanelCode>().SetAlpha(0);
        this.pnlRateUs.SetActive(true);
    }

    private void Update()
    {
        // Splash phase: once two seconds have passed since Start, the splash closes, main opens
        // and dtStart is cleared. The start interstitial is skipped when ads are removed.
        if (dtStart != null)
        {
            if ((DateTime.Now - dtStart.Value).Seconds >= 2)
            {
                this.pnlSplash.SetActive(false);
                this.pnlMain.SetActive(true);
                dtStart = null;
                if (!gameData.isRemoveAds)
                {
                    googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_START");
                }
            }
        }
        else
        {
            // The level animation only runs after the splash. It moves currentLevelIndex one step
            // toward the target every 0.6 seconds, redraws the labels each frame, and clears all
            // three fields when the target is reached. For example, after winning level 4 it shows
            // 4, then 5.
            if (dtTargetLevel != null)
            {
                var ts = (DateTime.Now - (this.dtTargetLevel.Value));
                if (targetLevelIndex > currentLevelIndex)
                {
                    if (ts.TotalSeconds >= .6f)
                    {
                        this.currentLevelIndex++;
                        this.dtTargetLevel = DateTime.Now;
                    }
                }
                else if (targetLevelIndex < currentLevelIndex)
                {
                    if (ts.TotalSeconds >= .6f)
                    {
                        this.currentLevelIndex--;
                        this.dtTargetLevel = DateTime.Now;
                    }
                }
                SetLevelText((int)currentLevelIndex);

                if (targetLevelIndex == currentLevelIndex)
                {
                    this.dtTargetLevel = null;
                    this.targetLevelIndex = null;
                    this.currentLevelIndex = null;
                }
            }
        }

        // Load guarantees dtGiftTime is set, so .Value is available. Once 24 hours have passed the
        // gift becomes ready and is saved. Otherwise the remaining time is shown, e.g. 5 h 30 min
        // elapsed gives 1440 − 330 = 1110 minutes, "18:30".
        if (!gameData.isWinGift)
        {
            var ts = DateTime.Now - (gameData.dtGiftTime.Value);
            if (ts.TotalHours >= 24)
            {
                gameData.isWinGift = true;
                Save(gameData);
                lblGiftTime.text = "✔";
            }
            else
            {
                int totalMinute = 24 * 60;
                totalMinute -= (ts.Hours * 60 + ts.Minutes);
                lblGiftTime.text = string.Format("{0:D2}:{1:D2}", totalMinute / 60, (totalMinute % 60));
            }
        }
        else
        {
            lblGiftTime.text = "✔";

        }

        // Escape closes the first open item in a fixed order: gift, shop, settings, power-up,
        // levels, rate-us, then the game. With none open it quits the application.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (this.pnlGift.activeSelf)
            {
                this.pnlGift.SetActive(false);
            }
            else if (this.pnlShop.activeSelf)
            {
                OnClickHome();
            }
            else if (this.pnlSettings.activeSelf)
            {
                OnClickHome();
            }
            else if (this.pnlPowerUp.activeSelf)
            {
                OnClickHome();
            }
            else if (this.pnlLevelsScreen.activeSelf)
            {
                OnClickHome();
            }
            else if (this.pnlRateUs.activeSelf)
            {
                this.pnlRateUs.SetActive(false);
            }
            else if (this.playCode.gameObject.activeSelf)
            {
                OnClickHome();
            }
            else
            {
                Application.Quit();
            }
        }
    }

    /// <summary>
    /// Shows the level with its neighbours, leaving the previous label blank when it would be 0.
    /// For example, 1 shows "", "1", "2".
    /// </summary>
    private void SetLevelText(int currentLevelIndex)
    {
        lblLevelPrevious.text = ((currentLevelIndex - 1) == 0) ? string.Empty : ((currentLevelIndex - 1) + string.Empty);
        lblLevel.text = (currentLevelIndex) + string.Empty;
        lblLevelNext.text = (currentLevelIndex + 1) + string.Empty;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    /// <summary>
    /// The gift and rate-us panels close only when the press landed on the panel object itself, not
    /// on one of its children. During play an open burger menu closes on any press outside it.
    /// Otherwise the press goes to PlayCode with the object under the pointer at release.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        if (this.pnlGift.activeSelf)
        {
            if (this.pnlGift.Equals(eventData.pointerPressRaycast.gameObject))
            {
                this.pnlGift.SetActive(false);
            }
        }
        else if (this.pnlRateUs.activeSelf)
        {
            if (this.pnlRateUs.Equals(eventData.pointerPressRaycast.gameObject))
            {
                this.pnlRateUs.SetActive(false);
            }
        }
        else if (this.playCode.gameObject.activeSelf)
        {
            if (this.pnlBurger.activeSelf)
            {
                if (!this.pnlBurger.Equals(eventData.pointerPressRaycast.gameObject))
                {
                    OnClickBurgerButton();
                }
            }
            else
            {
                playCode.MouseDown(eventData.pointerCurrentRaycast.gameObject, eventData);
            }
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
    }

    /// <summary>
    /// Toggles the burger menu and passes false to SetIsStart while it is open and true once it
    /// closes.
    /// </summary>
    internal void OnClickBurgerButton()
    {
        if (this.pnlBurger.activeSelf)
        {
            this.pnlBurger.SetActive(false);
            playCode.SetIsStart(true);
        }
        else
        {
            this.pnlBurger.SetActive(true);
            playCode.SetIsStart(false);
        }
    }

    /// <summary>
    /// Stores the time under the zero-based key activeLevel − 1, replacing any earlier time for
    /// that level, before activeLevel is advanced.
    /// </summary>
    internal void Win(int seconds)
    {
        this.pnlGame.SetActive(false);
        this.playCode.gameObject.SetActive(false);
        this.pnlLevel.SetActive(true);
        Debug.Log("Seconds : " + seconds);
        this.gameData.dictionary[this.gameData.activeLevel - 1] = seconds;

        // Chooses the interstitial by the level just completed. Levels without a case show none.
        switch (gameData.activeLevel)
        {
            case 3:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_3");
                break;
            case 4:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_4");
                break;
            case 8:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_8");
                break;
            case 10:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_10");
                break;
            case 13:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_13");
                break;
            case 14:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_14");
                break;
            case 15:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_15");
                break;
            case 19:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_19");
                break;
            case 20:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_20");
                break;
            case 22:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_22");
                break;
            case 24:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_24");
                break;
            case 26:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_26");
                break;
            case 27:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_27");
                break;
            case 28:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_28");
                break;
            case 29:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_29");
                break;
            case 30:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_30");
                break;
            case 31:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_31");
                break;
            case 32:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_32");
                break;
            case 33:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_33");
                break;
            case 34:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_34");
                break;
            case 35:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_35");
                break;
            case 36:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_36");
                break;
            case 37:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_37");
                break;
            case 38:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_38");
                break;
            case 39:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_39");
                break;
            case 40:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_40");
                break;
            case 41:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_41");
                break;
            case 42:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_42");
                break;
            case 43:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_43");
                break;
            case 44:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_44");
                break;
            case 45:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_45");
                break;
            case 46:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_46");
                break;
            case 47:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_47");
                break;
            case 48:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_48");
                break;
            case 49:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_49");
                break;
            case 50:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_50");
                break;
            case 51:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_51");
                break;
            case 52:
                googleMobileAdsScript.RequestInterstitial("YOUR_INTERSTITIAL_AD_UNIT_ID_52");
                break;
            default:
                break;
        }
        // Advancing past maxLevel raises it. Replaying an earlier level moves activeLevel only, so
        // maxLevel keeps the furthest level reached.
        this.gameData.activeLevel++;
        if (this.gameData.activeLevel > this.gameData.maxLevel)
        {
            this.gameData.maxLevel = this.gameData.activeLevel;
        }

        // Starts the one-step animation from the completed level to the next one, which Update
        // finishes after 0.6 seconds.
        currentLevelIndex = this.gameData.activeLevel - 1;
        targetLevelIndex = this.gameData.activeLevel;
        this.dtTargetLevel = DateTime.Now;
        SetLevelText((int)currentLevelIndex);

        Save(this.gameData);
        UpdateGameDataUI();
    }

    /// <summary>
    /// Enables the video button again for this visit to the out-of-lives panel.
    /// </summary>
    internal void Lost()
    {
        btWatchVideoOutOfLives.interactable = true;
        this.pnlGame.SetActive(false);
        this.playCode.gameObject.SetActive(false);
        this.pnlOutOfLives.SetActive(true);
        // The rollback applies only on the furthest level and above level 5. For example, 12/12
        // becomes 7/7 with the flag set, while replaying level 9 with maxLevel 12, or losing on
        // level 5, changes nothing. Nothing is saved here.
        if (this.gameData.activeLevel > 5 && this.gameData.maxLevel == this.gameData.activeLevel)
        {
            this.gameData.activeLevel -= 5;
            this.gameData.maxLevel -= 5;
            isLostFor5Previous = true;
        }
        UpdateGameDataUI();
    }

    /// <summary>
    /// FileMode.Create replaces mm.dat completely on every call, so the file always holds only the
    /// latest state.
    /// </summary>
    internal void Save(GameData gameData)
    {
        BinaryFormatter bf = new BinaryFormatter();
        System.IO.FileStream file = new System.IO.FileStream(Application.persistentDataPath + "/mm.dat", System.IO.FileMode.Create);
        bf.Serialize(file, gameData);
        file.Close();
    }

    /// <summary>
    /// Each launch resumes at the furthest level because activeLevel is reset to maxLevel. If the
    /// file cannot be read, it is moved to mm.dat.bak, replacing an older backup, and the default
    /// GameData is kept. The null checks below then give new or restored data a gift timer starting
    /// now and an empty time table.
    /// </summary>
    internal void Load()
    {
        if (System.IO.File.Exists(Application.persistentDataPath + "/mm.dat"))
        {
            BinaryFormatter bf = new BinaryFormatter();
            System.IO.FileStream file = System.IO.File.Open(Application.persistentDataPath + "/mm.dat", System.IO.FileMode.Open);
            try
            {
                this.gameData = (GameData)bf.Deserialize(file);
                this.gameData.activeLevel = this.gameData.maxLevel;
            }
            catch
            {
                file.Close();
                System.IO.File.Move(Application.persistentDataPath + "/mm.dat", Application.persistentDataPath + "/mm.dat.bak", true);
            }
            file.Close();
        }

        if (gameData.dtGiftTime == null)
        {
            gameData.dtGiftTime = DateTime.Now;
        }

        if (this.gameData.dictionary == null)
        {
            this.gameData.dictionary = new Dictionary<int, int>();
        }
    }

    /// <summary>
    /// Asks Android's package manager for a launch intent for the given package. It starts that app
    /// when an intent comes back, and opens the package's store page when the lookup throws or
    /// returns null. Any exception in the whole sequence is caught and ignored.
    /// </summary>
    private void Launch(string packagename)
    {
        try
        {
            bool fail = false;
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
            AndroidJavaObject launchIntent = null;
            try
            {
                launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", packagename);
            }
            catch (System.Exception)
            {
                fail = true;
            }

            if (fail || launchIntent == null)
            {
                Application.OpenURL("https://play.google.com/store/apps/details?id=" + packagename);
            }
            else
            {
                currentActivity.Call("startActivity", launchIntent);
            }

            unityPlayer.Dispose();
            currentActivity.Dispose();
            packageManager.Dispose();
            launchIntent.Dispose();
        }
        catch (System.Exception)
        {
        }
    }
}
