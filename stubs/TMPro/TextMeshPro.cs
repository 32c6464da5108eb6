// Stand-in for TextMeshPro (TMPro): texts whose textInfo lays out the current text, one character
// info a character, and an input field that shows its text followed by a zero-width space.
using UnityEngine;

namespace TMPro
{
    public struct TMP_CharacterInfo
    {
        public char character;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo;
        internal string text;
    }

    public class TMP_Text : Component
    {
        private TMP_TextInfo info;
        [field: SerializeField] public string text { get; set; } = string.Empty;

        /// <summary>Laid out on ForceMeshUpdate, or when read after the text changed.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (info == null || info.text != text) ForceMeshUpdate();
                return info;
            }
        }

        public void ForceMeshUpdate()
        {
            info = new TMP_TextInfo { text = text, characterCount = text.Length, characterInfo = new TMP_CharacterInfo[text.Length] };
            for (int i = 0; i < text.Length; i++) info.characterInfo[i].character = text[i];
        }
    }

    public class TextMeshPro : TMP_Text { }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Component
    {
        [SerializeField] private string m_Text = string.Empty;
        public TMP_Text textComponent;

        public string text
        {
            get => m_Text;
            set
            {
                m_Text = value;
                textComponent.text = value + "\u200B";
            }
        }
    }
}
