/*
 * Shows a lobby dialog for a pet upgrade the player cannot fully pay for, listing per currency
 * what is missing and letting gems cover the shortfall. SetData must run after Init. It gets the
 * gem cost by passing the player's gold and platina counts to the pet data, then fills three price
 * frames. While filling them, GetDifferenceMoneyForUpgrade records in subtractMoney how much of
 * each currency the upgrade will take. UpgradeButtonClick later charges those recorded amounts if
 * the player has the gems, or opens the diamond shop if not.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


internal class NotEnoughForm : GuiForm
    {
        /// <summary>
        /// Number of price frames. It must not exceed the three holders and three moneyIcon
        /// entries, because AddPriceFrame indexes all of them with the same loop counter.
        /// </summary>
        private const int MAX_FRAME_COUNT = 3;
        private Button upgradeButton;
        private Button cancelButton;
        private FadeSpriteEffect upgradeButtonGlow;
        private GuiControl goldHolder;
        private GuiControl platinaHolder;
        private GuiControl diamondHolder;
        private PetData petData;
        /// <summary>
        /// Gem cost of the upgrade, set in SetData. It is both the amount shown for
        /// CurrencyType.EMERALD and the balance UpgradeButtonClick checks before charging anything.
        /// </summary>
        private int diamond;
        private TutorialManager tutorialManager;
        /// <summary>
        /// Frames are created on the first SetData and reused afterwards, so showing the form again
        /// updates the same frames instead of adding new ones.
        /// </summary>
        private readonly List<ResultLevelFrame> priceInfoList = new List<ResultLevelFrame>();
        private readonly List<GuiControl> holders = new List<GuiControl>();
        /// <summary>
        /// Amount of each currency the upgrade will take, rebuilt on every SetData. A currency the
        /// price does not use gets no entry, so UpgradeButtonClick sets no amount for it.
        /// </summary>
        private readonly Dictionary<CurrencyType, int> subtractMoney = new Dictionary<CurrencyType, int>();
        /// <summary>
        /// Icon names by frame position: index i goes with holders[i] and with CurrencyType i + 1.
        /// </summary>
        private readonly string[] moneyIcon = new string[] { "money_1", "money_2", "diamond_up"};
        private FadeSpriteEffect rootFadeEffect;
        private MoveControlEffect contentMoveEffect;
        private GuiControl ContentPanel;


        public NotEnoughForm(FormManager formManager, PlayerPersistentData playerData, TutorialManager tutorialManager)
            : base(formManager, null, playerData)
        {
            this.tutorialManager = tutorialManager;
        }


        public override GuiSceneType Scene
        {
            get { return GuiSceneType.Lobby; }
        }


        public override FormType Type
        {
            get { return FormType.NotEnoughForm; }
        }


        public override string PrefabName
        {
            get { return "NotEnoughForm"; }
        }


        public override void Init(GameObject sceneRoot)
        {
            base.Init(sceneRoot);

            // Without a loaded prefab the controls stay unset; the null checks in the glow,
            // animation and Dispose methods then skip their work.
            if (Root == null || RootControl == null)
            {
                return;
            }

            InitControls();
        }


        public void InitControls()
        {
            GuiControl ctrl = RootControl.Find("UpgradeButton");
            if (ctrl != null)
            {
                upgradeButton = ctrl.GetComponent<Button>();
                upgradeButton.onClick.AddListener(UpgradeButtonClick);
                GuiControl glow = ctrl.Find("highlightImage");

                if (glow != null)
                {
                    upgradeButtonGlow = glow.GetComponent<FadeSpriteEffect>();
                    // The glow starts hidden and is only switched on through
                    // EnableUpgradeButtonGlow.
                    upgradeButtonGlow.gameObject.SetActive(false);
                }
            }

            ctrl = RootControl.Find("CancelButton");
            if (ctrl != null)
            {
                cancelButton = ctrl.GetComponent<Button>();
                cancelButton.onClick.AddListener(OnBackButton);
            }

            goldHolder = RootControl.Find("goldHolder");
            platinaHolder = RootControl.Find("platinaHolder");
            diamondHolder = RootControl.Find("diamondHolder");

            // The order matters, since AddPriceFrame reads holders by frame position, so gold,
            // platina and diamond must line up with moneyIcon.
            holders.Add(goldHolder);
            holders.Add(platinaHolder);
            holders.Add(diamondHolder);

            rootFadeEffect = RootControl.GetComponent<FadeSpriteEffect>();

            ContentPanel = RootControl.Find("Content");
            if (ContentPanel != null)
            {
                contentMoveEffect = ContentPanel.GetComponent<MoveControlEffect>();
            }

        }

        public void SetData(PetData data)
        {
            this.petData = data;

            // The gem cost has to be known before the frames are filled, because the EMERALD case
            // of GetDifferenceMoneyForUpgrade reads it.
            diamond = data.GetBrilliantsForUpgrade(playerData.MoneyGoldCount, playerData.MoneyPlatinaCount);
            // Cleared first because GetDifferenceMoneyForUpgrade refills it as a side effect of
            // computing each frame's value.
            subtractMoney.Clear();
            AddPriceFrame(data);
        }

        /// <summary>
        /// For each position, casts i + 1 to a CurrencyType, asks GetDifferenceMoneyForUpgrade for
        /// the amount to show, and writes it into an existing frame or a new one attached under
        /// holders[i]. The next upgrade price is read again on each pass.
        /// </summary>
        private void AddPriceFrame(PetData data)
        {

            for (int i = 0; i < MAX_FRAME_COUNT; i++)
            {
               Money moneyReqired = data.GetNextUpgradePrice();

               CurrencyType currType = (CurrencyType)(i + 1);

               int difValue = GetDifferenceMoneyForUpgrade(currType, moneyReqired);

               // After the first call a frame already exists at this position, so only its data is
               // replaced.
               if (priceInfoList.Count > i)
               {
                   priceInfoList[i].SetData(moneyIcon[i], difValue, false);
               }
               else
               {
                   ResultLevelFrame itemFrame = new ResultLevelFrame(formManager);
                   itemFrame.SetItemFrame(holders[i].transform);
                   itemFrame.SetData(moneyIcon[i], difValue, false);
                   priceInfoList.Add(itemFrame);
                   itemFrame.Enable();
               }
            }
      }



        /// <summary>
        /// Returns the amount shown for one currency and records in subtractMoney what the upgrade
        /// will charge for it. For EMERALD both values are the gem cost from SetData.
        /// </summary>
        private int GetDifferenceMoneyForUpgrade(CurrencyType currType, Money money)
        {
            if (currType == CurrencyType.EMERALD)
            {
                subtractMoney[currType] = diamond;
                return subtractMoney[currType];
            }

            // A currency the price does not use shows zero and records nothing; any older entry
            // for it was already removed by the Clear in SetData.
            if (money.GetMoneyData(currType) == 0)
            {
                return 0;
            }

            // A short currency shows what is missing (a price of 500 with a balance of 200 shows 300)
            // and records the whole balance, which the gems top up; one held in full records the price.
            int balance = playerData.GetMoneyValue(currType);
            int price = money.GetMoneyData(currType);
            subtractMoney[currType] = Math.Min(balance, price);
            return balance >= price ? price : price - balance;
        }


        public override void OnBackButton()
        {
            if (formManager != null)
            {
                formManager.PlaySound("click"); 
                formManager.HideForm(Type);
            }
        }


        /// <summary>
        /// Only the gem cost decides whether the upgrade can go ahead. If it can, mon is refilled
        /// from subtractMoney, EMERALD included, and charged in one RemoveMoney call. The upgrade
        /// is then shown, the pet level raised and this form closed. Otherwise the diamond purchase
        /// form opens and this form stays up.
        /// </summary>
        private void UpgradeButtonClick()
        {
            formManager.PlaySound("click"); 

            Money mon = new Money();
            mon.SetMoneyData(CurrencyType.EMERALD, diamond);
            if(playerData.HasMoney(mon))
            {

                // For example, a price of 500 gold with 200 held recorded 200, so this click takes
                // those 200 gold plus the gem cost.
                foreach (KeyValuePair<CurrencyType, int> kvp in subtractMoney)
                {
                    // Each charge is capped at the current balance.
                    int val = playerData.GetMoneyValue(kvp.Key) - kvp.Value < 0 ? playerData.GetMoneyValue(kvp.Key) : kvp.Value;
                    mon.SetMoneyData(kvp.Key, val);
                }

                playerData.RemoveMoney(mon);
                formManager.ShowBirdUpgrade(petData, false);
                formManager.UpPetLevel();
                formManager.HideForm(Type);
            }
            else
            {
                formManager.ShowForm(FormType.BuyDiamondForm);
            }

        }

        /// <summary>
        /// Turning the glow on also gives the button its own Canvas with overrideSorting and
        /// sortingOrder 20, so it draws above its siblings. Unity UI only sends clicks to a nested
        /// Canvas that has its own GraphicRaycaster, which is why one is added. Turning the glow
        /// off resets the sorting to 0 but leaves both components on the button.
        /// </summary>
        private void EnableUpgradeButtonGlow(bool enable)
        {
            if (upgradeButtonGlow == null || upgradeButton == null)
            {
                return;
            }
            if (enable)
            {
                if (!upgradeButtonGlow.gameObject.activeSelf)
                {
                    upgradeButtonGlow.gameObject.SetActive(true);
                }
                upgradeButtonGlow.AlphaShow(true, 0.7f, -1);
                Canvas canvas = upgradeButton.GetComponent<Canvas>();
                if (canvas == null)
                {
                    canvas = upgradeButton.gameObject.AddComponent<Canvas>();
                    canvas.overrideSorting = true;
                    canvas.sortingOrder = 20;
                }

                GraphicRaycaster raycaster = upgradeButton.gameObject.GetComponent<GraphicRaycaster>();

                if (raycaster == null)
                {
                    upgradeButton.gameObject.AddComponent<GraphicRaycaster>();
                }

            }
            else
            {
                Canvas canvas = upgradeButton.GetComponent<Canvas>();
                if (canvas != null)
                {
                    canvas.overrideSorting = false;
                    canvas.sortingOrder = 0;
                }

                if (upgradeButtonGlow.gameObject.activeSelf)
                {
                    upgradeButtonGlow.gameObject.SetActive(false);
                }
            }
        }

        public override void PlayShowAnimation()
        {
            if (rootFadeEffect != null)
            {
                rootFadeEffect.AlphaShow(true, 0.3f);
            }

            if (contentMoveEffect != null)
            {
                // The content starts 500 units to the left and slides to its rest position over
                // 0.3, the same duration as the fade.
                ContentPanel.transform.localPosition = new Vector3(-500f, 0f, 0f);
                contentMoveEffect.Move(Vector3.zero, 0.3f);
            }
        }

        /// <summary>
        /// Jumps to the end state of PlayShowAnimation: full alpha, any running move stopped, and
        /// the content at rest.
        /// </summary>
        public override void ResetShowAnimation()
        {
            if (rootFadeEffect != null)
            {
                rootFadeEffect.SetAlpha(1f);
            }

            if (contentMoveEffect != null)
            {
                contentMoveEffect.Stop();
                ContentPanel.transform.localPosition = Vector3.zero;
            }
        }


        /// <summary>
        /// Removes the click listeners and drops the button and pet references before the base
        /// cleanup.
        /// </summary>
        public override void Dispose()
        {
            if (cancelButton != null)
            {
                cancelButton.onClick.RemoveAllListeners();
            }

            cancelButton = null;

            if (upgradeButton != null)
            {
                upgradeButton.onClick.RemoveAllListeners();
            }
            petData = null;

            upgradeButton = null;
            cancelButton = null;
            base.Dispose();
        }
    }
