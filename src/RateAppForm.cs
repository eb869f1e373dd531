/*
 * Shows a lobby prompt asking the player to rate the app, updates the player's prompt counters by
 * the answer, and reports the outcome to analytics. Show creates a fresh RateUsData marked
 * unsuccessful, and only the OK button marks it successful. Hide sends it through the analytics
 * manager before the base hide runs. OK also starts the vote through the rate-app manager, while
 * No and Cancel share one handler that counts another decline.
 */
using UnityEngine;
using UnityEngine.UI;


internal class RateAppForm : GuiForm
    {
        private Button cancelButton;
        private Button okButton;
        private Button noButton;
        private GuiControl contentPanel;
        private FadeSpriteEffect rootFadeEffect;
        private MoveControlEffect contentMoveEffect;
        /// <summary>
        /// Created anew in each Show, so OkButtonClick and Hide depend on the form having been
        /// shown first.
        /// </summary>
        private RateUsData rateUsDataEvent;
        private IRateAppManager rateApp;
        private GameAnalyticsManager gameAnalytics;


        public RateAppForm(FormManager formManager, PlayerPersistentData playerData, IRateAppManager rateApp, GameAnalyticsManager gameAnalytics)
            : base(formManager, null, playerData)
        {
            this.playerData = playerData;
            this.rateApp = rateApp;
            this.gameAnalytics = gameAnalytics;
        }

        public override GuiSceneType Scene
        {
            get { return GuiSceneType.Lobby; }
        }

        public override FormType Type
        {
            get { return FormType.RateAppForm; }
        }

        public override string PrefabName
        {
            get { return "RateAppForm"; }
        }

        public override void Init(GameObject sceneRoot)
        {
            base.Init(sceneRoot);

            if (Root == null || RootControl == null)
            {
                return;
            }

            InitControls();
        }

        public void InitControls()
        {
            GuiControl okCtrl = RootControl.Find("OkButton");
            if (okCtrl != null)
            {
                okButton = okCtrl.GetComponent<Button>();
                okButton.onClick.AddListener(OkButtonClick);
            }

            GuiControl noCtrl = RootControl.Find("NoButton");
            if (noCtrl != null)
            {
                noButton = noCtrl.GetComponent<Button>();
                noButton.onClick.AddListener(NoButtonClick);
            }

            GuiControl cancelCtrl = RootControl.Find("CancelButton");
            if (cancelCtrl != null)
            {
                cancelButton = cancelCtrl.GetComponent<Button>();
                // Cancel uses the same handler as No, so closing the dialog counts as a decline.
                cancelButton.onClick.AddListener(NoButtonClick);
            }

            rootFadeEffect = RootControl.GetComponent<FadeSpriteEffect>();

            contentPanel = RootControl.Find("Content");
            if (contentPanel != null)
            {
                contentMoveEffect = contentPanel.GetComponent<MoveControlEffect>();
            }
        }

        private void OkButtonClick()
        {
            // Sets the show count to a fixed 2 and marks today as shown, rather than incrementing
            // the count as a decline does. It then asks the manager to vote and closes the form.
            rateUsDataEvent.RateUsSuccess = true;
            playerData.RateAppShowCount = 2;
            playerData.IsShowToday = true;
            rateApp.Vote();
            formManager.HideForm(Type);
        }

        private void NoButtonClick()
        {
            // Each decline or cancel adds one to the show count kept in player data.
            playerData.RateAppShowCount++;
            formManager.HideForm(Type);
        }

        public override void PlayShowAnimation()
        {
            if (rootFadeEffect != null)
            {
                rootFadeEffect.AlphaShow(true, 0.3f);
            }

            if (contentMoveEffect != null)
            {
                // The content starts 500 units above its rest position and slides down over 0.3
                // while the root fades in.
                contentPanel.transform.localPosition = new Vector3(0f, 500f, 0f);
                contentMoveEffect.Move(Vector3.zero, 0.3f);
            }
        }

        /// <summary>
        /// Snaps to the end state of the show animation: full alpha, any running move stopped, and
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
                contentPanel.transform.localPosition = Vector3.zero;
            }
        }

        public override void Show()
        {
            base.Show();
            rateUsDataEvent = new RateUsData();
            rateUsDataEvent.RateUsSuccess = false;
        }

        public override void Hide()
        {
            // The event goes out before the base hide and carries whatever success value the
            // buttons set since Show.
            gameAnalytics.CustomEventSend(rateUsDataEvent);
            base.Hide();
        }



        /// <summary>
        /// The base cleanup runs first here. The listeners on all three buttons are then removed
        /// and the references to the buttons and effects cleared.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (cancelButton != null)
            {
                cancelButton.onClick.RemoveAllListeners();
                cancelButton = null;
            }

            if (okButton != null)
            {
                okButton.onClick.RemoveAllListeners();
                okButton = null;
            }

            if (noButton != null)
            {
                noButton.onClick.RemoveAllListeners();
                noButton = null;
            }

            contentPanel = null;
            rootFadeEffect = null;
            contentMoveEffect = null;

        }
    }
