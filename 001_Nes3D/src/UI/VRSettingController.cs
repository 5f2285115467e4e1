/*
 * Runs the settings panel: Start builds one binding row per input action, attaches handlers and
 * loads the setting widgets from SettingManager. Widget handlers write back to SettingManager and
 * mostly play a select sound, while OnSettingChanged copies announced changes back into the
 * widgets. Key binding works in steps: OnClick records the chosen action in inputIndex and starts
 * Gamepads listening, and UpdateInputPanel, run every frame from Update, refreshes binding texts
 * and clears inputIndex once listening ends. The gamepad dropdown mirrors the devices list, which
 * UpdateDevice rebuilds on device attach or detach.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using System.Linq;
using InControl;
using UIWidgets;
using Nes3D.Engine3D;
using Valve.VR;

using System.Runtime.CompilerServices;

namespace Nes3D.UI
{
    /// <summary>
    /// Setting page controller
    /// </summary>
    public class VRSettingController : MonoBehaviour
    {
        public GameObject panel;            //setting panel

        public Dropdown quality;            //quality dropdown

        public Dropdown renderMode;         //render mode

        public Dropdown skybox;             //skybox dropdown

        public Dropdown runtime;            //VR Runtime

        public Dropdown controlMethod;      //controlMethod

        public Slider intensity;            //intensity

        public Slider volume;               //volume

        public Slider scale;                //scene scale

        public Slider gameSpeed;            //game speed

        public InputUIVR inputControlPrefab;//input controller for all keys

        public Dropdown gamepad;            //gamepad dropdown

        public Dropdown player;             //input source for player

        public Dropdown inputType;          //input type

        public Toggle emuMenu;              //emulator menu on/off 

        public Dropdown renderMethod;       //d3d/gl selector

        public Dropdown resScale;           //resolution scale, supersampling
        public Toggle shadow;               //shadow toggle
        public Dropdown frameRate;          //VR frame rate
        public Toggle skipFrame;            //whether to skip frame

        public Toggle bgMusic;              //whether to play background music

        public Dropdown antiAlias;          //Anti aliasing
        public Toggle fullscreen;           //fullscreen?

        public GameObject gamepadLabel;     //gamepad omitted for vr

        /// <summary>
        /// -1 means no binding capture is pending; otherwise it is the index of the action row
        /// being captured, which UpdateInputPanel highlights.
        /// </summary>
        int inputIndex = -1;           //being setting controller index

        public Toggle mirror;               //whether to mirroring

        public GameObject oculusHardBinding; //input bindings form
        public GameObject steamHardBinding; //input bindings form
        public GameObject helpVR;          //help content for vr
        public GameObject helpNoVR;        //help content for no vr

        /// <summary>
        /// Blank binding texts, one per default key, shown when the selected player has no device.
        /// </summary>
        private readonly string[] emptyNames = new string[Gamepads.DefKeys.Length];

        private readonly string[] antiAliasName = new string[] { "None", "FFAA", "SMAA" };
        /// <summary>
        /// antiAliasIndex maps a dropdown position to the stored setting, and antiAliasIndexInverse
        /// maps a stored setting back to a position.
        /// </summary>
        private readonly int[] antiAliasIndex = new int[] { 0, 1, 2 };
        /// <summary>
        /// Both maps are identity, so the stored AntiAlias value must be 0, 1 or 2.
        /// </summary>
        private readonly int[] antiAliasIndexInverse = new int[] { 0, 1, 2 };

        /// <summary>
        /// One binding row per action, indexed like Gamepads.ActionNames; the array is sized by
        /// DefKeys, so ActionNames must not be longer.
        /// </summary>
        InputUIVR[] inputUIs = new InputUIVR[Gamepads.DefKeys.Length];
        /// <summary>
        /// Frame-rate dropdown position to Hz: 0 is 60, 1 is 90, 2 is 120.
        /// </summary>
        static int[] FramerateArray = new int[] { 60, 90, 120 };

        /// <summary>
        /// Non-VR devices with InputDevice.Null at position 0, so a gamepad dropdown index is also
        /// an index here.
        /// </summary>
        List<InputDevice> devices; //all available input devices

        /// <summary>
        /// Hiding the panel ends any pending binding capture and saves the gamepad configuration.
        /// </summary>
        private void OnDisable()
        {
            Gamepads.Ins.StopListen();
            Gamepads.Ins.SaveConfig();

            // The true argument includes inactive dropdowns; any child named "Dropdown List" left
            // under a dropdown is destroyed so an open list does not stay behind.
            Dropdown[] dropdowns = GetComponentsInChildren<Dropdown>(true);
            foreach (Dropdown dd in dropdowns)
            {
                Transform list = dd.transform.Find("Dropdown List");
                if (list != null)
                {
                    Destroy(list.gameObject);
                }
            }
        }

        /// <summary>
        /// Detaches the three handlers Start attached, so settings and device events stop calling
        /// into this destroyed controller.
        /// </summary>
        private void OnDestroy()
        {
            SettingManager.Ins.PropertyChanged -= OnSettingChanged;
            InputManager.OnDeviceAttached -= UpdateDevice;
            InputManager.OnDeviceDetached -= UpdateDevice;
        }

        /// <summary>
        /// Subscribes to setting and device events first, then builds the binding rows and loads
        /// each widget from SettingManager.
        /// </summary>
        private void Start()
        {
            SettingManager.Ins.PropertyChanged += OnSettingChanged;
            InputManager.OnDeviceAttached += UpdateDevice;
            InputManager.OnDeviceDetached += UpdateDevice;

            inputIndex = -1;
            // Filled here because the array is created with null entries.
            for (int i = 0; i < emptyNames.Length; i++) { emptyNames[i] = string.Empty; }
            // Each row is parented under panel with identity local rotation and zero local
            // position, takes the action name as its object name and label, and gets a
            // PointerClick trigger that calls OnClick.
            for (int i = 0; i < Gamepads.ActionNames.Length; i++)
            {
                inputUIs[i] = Instantiate(inputControlPrefab, Vector3.zero, Quaternion.identity, panel.transform);
                inputUIs[i].transform.localRotation = Quaternion.identity;
                inputUIs[i].transform.localPosition = Vector3.zero;

                inputUIs[i].name = inputUIs[i].label.text = Gamepads.ActionNames[i];
                var eventButton = new EventTrigger.Entry
                {
                    eventID = EventTriggerType.PointerClick
                };
                eventButton.callback.AddListener(OnClick);
                // The prefab's input object must carry an EventTrigger, or this GetComponent
                // yields null.
                inputUIs[i].input.GetComponent<EventTrigger>().triggers.Add(eventButton);
            }

            //Setup event handlers
            quality.onValueChanged.AddListener(GraphicQualityChanged);
            renderMode.onValueChanged.AddListener(RenderModeChanged);
            intensity.onValueChanged.AddListener(IntensityChanged);
            volume.onValueChanged.AddListener(SoundSliderChanged);
            skybox.onValueChanged.AddListener(SkyboxChanged);
            controlMethod.onValueChanged.AddListener(ControlMethodChanged);
            runtime.onValueChanged.AddListener(RuntimeChanged);
            gameSpeed.onValueChanged.AddListener(SpeedSliderChanged);
            player.onValueChanged.AddListener(OnPlayerChanged);
            inputType.onValueChanged.AddListener(OnInputTypeChanged);
            gamepad.onValueChanged.AddListener(OnControllerChanged);
            emuMenu.onValueChanged.AddListener(OnEmuMenuChanged);

            quality.SetValue(SettingManager.Ins.GraphicQuality); //avaiable quality option
            renderMode.SetValue((int)SettingManager.Ins.RenderMode);
            intensity.SetValue(SettingManager.Ins.Light.Intensity);     //intensity
            skybox.SetValue(SettingManager.Ins.Skybox + 1);  //0 is none, others scene image in VR
            controlMethod.SetValue(SettingManager.Ins.ControlMethod);
            runtime.SetValue(SettingManager.Ins.VrRuntime);
            volume.SetValue(SettingManager.Ins.Volume);
            gameSpeed.SetValue(SettingManager.Ins.GameSpeed);
            emuMenu.SetValue(SettingManager.Ins.EmuMenuButton);

            mirror.onValueChanged.AddListener(MirroringChanged);
            scale.onValueChanged.AddListener(ScaleSliderChanged);
            mirror.SetValue(SettingManager.Ins.Mirroring);
            scale.SetValue(SettingManager.Ins.SceneRatio);  //1.0 is big, 0.5 is small
            shadow.SetValue(SettingManager.Ins.Shadow);
            shadow.onValueChanged.AddListener(OnShadowChanged);
            skipFrame.SetValue(SettingManager.Ins.SkipFrame);
            skipFrame.onValueChanged.AddListener(OnSkipFrameChanged);
            bgMusic.SetValue(SettingManager.Ins.BGMusic);
            bgMusic.onValueChanged.AddListener(OnBGMusicChanged);

            //Anti aliasing
            antiAlias.AddOptions(new List<string>(antiAliasName));
            // After the three option names are added, the stored anti-alias value is turned into a
            // dropdown position through antiAliasIndexInverse.
            antiAlias.SetValue(antiAliasIndexInverse[SettingManager.Ins.AntiAlias]);
            antiAlias.onValueChanged.AddListener(OnAntiAliasChanged);

            //Framerate, only contains 60, 90, 120 from OpenVR
            int framerateIndex = SettingManager.Ins.FrameRate;
            // Maps stored Hz to a dropdown position: 90 gives 1, 60 gives 0, and 120 or any other
            // value gives 2.
            switch (framerateIndex)
            {
                case 90:
                    framerateIndex = 1;
                    break;
                case 60:
                    framerateIndex = 0;
                    break;
                default:
                    framerateIndex = 2;
                    break;
            }
            frameRate.SetValue(framerateIndex);
            frameRate.onValueChanged.AddListener(OnFramerateChanged);

            //Render method (Direct3D/OpenGL)
            renderMethod.SetValue(SettingManager.Ins.RenderMethod);             //stored in setting, 0 = D3D, 1 = OpenGL
            renderMethod.onValueChanged.AddListener(OnRenderMethodChanged);
            resScale.SetValue(SettingManager.Ins.ResScaleIndex);                //store resScale as number
            resScale.onValueChanged.AddListener(OnResScaleChanged);
            // Shows the actual window state rather than a stored setting; Update keeps it in sync.
            fullscreen.SetValue(Screen.fullScreen);
            fullscreen.onValueChanged.AddListener(OnFullscreenChanged);

            // The gamepad label shows only when a VR runtime is selected, that is, a value above
            // None.
            gamepadLabel.SetActive(SettingManager.Ins.VrRuntime > VrRuntimeType.None);

            // Fills devices and the gamepad options; UpdateInputPanel, run from every Update,
            // indexes devices, so this must happen in Start.
            UpdateDevice();
        }

        /// <summary>
        /// adjust panel due to runtime
        /// </summary>
        public void AdjustRuntime()
        {
            // Rows for mirroring, control method, scene scale and VR help are shown when a runtime
            // is set; the player dropdown, non-VR help and the desktop graphics rows below are
            // shown only when it is None.
            mirror.gameObject.SetActive(SettingManager.Ins.VrRuntime != VrRuntimeType.None);
            controlMethod.transform.parent.gameObject.SetActive(SettingManager.Ins.VrRuntime != VrRuntimeType.None);
            scale.transform.parent.gameObject.SetActive(SettingManager.Ins.VrRuntime != VrRuntimeType.None);
            player.gameObject.SetActive(SettingManager.Ins.VrRuntime == VrRuntimeType.None);
            // The oculusHardBinding form shows only when the runtime value is 2, and
            // steamHardBinding is always hidden here.
            oculusHardBinding.SetActive(SettingManager.Ins.VrRuntime == 2);
            steamHardBinding.SetActive(false);
            helpVR.SetActive(SettingManager.Ins.VrRuntime != VrRuntimeType.None);
            helpNoVR.SetActive(SettingManager.Ins.VrRuntime == VrRuntimeType.None);

            shadow.gameObject.SetActive(SettingManager.Ins.VrRuntime == VrRuntimeType.None);
            renderMethod.transform.parent.gameObject.SetActive(SettingManager.Ins.VrRuntime == VrRuntimeType.None);
            // Update sets this row's visibility again each frame from renderMethod, replacing what
            // is set here.
            resScale.transform.parent.gameObject.SetActive(SettingManager.Ins.VrRuntime == VrRuntimeType.None);
            frameRate.transform.parent.gameObject.SetActive(SettingManager.Ins.VrRuntime == VrRuntimeType.None);
            skipFrame.gameObject.SetActive(SettingManager.Ins.VrRuntime == VrRuntimeType.None);
        }

        /// <summary>
        /// Setting change callback
        /// </summary>
        /// <param name="sender">change sender</param>
        /// <param name="args">changed property</param>
        private void OnSettingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Matches the changed property name against each setting's Id name and refreshes only
            // that widget; e.g. a "VolumeId" change updates only the volume slider. The first
            // match wins and names not listed are ignored.
            if (args.PropertyName == nameof(SettingManager.Ins.GraphicQuality))
            {
                quality.SetValue(SettingManager.Ins.GraphicQuality);
            }
            else if (args.PropertyName == nameof(SettingManager.Ins.RenderModeId))
            {
                renderMode.SetValue((int)SettingManager.Ins.RenderMode);
            }
            else if (args.PropertyName == "Light.IntensityId")
            {
                intensity.SetValue(SettingManager.Ins.Light.Intensity);
            }
            else if (args.PropertyName == nameof(SettingManager.Ins.SkyboxId))
            {
                // A stored skybox of -1 (none) shows as position 0; e.g. skybox 2 shows as 3.
                skybox.SetValue(SettingManager.Ins.Skybox + 1);
            }
            else if (args.PropertyName == nameof(SettingManager.Ins.MirroringId))
            {
                mirror.SetValue(SettingManager.Ins.Mirroring);
            }
            else if (args.PropertyName == nameof(SettingManager.Ins.ControlMethodId))
            {
                controlMethod.SetValue(SettingManager.Ins.ControlMethod);
            }
            else if (args.PropertyName == nameof(SettingManager.Ins.VolumeId))
            {
                volume.SetValue(SettingManager.Ins.Volume);
            }
            else if (args.PropertyName == nameof(SettingManager.Ins.VrRuntimeId))
            {
                runtime.SetValue(SettingManager.Ins.VrRuntime);
            }
            else if (args.PropertyName == nameof(SettingManager.Ins.SceneScaleId))
            {
                scale.SetValue(SettingManager.Ins.SceneRatio);
            }
            else if (args.PropertyName == nameof(SettingManager.Ins.GameSpeedId))
            {
                gameSpeed.SetValue(SettingManager.Ins.GameSpeed);
            }
            else if (args.PropertyName == nameof(SettingManager.Ins.RenderMethodId))
            {
                renderMethod.SetValue(SettingManager.Ins.RenderMethod);
            }
            else if (args.PropertyName == nameof(SettingManager.Ins.ResScaleId))
            {
                resScale.SetValue(SettingManager.Ins.ResScaleIndex);
            }
            else if (args.PropertyName == nameof(SettingManager.Ins.ShadowId))
            {
                shadow.SetValue(SettingManager.Ins.Shadow);
            }
            else if (args.PropertyName == nameof(SettingManager.Ins.FrameRateId))
            {
                // Hz to position by (rate - 60) / 30: 60 gives 0, 90 gives 1, 120 gives 2,
                // matching FramerateArray's order.
                frameRate.SetValue((SettingManager.Ins.FrameRate - 60) / 30);
            }
            else if (args.PropertyName == nameof(SettingManager.Ins.SkipFrameId))
            {
                skipFrame.SetValue(SettingManager.Ins.SkipFrame);
            }
            else if (args.PropertyName == nameof(SettingManager.Ins.BgMusicId))
            {
                bgMusic.SetValue(SettingManager.Ins.BGMusic);
            }
            else if (args.PropertyName == nameof(SettingManager.Ins.AntiAliasId))
            {
                // Converted through antiAliasIndexInverse, as in Start.
                antiAlias.SetValue(antiAliasIndexInverse[SettingManager.Ins.AntiAlias]);
            }
        }

        /// <summary>
        /// graphicquality change event handler.
        /// </summary>
        /// <param name="value">graphic quality</param>
        public void GraphicQualityChanged(int value)
        {
            // Each handler below writes the new widget value into SettingManager; most also play
            // the ItemSelect sound.
            SettingManager.Ins.GraphicQuality = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// Intensity change event handler
        /// </summary>
        /// <param name="value">Intensity value</param>
        public void IntensityChanged(float value)
        {
            SettingManager.Ins.Light.Intensity = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// volume change event handler
        /// </summary>
        /// <param name="value">volume value</param>
        public void SoundSliderChanged(float value)
        {
            SettingManager.Ins.Volume = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// Scene scale change event handler
        /// </summary>
        /// <param name="value">scale</param>
        public void ScaleSliderChanged(float value)
        {
            SettingManager.Ins.SceneRatio = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// render mode change event handler
        /// </summary>
        /// <param name="value">render mode</param>
        public void RenderModeChanged(int value)
        {
            // The dropdown position is cast straight to RenderAlgo, so the option order must
            // follow that enum's values.
            SettingManager.Ins.RenderMode = (RenderAlgo)value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// VR runtime change event handler
        /// </summary>
        /// <param name="value">vr runtime id</param>
        public void RuntimeChanged(int value)
        {
            // Stores the dropdown's own value, which equals the argument when the dropdown raises
            // the event.
            SettingManager.Ins.VrRuntime = runtime.value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// Control method change event handler
        /// </summary>
        /// <param name="value">Control method id</param>
        public void ControlMethodChanged(int value)
        {
            SettingManager.Ins.ControlMethod = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// mirroring mode change event handler
        /// </summary>
        /// <param name="value">mirroring enabled?</param>
        public void MirroringChanged(bool value)
        {
            SettingManager.Ins.Mirroring = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// skybox change handler
        /// </summary>
        /// <param name="value">skybox</param>
        public void SkyboxChanged(int value)
        {
            // Undoes the +1 display offset: position 0 stores -1, and position 3 stores 2.
            SettingManager.Ins.Skybox = value - 1;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// Speed change speed handler
        /// </summary>
        /// <param name="value">Game speed</param>
        public void SpeedSliderChanged(float value)
        {
            // No select sound is played for game speed.
            SettingManager.Ins.GameSpeed = value;
        }

        /// <summary>
        /// Update devices, and update dropdown list
        /// </summary>
        private void UpdateDevice(InputDevice device = null)
        {
            // Rebuilt from all current devices filtered by Gamepads.IsNonVR, whichever device
            // triggered the call; Null is put first so position 0 means no device.
            devices = InputManager.Devices.Where(d => Gamepads.IsNonVR(d)).ToList();
            devices.Insert(0, InputDevice.Null);
            // Clearing before adding keeps the options aligned one to one with devices.
            gamepad.ClearOptions();
            gamepad.AddOptions(devices.Select(d => d.Meta).ToList());
        }

        /// <summary>
        /// change callback of gamepad dropdown
        /// </summary>
        /// <param name="index">new selected gamepad id in gamepad dropdown</param>
        public void OnControllerChanged(int index)
        {
            // Cancels any pending capture before the device changes, then gives the selected
            // player the device at that position; position 0 assigns InputDevice.Null.
            inputIndex = -1;
            Gamepads.Ins.StopListen();
            Gamepads.Ins[player.value].Device = devices[index];
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// change callback of player dropdown
        /// </summary>
        /// <param name="index">player index</param>
        public void OnPlayerChanged(int index)
        {
            // inputIndex is left as is here; UpdateInputPanel resets it on the next frame once the
            // new player is not listening.
            Gamepads.Ins.StopListen();
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// change callback of input type
        /// </summary>
        /// <param name="index">input type</param>
        public void OnInputTypeChanged(int index)
        {
            // Switching between keyboard and controller cancels any capture and its highlighted
            // row.
            inputIndex = -1;
            Gamepads.Ins.StopListen();
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// change callback of emulator menu button
        /// </summary>
        /// <param name="value">toggled or not</param>
        public void OnEmuMenuChanged(bool value)
        {
            SettingManager.Ins.EmuMenuButton = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// change callback of render method
        /// </summary>
        /// <param name="value">render method, D3D/OpenGL</param>
        public void OnRenderMethodChanged(int value)
        {
            SettingManager.Ins.RenderMethod = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// change callback of resolution scale
        /// </summary>
        /// <param name="value">resolution scale index</param>
        public void OnResScaleChanged(int value)
        {
            SettingManager.Ins.ResScaleIndex = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// change callback of framerate
        /// </summary>
        /// <param name="value">Frame rate (index)</param>
        public void OnFramerateChanged(int value)
        {
            // Dropdown position to Hz through FramerateArray, e.g. 1 stores 90; positions outside
            // 0 to 2 are out of range.
            SettingManager.Ins.FrameRate = FramerateArray[value];
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// change callback of shadow
        /// </summary>
        /// <param name="value">shadow toggled or not</param>
        public void OnShadowChanged(bool value)
        {
            SettingManager.Ins.Shadow = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// change callback of frame skipping
        /// </summary>
        /// <param name="value">frame is skipped?</param>
        public void OnSkipFrameChanged(bool value)
        {
            SettingManager.Ins.SkipFrame = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// change callback of fullscreen
        /// </summary>
        /// <param name="value">fullscreen toggled or not</param>
        public void OnFullscreenChanged(bool value)
        {
            // Turning off only leaves fullscreen; turning on goes fullscreen at the current
            // display resolution.
            if (!value)
            {
                Screen.fullScreen = false;
            }
            else
            {
                Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
            }

            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// change callback of background music playing
        /// </summary>
        /// <param name="value">background music playing or not</param>
        public void OnBGMusicChanged(bool value)
        {
            SettingManager.Ins.BGMusic = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// change callback of anti-aliasing method
        /// </summary>
        /// <param name="value">anti-aliasing method from dropdown</param>
        public void OnAntiAliasChanged(int value)
        {
            // Dropdown position to stored value through antiAliasIndex; only positions 0 to 2 are
            // valid.
            SettingManager.Ins.AntiAlias = antiAliasIndex[value];
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// button click callback to change input config
        /// </summary>
        /// <param name="eventData">click event</param>
        private void OnClick(BaseEventData eventData)
        {
            // Finds the row whose input object is the event's selected object, records it in
            // inputIndex and starts Gamepads listening for that player, input type and action; a
            // click that matches no row does nothing.
            int player = this.player.value;
            int typeIndex = this.inputType.value;
            for (int i = 0; i < inputUIs.Length; i++)
            {
                if (inputUIs[i].input.gameObject == eventData.selectedObject)
                {
                    this.inputIndex = i;
                    Gamepads.Ins.Listen(player, typeIndex, this.inputIndex);
                    break;
                }
            }
        }

        /// <summary>
        /// update UI of input config panel
        /// </summary>
        private void UpdateInputPanel()
        {
            // Input type 1 is the controller view, the one using controller binding texts below:
            // it shows the gamepad dropdown and selects the player's device position, while other
            // types hide it.
            int player = this.player.value;
            int typeIndex = this.inputType.value;
            int j;
            string[] inputStrs;
            if (typeIndex == 1)
            {
                gamepad.transform.parent.gameObject.SetActive(true);
                // Linear search for the player's current device in devices.
                for (j = 0; j < devices.Count; j++)
                {
                    if (devices[j] == Gamepads.Ins[player].Device) { break; }
                }
                // A device no longer in devices, e.g. after it is detached, falls back to position
                // 0, the Null entry.
                if (j == devices.Count) { j = 0; }
                gamepad.SetValue(j);
            }
            else
            {
                gamepad.transform.parent.gameObject.SetActive(false);
            }
            // Once the player is no longer listening for a binding, the pending capture index is
            // dropped.
            if (!Gamepads.Ins[player].IsListeningForBinding)
            {
                this.inputIndex = -1;
            }

            if (typeIndex == 1)
            {
                // A player with no device shows blank texts; other input types show keyboard
                // bindings.
                if (Gamepads.Ins[player].Device == InputDevice.Null) { inputStrs = emptyNames; }
                else { inputStrs = Gamepads.Ins[player].GetBindingTexts(Gamepads.InputType.Controller); }
            }
            else { inputStrs = Gamepads.Ins[player].GetBindingTexts(Gamepads.InputType.Keyboard); }
            // Rows and texts are indexed by action, so inputStrs must hold at least
            // ActionNames.Length entries.
            for (j = 0; j < Gamepads.ActionNames.Length; j++)
            {
                inputUIs[j].binding.text = inputStrs[j];
                // While a capture is pending all rows are locked; the row being captured is drawn
                // light and mostly opaque, and the others grey and half transparent.
                inputUIs[j].input.interactable = this.inputIndex == -1;
                inputUIs[j].input.GetComponent<Image>().color = 
                    j == this.inputIndex ? new Color32(255, 255, 255, 198) : new Color32(128, 128, 128, 128);
            }
        }

        /// <summary>
        /// update per frame
        /// </summary>
        void Update()
        {
            // The render mode dropdown is locked while Engine.Ins reports loading and unlocked
            // afterwards.
            renderMode.interactable = !Engine.Ins.IsLoading;
            // The resolution scale row is shown only while render method is 1.
            resScale.transform.parent.gameObject.SetActive(renderMethod.value == 1);
            // Keeps the toggle matching the real window state, e.g. after fullscreen changes
            // outside this panel.
            fullscreen.SetValue(Screen.fullScreen);
            // Binding texts and capture state are polled each frame.
            UpdateInputPanel();
        }
    }
}
