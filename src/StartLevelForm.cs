using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;


/// <summary>
/// Форма со стартом уровня
/// </summary>
class StartLevelForm : GuiForm
{
    // Максимально поддерживаемое количество видов питомцев
    private const int PET_SLOTS_COUNT = 5;

    // Максимально возможное количество модификаций одного питомца
    public const int MAX_PET_SUBTYPES = 3;

    // Текст, показывающий название уровня
    private TextMeshProUGUI levelTitleText;

    // Кнопки с обработчиками событий
    private Button PlayButton;
    private Button CloseButton;

    private TextMeshProUGUI energyCountText;

    // Текстовые поля
    private TextMeshProUGUI movesCountText;
    private GuiControl goalFramesPanel;
    private GridLayoutGroup goalFramesPanelGrid;
    private GuiControl birdFramesPanel;
    private GridLayoutGroup birdFramesPanelGrid;

    // Иконка для поля "Ходов"
    private GuiControl movesGreenEggImage;

    // Менеджер матч3
    private Match3Manager match3Manager;
    private IPathBuilder pathBuilder;
    private IResourceManager resourceManager;

    // Фреймы целей
    private List<LevelGoalBigFrame> goalFrames = new List<LevelGoalBigFrame>();

    // Фреймы питомцев
    private List<SelectBirdFrame> birdFrames = new List<SelectBirdFrame>();

    // Эффект для эффектменеджера (анимация окна)
    private FadeSpriteEffect rootFadeEffect;
    private ScaleControlEffect contentScaleEffect;
    private GuiControl ContentPanel;
    

    /// <summary>
    /// Конструктор - передаем скриптам-родителям менеджер и ссылку на трансформ
    /// </summary>
    public StartLevelForm(FormManager formManager, EntityManager entityManager, IResourceManager resourceManager, IPathBuilder pathBuilder, PlayerPersistentData playerData, Match3Manager match3Manager) : base(formManager, entityManager, playerData)
    {
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        this.match3Manager = match3Manager;
    }

    /// <summary>
    /// Сцена, к которой привязаны формы
    /// </summary>
    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    /// <summary>
    /// Тип скрипта-формы
    /// </summary>
    public override FormType Type
    {
        get { return FormType.StartLevelForm; }
    }
 
    /// <summary>
    /// Имя префаба для формы
    /// </summary>
    public override string PrefabName
    {
        get { return "StartLevelForm"; }
    }

    /// <summary>
    /// Инициализация формы
    /// </summary>
    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        if (Root == null || RootControl == null)
        {
            return;
        }

        InitControls();
    }


    /// <summary>
    /// Инициализации компонентов пользовательского интерфейса (кнопки, числовые поля и т.д.)
    /// </summary>
    public void InitControls()
    {
        //Title text
        GuiControl levelTitleTextControl = RootControl.Find("levelTitleText");
        if (levelTitleTextControl != null)
        {
            levelTitleText = levelTitleTextControl.GetComponent<TextMeshProUGUI>();
        }

        //Play button
        GuiControl playButtonControl = RootControl.Find("PlayButton");
        if (playButtonControl != null)
        {
            PlayButton = playButtonControl.GetComponent<Button>();
            PlayButton.onClick.AddListener(()=> { PlayButtonClick(); });
        }

        //energy text
        GuiControl energyCountTextControl = RootControl.Find("energyCountText");
        if (energyCountTextControl != null)
        {
            energyCountText = energyCountTextControl.GetComponent<TextMeshProUGUI>();
        }
        

        //Close button
        GuiControl closeButtonControl = RootControl.Find("CloseButton");
        if (closeButtonControl != null)
        {
            CloseButton = closeButtonControl.GetComponent<Button>();
            CloseButton.onClick.AddListener(OnBackButton);
        }

        //Goals panel
        goalFramesPanel = RootControl.Find("goalContainer");
        if (goalFramesPanel != null)
        {
            goalFramesPanelGrid = goalFramesPanel.GetComponent<GridLayoutGroup>();
        }

        //Birds panel
        birdFramesPanel = RootControl.Find("birdsContainer");
        if (birdFramesPanel != null)
        {
            birdFramesPanelGrid = birdFramesPanel.GetComponent<GridLayoutGroup>();
        }


        //Green Egg (Icon)
        movesGreenEggImage = RootControl.Find("MovesGreenEggImage");
        GuiControl movesCountTextControl = RootControl.Find("movesCountText");
        if (movesCountTextControl != null)
        {
            //Text move
            movesCountText = movesCountTextControl.GetComponent<TextMeshProUGUI>();
            // A new Outline is added on every Init. Calling Init more than once on the same object
            // stacks several outlines.
            Outline shadowMovesOut = movesCountText.gameObject.AddComponent<Outline>();
            if (shadowMovesOut != null)
            {
                shadowMovesOut.effectDistance = new Vector2(2, -2);
            }
        }
        // Runs during Init, so match3Manager and its boardData must already exist when the form is
        // initialized. Show sets the value again for the current level.
        SetMovesCount(match3Manager.boardData.MaxMoves);


        rootFadeEffect = RootControl.GetComponent<FadeSpriteEffect>();
        ContentPanel = RootControl.Find("Content");
        if (ContentPanel != null)
        {
            contentScaleEffect = ContentPanel.GetComponent<ScaleControlEffect>();
        }
    }

    private void PlayButtonClick()
    {
        if (formManager != null)
        {
            //Проверка, что энергии хватает
            if (playerData.Energy < match3Manager.boardData.EnergyPrice)
            {
                //Нет энергии показываем форму с покупкой энергии
                formManager.ShowForm(FormType.BuyEnergyForm);
                formManager.HideForm(Type);
                return;
            }

            // Energy is removed before the level starts. If StartLevel fails, the price has
            // already been taken.
            playerData.RemoveEnergy(match3Manager.boardData.EnergyPrice); //Снимаем энергию

            formManager.PlaySound("click");
            // All forms are hidden, not just this one, so the lobby UI is cleared before the level
            // loads.
            formManager.HideAllForms();
            formManager.StartLevel(false);
        }
    }

    /// <summary>
    /// Возвращаемся в лобби
    /// </summary>
    public override void OnBackButton()
    {
        if (formManager != null)
        {
            formManager.PlaySound("click");
            formManager.HideForm(Type);
        }

    }

    /// <summary>
    /// Добавляем фреймы с целями для данного уровня
    /// </summary>
    private void AddGoalFrames()
    {
        if (goalFramesPanel != null && formManager != null && match3Manager != null && match3Manager.boardData != null)
        {
            // Заполняем буфер потенциально возможных целей в уровнях
            List<int> goals = match3Manager.boardData.Goals;

            int goalCount = 0;   // Количество активных целей
            // The goal index i is passed to SetData as the goal kind, so the list position
            // matters. A zero amount marks a goal that is off for this level.
            for (int i = 0; i < goals.Count; i++)
            {
                //Скипаем отключенные цели
                if (goals[i] == 0) continue;

                //Добавляем ячейки для целей и настраиваем их в соответствии с целью для уровня
                if (goalCount < goalFrames.Count)
                {
                    //Цели, которые были созданы раньше (кеш объектов)
                    goalFrames[goalCount].SetData(i, goals[i]);
                    goalFrames[goalCount].Enable();
                }
                else
                {
                    LevelGoalBigFrame item = new LevelGoalBigFrame(formManager,match3Manager, localizationManager);
                    item.SetItemFrame(goalFramesPanel.Transform);
                    item.SetData(i, goals[i]);
                    item.Enable();
                    goalFrames.Add(item);
                }

                // Количество активных целей для данного уровня
                goalCount++;
            }

            //Отключаем неиспользуемые фреймы
            for (int i = goalCount; i < goalFrames.Count; i++)
            {
                goalFrames[i].Disable();
            }

            // Must run after the enable and disable calls, because the width counts only the
            // active children.
            UpdatePanelSize();
        }
    }

    private void SetMovesCount(int moves)
    {
        if (movesCountText != null)
        {
            movesCountText.text = moves.ToString();
        }
    }

    /// <summary>
    /// Функция, для расчета размера контейнера с целями
    /// </summary>
    private void UpdatePanelSize()
    {
        if (goalFramesPanel == null || goalFramesPanelGrid == null) return;

        // This counts every child of the container, not just the goal frames, so anything else
        // placed in goalContainer affects the width.
        int count = goalFramesPanel.Transform.childCount;

        // Считаем количество отключенных элементов
        int disabled = 0;
        for (int i = 0; i < count; i++)
        {
            if (!goalFramesPanel.Transform.GetChild(i).gameObject.activeSelf)
            {
                disabled++;
            }
        }

        count -= disabled;

        // Считаем горизонтальный размер панельки
        float width = goalFramesPanelGrid.padding.left + goalFramesPanelGrid.padding.right;
        // Example: padding 10+10, cell width 100, spacing 20 and 3 active goals give 20 + 300 + 40
        // = 360. With zero goals the result is 20 − 20 = 0.
        width += goalFramesPanelGrid.cellSize.x * count + goalFramesPanelGrid.spacing.x * (count - 1);

        goalFramesPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(width, goalFramesPanel.GetComponent<RectTransform>().sizeDelta.y);
    }

    /// <summary>
    /// Добавляем фреймы с доступными для игрока питомцами
    /// </summary>
    private void AddBirdFrames()
    {
        if (birdFramesPanel != null && formManager != null && playerData != null)
        {
            // Количество созданных и активных фреймов
            int birdFrameCount = 0;

            // Получаем набор текущих питомцев
            Dictionary<PetType, PetData> activePets = playerData.GetActivePets();

            // Exactly PET_SLOTS_COUNT frames are always shown, one per pet type. Slots the player
            // lacks receive null data.
            for (int i = 0; i < PET_SLOTS_COUNT; i++)
            {
                // Получаем ассоциативный ключ для поиска текущего питомца
                PetType pt = GetPetTypeByIndex(i);

                // Добавляем в фрейм данные по питомцу, если таковые имеются
                // В противном случае сбрасываем фрейм в дефолт (отображаем серую заглушку)
                PetData pd = null;
                // TryGetValue would avoid the second lookup. The result is the same.
                if (activePets.ContainsKey(pt))
                {
                    pd = activePets[pt];
                }

                //Добавляем фреймы, данные о питомце
                if (i < birdFrames.Count)
                {
                    //Показываем данные об активном питомце (фреймы закешированы ранее)
                    birdFrames[i].SetData(pd, pt);
                    birdFrames[i].Enable();
                }
                else
                {
                    //Показываем данные об активном питомце (добавляет фрейм)
                    SelectBirdFrame item = new SelectBirdFrame(formManager, match3Manager, entityManager, resourceManager, pathBuilder);
                    item.SetItemFrame(birdFramesPanel.Transform);

                    item.SetData(pd, pt);
                    // Handlers are attached only when a frame is created. Reused frames keep their
                    // original subscription, so handlers are never doubled.
                    item.OnPrevBirdClick += OnPrevBirdClick;
                    item.OnNextBirdClick += OnNextBirdClick;

                    item.Enable();
                    birdFrames.Add(item);
                }
                birdFrameCount++;
            }

            //Отключили лишние фреймы
            for (int i = birdFrameCount; i < birdFrames.Count; i++)
            {
                birdFrames[i].Disable();
            }
        }
    }






    /// <summary>
    /// Обработчик нажатия на кнопку предыдущего питомца
    /// </summary>
    /// <param name="frame">Фрейм питомца, пользователь выбирает</param>
    private void OnPrevBirdClick(SelectBirdFrame frame)
    {
        if (frame != null && frame.Data != null)
        {
            //Отобразить предыдущий внешний вид питомца
            PetData pd = null;

            // Searches downward from the current subtype for one the player owns. GetPetData
            // returns null for subtypes not owned.
            int petSubType = frame.Data.PetSubType-1;
            // The loop ends only when an owned subtype is found. It relies on the frame's current
            // subtype being owned, so at least one lookup succeeds.
            while (pd == null)
            {
                pd = playerData.GetPetData(frame.Data.PetType, petSubType);

                petSubType--;
                 // Subtypes run from 1 to MAX_PET_SUBTYPES. Going below 1 wraps to 3, but the
                 // check uses <= 0, so subtype 0 is never queried after the first step.
                 if (petSubType<=0)
                {
                    petSubType = 3;
                }
               
            }

            frame.SetData(pd, pd.PetType);

            //Выбираем данного питомца на лобби
            playerData.SetActivePet(pd.PetType, pd.PetSubType);
        }
    }



    /// <summary>
    /// Обработчик нажатия на кнопку следующего питомца
    /// </summary>
    /// <param name="frame">Фрейм питомца, пользователь выбирает</param>
    private void OnNextBirdClick(SelectBirdFrame frame)
    {
        if (frame != null && frame.Data != null)
        {
            //Отобразить следующий внешний вид питомца
            PetData pd = null;

            // Searches upward for the next owned subtype, wrapping from 3 back to 1. The same
            // termination rule applies as for the previous pet.
            int petSubType = frame.Data.PetSubType + 1;
            while (pd == null)
            {
                pd = playerData.GetPetData(frame.Data.PetType, petSubType);

                petSubType++;
                if (petSubType > 3)
                {
                    petSubType = 1;
                }
                
            }

            frame.SetData(pd, pd.PetType);

            //Выбираем данного питомца на лобби
            playerData.SetActivePet(pd.PetType, pd.PetSubType);
        }
    }

    /// <summary>
    /// Возвращает тип питомца для слота с данным индексом
    /// </summary>
    PetType GetPetTypeByIndex(int index)
    {
        // Any index outside 0..4 maps to None.
        PetType ret = PetType.None;
        switch (index)
        {
            case 0: ret = PetType.Purple; break;
            case 1: ret = PetType.Yellow; break;
            case 2: ret = PetType.Green; break;
            case 3: ret = PetType.Red; break;
            case 4: ret = PetType.Blue; break;
        }
        return ret;
    }

    /// <summary>
    /// Запускает анимацию появления формы
    /// </summary>
    public override void PlayShowAnimation()
    {
        if (rootFadeEffect != null)
        {
            rootFadeEffect.AlphaShow(true, 0.2f);
        }
        if (contentScaleEffect != null)
        {
            // Scale starts at zero, and the effect's show animation grows the content from there.
            ContentPanel.transform.localScale = Vector3.zero;
            contentScaleEffect.PlayFormShowAnimation();
        }
    }

    /// <summary>
    /// Сброс анимации формы
    /// </summary>
    public override void ResetShowAnimation()
    {
        if (rootFadeEffect != null)
        {
            rootFadeEffect.SetAlpha(1);
        }

        if (contentScaleEffect != null)
        {
            contentScaleEffect.Stop();
            ContentPanel.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Показать форму
    /// </summary>
    public override void Show()
    {
        base.Show();

        if (formManager != null && match3Manager != null && match3Manager.boardData != null)
        {
            // Количество ходов на уровне
            SetMovesCount(match3Manager.boardData.MaxMoves);

            if (levelTitleText!=null)
            {
                levelTitleText.text = localizationManager.Translate("location_level")+" "+ match3Manager.boardData.Level;
            }
            
            // energyCountText comes from an optional lookup but is used here unguarded, so the
            // prefab must contain energyCountText.
            energyCountText.text = match3Manager.boardData.EnergyPrice.ToString();

            // Добавляем панельки с целями на уровне
            AddGoalFrames();

            // Добавляем панельки с игроками на уровне
            AddBirdFrames();

        }
    }
    public override void Hide()
    {
        base.Hide();
    }

    public override void Dispose()
    {
        if (birdFrames != null)
        {
            for (int i = 0; i < birdFrames.Count; i++)
            {
                // Frames are disposed before the list is cleared, because the pooled frames are
                // owned by this form.
                birdFrames[i].Dispose();
            }
            birdFrames.Clear();
        }

        if (goalFrames != null)
        {
            for (int i = 0; i < goalFrames.Count; i++)
            {
                goalFrames[i].Dispose();
            }
            goalFrames.Clear();
        }

        if (PlayButton != null)
        {
            PlayButton.onClick.RemoveAllListeners();
        }

        if (CloseButton != null)
        {
            CloseButton.onClick.RemoveAllListeners();
        }
        PlayButton = null;
        CloseButton = null;

        movesCountText = null;
        goalFramesPanel = null;
        goalFramesPanelGrid = null;
        movesGreenEggImage = null;

        match3Manager = null;
        pathBuilder = null;
        resourceManager = null;

        base.Dispose();
    }


}
