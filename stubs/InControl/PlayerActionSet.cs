// Stand-in for InControl's PlayerActionSet, PlayerAction and PlayerTwoAxisAction: rebindable actions
// whose state is recomputed once per input tick.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace InControl
{
    public abstract class PlayerActionSet
    {
        internal readonly List<PlayerAction> actions = new List<PlayerAction>();
        readonly List<PlayerTwoAxisAction> twoAxisActions = new List<PlayerTwoAxisAction>();
        int tick = -1;
        internal PlayerAction listening;

        /// <summary>
        /// The controller that feeds the device bindings; Null (or null) feeds none.
        /// </summary>
        public InputDevice Device { get; set; }
        public BindingListenOptions ListenOptions { get; set; } = new BindingListenOptions();

        public bool IsListeningForBinding
        {
            get
            {
                Refresh();
                return listening != null;
            }
        }

        protected PlayerAction CreatePlayerAction(string name)
        {
            var action = new PlayerAction(name, this);
            actions.Add(action);
            return action;
        }

        protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeX, PlayerAction positiveX,
            PlayerAction negativeY, PlayerAction positiveY)
        {
            var action = new PlayerTwoAxisAction(this, negativeX, positiveX, negativeY, positiveY);
            twoAxisActions.Add(action);
            return action;
        }

        /// <summary>
        /// One line per action: its name, '=', then its bindings' codes joined by ','.
        /// </summary>
        public string Save()
        {
            // The result is readable text here, where InControl's Save writes the bindings as
            // binary data in a base64 string, so saved strings from the two cannot be swapped.
            lock (InputManager.sync)
            {
                return string.Join("\n", actions.Select(a => a.Name + "=" + string.Join(",", a.bindings.Select(b => b.Code))));
            }
        }

        /// <summary>
        /// Restores the actions named in a Save text; a text that does not parse changes nothing.
        /// </summary>
        public void Load(string data)
        {
            var parsed = new List<(PlayerAction action, BindingSource[] bindings)>();
            foreach (var line in (data ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = line.Split('=');
                var action = actions.Find(a => a.Name == parts[0]);
                var bindings = parts.Length == 2 ? parts[1].Split(',', StringSplitOptions.RemoveEmptyEntries).Select(BindingSource.Parse).ToArray() : null;
                if (action == null || bindings == null || bindings.Contains(null))
                {
                    return;
                }
                parsed.Add((action, bindings));
            }
            lock (InputManager.sync)
            {
                foreach (var (action, bindings) in parsed)
                {
                    action.ClearBindings();
                    Array.ForEach(bindings, b => action.AddBinding(b));
                }
            }
        }

        /// <summary>
        /// State is recomputed here only when a property is read, at most once per
        /// InputManager.Tick, whereas InControl updates its action sets during its own InputManager
        /// update.
        /// </summary>
        internal void Refresh()
        {
            var now = InputManager.Tick;
            Action done = null;
            lock (InputManager.sync)
            {
                if (now == tick)
                {
                    return;
                }
                tick = now;
                var device = Device ?? InputDevice.Null;
                actions.ForEach(a => a.Update(device));
                twoAxisActions.ForEach(a => a.Update());
                done = listening?.Listen(device);
            }
            if (done != null)
            {
                InputManager.Post(done);
            }
        }
    }

    public class PlayerAction
    {
        internal BindingSource[] bindings = new BindingSource[0];
        internal float value;
        volatile bool pressed;
        // While listening, an input held when listening starts (or when one is rejected) must be released first.
        bool waitRelease;

        internal PlayerAction(string name, PlayerActionSet owner)
        {
            Name = name;
            Owner = owner;
        }

        public string Name { get; }
        public PlayerActionSet Owner { get; }
        public float StateThreshold { get; set; }
        /// <summary>
        /// Overrides the set's ListenOptions for this action.
        /// </summary>
        public BindingListenOptions ListenOptions { get; set; }
        public ReadOnlyCollection<BindingSource> Bindings => Array.AsReadOnly(bindings);

        public bool IsPressed
        {
            get
            {
                Owner.Refresh();
                return pressed;
            }
        }

        public bool IsListeningForBinding
        {
            get
            {
                Owner.Refresh();
                return Owner.listening == this;
            }
        }

        public void ClearBindings()
        {
            lock (InputManager.sync)
            {
                bindings = new BindingSource[0];
            }
        }

        public void AddDefaultBinding(Key key)
        {
            AddBinding(new KeyBindingSource(key));
        }

        public bool AddBinding(BindingSource binding)
        {
            lock (InputManager.sync)
            {
                if (binding == null || HasBinding(binding))
                {
                    return false;
                }
                binding.boundTo = this;
                bindings = [.. bindings, binding];
                return true;
            }
        }

        /// <summary>
        /// The next key or control past 0.5 that the listen options allow becomes a binding.
        /// </summary>
        public void ListenForBinding()
        {
            lock (InputManager.sync)
            {
                Owner.listening = this;
                waitRelease = Detect(Options, Owner.Device ?? InputDevice.Null) != null;
            }
        }

        public void StopListeningForBinding()
        {
            lock (InputManager.sync)
            {
                if (Owner.listening != this)
                {
                    return;
                }
                Owner.listening = null;
            }
            Options.OnBindingEnded?.Invoke(this);
        }

        BindingListenOptions Options => ListenOptions ?? Owner.ListenOptions;

        bool HasBinding(BindingSource binding) => Array.Exists(bindings, b => b.Code == binding.Code);

        void RemoveBinding(BindingSource binding)
        {
            bindings = Array.FindAll(bindings, b => b.Code != binding.Code);
        }

        static BindingSource Detect(BindingListenOptions o, InputDevice device)
        {
            return (o.IncludeKeys ? KeyBindingSource.Pressed() : null) ??
                (device != InputDevice.Null && (device.IsKnown ? o.IncludeControllers : o.IncludeUnknownControllers)
                    ? DeviceBindingSource.Pressed(device) : null);
        }

        internal void Update(InputDevice device)
        {
            value = bindings.Length == 0 ? 0f : bindings.Max(b => b.GetValue(device));
            pressed = value > StateThreshold;
        }

        /// <summary>
        /// Runs under the lock once per tick while listening; returns the callbacks to raise.
        /// </summary>
        internal Action Listen(InputDevice device)
        {
            var o = Options;
            var found = Detect(o, device);
            if (found == null || waitRelease)
            {
                waitRelease = found != null;
                return null;
            }
            waitRelease = true;
            var elsewhere = Owner.actions.Where(a => a != this && a.HasBinding(found)).ToList();
            var reject = HasBinding(found) ? BindingSourceRejectionType.DuplicateBindingOnAction
                : elsewhere.Count > 0 && !o.AllowDuplicateBindingsPerSet && !o.UnsetDuplicateBindingsOnSet
                    ? BindingSourceRejectionType.DuplicateBindingOnActionSet : BindingSourceRejectionType.None;
            if (reject != BindingSourceRejectionType.None)
            {
                return () => o.OnBindingRejected?.Invoke(this, found, reject);
            }
            if (!o.AllowDuplicateBindingsPerSet)
            {
                elsewhere.ForEach(a => a.RemoveBinding(found));
            }
            var sameType = bindings.Where(b => b.BindingSourceType == found.BindingSourceType);
            if (o.MaxAllowedBindingsPerType > 0 && sameType.Count() >= o.MaxAllowedBindingsPerType)
            {
                RemoveBinding(sameType.First());
            }
            AddBinding(found);
            Owner.listening = null;
            return () =>
            {
                o.OnBindingAdded?.Invoke(this, found);
                o.OnBindingEnded?.Invoke(this);
            };
        }
    }

    public class PlayerTwoAxisAction
    {
        readonly PlayerAction negativeX, positiveX, negativeY, positiveY;

        internal PlayerTwoAxisAction(PlayerActionSet owner, PlayerAction negativeX, PlayerAction positiveX,
            PlayerAction negativeY, PlayerAction positiveY)
        {
            this.negativeX = negativeX;
            this.positiveX = positiveX;
            this.negativeY = negativeY;
            this.positiveY = positiveY;
            Up = new OneAxisInputControl(owner);
            Down = new OneAxisInputControl(owner);
            Left = new OneAxisInputControl(owner);
            Right = new OneAxisInputControl(owner);
        }

        public float StateThreshold { get; set; }
        public OneAxisInputControl Up { get; }
        public OneAxisInputControl Down { get; }
        public OneAxisInputControl Left { get; }
        public OneAxisInputControl Right { get; }

        internal void Update()
        {
            // Opposite directions cancel, as on one axis.
            float x = positiveX.value - negativeX.value, y = positiveY.value - negativeY.value;
            Right.pressed = x > StateThreshold;
            Left.pressed = -x > StateThreshold;
            Up.pressed = y > StateThreshold;
            Down.pressed = -y > StateThreshold;
        }
    }

    public class OneAxisInputControl
    {
        readonly PlayerActionSet owner;
        internal volatile bool pressed;

        internal OneAxisInputControl(PlayerActionSet owner)
        {
            this.owner = owner;
        }

        public bool IsPressed
        {
            get
            {
                owner.Refresh();
                return pressed;
            }
        }
    }
}
