// Stand-in for Unity's UI package (UnityEngine.UI): the sliders, buttons and texts that the game uses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI {
    public class Slider : Behaviour {
        public float value;
    }

    public class Text : Behaviour {
        public string text = "";
    }

    public class Button : Behaviour {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent {
            private List<Action> calls = new List<Action>();
            public void AddListener(Action call) => calls.Add(call);
            public void Invoke() => calls.ToList().ForEach(call => call());
        }
    }
}
