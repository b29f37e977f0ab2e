// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events) and TextMesh Pro (TMPro): state only, nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> persistent = new List<UnityAction>(), runtime = new List<UnityAction>();

        public void AddListener(UnityAction call) => runtime.Add(call);

        /// <summary>What the inspector wires in a scene file; the host adds these when it builds a scene.</summary>
        public void AddPersistentListener(UnityAction call) => persistent.Add(call);

        public void Invoke()
        {
            foreach (var call in persistent.Concat(runtime).ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
        public bool interactable = true;
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class Text : MonoBehaviour
    {
        public string text = "";
    }
}

namespace TMPro
{
    using UnityEngine;

    public abstract class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : MonoBehaviour
    {
        [SerializeField] string m_Text = "";
        public UnityEvent onValueChanged = new UnityEvent();

        /// <summary>A new value raises onValueChanged, as typing does.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke();
            }
        }
    }
}
