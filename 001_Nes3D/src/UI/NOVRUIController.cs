/*
 * Drives the menu around the emulator: it fills three tile grids (game library, loadable saves,
 * every save slot) from GameDB and SaveStateDB, turns tile clicks into Emulator calls, and shows
 * dialogs through one cloned VRDialog. Each frame Update reads the gamepad Start button to pause,
 * resume or recenter the camera, then shows either the game video or the menu depending on whether
 * the engine is running. It raises onViewChange once at each switch between the two. Awake wires
 * the grids and raycasters, while Start fetches Engine.Ins and clones the dialog, so dialogs can
 * only be shown after Start has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UIWidgets;
using Nes3D.Utils;

namespace Nes3D.UI
{
    public class NOVRUIController : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; if more than one instance awakes, the last one wins.
        /// </summary>
        public static NOVRUIController Ins;

        [SerializeField]
        GameObject laserBeam;
        [SerializeField]
        GameObject gaze;
        [SerializeField]
        public VRDialog dialogTemplate;

        private VRDialog dialog;
        public GameTileView gameGrid, loadGrid, saveGrid;
        public FileBrowser browser;
        public Tabs tabMenu;

        /// <summary>
        /// Two list providers for the game grid: index 0 sorts by title ascending, index 1 by
        /// lastTime with the newest first; OnSortOptionChanged swaps between them.
        /// </summary>
        Func<IEnumerable<IItem>>[] sortOptions = new Func<IEnumerable<IItem>>[2];

        public GameObject ui;

        public Text about;

        public Progressbar progressbar;

        /// <summary>
        /// Filled in Start from the tab menu's children so every paginator can be switched off
        /// while the file browser is open.
        /// </summary>
        PaginatorControl[] listControl;

        ScreenRecorder screenCapture;

        public RawImage currentGameImage;

        public GameObject pirated;

        private Engine engine;

        private Video3D video;

        /// <summary>
        /// Backed by the texture of currentGameImage, so the captured pause frame is what the menu
        /// shows; the getter yields null if that texture is not a Texture2D.
        /// </summary>
        public Texture2D screenshot
        {
            get
            {
                return currentGameImage.texture as Texture2D;
            }
            set
            {
                currentGameImage.texture = value;
            }
        }

        /// <summary>
        /// Shows the shared dialog with a single Ok button that is also the default and just closes
        /// it; dialog exists only once Start has cloned it.
        /// </summary>
        public void MsgBox(string title, string message, bool modal = true)
        {
            Misc.RunInMainThread(() =>
            {
                dialog.Show(
                    title,
                    message,
                new DialogActions{
                    {
                        "Ok", Dialog.Close
                    }
                },
                "Ok",
                dialog.transform.localPosition,
                null,
                true,
                null,
                new Color(1f, 1f, 1f, 0.3f));
            });
        }

        /// <summary>
        /// The first entry of buttons becomes the default button, so buttons must hold at least one
        /// action or First() throws; the dialog is placed on the Canvas of this object's first
        /// child.
        /// </summary>
        public void DialogBox(string title, string message, DialogActions buttons, bool modal = true)
        {
            Misc.RunInMainThread(() =>
            {
                dialog.Show(title, message, buttons, buttons.First().Label, dialog.transform.localPosition, null, true, null, new Color(0, 0, 0, 0), transform.GetChild(0).GetComponent<Canvas>());
            });
        }

        public bool DialogIsActive
        {
            get { return dialog.gameObject.activeSelf; }
        }

        void Awake()
        {
            Ins = this;

            SettingManager.EngineMode = SettingManager.EngineModeEnum.PROFILE;
            screenCapture = FindObjectOfType<ScreenRecorder>();
            // Sized to ScreenRecorder's capture size, RGB24 without mipmaps; Pause captures into
            // it, and save states and 2D tile art take their image from it.
            screenshot = new Texture2D(ScreenRecorder.SizeX, ScreenRecorder.SizeY, TextureFormat.RGB24, false);

            video = FindObjectOfType<Video3D>();

            sortOptions[0] = () => GameDB.Ins.GetList(delegate (Game x, Game y)
            {
                return x.title.CompareTo(y.title);
            });
            // Comparing y to x makes the order descending: games with lastTime 200 and 100 list
            // the 200 one first.
            sortOptions[1] = () => GameDB.Ins.GetList(delegate (Game x, Game y)
            {
                return y.lastTime.CompareTo(x.lastTime);
            });

            sortIndex = 0;
            gameGrid.getData = sortOptions[sortIndex];
            gameGrid.onOpen += OnSelectGame;

            // The load grid hides empty slots, while the save grid below lists every slot so a new
            // state can go into an empty one.
            loadGrid.getData = () => SaveStateDB.Ins.SaveList.Where(t => !t.Empty);
            loadGrid.onOpen += OnLoadSS;

            saveGrid.getData = () => SaveStateDB.Ins.SaveList;
            saveGrid.onOpen += OnSaveSS;

            // Splits the raycasters on ui into the curved one and the plain one, so each can be
            // enabled by itself.
            foreach (var c in ui.GetComponents<GraphicRaycaster>())
            {
                if (c is CurvedUI.CurvedUIRaycaster)
                {
                    curvedRaycaster = c as CurvedUI.CurvedUIRaycaster;
                }
                else
                {
                    normalRaycaster = c;
                }
            }
        }

        /// <summary>
        /// Raised from Update each time the view flips between the menu and the running game.
        /// </summary>
        public static event Action onViewChange = delegate { };

        void Start()
        {
            engine = Engine.Ins;

            // Passing true includes inactive children, so paginators on tabs not yet shown are
            // found too.
            listControl = tabMenu.gameObject.GetComponentsInChildren<PaginatorControl>(true);
            this.tabMenu.OnTabSelect.AddListener((i) =>
            {
                AudioManager.Ins.FireEvent(SoundEvent.TabSelect);
            });

            // Sound cues are added after the handlers set in Awake; onOpen is multicast, so both
            // run on each open, the Awake handler first.
            foreach (GameTileView view in new GameTileView[] { gameGrid, loadGrid, saveGrid })
            {
                view.onItemSelect.AddListener(() =>
                {
                    AudioManager.Ins.FireEvent(SoundEvent.ItemHover);
                });

                view.onOpen += (GameSlotItem item) =>
                {
                    AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
                };
            }

            // Every MsgBox and DialogBox call reuses this single clone; the serialized template
            // itself is never shown.
            dialog = dialogTemplate.Clone() as VRDialog;
        }

        void OnEnable()
        {
            // Subscribed in OnEnable and removed in OnDisable, so a disabled controller receives
            // no gesture callbacks from the static EasyTouch events.
            HedgehogTeam.EasyTouch.EasyTouch.On_LongTapEnd += OnLongTap;
            HedgehogTeam.EasyTouch.EasyTouch.On_SimpleTap += OnSimpleTap;
        }

        void OnDisable()
        {
            HedgehogTeam.EasyTouch.EasyTouch.On_LongTapEnd -= OnLongTap;
            HedgehogTeam.EasyTouch.EasyTouch.On_SimpleTap -= OnSimpleTap;
        }

        private int VrRuntime
        {
            get { return SettingManager.Ins.VrRuntime; }
            set { SettingManager.Ins.VrRuntime = value; }
        }

        private UnityEngine.UI.GraphicRaycaster normalRaycaster;
        private CurvedUI.CurvedUIRaycaster curvedRaycaster;

        void VrRuntimeChanged()
        {
            if (normalRaycaster != null)
            {
                normalRaycaster.enabled = (VrRuntime == VrRuntimeType.None);
            }
            if (curvedRaycaster != null)
            {
                curvedRaycaster.enabled = (VrRuntime != VrRuntimeType.None);
            }

            transform.localPosition = (VrRuntime == VrRuntimeType.None) ? new Vector3(0, 0, 1.55f) : new Vector3(0, 0, 2.0f);
        }

        void OnLongTap(HedgehogTeam.EasyTouch.Gesture ges)
        {
            longTap = true;
        }

        void OnSimpleTap(HedgehogTeam.EasyTouch.Gesture ges)
        {
            longTap = false;
        }

        private int sortIndex;

        /// <summary>
        /// index must be 0 or 1 because sortOptions has two entries; other values throw. Reload
        /// rebuilds the grid from the newly chosen provider.
        /// </summary>
        public void OnSortOptionChanged(int index)
        {
            sortIndex = index;
            gameGrid.getData = sortOptions[sortIndex];
            gameGrid.Reload();
        }

        void OnLoadSS(GameSlotItem slot)
        {
            // A state load requested while a game is still loading is ignored.
            if (engine.IsLoading) return;
            Emulator.Ins.LoadStateProfile(slot.item as SaveConfig);
        }

        void OnSaveSS(GameSlotItem slot)
        {
            if (engine.IsLoading) return;

            // After saving, the slot tile is redrawn and the load grid reloaded, because a slot
            // that was empty now holds a state and must appear there.
            Emulator.Ins.SaveStateProfile(slot.item as SaveConfig, screenshot);
            slot.SetData(slot.item);
            loadGrid.Reload();
        }

        private Game selectedGame;
        private bool longTap;
        private DialogActions buttons;

        void OnSelectGame(GameSlotItem slot)
        {
            // The Reset and Resume actions are built on the first selection and reused; they act
            // on whatever selectedGame is when clicked.
            if (buttons == null)
            {
                buttons = new DialogActions(){
                {
                    "Reset",
                    () => {
                        RunGame();
                        // In the recent-first sort, RunGame has just raised this game's lastTime,
                        // so the grid is reloaded to move it to the front.
                        if (sortIndex == 1)
                        {
                            gameGrid.Reload();
                        }
                        return Dialog.Close();
                    }
                },
                {
                    "Resume",
                    () => {
                        Resume();
                        return Dialog.Close();
                    }
                }
            };
            }

            if (engine.IsLoading) return;
            selectedGame = slot.item as Game;
            if (selectedGame != null)
            {
                // Branch order: Select held (or the left trigger) forces a ROM pick; a game marked
                // empty also goes to the browser; the game already loaded asks whether to reset or
                // resume; any other game starts at once.
                if (ExtGamepad.Ins.ButtonDown(NesButton.Select) || LeftTriggerDown())
                {
                    FlashAndRunGame();
                }
                else if (selectedGame.isEmpty)
                {
                    FlashAndRunGame();
                }
                else if (engine.currentGame == selectedGame)
                {
                    DialogBox(selectedGame.title, "Do you want to reset the progress?", buttons);
                }
                else
                {
                    RunGame();
                    // Same reload as in the Reset action, for the same reason.
                    if (sortIndex == 1)
                    {
                        gameGrid.Reload();
                    }
                }
            }
        }

        /// <summary>
        /// Turns off tab switching and page flipping so gamepad input meant for the file browser
        /// does not also move the menu behind it.
        /// </summary>
        void DisableMenuHotkey()
        {
            tabMenu.enabled = false;
            listControl.ForEach((control) =>
            {
                control.enabled = false;
            });
        }

        void EnableMenuHotkey()
        {
            tabMenu.enabled = true;
            listControl.ForEach((control) =>
            {
                control.enabled = true;
            });
        }

        void FlashAndRunGame()
        {
            var isFlatScreen = VrRuntime == VrRuntimeType.None;
            DisableMenuHotkey();
            // Only .nes and .zip files are offered; both the confirm and the cancel callback
            // re-enable the menu hotkeys, so closing the browser either way restores them.
            browser.Show(FileBrowser.Type.OPEN, "nes|zip", delegate (string path)
            {
                selectedGame.romPath = path;
                // The chosen path is stored on the game and persisted before the game runs.
                GameDB.Ins.SaveConfig();
                EnableMenuHotkey();
                RunGame();
            }, (path) =>
            {
                EnableMenuHotkey();
            }, isFlatScreen);
        }

        void RunGame()
        {
            // Stamps the current Unix time in seconds, which the recent-first sort orders by.
            selectedGame.lastTime = DateTimeOffset.Now.ToUnixTimeSeconds();
            Emulator.Ins.OpenGame(selectedGame);
        }

        void Pause()
        {
            // The capture coroutine is started before pausing; its frame goes into screenshot, the
            // texture the menu shows.
            StartCoroutine(screenCapture.Capture(screenshot));
            Emulator.Ins.Pause();
        }

        void Resume()
        {
            Emulator.Ins.Play();
        }

        /// <summary>
        /// Only a running engine is paused and only a paused one resumed; when stopped or loading
        /// nothing happens.
        /// </summary>
        void Toggle()
        {
            if (Engine.Ins.IsRunning)
            {
                Pause();
            }
            else if (Engine.Ins.IsPaused)
            {
                Resume();
            }
        }

        /// <summary>
        /// Trigger state of the previous and current frame, refreshed at the top of Update, so
        /// TriggerDown and TriggerUp report only the frame where it changes.
        /// </summary>
        private bool oldTriggerPressed;
        private bool triggerPressed;

        bool TriggerUp()
        {
            return oldTriggerPressed && !triggerPressed;
        }

        bool TriggerDown()
        {
            return !oldTriggerPressed && triggerPressed;
        }

        bool TriggerPressed()
        {
            return false;
        }

        bool LeftTriggerDown()
        {
            return false;
        }

        private GameObject UIPointer { get; set; }

        void Update()
        {
            oldTriggerPressed = triggerPressed;
            triggerPressed = TriggerPressed();

            bool started = engine.IsRunning;

            // While loading, Start is ignored. A long press recenters the camera and is checked
            // first, so it wins over a plain press; a plain press with no dialog open cancels the
            // open file browser, or else toggles pause.
            if (!engine.IsLoading)
            {
                if (ExtGamepad.Ins.ButtonLongPress(NesButton.Start))
                {
                    CameraControl.Ins.ResetView(true);
                }
                else if (!DialogIsActive && ExtGamepad.Ins.ButtonPress(NesButton.Start))
                {
                    if (browser.transform.parent.gameObject.activeSelf)
                    {
                        browser.CancelButtonClicked();
                    }
                    else
                    {
                        Toggle();
                    }
                }
            }
            // True only when ui does not yet match the engine state (menu shown while running, or
            // hidden while not), so this runs once per switch before the SetActive calls below
            // bring them in line.
            if ((ui.activeSelf && started) || (!ui.activeSelf && !started))
            {
                // On leaving a 2D game, the captured frame becomes that game's tile art.
                if (Emulator.Ins.CurrentGame?.Is2D == true && !started)
                {
                    Emulator.Ins.AssignGameGraphic(screenshot);
                    gameGrid.UpdateGraphic(Emulator.Ins.CurrentGame);
                }
                onViewChange();
            }
            video.gameObject.SetActive(started);
            ui.SetActive(!started);
            UIPointer?.SetActive(!started);
            // The current-game panel stays visible while paused or loading and is hidden only when
            // the engine is stopped.
            currentGameImage.transform.parent.gameObject.SetActive(!engine.IsStopped);
            progressbar.gameObject.SetActive(engine.IsLoading);
            if (engine.IsLoading)
            {
                // Engine progress is scaled to the bar's range: Progress 0.5 with Max 100 gives
                // 50.
                progressbar.Value = (int)(Engine.Ins.Progress * progressbar.Max);
            }
            pirated.SetActive(Emulator.Ins.Pirated);
        }

        public void OnClickCurrentGame()
        {
            // With Select held (or the left trigger) the current screenshot becomes the game's
            // tile art instead of resuming.
            if (ExtGamepad.Ins.ButtonDown(NesButton.Select) || LeftTriggerDown())
            {
                Emulator.Ins.AssignGameGraphic(screenshot);
                gameGrid.UpdateGraphic(Emulator.Ins.CurrentGame);
            }
            else
            {
                Resume();
            }
        }
    }
}
