// Stand-in for TextMeshPro (TMPro): texts and the input field, as state.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
    }

    public class TextMeshPro : TMP_Text { }
    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : MonoBehaviour
    {
        public string text = "";
    }
}
